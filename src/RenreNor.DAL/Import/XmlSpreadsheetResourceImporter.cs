using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using RenreNor.Core;
using Yogesh.ExcelXml;

namespace RenreNor.DAL.Import
{
	/// <summary>
	/// Reads an Excel XML workbook where each sheet has a header row, the resource ID in column 1
	/// and one language per column from column 2 onwards, and upserts every non-empty cell into the
	/// resources table.
	/// </summary>
	public class XmlSpreadsheetResourceImporter
	{
		public static void Import(StatusMessage.StatusChangedEventHandler log, string file)
		{
			Database database = null;

			try
			{
				database = new Database();
				database.OpenConnection();

				// Extract all of the information from the XML
				ExcelXmlWorkbook wbook;
				// The workbook text is re-encoded as UTF-8 bytes because the importer reads from a
				// stream, not a string.
				using (MemoryStream xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(file)))
					wbook = ExcelXmlWorkbook.Import(xmlStream);

				List<string> languages = new List<string>();
				var idCellPosition = 1;
				// All sheets share one transaction, so an exception outside the per-row catch
				// leaves nothing committed.
				using (var trans = database.BeginTransaction())
				{
					using (Command countResourceCommand = database.CreateCommand(trans))
					using (Command insertUpdateTranslationCommand = database.CreateCommand(trans))
					using (Command insertUpdateCommentCommand = database.CreateCommand(trans))
					using (Command findMaxResourceIdCommand = database.CreateCommand(trans))
					{
						// Query to see if a resource with this ID exists
						countResourceCommand.CommandText = $"SELECT COUNT(resourceid) FROM {database.TablePrefix}resources WHERE resourceid = @tID";
						// Parameters are created once with placeholder values and only their
						// values change per row, so every name here must match the SQL text.
						countResourceCommand.AddParameterWithValue("@tID", "");

						// Insert or update query for translation values
						switch (database.InstanceType)
						{
							// Instance of MySQL server
							case DatabaseType.MySQL:
							{
								insertUpdateTranslationCommand.CommandText = $"INSERT INTO {database.TablePrefix}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment) ON DUPLICATE KEY UPDATE translation = @trans, translatorcomment = @comment";

								// Query to update a resource comment
								insertUpdateCommentCommand.CommandText = $"INSERT INTO {database.TablePrefix}resourcecomments (resourceid, comment) VALUES (@tID, @comm) ON DUPLICATE KEY UPDATE comment = @comm";
							}
								break;

							// Instance of SQL server
							case DatabaseType.SQLServer:
							{
								// SQL Server has no single upsert statement here, so the update
								// runs first and the insert only happens when no row matched.
								insertUpdateTranslationCommand.CommandText = $"UPDATE {database.TablePrefix}resources SET translation = @trans, translatorcomment = @comment WHERE resourceid = @tID AND language = @lang; IF @@ROWCOUNT = 0 INSERT INTO {database.TablePrefix}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment)";

								// Query to update a resource comment
								insertUpdateCommentCommand.CommandText = $"UPDATE {database.TablePrefix}resourcecomments SET comment = @comm WHERE resourceid = @tID; IF @@ROWCOUNT = 0 INSERT INTO {database.TablePrefix}resourcecomments (resourceid, comment) VALUES (@tID, @comm)";
							}
								break;

							// Instance of SQLite
							case DatabaseType.SQLite:
							{
								// INSERT OR REPLACE deletes and re-inserts on a key clash, so
								// columns not listed would be reset rather than kept.
								insertUpdateTranslationCommand.CommandText = $"INSERT OR REPLACE INTO {database.TablePrefix}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment)";

								// Query to update a resource comment
								insertUpdateCommentCommand.CommandText = $"INSERT OR REPLACE INTO {database.TablePrefix}resourcecomments (resourceid, comment) VALUES (@tID, @comm)";
							}
								break;
						}

						// Add the parameters to the command
						insertUpdateTranslationCommand.AddParameterWithValue("@tID", "");
						insertUpdateTranslationCommand.AddParameterWithValue("@lang", "");
						insertUpdateTranslationCommand.AddParameterWithValue("@trans", "");
						insertUpdateTranslationCommand.AddParameterWithValue("@comment", "");

						// Add the parameters to the command
						insertUpdateCommentCommand.AddParameterWithValue("@tID", "");
						insertUpdateCommentCommand.AddParameterWithValue("@comm", "");

						// Query to find the max resource id
						findMaxResourceIdCommand.CommandText = $"SELECT MAX(resourceid) FROM {database.TablePrefix}resources";

						// Kept outside the row loop; if the MAX query returns no row, the previous
						// value stays and the next ID is not recomputed.
						var maxResourceId = 0;
						var numResourcesUpdated = 0;
						// Create a simple Regex to strip out all HTML tags
						Regex stripHTML = new Regex("<(.|\n)*?>");
						for (var wNum = 0; wNum < wbook.SheetCount; wNum++)
						{
							log(new StatusMessage(string.Format(I18nUtils.GetString("UIStrings", "RestoringFromWorksheetNum"), wNum), StatusMessage.StatusMessageType.Info));
							var worksheet = wbook[wNum];
							// Get the header for this spreadsheet
							languages.Clear();
							// Languages start one column after the ID column, so with the ID at 1
							// the header cell at 2 becomes languages[0].
							for (var i = idCellPosition + 1; i < worksheet.ColumnCount; i++)
								languages.Add(worksheet[i, 0].Value.ToString());
							
							int numRows = worksheet.RowCount;
							// Row 0 is the header, so data starts at row 1.
							for (var j = 1; j < numRows; j++)
							{
								// A failure in a row is logged and the rest of the sheet still
								// imports.
								try
								{
									// Extract this row of the table
									Row currentRow = worksheet[j];
									int resourceId = 0; // Resource ID
									// NOTE: Attempt to find the relevant resource in the database
									// if the ID field is either not supplied or not in the expected format
									if (!int.TryParse((currentRow[idCellPosition].Value ?? string.Empty).ToString(), out resourceId))
									{
										using (var maxIdReader = findMaxResourceIdCommand.ExecuteReader(CommandBehavior.SingleRow))
										{
											if (maxIdReader.HasRows)
											{
												maxIdReader.Read();
												// On an empty table MAX returns NULL, parsing fails,
												// maxResourceId becomes 0 and the new ID is 1.
												int.TryParse(maxIdReader[0].ToString(), out maxResourceId);
												// NOTE: Add one to this because we need the *next* number to use for the ID
												resourceId = maxResourceId + 1;
											}
											maxIdReader.Close();
										}
									}

									countResourceCommand.Parameters["@tID"].Value = resourceId;

									for (var k = 0; k < (currentRow.CellCount - idCellPosition - 1); k++)
									{
										Cell cellAtK = currentRow[k + idCellPosition + 1];
										// Cells beyond the header width have no language and are
										// ignored.
										if (k < languages.Count)
										{
											var lang = languages[k];
											var translation = cellAtK.Value?.ToString();

											// Empty cells are skipped, so a blank cell never
											// deletes an existing translation.
											if (translation != null && translation.Length > 0)
											{
												insertUpdateTranslationCommand.Parameters["@tID"].Value = resourceId;
												insertUpdateTranslationCommand.Parameters["@lang"].Value = lang;
												// Tags are stripped before the entities are decoded;
												// decoding first would let "&lt;b&gt;" be stripped
												// as a tag.
												insertUpdateTranslationCommand.Parameters["@trans"].Value = stripHTML.Replace(translation, string.Empty).Replace("&gt;", ">").Replace("&lt;", "<");

												if (!string.IsNullOrEmpty(cellAtK.Comment))
												{
													insertUpdateTranslationCommand.Parameters["@comment"].Value = stripHTML.Replace(cellAtK.Comment, string.Empty).Replace("&gt;", ">").Replace("&lt;", "<");
												}
												else
													insertUpdateTranslationCommand.Parameters["@comment"].Value = DBNull.Value;

												insertUpdateTranslationCommand.ExecuteNonQuery();
												numResourcesUpdated++;
											}
										}
									}

									// Check if this row has a comment for the resource itself, and include it if it does
									var resComment = currentRow[idCellPosition].Comment;
									if (resComment != null && resComment.Length > 0)
									{
										insertUpdateCommentCommand.Parameters["@tID"].Value = resourceId;
										insertUpdateCommentCommand.Parameters["@comm"].Value = stripHTML.Replace(resComment, string.Empty).Replace("&gt;", ">").Replace("&lt;", "<");
										insertUpdateCommentCommand.ExecuteNonQuery();
									}
								}
								catch (Exception ex)
								{
									log(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
								}
							}
						}
					}

					// Reached only if no exception escaped the sheet loop.
					trans.Commit();
				}
			}
			catch (Exception ex)
			{
				log(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
			}
			finally
			{
				// Closing errors are ignored so they cannot hide the import error already logged.
				if ((database != null) && (database.Connected))
					try
					{
						database.CloseConnection();
					}
					catch { }
			}
		}
	}
}
