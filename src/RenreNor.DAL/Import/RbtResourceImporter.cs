/*
 * Copies translations for a chosen set of languages from a SQLite resource file into the
 * configured database. Import reads the matching rows from the file, then, in one transaction on
 * the target, deletes each translation whose text is empty and upserts the rest with a statement
 * suited to the target's database type. A failure on one row is logged and the loop goes on, while
 * any other failure is logged and ends the import. The finally block closes both connections and
 * logs the counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using RenreNor.Core;

namespace RenreNor.DAL.Import
{
	public class RbtResourceImporter
	{
		public static void Import(StatusMessage.StatusChangedEventHandler log, string fileName, Dictionary<string, CultureInfo> selectedLanguages)
		{
			Database database = null;
			SQLiteConnection conn = null;
			var updated = 0;
			var deleted = 0;

			try
			{
				// The source file is always opened as SQLite, whatever the target database type
				// is, and it uses its own connection.
				conn = new SQLiteConnection(RenreNor.DAL.Database.GetSQLiteConnectionString(fileName));
				conn.Open();

				using (var readerCommand = conn.CreateCommand())
				{
					database = new Database();
					database.OpenConnection();

					// Extract all of the relevant translations
					readerCommand.CommandText = $"SELECT resourceid, language, translation, translatorcomment FROM resources WHERE {database.GenerateInClause("language", selectedLanguages.Values.Select(info => info.Name).ToArray(), false)}";

					using (var reader = readerCommand.ExecuteReader())
					{
						// An empty result throws into the outer catch, so the message is logged
						// and the summary reports 0 updated and 0 deleted.
						if (!reader.HasRows)
							throw new SQLiteException("The file does not contain any translations into the target language");

						using (var trans = database.BeginTransaction())
						{
							// Create the commands for inserting individual items
							using (var insertCommand = database.CreateCommand(trans))
							using (var deleteCommand = database.CreateCommand(trans))
							{
								// Each listed type gets an insert-or-update keyed on resource ID
								// and language; any other type leaves the command text unset.
								switch (database.InstanceType)
								{
									case DatabaseType.MySQL:
									{
										insertCommand.CommandText = $"INSERT INTO {database.TablePrefix}resources (resourceid, language, translation, translatorcomment) VALUES (@rID, @lang, @trans, @comment) ON DUPLICATE KEY UPDATE translation = @trans, translatorcomment = @comment";
									}
										break;

									case DatabaseType.SQLServer:
									{
										insertCommand.CommandText = $"UPDATE {database.TablePrefix}resources SET translation = @trans, translatorcomment = @comment WHERE resourceid = @rID AND language = @lang; IF @@ROWCOUNT = 0 INSERT INTO {database.TablePrefix}resources (resourceid, language, translation, translatorcomment) VALUES (@rID, @lang, @trans, @comment)";
									}
										break;

									case DatabaseType.SQLite:
									{
										insertCommand.CommandText = $"INSERT OR REPLACE INTO {database.TablePrefix}resources (resourceid, language, translation, translatorcomment) VALUES (@rID, @lang, @trans, @comment)";
									}
										break;
								}

								// The parameters are created once with placeholder values, and
								// only their values change per row, so the same command object
								// serves every row.
								insertCommand.AddParameterWithValue("@rID", "");
								insertCommand.AddParameterWithValue("@lang", "");
								insertCommand.AddParameterWithValue("@trans", "");
								insertCommand.AddParameterWithValue("@comment", "");

								deleteCommand.CommandText = $"DELETE FROM {database.TablePrefix}resources WHERE resourceid = @rID AND language = @lang";
								deleteCommand.AddParameterWithValue("@rID", "");
								deleteCommand.AddParameterWithValue("@lang", "");

								while (reader.Read())
								{
									// Execute the command to update the database
									try
									{
										// Get the resource ID and the language, since the exact resource ID
										// couldn't have possibly changed.
										var id = reader["resourceid"].ToString();
										var lang = reader["language"].ToString();
										var translation = reader["translation"].ToString();
										var comment = reader["translatorcomment"].ToString();

										// An empty translation in the file means removal, so the
										// row is deleted from the target rather than stored as
										// empty.
										if (translation.Length == 0)
										{
											deleteCommand.Parameters["@rID"].Value = id;
											deleteCommand.Parameters["@lang"].Value = lang;
											var rowsAffected = deleteCommand.ExecuteNonQuery();
											// Deleting a pair that is not in the target affects 0
											// rows, so it is neither counted nor logged.
											if (rowsAffected > 0)
											{
												deleted += rowsAffected;
												log(new StatusMessage($"Deleted {selectedLanguages[lang].EnglishName} translation for resource #{id}", StatusMessage.StatusMessageType.Update));
											}
										}
										else
										{
											insertCommand.Parameters["@rID"].Value = id;
											insertCommand.Parameters["@lang"].Value = lang;
											insertCommand.Parameters["@trans"].Value = translation;
											// An empty translator comment is stored as NULL rather
											// than as an empty string.
											if (comment.Length == 0)
												insertCommand.Parameters["@comment"].Value = DBNull.Value;
											else
												insertCommand.Parameters["@comment"].Value = comment;

											var rowsAffected = insertCommand.ExecuteNonQuery();
											if (rowsAffected > 0)
											{
												updated += rowsAffected;
												log(new StatusMessage($"Updated {selectedLanguages[lang].EnglishName} translation for resource #{id}", StatusMessage.StatusMessageType.Update));
											}
										}
									}
									catch (Exception insertEx)
									{
										log(new StatusMessage($"Error processing translation: {insertEx.Message}", StatusMessage.StatusMessageType.Error));
									}
								}
							}

							// This runs once the whole reader has been read, and rows that failed
							// inside the loop do not stop the others from being committed.
							trans.Commit();
						}
					}
				}
			}
			catch (Exception ex)
			{
				log(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
			}
			finally
			{
				// Errors while closing are swallowed so that the summary below is still logged.
				if ((database != null) && (database.Connected))
					try
					{
						database.CloseConnection();
					}
					catch { }

				if (conn != null)
					try
					{
						conn.Close();
					}
					catch { }

				// The noun is singular only for exactly 1, e.g. 1 updated and 3 deleted gives
				// "Updated 1 translation, deleted 3 translations".
				log(new StatusMessage($"Updated {updated} {(updated == 1 ? "translation" : "translations")}, deleted {deleted} {(deleted == 1 ? "translation" : "translations")}", StatusMessage.StatusMessageType.Update));
			}
		}
	}
}
