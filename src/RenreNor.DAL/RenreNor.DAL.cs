/*
 * Reads and writes a localization store kept in prefixed tables: applications, their bundles,
 * elements (named entries in a bundle), resources (one translation row per resource ID and
 * language), resource comments and output templates. Each method that runs SQL creates and opens
 * its own Database, builds SQL with db.TablePrefix and named parameters, and closes the connection
 * in a finally block that ignores close errors; the class holds no fields, so calls share no
 * state. Where dialects differ, the code switches on db.InstanceType for MySQL, SQL Server and
 * SQLite. Elements reference resources by resourceid, so several elements can share one resource's
 * translations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Yogesh.ExcelXml;

using RenreNor.Core;
using static RenreNor.Core.ApplicationSummary;
using RenreNor.Core.EnumBinder;

namespace RenreNor.DAL {
    /// <summary>
    /// DAL for accessing and affecting renreNor data
    /// </summary>
    public class RenreNorDAL {
        #region Dummy Data
        /// <summary>
        /// Hands seeding to Database.AddDummyData over a newly opened connection. The catch only
        /// rethrows, so any failure reaches the caller unchanged.
        /// </summary>
        public static void AddDummyData() {
            // Starts as null so the finally block can tell whether a Database was ever created
            // before it tries to close it.
            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();
                db.AddDummyData();
            } catch {
                throw;
            } finally {
                // Closes only if construction succeeded and the connection is still open; a
                // failure while closing is dropped so it cannot hide the exception that got here.
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }
        #endregion

        #region Wizard Page 1: Languages and settings
        /// <summary>
        /// Gets the distinct languages used by resources, ordered by English name
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<KeyValuePair<string, System.Globalization.CultureInfo>> GetUniqueLanguages() {
            // Builds one entry per distinct language code found in the resources table, keyed by
            // the resolved culture's Name and holding the CultureInfo itself.
            Database db = null;
            List<KeyValuePair<string, System.Globalization.CultureInfo>> languages = new List<KeyValuePair<string, System.Globalization.CultureInfo>>();

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // DISTINCT removes repeated codes in the database, but two stored codes that
                    // resolve to the same culture still produce two entries with the same key.
                    command.CommandText = string.Format("SELECT DISTINCT language FROM {0}resources",
                            db.TablePrefix);
                    DbDataReader reader = command.ExecuteReader();
                    while(reader.Read()) {
                        // DBNull.Value is not null, so the ?? does not apply to it;
                        // DBNull.ToString returns an empty string, so a NULL column still ends up
                        // as "" and is skipped below.
                        string languageCode = (reader[0] ?? string.Empty).ToString().Trim();
                        // Blank codes, including codes made only of spaces (trimmed above), never
                        // reach culture lookup.
                        if(languageCode.Length == 0)
                            continue;
                        // Codes that Utils.GetCultureInfo cannot resolve return null here and are
                        // left out of the result instead of failing the whole call.
                        System.Globalization.CultureInfo culture = Utils.GetCultureInfo(languageCode);
                        if(culture != null) {
                            // The key is culture.Name rather than the stored text, so callers such
                            // as GetResource(int) query by the name the culture reports.
                            languages.Add(new KeyValuePair<string, System.Globalization.CultureInfo>(culture.Name, culture));
                        }
                    }
                    reader.Close();
                }
            } catch(Exception ex) {
                throw ex;
            } finally {
                // There is no null check here: if the Database constructor threw, db is null and
                // the resulting exception is swallowed by the empty catch.
                try { db.CloseConnection(); }
                catch { }
            }

            // Sorting happens after the connection is closed; the list is already fully built, so
            // the deferred OrderBy only reorders it when enumerated, e.g. French before German by
            // English name.
            return languages.OrderBy(lang => lang.Value.EnglishName);
        }

        /// <summary>
        /// Add an application to the database
        /// </summary>
        /// <param name="application"></param>
        public static void AddApplication(RBApplication application) {
            // Inserts one applications row after checking that no other row has the same display
            // name; both steps share one transaction.
            Database db = new Database();

            try {
                db.OpenConnection();
                using(DbTransaction transaction = db.BeginTransaction()) {
                    using(Command command = db.CreateCommand(transaction)) {
                        // A blank or whitespace ID is replaced with a generated one, and the
                        // caller's object keeps that new ID. A null ID makes Trim throw, which the
                        // outer catch turns into error 457.
                        if(application.ID.Trim().Length == 0) {
                            application.ID = Utils.GenID(true);
                        }

                        // make sure this name doesn't already exist
                        command.CommandText = string.Format("SELECT COUNT(displayname) FROM {0}applications WHERE displayname = @displayname",
                                db.TablePrefix);
                        command.AddParameterWithValue("@displayname", application.DisplayName);
                        // COUNT normally returns a number; the ?? "0" keeps int.Parse working if
                        // the provider returns null instead.
                        if(int.Parse((command.ExecuteScalar() ?? "0").ToString()) > 0) {
                            // Thrown inside the try, so the caller sees it wrapped as error 457
                            // with the "Error saving application - " prefix, not as this message
                            // alone.
                            throw new RenreNorException("Name already exists");
                        }

                        // The @displayname parameter added for the duplicate check stays on the
                        // command and supplies the displayname column of this INSERT.
                        command.CommandText = string.Format("INSERT INTO {0}applications (id, name, displayname, defaultlanguage, languages) VALUES (@id, @name, @displayname, @defaultlanguage, @languages)",
                                db.TablePrefix);

                        command.AddParameterWithValue("@id", application.ID);
                        command.AddParameterWithValue("@name", application.ApplicationName);
                        command.AddParameterWithValue("@defaultlanguage", application.DefaultLanguage);
                        // Languages are stored as one comma-joined string;
                        // GetResourceCompletionSummary later splits this column on commas.
                        command.AddParameterWithValue("@languages", Utils.Implode(application.Languages, ",", false));
                        command.ExecuteNonQuery();
                    }
                    // Commits only after the check and insert both succeed; any exception skips
                    // the commit, so no row is written.
                    transaction.Commit();
                }
            } catch(Exception ex) {
                // Every failure, including the duplicate-name case and database errors, becomes
                // RenreNorException 457 carrying only the inner message text.
                throw new RenreNorException(457, "Error saving application - " + ex.Message);
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Edit an application in the database
        /// </summary>
        /// <param name="application"></param>
        public static void EditApplication(RBApplication application) {
            // Overwrites name, display name, default language and language list of the row with
            // the matching ID inside a transaction.
            Database db = new Database();

            try {
                db.OpenConnection();
                using(DbTransaction transaction = db.BeginTransaction()) {
                    using(Command command = db.CreateCommand(transaction)) {
                        // No display-name uniqueness check runs here, unlike AddApplication, and
                        // an ID that matches no row updates nothing without raising an error.
                        command.CommandText = string.Format("UPDATE {0}applications SET name = @name, displayname = @displayname, defaultlanguage = @defaultlanguage, languages = @languages WHERE id = @id",
                                db.TablePrefix);
                        command.AddParameterWithValue("@id", application.ID);
                        command.AddParameterWithValue("@name", application.ApplicationName);
                        command.AddParameterWithValue("@displayname", application.DisplayName);
                        command.AddParameterWithValue("@defaultlanguage", application.DefaultLanguage);
                        command.AddParameterWithValue("@languages", Utils.Implode(application.Languages, ",", false));
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            } catch(Exception ex) {
                throw new RenreNorException(457, "Error saving application - " + ex.Message);
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Deletes the specified application and associated bundles and elements from the database
        /// </summary>
        /// <param name="application"></param>
        public static void DeleteApplication(RBApplication application) {
            // Removes the application row, then its bundles, then its elements. Resource rows they
            // point to are kept, so their translations remain and can show up in
            // GetUnusedResources.
            Database db = new Database();

            try {
                db.OpenConnection();
                // The three deletes run without a transaction, so if a later delete fails the rows
                // already removed stay removed.
                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("DELETE FROM {0}applications WHERE id = @p",
                            db.TablePrefix);
                    command.AddParameterWithValue("@p", application.ID);
                    command.ExecuteNonQuery();

                    // Only CommandText changes between statements; the single @p parameter still
                    // holds the application ID for all three deletes.
                    command.CommandText = string.Format("DELETE FROM {0}bundles WHERE application = @p",
                            db.TablePrefix);
                    command.ExecuteNonQuery();

                    command.CommandText = string.Format("DELETE FROM {0}elements WHERE applicationid = @p",
                            db.TablePrefix);
                    command.ExecuteNonQuery();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Duplicates the specified application and its bundles and elements
        /// </summary>
        /// <param name="application"></param>
        public static void DuplicateApplication(RBApplication application) {
            // Copies an application, its bundles and its elements under new IDs in one
            // transaction. Resources are not copied: new elements point to the same resourceid
            // values, so a translation edited later changes both applications.
            Database db = new Database();

            try {
                db.OpenConnection();
                using(DbTransaction transaction = db.BeginTransaction()) {
                    using(Command command = db.CreateCommand(transaction)) {
                        #region copy data
                        RBApplication newApplication = new RBApplication();

                        command.CommandText = string.Format("SELECT * FROM {0}applications WHERE id = @appId",
                                db.TablePrefix);
                        command.AddParameterWithValue("@appId", application.ID);

                        // The row is read with SELECT * and handed to RBApplication(reader), which
                        // copies the stored fields such as default language and language list.
                        DbDataReader reader = command.ExecuteReader();
                        // A missing ID stops the copy before anything is written; the outer catch
                        // turns this into error 457 with this message.
                        if(!reader.Read())
                            throw new Exception("Application not found");

                        newApplication = new RBApplication(reader);
                        reader.Close();
                        #endregion

                        // The copy gets a fresh ID, and both names get a " (Copy)" suffix, e.g.
                        // "Shop" becomes "Shop (Copy)". A second copy of the same source gives the
                        // same names again.
                        newApplication.ID = Utils.GenID(true);
                        newApplication.DisplayName = string.Format("{0} (Copy)", application.DisplayName);
                        newApplication.ApplicationName = string.Format("{0} (Copy)", application.ApplicationName);

                        #region read existing bundles
                        command.CommandText = string.Format("SELECT id, name FROM {0}bundles WHERE application = @appId",
                                db.TablePrefix);
                        reader = command.ExecuteReader();

                        // Populate bundle list
                        application.Bundles.Clear();
                        // application.Bundles was just cleared and is refilled from the database,
                        // so the caller's object ends up holding the stored bundle list after this
                        // call.
                        while(reader.Read()) {
                            string bundleId = reader["id"].ToString();
                            string bundleName = reader["name"].ToString();
                            application.Bundles.Add(bundleId, bundleName);
                            // Each copied bundle gets a new ID but keeps its name; later steps
                            // find a bundle's new ID by matching names, relying on names being
                            // unique per application as AddBundle and EditBundle check.
                            newApplication.Bundles.Add(Utils.GenID(true), bundleName);
                        }

                        reader.Close();
                        #endregion

                        #region create new application
                        // Inserts the copy's application row with the values taken from the source
                        // row plus the new ID and names.
                        command.CommandText = string.Format("INSERT INTO {0}applications (id, name, displayname, defaultlanguage, languages) VALUES (@appId, @name, @displayname, @defaultlanguage, @languages)",
                                db.TablePrefix);
                        // @appId was created for the SELECT with the source ID; it is now pointed
                        // at the new ID, and later steps switch it back and forth as needed.
                        command.Parameters["@appId"].Value = newApplication.ID;
                        command.AddParameterWithValue("@name", newApplication.ApplicationName);
                        command.AddParameterWithValue("@displayname", newApplication.DisplayName);
                        command.AddParameterWithValue("@defaultlanguage", newApplication.DefaultLanguage);
                        command.AddParameterWithValue("@languages", Utils.Implode(newApplication.Languages, ",", false));
                        // An insert failure such as a duplicate ID is given a specific message;
                        // the outer catch then wraps it once more as error 457.
                        try {
                            command.ExecuteNonQuery();
                        } catch(Exception ex) {
                            throw new RenreNorException(string.Format("Error duplicating application:  {0}",
                                    ex.Message));
                        }
                        #endregion

                        #region create new bundles
                        // @name already exists from the application insert and is reused for the
                        // bundle name; @bundleId is added here with an empty placeholder that each
                        // iteration replaces.
                        command.CommandText = string.Format("INSERT INTO {0}bundles (id, name, application) VALUES (@bundleId, @name, @appId)",
                                db.TablePrefix);
                        command.Parameters["@appId"].Value = newApplication.ID;
                        command.AddParameterWithValue("@bundleId", string.Empty);
                        command.Parameters["@name"].Value = string.Empty;

                        // For a source bundle "Errors" with ID A, the lookup finds the new ID B
                        // that was generated for "Errors" above, and a bundle row (B, "Errors",
                        // new app ID) is written.
                        foreach(KeyValuePair<string, string> bundle in application.Bundles) {
                            string bundleName = bundle.Value;
                            string newBundleId =
                                    newApplication.Bundles.FirstOrDefault(b => b.Value == bundleName).Key;

                            command.Parameters["@bundleId"].Value = newBundleId;
                            command.Parameters["@name"].Value = bundleName;

                            try {
                                command.ExecuteNonQuery();
                            } catch(Exception ex) {
                                throw new RenreNorException(string.Format("Error duplicating bundle '{0}': {1}",
                                        bundle.Value, ex.Message));
                            }
                        }
                        #endregion

                        // Elements are read into memory first because the same command is used for
                        // the inserts, and its reader must be closed before the command runs
                        // again.
                        List<RBElement> elements = new List<RBElement>();

                        #region copy old application
                        command.CommandText = string.Format("SELECT id, bundle, elementname, resourceid, comment FROM {0}elements WHERE applicationid = @appId",
                                db.TablePrefix);
                        // The element query must filter by the source application, so @appId goes
                        // back to the original ID here.
                        command.Parameters["@appId"].Value = application.ID;

                        reader = command.ExecuteReader();

                        while(reader.Read()) {
                            string bundleId = Convert.ToString(reader["bundle"]);
                            RBElement e =
                                    new RBElement {
                                        Application = newApplication,
                                        ID = Convert.ToInt32(reader["id"]),
                                        BundleID = bundleId,
                                        BundleName = application.Bundles[bundleId],
                                        Name = (reader["elementname"] ?? string.Empty).ToString(),
                                        Resource = new RBResource {ID = Convert.ToInt32(reader["resourceid"])},
                                        Comment = (reader["comment"] ?? string.Empty).ToString()
                                    };

                            elements.Add(e);
                        }

                        reader.Close();
                        #endregion

                        #region add to new application
                        // The id column is not listed, so each copied element receives a new row
                        // ID from the database, and the old ID is kept only for the error message.
                        command.CommandText = string.Format("INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid, comment) VALUES (@appId, @bundleId, @elementname, @rID, @comment)",
                                db.TablePrefix);
                        command.Parameters["@appId"].Value = newApplication.ID;
                        command.AddParameterWithValue("@elementname", string.Empty);
                        command.AddParameterWithValue("@rID", 0);
                        command.AddParameterWithValue("@comment", string.Empty);

                        // Each element's new bundle ID is resolved through its bundle name, so an
                        // element in source bundle A lands in the copied bundle B created above.
                        foreach(RBElement element in elements) {
                            string newBundleId =
                                    newApplication.Bundles.FirstOrDefault(
                                            b => b.Value == element.BundleName).Key;
                            command.Parameters["@bundleId"].Value = newBundleId;
                            command.Parameters["@elementname"].Value = element.Name;
                            command.Parameters["@rID"].Value = element.Resource.ID;
                            command.Parameters["@comment"].Value = element.Comment;

                            try {
                                command.ExecuteNonQuery();
                            } catch(Exception ex) {
                                throw new RenreNorException(string.Format("Error duplicating element '{0}' (#{1}): {2}",
                                        element.Name, element.ID, ex.Message));
                            }
                        }
                        #endregion
                    }

                    // The commit happens only after application, bundles and elements are all
                    // written; any earlier throw leaves the transaction uncommitted.
                    transaction.Commit();
                }
            } catch(Exception ex) {
                // Every failure, including the specific bundle or element messages, reaches the
                // caller as RenreNorException 457 with the inner message.
                throw new RenreNorException(457, ex.Message);
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Retrieves all information about the specified application
        /// </summary>
        /// <param name="applicationId">the application's ID</param>
        /// <returns>application information object</returns>
        public static RBApplication GetApplication(string applicationId, bool includeBundles) {
            // Wraps the single ID in an array and reuses the multi-application query, so bundles
            // are loaded the same way as in GetApplications.
            IEnumerable<RBApplication> applications =
                    RenreNorDAL.GetApplications(new string[] {applicationId}, includeBundles);

            // If several rows match, the first one in display-name order is returned; no match
            // raises ArgumentException with a localized message containing the ID.
            if (applications.Any())
                return applications.First();
            else
                throw new ArgumentException(I18nUtils.GetString("Errors", "AppNotFoundName",
                        applicationId));
        }

        /// <summary>
        /// Returns a list of all applications, alphabetized by display name
        /// </summary>
        /// <returns>a Generic.List of RBApplications containing the list of applications</returns>
        public static List<RBApplication> GetApplications(bool includeBundles) {
            // Passing null for the ID list removes the WHERE clause, so every application is
            // returned.
            return GetApplications(null, includeBundles);
        }

        /// <summary>
        /// Get a set of applications
        /// </summary>
        /// <param name="applicationIds"></param>
        /// <param name="includeBundles"></param>
        /// <returns></returns>
        public static List<RBApplication> GetApplications(string[] applicationIds, bool includeBundles) {
            // Reads matching applications ordered by display name and, on request, fills each
            // one's Bundles from the bundles table with one query per application.
            List<RBApplication> applicationList = new List<RBApplication>();

            Database DB = null;
            try {
                DB = new Database();

                // CheckConfig runs before the connection is opened, so a configuration problem
                // surfaces here before any SQL is attempted.
                DB.CheckConfig();

                DB.OpenConnection();

                // The WHERE clause is added only when an ID array is given; the IN clause text
                // comes from Database.GenerateInClause.
                using(Command command = DB.CreateCommand()) {

                    // Set up the SQL statement to return the list of applications
                    command.CommandText = string.Format("SELECT * FROM {0}applications {1} ORDER BY displayname",
                            DB.TablePrefix,
                            applicationIds == null
                                    ?
                                            string.Empty
                                    :
                                            "WHERE " +
                                            DB.GenerateInClause("id", applicationIds,
                                                    false));

                    // Get the application list
                    DbDataReader reader = command.ExecuteReader();

                    // Each row is turned into an RBApplication by its reader constructor while the
                    // reader is still positioned on that row.
                    while(reader.Read()) {
                        // Create an application from the row
                        applicationList.Add(new RBApplication(reader));
                    }
                    reader.Close();

                    // Bundles are loaded after the application reader is closed, because the same
                    // command object runs the bundle query.
                    if(includeBundles) {
                        // populate application bundles
                        command.CommandText = string.Format("SELECT id, name FROM {0}bundles WHERE application = @app ORDER BY name",
                                DB.TablePrefix);
                        // The parameter is created once with a placeholder value; it is the only
                        // parameter on the command, so Parameters[0] below refers to it.
                        command.AddParameterWithValue("@app", "");

                        foreach(RBApplication application in applicationList) {
                            // For two applications this runs the bundle query twice, each time
                            // with the next application's ID, adding bundles ordered by name.
                            command.Parameters[0].Value = application.ID;
                            reader = command.ExecuteReader();
                            while(reader.Read())
                                application.Bundles.Add(reader["id"].ToString(), reader["name"].ToString());
                            reader.Close();
                        }
                    }
                }
            } catch(Exception ex) {
                // Any failure leaves the method without a result.
                throw ex;
            } finally {
                // No null check on DB: if the constructor failed, the resulting exception is
                // swallowed by the empty catch.
                try { DB.CloseConnection(); }
                catch { }
            }

            return applicationList;
        }
        #endregion

        #region Wizard Page 4: Bundles and Elements

        #region Bundles
        /// <summary>
        /// Add a bundle to the database
        /// </summary>
        /// <param name="bundle"></param>
        /// <returns>the ID of the bundle</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert, true)]
        public static string AddBundle(RBBundle bundle) {

            // A null or empty name is rejected before any connection is opened; names made only of
            // spaces are not rejected here.
            if(string.IsNullOrEmpty(bundle.Name))
                throw new RenreNorException(I18nUtils.GetString("Errors", "NameRequired"));
            // Names longer than 255 characters are rejected, e.g. a 256-character name fails and a
            // 255-character one passes.
            if(bundle.Name.Length > 255)
                throw new RenreNorException(I18nUtils.GetString("Errors", "NameTooLongFmt",
                        "255"));

            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // Bundle names only need to be unique within one application; the same name
                    // may exist under another application ID.
                    command.CommandText = string.Format("SELECT COUNT(name) FROM {0}bundles WHERE name = @name AND application = @appId",
                            db.TablePrefix);
                    command.AddParameterWithValue("@name", bundle.Name);
                    command.AddParameterWithValue("@appId", bundle.ApplicationID);
                    // Convert.ToInt32 accepts whatever numeric type the provider returns for
                    // COUNT.
                    int entries = Convert.ToInt32(command.ExecuteScalar());
                    if(entries > 0)
                        throw new RenreNorException(I18nUtils.GetString("Errors",
                                "BundleAlreadyExists"));

                    // The INSERT reuses the @name and @appId parameters added for the duplicate
                    // check; only @id is added afterwards.
                    command.CommandText = string.Format("INSERT INTO {0}bundles (id, name, application) VALUES (@id, @name, @appId)",
                            db.TablePrefix);

                    // A bundle without an ID gets a generated one, and the caller's object keeps
                    // it.
                    if(string.IsNullOrEmpty(bundle.BundleID)) {
                        bundle.BundleID = Utils.GenID(true);
                    }

                    command.AddParameterWithValue("@id", bundle.BundleID);
                    command.ExecuteNonQuery();

                }
            } catch {
                throw;
            } finally {
                try { db.CloseConnection(); }
                catch { }
            }

            // Returns the ID that was written, generated or supplied.
            return bundle.BundleID;
        }

        /// <summary>
        /// Rename a bundle.
        /// </summary>
        /// <param name="bundle"></param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update, true)]
        public static int EditBundle(RBBundle bundle) {

            // Applies the same name rules as AddBundle: not null or empty, at most 255 characters.
            if(string.IsNullOrEmpty(bundle.Name))
                throw new RenreNorException(I18nUtils.GetString("Errors", "NameRequired"));
            if(bundle.Name.Length > 255)
                throw new RenreNorException(I18nUtils.GetString("Errors", "NameTooLongFmt",
                        "255"));

            Database db = null;
            int rowsChanged = 0;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // Excluding the bundle's own ID lets a rename keep the current name while
                    // still rejecting a name another bundle of that application uses.
                    command.CommandText = string.Format("SELECT COUNT(name) FROM {0}bundles WHERE name = @name AND application = @appId AND id != @bundleId",
                            db.TablePrefix);
                    command.AddParameterWithValue("@name", bundle.Name);
                    command.AddParameterWithValue("@appId", bundle.ApplicationID);
                    command.AddParameterWithValue("@bundleId", bundle.BundleID);
                    int entries = Convert.ToInt32(command.ExecuteScalar());
                    if(entries > 0)
                        throw new RenreNorException(I18nUtils.GetString("Errors",
                                "BundleAlreadyExists"));

                    // The UPDATE filters by bundle ID alone; @name and @bundleId come from the
                    // check above.
                    command.CommandText = string.Format("UPDATE {0}bundles SET name = @name WHERE id = @bundleId",
                            db.TablePrefix);
                    // Returns the number of rows changed: 0 when no bundle has that ID, normally 1
                    // otherwise.
                    rowsChanged = command.ExecuteNonQuery();
                }
            } catch(Exception ex) {
                // Database errors whose message contains "constraint" or "duplicate", in any
                // letter case, are reported as the localized BundleAlreadyExists error; other
                // exceptions are rethrown as they are.
                String err = ex.Message.ToLowerInvariant();
                if(err.Contains("constraint") || err.Contains("duplicate")) {
                    throw new RenreNorException(I18nUtils.GetString("Errors",
                            "BundleAlreadyExists"));
                }

                throw;
            } finally {
                try { db.CloseConnection(); }
                catch { }
            }

            return rowsChanged;
        }

        /// <summary>
        /// Delete a bundle from the database
        /// </summary>
        /// <param name="bundle"></param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete, true)]
        public static int DeleteBundle(RBBundle bundle) {
            // Deletes a bundle row and then every element in that bundle, without a transaction;
            // resources used by those elements are kept.
            Database db = null;
            int returnValue = 0;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("DELETE FROM {0}bundles WHERE id = @bundleId",
                            db.TablePrefix);
                    command.AddParameterWithValue("@bundleId", bundle.BundleID);
                    // The return value counts only bundle rows removed, not the elements deleted
                    // afterwards.
                    returnValue = command.ExecuteNonQuery();

                    // Runs even when no bundle row matched, so elements with that bundle ID are
                    // removed either way.
                    command.CommandText = string.Format("DELETE FROM {0}elements WHERE bundle = @bundleId",
                            db.TablePrefix);
                    command.ExecuteNonQuery();
                }
            } catch {
                throw;
            } finally {
                try { db.CloseConnection(); }
                catch { }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets a list of all bundles for the specified application
        /// </summary>
        /// <param name="applicationId">the application's ID for which to retrieve bundles</param>
        /// <returns>a list of all bundles for the specified application</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, true)]
        public static IList<RBBundle> GetBundles(string applicationId) {
            // Returns every bundle of one application, in the order the database returns them,
            // each built by the RBBundle reader constructor.
            Database db = null;

            List<RBBundle> bundles = new List<RBBundle>();

            try {
                db = new Database();
                db.OpenConnection();
                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("SELECT * FROM {0}bundles WHERE application = @app",
                            db.TablePrefix);
                    command.AddParameterWithValue("@app", applicationId);

                    // The reader is not closed explicitly; closing the connection in the finally
                    // block ends it.
                    DbDataReader reader = command.ExecuteReader();

                    while(reader.Read()) {
                        bundles.Add(
                                new RBBundle(reader));
                    }
                }
            } catch {
                throw;
            } finally {
                try { db.CloseConnection(); }
                catch { }
            }

            return bundles;
        }

        /// <summary>
        /// Counts elements whose bundle is in the given list, using the IN clause
        /// Database.GenerateInClause builds.
        /// </summary>
        public static int GetBundleElementCount(string[] bundleIds) {
            Database db = null;
            int elementCount = 0;
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // The format string's only placeholder is the table prefix; the IN clause is
                    // appended directly after "WHERE".
                    command.CommandText = string.Format("SELECT COUNT(id) FROM {0}elements WHERE"
                                                        +
                                                        db.GenerateInClause("bundle", bundleIds,
                                                                false), db.TablePrefix);
                    // The scalar count is parsed through its string form.
                    elementCount = int.Parse(command.ExecuteScalar().ToString());
                }
            } catch(Exception ex) {
                // Any failure, including SQL errors unrelated to connecting, is reported as
                // RenreNorException 452 with the "Could not connect to database" text.
                throw new RenreNorException(452,
                        "Error #452: Could not connect to database - " + ex.Message);
            } finally {
                try { db.CloseConnection(); }
                catch { }
            }
            return elementCount;

        }
        #endregion

        #region Elements
        /// <summary>
        /// Retrieves the translation of the specified element in all languages in use
        /// </summary>
        /// <param name="resourceId">the resource ID of the element to retrieve</param>
        /// <returns>The corresponding translations</returns>
        public static RBResource GetResource(int resourceId) {
            // Loads the resource in every language that appears anywhere in the resources table,
            // not just the languages the resource has.
            var languages = RenreNorDAL.GetUniqueLanguages();
            // The culture names from GetUniqueLanguages are passed on as the language list.
            return RenreNorDAL.GetResource(resourceId, languages.Select(lang => lang.Key).ToArray());
        }

        /// <summary>
        /// Retrieves the translation of the specified element in the specified languages
        /// </summary>
        /// <param name="resourceId">the resource ID of the element to retrieve</param>
        /// <param name="languages">the languages for which to retrieve translations</param>
        /// <returns>The corresponding translations</returns>
        public static RBResource GetResource(int resourceId,
                IEnumerable<string> languages) {

            // Fills an RBResource with one RBTranslation per returned column, then adds translator
            // comments per column and the resource-level comment.
            Database db = null;

            // Starts with an empty comment and no translations, so an unknown ID returns this
            // empty resource instead of throwing.
            RBResource resource = new RBResource(resourceId, string.Empty);

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // select the translation data
                    string selectTranslations = db.GetCrosstabLanguageSql(languages);

                    // The column list comes from Database.GetCrosstabLanguageSql; this method
                    // names each translation after the returned column name.
                    command.CommandText = string.Format("SELECT {0} FROM {1}resources WHERE resourceid = @tID",
                            selectTranslations, db.TablePrefix);
                    command.AddParameterWithValue("@tID", resourceId);

                    DbDataReader reader = command.ExecuteReader();

                    // Only the first row is read; if the ID has no rows, Translations stays empty.
                    if(reader.Read()) {
                        for(int i = 0; i < reader.FieldCount; i++) {
                            String columnName = reader.GetName(i);
                            // Translations are keyed by column name, so the crosstab SQL must name
                            // each column after its language; a repeated column name makes Add
                            // throw.
                            resource.Translations.Add(columnName,
                                    new RBTranslation(columnName, (reader[i] ?? string.Empty).ToString(), ""));
                        }
                    }
                    reader.Close();

                    // now select the comments into dictionary.
                    command.CommandText = command.CommandText.Replace("translation", "translatorcomment");
                    // The query was rewritten by text replacement of every "translation" with
                    // "translatorcomment", so the comment pass keeps the column layout of the
                    // first query.
                    reader = command.ExecuteReader();
                    if(reader.Read()) {
                        for(int i = 0; i < reader.FieldCount; i++) {
                            // Each comment is stored on the translation with the same column name;
                            // a column missing from the first result throws KeyNotFoundException.
                            resource.Translations[reader.GetName(i)].Comment =
                                    (reader[i] ??
                                            string.Empty)
                                            .ToString();
                        }
                    }
                    reader.Close();

                    // The resource-level comment lives in its own table; @tID is still attached
                    // from the first query.
                    command.CommandText = "SELECT comment FROM " + db.TablePrefix
                                          + "resourcecomments WHERE resourceid = @tID";
                    // No comment row gives null from ExecuteScalar, which becomes an empty
                    // comment.
                    resource.Comment = (command.ExecuteScalar() ?? string.Empty).ToString();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return resource;
        }

        /// <summary>
        /// Get resource data table.
        /// </summary>
        /// <param name="applicationId">ID of application containing the resources to find</param>
        /// <param name="bundleIds">IDs of the bundles in which to search for resources</param>
        /// <param name="languageCodes">languages to include in the returned table</param>
        /// <returns>returns a with all requested resources</returns>
        public static DataTable GetResources(string applicationId, IEnumerable<string> bundleIds,
                IEnumerable<string> languageCodes) {
            // Returns a DataTable with one row per element of the application in the given
            // bundles, joined to its resource, bundle name and comments, plus one column per
            // requested language.
            Database db = null;
            DataTable resourceTable = new DataTable();

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    StringBuilder resourceTableSqlBuilder = new StringBuilder();
                    String fromClause, sqlColumns;

                    // Each bundle gets its own numbered parameter, so bundle IDs are never placed
                    // into the SQL text.
                    int bundleIndex = 0;
                    foreach(string bundleId in bundleIds) {
                        string parameterName = "@bundle" + bundleIndex++;
                        resourceTableSqlBuilder.Append(parameterName).Append(", ");
                        command.AddParameterWithValue(parameterName, bundleId);
                    }
                    // Removes only the comma of the final ", ", e.g. "@bundle0, @bundle1, "
                    // becomes "@bundle0, @bundle1 ". With no bundle IDs the builder is empty and
                    // Remove throws ArgumentOutOfRangeException, so at least one bundle is
                    // required.
                    resourceTableSqlBuilder.Remove(resourceTableSqlBuilder.Length - 2, 1);

                    string bundleIdsString = resourceTableSqlBuilder.ToString();
                    // The builder is emptied and reused to assemble the full SELECT below.
                    resourceTableSqlBuilder.Remove(0, resourceTableSqlBuilder.Length);

                    // acquire a base resource table
                    switch(db.InstanceType) {
                        // MySQL accepts grouping by e.id alone, which collapses the join's
                        // repeated rows per element.
                        case DatabaseType.MySQL:
                            fromClause = string.Format(@" FROM {0}elements AS e
                            INNER JOIN {0}resources AS r ON r.resourceid = e.resourceid 
                            LEFT JOIN {0}bundles AS b ON b.id = e.bundle
                            LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid 
                            WHERE applicationid = @pID AND bundle IN ({1}) 
                            GROUP BY e.id 
                            ORDER BY bundle, elementname ", db.TablePrefix, bundleIdsString);

                            break;

                        // SQL Server needs every non-aggregated column in GROUP BY, so all
                        // selected element, comment and bundle columns are listed.
                        case DatabaseType.SQLServer:
                            fromClause = string.Format(@" FROM {0}elements AS e
                            INNER JOIN {0}resources AS r ON r.resourceid = e.resourceid
                            LEFT JOIN {0}bundles AS b ON b.id = e.bundle
                            LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid
                            WHERE applicationid = @pID  AND bundle IN ({1}) 
                            GROUP BY e.id,e.resourceid,applicationid,bundle,elementname,e.comment,c.comment,b.name
                            ORDER BY bundle, elementname", db.TablePrefix, bundleIdsString);

                            break;

                        case DatabaseType.SQLite:
                            fromClause = string.Format(@" FROM {0}elements AS e
                            INNER JOIN {0}resources AS r ON r.resourceid = e.resourceid
                            LEFT JOIN {0}bundles AS b ON b.id = e.bundle
                            LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid
                            WHERE applicationid = @pID  AND bundle IN ({1}) 
                            GROUP BY e.id,e.resourceid,applicationid,bundle,elementname,e.comment,c.comment,b.name
                            ORDER BY bundle, elementname", db.TablePrefix, bundleIdsString);
                            break;
                        // Other database types get no FROM clause at all, leaving only the column
                        // list in the statement.
                        default:
                            fromClause = "";
                            break;
                    }

                    // get language columns
                    sqlColumns = db.GetCrosstabLanguageSql(languageCodes);
                    // The language columns go in first; the fixed column list is inserted in front
                    // of them next.
                    resourceTableSqlBuilder.Append(sqlColumns);

                    // The prefix ends with a comma and is followed directly by the language
                    // columns, then the FROM clause.
                    resourceTableSqlBuilder.Insert(0,
                            "SELECT e.id, applicationid, bundle, elementname, e.resourceid, e.comment AS elementcomment, c.comment as resourcecomment, b.name AS bundlename,");
                    resourceTableSqlBuilder.Append(fromClause);

                    command.CommandText = resourceTableSqlBuilder.ToString();
                    // @pID can be added after the text is set, since parameters are only bound
                    // when the adapter runs the command.
                    command.AddParameterWithValue("@pID", applicationId);

                    // The adapter runs the query and loads all rows into the table before the
                    // connection is closed.
                    DataAdapter sqlDataAdapter = new DataAdapter(command);
                    sqlDataAdapter.Fill(resourceTable);
                }

            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
            return resourceTable;
        }

        /// <summary>
        /// Returns every stored translation of one resource keyed by language code, sorted by that
        /// code.
        /// </summary>
        public static IDictionary<string, string> GetTranslationsByResourceID(int resourceId) {
            // SortedList orders entries by key with the default string comparer and throws on a
            // repeated language code.
            SortedList<string, string> translations = new SortedList<string, string>();

            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("SELECT language, translation FROM {0}resources WHERE resourceid = @tID",
                            db.TablePrefix);
                    command.AddParameterWithValue("@tID", resourceId);

                    DbDataReader reader = command.ExecuteReader();


                    while(reader.Read()) {
                        // Only language and translation are read, by column position.
                        translations.Add(reader[0].ToString(), reader[1].ToString());
                    }
                }


            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
            return translations;
        }

        /// <summary>
        /// Calls the full overload with no SQL trimming, which only cuts each text after
        /// numCharacters characters.
        /// </summary>
        public static SortedDictionary<int, string> GetResourcesTrimmed(string language,
                int numCharacters) {
            return GetResourcesTrimmed(language, numCharacters, null);
        }

        /// <summary>
        /// Builds the option list for picking a resource: resource ID mapped to display text in one
        /// language, with an extra -1 entry for a new resource.
        /// </summary>
        public static SortedDictionary<int, string> GetResourcesTrimmed(string language,
                int numCharacters, bool? trimUsingSql) {
            SortedDictionary<int, string> results = new SortedDictionary<int, string>();

            Database db = null;
            String sql = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // Only an explicit true selects the SQL that adds the ID and an ellipsis; null
                    // and false both take the plain substring branch.
                    if(trimUsingSql != null && trimUsingSql.Value) {
                        // Leaves room for "...": numCharacters 20 gives 17 characters plus "...",
                        // and any numCharacters of 3 or less gives 1.
                        int smallerLength = numCharacters - 3 > 0 ? numCharacters - 3 : 1;

                        switch(db.InstanceType) {
                            case DatabaseType.MySQL:
                                // Texts shorter than numCharacters are shown whole as "id - text";
                                // longer ones become "id - " plus the first smallerLength
                                // characters and "...".
                                sql = string.Format(@"SELECT DISTINCT resourceid, 
                                            CAST(IF(CHAR_LENGTH(translation) < {0}, 
                                                CONCAT(resourceid, ' - ',translation), 
                                                CONCAT(resourceid, ' - ',SUBSTRING(translation,1,{1}),'...')
                                                ) AS CHAR) 
                                            AS display FROM {2}resources WHERE language = @defaultLang ORDER BY resourceid ASC",
                                        numCharacters, smallerLength, db.TablePrefix);
                                break;

                            case DatabaseType.SQLServer:
                                // Same rule as MySQL; the ID is cast to VARCHAR so it can be
                                // joined to the text with +.
                                sql = string.Format(@"SELECT DISTINCT resourceid, display = CAST(resourceid AS VARCHAR)+' - '+
                                            CASE
                                             WHEN LEN(translation) < {0} THEN translation
                                             ELSE SUBSTRING(translation,1,{1})+'...'
                                            END
                                            FROM {2}resources WHERE language = @defaultLang ORDER BY resourceid ASC",
                                        numCharacters, smallerLength, db.TablePrefix);
                                break;

                            case DatabaseType.SQLite:
                                // The SQLite variant passes both lengths as parameters instead of
                                // formatting them into the SQL; the result is the same.
                                sql = string.Format(@"SELECT DISTINCT resourceid, 
                                            CASE
                                             WHEN LENGTH(translation) < @numCharacters THEN resourceid || ' - ' || translation
                                             ELSE resourceid || ' - ' || SUBSTR(translation,1,@smallerLength) || '...'
                                            END
                                            AS display FROM {0}resources WHERE language = @defaultLang ORDER BY resourceid ASC",
                                        db.TablePrefix);
                                command.AddParameterWithValue("@numCharacters", numCharacters);
                                command.AddParameterWithValue("@smallerLength", smallerLength);
                                break;
                        }
                    } else {
                        // Without trimming, display holds just the first numCharacters characters,
                        // with no ID prefix and no ellipsis.
                        switch(db.InstanceType) {
                            case DatabaseType.MySQL:
                                sql = string.Format("SELECT DISTINCT resourceid, SUBSTR(translation,1,{0}) AS display FROM {1}resources WHERE language = @defaultLang ORDER BY resourceid ASC",
                                        numCharacters, db.TablePrefix);
                                break;

                            case DatabaseType.SQLServer:
                                sql = string.Format("SELECT DISTINCT resourceid, SUBSTRING(translation,1,{0}) AS display FROM {1}resources WHERE language = @defaultLang ORDER BY resourceid ASC",
                                        numCharacters, db.TablePrefix);
                                break;

                            case DatabaseType.SQLite:
                                sql = string.Format("SELECT DISTINCT resourceid, SUBSTR(translation,1,{0}) AS display FROM {1}resources WHERE language = @defaultLang ORDER BY resourceid ASC",
                                        numCharacters, db.TablePrefix);
                                break;
                        }
                    }

                    // An InstanceType not listed in the switch leaves sql null.
                    command.AddParameterWithValue("@defaultLang", language);
                    command.CommandText = sql;

                    DbDataReader reader = command.ExecuteReader();

                    // Always add a new resource option
                    results.Add(-1, I18nUtils.GetString("UIStrings", "NewResource"));

                    // The -1 entry is added first and sorts ahead of the real IDs, so a picker
                    // lists it first.
                    while(reader.Read()) {
                        // A resource with more than one row for the same language and ID would
                        // make Add throw on the repeated key.
                        results.Add(int.Parse(reader["resourceid"].ToString()),
                                reader["display"].ToString());
                    }
                    reader.Close();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns translator comments of one resource for the given languages, keyed by language
        /// code.
        /// </summary>
        public static Dictionary<string, string> GetTranslatorComments(int resourceId,
                IEnumerable<string> languages) {
            Database db = null;
            Dictionary<string, string> toReturn = new Dictionary<string, string>();
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    List<string> languageParameters = new List<string>();
                    // Each language becomes @lang0, @lang1 and so on, and the names are joined
                    // into the IN list.
                    foreach(string language in languages) {
                        string parameterName = "@lang" + languageParameters.Count;
                        languageParameters.Add(parameterName);
                        command.AddParameterWithValue(parameterName, language);
                    }

                    // The resource ID is an int formatted straight into the SQL; only the
                    // languages are parameters.
                    command.CommandText = string.Format("SELECT language, translatorcomment FROM {0}resources WHERE resourceid = {1} AND language IN ({2})",
                            db.TablePrefix, resourceId, string.Join(", ", languageParameters.ToArray()));

                    DbDataReader reader = command.ExecuteReader();
                    while(reader.Read()) {
                        // The indexer keeps the last row per language instead of throwing on
                        // repeats, and a NULL comment becomes "".
                        toReturn[reader["language"].ToString()] = (reader["translatorcomment"] ?? string.Empty)
                                .ToString();
                    }
                    reader.Close();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Lists translations in one language that are shared by more than one resource, with how
        /// many resources share each one.
        /// </summary>
        public static DataTable GetDuplicateResourceCount(string languageCode) {
            DataTable tempResults = new DataTable();


            #region get results
            Database db = null;
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    switch(db.InstanceType) {
                        case DatabaseType.MySQL:
                        case DatabaseType.SQLite:
                            // MySQL and SQLite group by translation alone and return whichever
                            // resourceid the database picks for each group.
                            command.CommandText = string.Format("SELECT r.resourceid, r.translation, COUNT(*) AS number FROM {0}resources AS r WHERE language = @lang GROUP BY translation HAVING COUNT(*) > 1 ORDER BY translation",
                                    db.TablePrefix);
                            break;

                        case DatabaseType.SQLServer:
                            // SQL Server numbers the rows of each translation by descending
                            // resourceid and keeps the first, so the highest ID is returned; the
                            // column order here differs from the other branch, so read columns by
                            // name.
                            command.CommandText = String.Format(@"SELECT translation,resourceid,number FROM
                                                (SELECT ROW_NUMBER() OVER (PARTITION BY translation ORDER BY resourceid DESC) 
                                                AS Seq,translation,resourceid,
                                                COUNT(resourceid) OVER (PARTITION BY translation) AS number
                                                FROM {0}resources
                                                WHERE language = @lang
                                                )t WHERE Seq=1 AND number > 1",
                                    db.TablePrefix);
                            break;
                    }

                    // Other database types leave CommandText empty.
                    command.AddParameterWithValue("@lang", languageCode);

                    // The adapter fills the table with whatever columns the chosen query returns.
                    DataAdapter adapter = new DataAdapter(command);
                    adapter.Fill(tempResults);
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
            #endregion

            return tempResults;
        }

        /// <summary>
        /// For every resource whose translation in resourceLanguage equals resourceTranslation,
        /// returns its ID, comment, element count and one column per language.
        /// </summary>
        public static DataTable GetDuplicateResources(string[] languages, string resourceLanguage,
                string resourceTranslation) {
            Database db = null;
            DataTable tempResults = new DataTable();

            #region get results
            try {
                if(db == null || !db.Connected) {
                    db = new Database();
                    db.OpenConnection();
                }

                using(Command command = db.CreateCommand()) {
                    // A null languages array means every non-blank language code found in the
                    // resources table.
                    if(languages == null) {
                        command.CommandText = string.Format("SELECT DISTINCT language FROM {0}resources",
                                db.TablePrefix);
                        DbDataReader langReader = command.ExecuteReader();
                        List<string> langs = new List<string>();
                        while(langReader.Read()) {
                            String lang = (langReader[0] ?? String.Empty).ToString();
                            if(lang.Length > 0) {
                                langs.Add(lang);
                            }
                        }
                        langReader.Close();

                        languages = langs.ToArray();
                    }

                    // The language columns are built from the final language list.
                    string sqlLanguages = db.GetCrosstabLanguageSql(languages);

                    String sql = null;

                    switch(db.InstanceType) {
                        case DatabaseType.MySQL:
                            // The join repeats each element once per language row, so the count is
                            // divided by the resource's language rows: 3 languages and 2 elements
                            // give 6 rows, and 6 / 3 = 2 elements.
                            sql = String.Format(@"SELECT r.resourceid AS tid, c.comment AS resourcecomment, CAST(COUNT(e.resourceid) / (SELECT COUNT(resourceid) FROM {0}resources WHERE resourceid = tid)  AS SIGNED) AS numelements, {1}
                                           FROM {0}resources AS r LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid
                                           LEFT JOIN {0}elements AS e ON r.resourceid = e.resourceid
                                           WHERE r.resourceid IN (SELECT DISTINCT resourceid FROM {0}resources WHERE language = @lang AND translation = @translation)
                                           GROUP BY r.resourceid",
                                    db.TablePrefix, sqlLanguages);
                            break;

                        case DatabaseType.SQLServer:
                        case DatabaseType.SQLite:
                            // NULLIF and COALESCE turn a zero divisor into 1: for a resource with
                            // no elements, e.resourceid is NULL, the subquery counts 0, and the
                            // result is 0 / 1 = 0.
                            sql = String.Format(@"SELECT r.resourceid AS tid, c.comment AS resourcecomment, COUNT(e.resourceid) / COALESCE(NULLIF((SELECT COUNT(r.resourceid) FROM {0}resources AS r WHERE r.resourceid = e.resourceid), 0), 1) AS numelements, {1}
                                          FROM {0}resources AS r LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid
                                          LEFT JOIN {0}elements AS e ON r.resourceid = e.resourceid
                                          WHERE r.resourceid IN (SELECT DISTINCT resourceid FROM {0}resources WHERE language = @lang AND translation = @translation)
                                          GROUP BY r.resourceid,
                                          c.comment,
                                          e.resourceid",
                                    db.TablePrefix, sqlLanguages);
                            break;
                    }

                    command.CommandText = sql;

                    // Only exact matches of the translation qualify; the inner SELECT uses =
                    // rather than LIKE.
                    command.AddParameterWithValue("@lang", resourceLanguage);
                    command.AddParameterWithValue("@translation", resourceTranslation);

                    DataAdapter adapter = new DataAdapter(command);
                    adapter.Fill(tempResults);
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
            #endregion

            return tempResults;
        }

        /// <summary>
        /// Lists resources with a translation in the given language that no element references,
        /// with how many languages each has.
        /// </summary>
        public static DataTable GetUnusedResources(string language) {
            Database db = null;
            DataTable tempResults = new DataTable();


            #region get results
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // The LEFT JOIN keeps resources without elements, and HAVING
                    // COUNT(e.resourceid) = 0 keeps only those, because COUNT ignores the NULLs
                    // from unmatched rows.
                    command.CommandText = String.Format(@"SELECT t.resourceid, t.translation, (SELECT COUNT(r.language) FROM {0}resources AS r WHERE r.resourceid = t.resourceid) AS number
                                   FROM {0}resources AS t LEFT JOIN {0}elements AS e ON t.resourceid = e.resourceid WHERE language = @lang
                                   GROUP BY t.resourceid, t.translation HAVING COUNT(e.resourceid) = 0",
                            db.TablePrefix);
                    command.AddParameterWithValue("@lang", language);

                    DataAdapter adapter = new DataAdapter(command);
                    adapter.Fill(tempResults);
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
            #endregion
            return tempResults;
        }
        #endregion

        /// <summary>
        /// Finds a resource translation using the specific settings
        /// </summary>
        /// <param name="languageCode">specify which language to search</param>
        /// <param name="searchText">Only return resources which are identical to this search text. It does not do a wildcard search or anything like that
        /// to allow this method to be useful for finding duplicates.  Note that text is not trimmed, so returning all resources will require at least
        /// one character of text.</param>
        /// <param name="applicationId">specify which application to search, if applicable</param>
        /// <returns>a <see cref=" System.Data.DataTable"/> with the results</returns>
        public static DataTable FindResources(string languageCode, string searchText,
                string applicationId) {

            // Returns resource ID, translation, comment and language count for resources whose
            // translation in the given language matches searchText, optionally limited to one
            // application.
            DataTable results = new DataTable();


            Database db = null;
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    StringBuilder sqlBuilder;

                    // The application search joins elements, so a resource used by three elements
                    // of that application appears in three rows.
                    if(applicationId != null && applicationId.Length > 0) { // search in particular application
                        sqlBuilder =
                                new StringBuilder("SELECT r.resourceid, r.translation, c.comment, (SELECT COUNT(language) FROM {0}resources WHERE resourceid = r.resourceid) AS numlanguages ")
                                        .Append(
                                                "FROM {0}elements AS e INNER JOIN {0}resources AS r ON r.resourceid = e.resourceid LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid ")
                                        .Append(
                                                "WHERE language = @language AND translation LIKE @translation AND applicationid = @application ORDER BY translation");
                        command.AddParameterWithValue("@application", applicationId);
                    } else {
                        // Without an application ID every resource in the language is searched,
                        // one row per resource.
                        sqlBuilder =
                                new StringBuilder("SELECT r.resourceid, r.translation, c.comment, (SELECT COUNT(language) FROM {0}resources WHERE resourceid = r.resourceid) AS numlanguages ")
                                        .Append(
                                                "FROM {0}resources AS r LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid ")
                                        .Append(
                                                "WHERE language = @language AND translation LIKE @translation ORDER BY translation");

                    }

                    // Both SQL texts use {0} only for the table prefix; the braces are filled here
                    // once the branch is chosen.
                    command.CommandText = String.Format(sqlBuilder.ToString(), db.TablePrefix);
                    command.AddParameterWithValue("@language", languageCode);
                    // searchText is passed to LIKE as given, so it only acts as a pattern if it
                    // contains % or _ itself.
                    command.AddParameterWithValue("@translation", searchText);

                    DataAdapter adapter = new DataAdapter(command);
                    adapter.Fill(results);
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return results;
        }

        /// <summary>
        /// Gets a paged result set of resources
        /// </summary>
        /// <param name="languageCode">Language in which to search</param>
        /// <param name="searchText">Text by which to search.  This will perform a wildcard search o the text</param>
        /// <param name="offset">the 0-indexed offset defining the number of records to skip before retrieving the results</param>
        /// <param name="limit">the number of records per page</param>
        /// <returns></returns>
        public static Hashtable FindResourcesPaged(string languageCode, string searchText, int offset,
                int limit) {
            // Returns one page of resources whose translation contains searchText, plus the total
            // match count, packed in a Hashtable.
            List<ResourceSearchResult> results = new List<ResourceSearchResult>();


            Database db = null;
            int found = 0;
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    switch(db.InstanceType) {
                        case DatabaseType.MySQL:
                        // Limit and offset are ints formatted into the SQL; offset 40 with limit
                        // 20 skips 40 rows and returns rows 41 to 60.
                        case DatabaseType.SQLite:
                            command.CommandText = String.Format("SELECT r.resourceid, translation, comment FROM {0}resources AS r LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid "
                                                                +
                                                                " WHERE language = @language AND translation LIKE @translation ORDER BY translation LIMIT {1} OFFSET {2}",
                                    db.TablePrefix, limit, offset);
                            break;

                        case DatabaseType.SQLServer:
                            // SQL Server pages by page number: offset 40, limit 20 gives page 3,
                            // rows 41 to 60. An offset that is not a multiple of limit is rounded
                            // down to its page start, and a limit of 0 throws
                            // DivideByZeroException.
                            int pageNum = (offset / limit) + 1;

                            command.CommandText = string.Format(@";WITH results AS (
                                    SELECT r.resourceid, translation, comment, rowNo = ROW_NUMBER() OVER( ORDER BY translation ASC) 
                                    FROM {0}resources AS r LEFT JOIN {0}resourcecomments AS c ON r.resourceid = c.resourceid 
                                    WHERE language = @language AND translation LIKE @translation
                                ) SELECT * FROM results
                                WHERE rowNo BETWEEN ({1}-1) * {2}+1 AND {1} * {2}",
                                    db.TablePrefix, pageNum, limit);
                            break;
                    }

                    command.AddParameterWithValue("@language", languageCode);
                    // The search is a contains match, e.g. "save" becomes "%save%"; any % or _
                    // inside searchText also acts as a wildcard.
                    command.AddParameterWithValue("@translation", '%' + searchText + '%');
                    DbDataReader reader = command.ExecuteReader();
                    while(reader.Read()) {
                        // Columns are read by position: resource ID, translation, comment. A NULL
                        // comment becomes "".
                        results.Add(new ResourceSearchResult(reader[0].ToString(), reader[1].ToString(),
                                reader[2].ToString()));
                    }
                    reader.Close();

                    // The total ignores paging so callers can compute the page count; it reuses
                    // @language and @translation from the page query.
                    command.CommandText = "SELECT COUNT(resourceid) FROM " + db.TablePrefix
                                          + "resources WHERE language = @language AND translation LIKE @translation";

                    found = int.Parse(command.ExecuteScalar().ToString());
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            // The keys resources, found, perpage, offset and language are what callers must read
            // back from this result.
            return new Hashtable() {
                {"resources", results},
                {"found", found},
                {"perpage", limit},
                {"offset", offset},
                {"language", languageCode}
            };
        }

        /// <summary>
        /// Save a resource to the database
        /// </summary>
        /// <param name="resource">the RBResource to save to the database; <see cref="RBResource.ID"/> will be updated.
        /// Make sure to retrieve this after the method execution to reflect the new ID if a new resource is inserted.</param>
        /// <returns>the ID of the stored resource</returns>
        public static int SaveResource(RBResource resource) {
            // Writes each translation of the resource as an upsert, deletes languages whose
            // translation is empty, and stores the resource comment, all in one transaction.
            List<string> errorLog = new List<string>();
            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(DbTransaction trans = db.BeginTransaction()) {
                    using(Command command = db.CreateCommand(trans)) {
                        // An ID of -1 marks a new resource, which gets the next number after the
                        // highest resourceid.
                        if(resource.ID == -1) {
                            command.CommandText = "SELECT MAX(resourceid) FROM " + db.TablePrefix
                                                  + "resources";
                            int desiredId = 0;
                            using(DbDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow)) {
                                if(reader.HasRows) {
                                    reader.Read();
                                    // With 41 as the current maximum the new ID is 42. On an empty
                                    // table MAX returns NULL, TryParse fails and leaves 0, and the
                                    // increment gives 1.
                                    Int32.TryParse(reader[0].ToString(), out desiredId);
                                    ++desiredId;
                                }
                                reader.Close();
                            }

                            // The new ID is written into the caller's object here, before any row
                            // is saved.
                            resource.ID = desiredId;
                        }

                        // save resource to database

                        command.Parameters.Clear();

                        // Parameters were cleared so the upsert starts from a known parameter set;
                        // an unlisted InstanceType leaves CommandText unchanged.
                        switch(db.InstanceType) {
                            case DatabaseType.MySQL:
                                // MySQL relies on a unique key over resource ID and language to
                                // turn the insert into an update.
                                command.CommandText = string.Format(@"INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment) ON DUPLICATE KEY UPDATE translation = @trans, translatorcomment = @comment",
                                        db.TablePrefix);
                                break;

                            case DatabaseType.SQLServer:
                                // SQL Server updates first and inserts only when no row was
                                // updated, giving the same result as the MySQL statement.
                                command.CommandText = String.Format(@"UPDATE {0}resources SET translation = @trans, translatorcomment = @comment WHERE resourceid = @tID AND language = @lang; IF @@ROWCOUNT = 0 INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment)",
                                        db.TablePrefix);
                                break;

                            case DatabaseType.SQLite:
                                // SQLite replaces the conflicting row as a whole with the new
                                // values.
                                command.CommandText = String.Format(@"INSERT OR REPLACE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment)",
                                        db.TablePrefix);
                                break;
                        }

                        // @lang, @trans and @comment start as placeholders; the loop sets them for
                        // each language.
                        command.AddParameterWithValue("@tID", (resource.ID));
                        command.AddParameterWithValue("@lang", string.Empty);
                        command.AddParameterWithValue("@trans", string.Empty);
                        command.AddParameterWithValue("@comment", string.Empty);

                        // A second command in the same transaction handles deletes, so both
                        // statements keep their own parameters.
                        using(Command removeCommand = db.CreateCommand(trans)) {
                            removeCommand.CommandText = string.Format(@"DELETE FROM {0}resources WHERE resourceid = @tID AND language = @lang",
                                    db.TablePrefix);
                            removeCommand.AddParameterWithValue("@tID", resource.ID);
                            removeCommand.AddParameterWithValue("@lang", string.Empty);

                            // Each language in the resource is handled on its own. An empty
                            // translation deletes that language's row instead of storing an empty
                            // string. A failed delete or upsert is added to errorLog and the loop
                            // moves on to the next language; errorLog is thrown before the commit.
                            foreach(KeyValuePair<string, RBTranslation> translation in resource.Translations) {
                                // handle deleting translations, if value of cells of translation field are empty
                                if(String.IsNullOrEmpty(translation.Value.Translation)) {
                                    // Deleting a language that has no row affects nothing and is
                                    // not an error.
                                    removeCommand.Parameters["@lang"].Value = translation.Key;
                                    try {
                                        removeCommand.ExecuteNonQuery();
                                    } catch(Exception ex) {
                                        errorLog.Add(String.Format("Error deleting {0} translation for resource #{1}: {2}",
                                                translation.Key, resource.ID, ex.Message));
                                    }
                                    continue;
                                }

                                command.Parameters["@trans"].Value = translation.Value.Translation;
                                command.Parameters["@lang"].Value = translation.Key;
                                // An empty comment is stored as NULL, not as an empty string.
                                if(string.IsNullOrEmpty(translation.Value.Comment))
                                    command.Parameters["@comment"].Value = DBNull.Value;
                                else
                                    command.Parameters["@comment"].Value = translation.Value.Comment;


                                try {
                                    command.ExecuteNonQuery();
                                } catch(Exception ex) {
                                    errorLog.Add(String.Format("Error updating translation for {0}: {1}",
                                            translation.Key, ex.Message));
                                }
                            }
                        }


                        // The resource comment is written only when non-empty; an empty comment
                        // leaves any stored comment in place.
                        if(!string.IsNullOrEmpty(resource.Comment)) {
                            command.Parameters.Clear();

                            switch(db.InstanceType) {
                                case DatabaseType.MySQL:
                                    command.CommandText = string.Format("INSERT INTO {0}resourcecomments (resourceid, comment) VALUES (@tID, @comment) ON DUPLICATE KEY UPDATE comment = @comment",
                                            db.TablePrefix);
                                    break;

                                case DatabaseType.SQLServer:
                                    command.CommandText = string.Format(@"UPDATE {0}resourcecomments SET comment = @comment WHERE resourceid = @tID; IF @@ROWCOUNT = 0 INSERT INTO {0}resourcecomments (resourceid, comment) VALUES (@tID, @comment)",
                                            db.TablePrefix);
                                    break;

                                case DatabaseType.SQLite:
                                    command.CommandText = String.Format(@"INSERT OR REPLACE INTO {0}resourcecomments (resourceid, comment) VALUES (@tID, @comment)",
                                            db.TablePrefix);
                                    break;
                            }

                            command.AddParameterWithValue("@tID", (resource.ID));
                            command.AddParameterWithValue("@comment", resource.Comment);
                            command.ExecuteNonQuery();
                        }
                    }

                    // Any logged failure throws before the commit, so none of the translations or
                    // the comment are kept; the new ID assigned above stays on the caller's
                    // object.
                    if(errorLog.Count > 0) throw new MultipleException(errorLog);
                    trans.Commit();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            // Returns the ID that was used, new or existing.
            return resource.ID;
        }

        /// <summary>
        /// Deletes one resource by passing a one-element array to DeleteResources.
        /// </summary>
        public static void DeleteResource(int resourceId) {
            DeleteResources(new int[] {resourceId});
        }

        /// <summary>
        /// Delete a collection of resource IDs
        /// </summary>
        /// <param name="resourcesToDelete"></param>
        public static void DeleteResources(IEnumerable<int> resourcesToDelete) {

            // For each ID removes all its translation rows and its resource comment; elements
            // pointing to those IDs are left as they are.
            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("DELETE FROM {0}resources WHERE resourceid = @rID",
                            db.TablePrefix);

                    using(Command remComment =
                            db.CreateCommand()) {
                        remComment.CommandText =
                                string.Format("DELETE FROM {0}resourcecomments WHERE resourceid = @rID", db.TablePrefix);

                        // Both commands get an @rID placeholder that the loop overwrites with each
                        // int ID.
                        command.AddParameterWithValue("@rID", string.Empty);
                        remComment.AddParameterWithValue("@rID", string.Empty);

                        // No transaction is used, so if one delete fails, the IDs handled before
                        // it stay deleted and the later ones are untouched.
                        foreach(int resourceId in resourcesToDelete) {
                            command.Parameters["@rID"].Value = resourceId;
                            remComment.Parameters["@rID"].Value = resourceId;

                            command.ExecuteNonQuery();
                            remComment.ExecuteNonQuery();
                        }
                    }
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Merge a list of resource IDs, selecting translations from the preferred resource if there are conflicts
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <param name="preferredResource">The ID of the preferred resource if the translation exists in multiple resources.
        /// This parameter must be present in <paramref name="resourceIds"/>.</param>
        public static void MergeResources(List<int> resourceIds, int preferredResource) {
            // Combines the translations of several resources into preferredResource, then points
            // their elements at it; the other resource rows are left in place.
            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                StringBuilder errors = new StringBuilder();

                using(DbTransaction transaction = db.BeginTransaction()) {
                    // The command is created without a transaction and attached to it on the next
                    // line, before any SQL runs.
                    using(Command command = db.CreateCommand()) {
                        command.Transaction = transaction;

                        Dictionary<string, RBTranslation> translations =
                                new Dictionary<string, RBTranslation>();

                        // Reads every language row of every listed resource in one query through
                        // the IN clause from Database.GenerateInClause.
                        command.CommandText = string.Format("SELECT * FROM {0}resources WHERE{1}",
                                db.TablePrefix, db.GenerateInClause("resourceid",
                                        resourceIds.ConvertAll(i => i.ToString()), false));
                        DbDataReader reader = command.ExecuteReader();

                        // The first row read for a language wins unless a later row belongs to
                        // preferredResource: rows "fr" from 7 then "fr" from 3 with preferred 3
                        // keep resource 3's text, while rows from 7 and 9 keep whichever came
                        // first.
                        while(reader.Read()) {
                            string lang = reader["language"].ToString();
                            if(translations.ContainsKey(lang)) {
                                // precedence to the preferred translation's value
                                int resourceId = Convert.ToInt32(reader["resourceid"]);
                                if(resourceId == preferredResource) {
                                    translations[lang] = new RBTranslation(lang,
                                            reader["translation"].ToString(),
                                            reader["translatorcomment"].ToString());
                                }
                            } else {
                                translations.Add(lang,
                                        new RBTranslation(lang,
                                                reader["translation"].ToString(),
                                                reader["translatorcomment"].ToString()));
                            }
                        }
                        reader.Close();


                        // The merged set is written as upserts under preferredResource, one
                        // statement per language.
                        switch(db.InstanceType) {
                            case DatabaseType.MySQL:
                                // On an existing row the MySQL statement updates only translation
                                // and keeps the stored translatorcomment; SQL Server and SQLite
                                // also write the comment.
                                command.CommandText = string.Format(@"INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans,@translatorcomment) ON DUPLICATE KEY UPDATE translation = @trans",
                                        db.TablePrefix);
                                break;

                            case DatabaseType.SQLServer:
                                command.CommandText = String.Format(@"UPDATE {0}resources SET translation = @trans, translatorcomment = @translatorcomment WHERE resourceid = @tID AND language = @lang; IF @@ROWCOUNT = 0 INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @translatorcomment)",
                                        db.TablePrefix);

                                break;

                            case DatabaseType.SQLite:
                                command.CommandText = String.Format(@"INSERT OR REPLACE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans,@translatorcomment)",
                                        db.TablePrefix);
                                break;
                        }

                        // Every merged language row is written under the preferred ID; the other
                        // IDs' rows stay.
                        command.AddParameterWithValue("@tID", preferredResource);
                        command.AddParameterWithValue("@lang", string.Empty);
                        command.AddParameterWithValue("@trans", string.Empty);
                        command.AddParameterWithValue("@translatorcomment", string.Empty);
                        foreach(KeyValuePair<string, RBTranslation> translation in translations) {
                            command.Parameters["@lang"].Value = translation.Value.LanguageCode;
                            command.Parameters["@trans"].Value = translation.Value.Translation;
                            if(translation.Value.Comment == null)
                                command.Parameters["@translatorcomment"].Value =
                                        DBNull.Value;
                            else
                                command.Parameters["@translatorcomment"].Value =
                                        translation.Value.Comment;

                            try {
                                command.ExecuteNonQuery();
                            } catch(Exception ex) {
                                // A failed write is recorded and the loop continues with the
                                // remaining languages.
                                errors.AppendFormat("Failed to merge translation for {0} - '{1}': {2}\n",
                                        translation.Key,
                                        translation.Value, ex.Message);
                            }
                        }

                        // If any write failed, element reassignment is skipped completely.
                        if(errors.Length > 0) {
                            errors.Append("Errors encountered, skipping re-assigning elements\n");
                        } else {
                            // reassign elements
                            command.CommandText = "UPDATE " + db.TablePrefix
                                                        +
                                                        "elements SET resourceid = @tID WHERE resourceid = @oldTId";
                            command.Parameters["@tID"].Value = preferredResource;
                            // @tID keeps the preferred ID; @oldTId is set to each listed ID in
                            // turn, including the preferred one, whose update changes nothing.
                            command.AddParameterWithValue("@oldTId", string.Empty);
                            // Elements that point at every ID are repointed to preferredResource.
                            for(int i = 0; i < resourceIds.Count; i++) {
                                command.Parameters["@oldTId"].Value = resourceIds[i];
                                try {
                                    command.ExecuteNonQuery();
                                } catch(Exception ex) {
                                    errors.AppendFormat("Failed to re-assign elements from translation #{0} to #{1}: {2}\n",
                                            resourceIds[i],
                                            preferredResource, ex.Message);
                                }
                            }

                            if(errors.Length > 0) {
                                errors.Append("Errors encountered, skipping re-assigning elements\n");
                            }
                        }
                    }

                    // The commit runs even when errors were recorded, so the writes that succeeded
                    // are kept.
                    transaction.Commit();
                }

                // Errors are reported after the commit, so this exception means a partial merge
                // has already been saved.
                if(errors.Length > 0) {
                    throw new RenreNorException("Completed with errors:\n" + errors);
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Points every element using oldId at resourceID and returns how many elements changed.
        /// </summary>
        public static int ReassignElements(string oldId, int resourceID) {
            Database db = null;
            int result = 0;
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = String.Format(@"UPDATE {0}elements SET resourceid = @tID WHERE resourceid = @oldTId",
                            db.TablePrefix);
                    command.AddParameterWithValue("@tID", resourceID);
                    command.AddParameterWithValue("@oldTId", oldId);

                    // Runs without a transaction; the affected row count is the return value.
                    result = command.ExecuteNonQuery();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies every translation of sourceLanguage into destinationLanguage under the same
        /// resource IDs, logging each row through logHandler, inside one transaction.
        /// </summary>
        public static void CreateVariant(string sourceLanguage, string destinationLanguage,
                bool overwriteExisting,
                System.ComponentModel.BackgroundWorker worker,
                StatusMessage.StatusChangedEventHandler logHandler) {

            string sourceLanguageName;
            // GetCultureInfo throws for unknown codes; the raw code is then used as the name in
            // log messages.
            try {
                sourceLanguageName =
                        System.Globalization.CultureInfo.GetCultureInfo(sourceLanguage).EnglishName;
            } catch {
                sourceLanguageName = sourceLanguage;
            }

            string destLanguageName;
            try {
                destLanguageName =
                        System.Globalization.CultureInfo.GetCultureInfo(destinationLanguage).EnglishName;
            } catch {
                destLanguageName = destinationLanguage;
            }

            // Without a handler, messages go to the console so the copy still reports progress.
            if(logHandler == null)
                logHandler = delegate (StatusMessage message) { Console.WriteLine(message); };

            Database db = null;
            try {
                db = new Database();
                db.OpenConnection();

                using(DbTransaction transaction = db.BeginTransaction()) {
                    using(Command command = db.CreateCommand(transaction)) {
                        command.Transaction = transaction;

                        command.CommandText = string.Format("SELECT resourceid, translation FROM {0}resources WHERE language = @lang",
                                db.TablePrefix);
                        command.AddParameterWithValue("@lang", sourceLanguage);

                        // Keys and values stay as the raw objects the reader returned and are
                        // bound back to parameters unchanged.
                        Dictionary<object, object> translations =
                                new Dictionary<object, object>();

                        // read database
                        DbDataReader reader = command.ExecuteReader();
                        while(reader.Read()) {
                            translations.Add(reader[0], reader[1]);
                        }
                        reader.Close();

                        // @lang now holds the destination language for all writes below.
                        command.Parameters["@lang"].Value = destinationLanguage;
                        command.AddParameterWithValue("@tID", string.Empty);
                        command.AddParameterWithValue("@trans", string.Empty);
                        // translatorcomment is written as an empty string for every copied row.
                        command.AddParameterWithValue("@comment", string.Empty);

                        int translationsCopied = 0;

                        // Overwrite mode upserts, so existing destination translations are
                        // replaced and their translator comments are emptied.
                        if(overwriteExisting) {
                            switch(db.InstanceType) {
                                case DatabaseType.MySQL:
                                    command.CommandText = string.Format(@"INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment) ON DUPLICATE KEY UPDATE translation = @trans, translatorcomment = @comment",
                                            db.TablePrefix);
                                    break;

                                case DatabaseType.SQLServer:
                                    command.CommandText = String.Format(@"UPDATE {0}resources SET translation = @trans, translatorcomment = @comment WHERE resourceid = @tID AND language = @lang; IF @@ROWCOUNT = 0 INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment)",
                                            db.TablePrefix);
                                    break;

                                case DatabaseType.SQLite:
                                    command.CommandText = String.Format(@"INSERT OR REPLACE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment)",
                                            db.TablePrefix);
                                    break;
                            }

                            foreach(KeyValuePair<object, object> kvp in translations) {
                                command.Parameters["@tID"].Value = kvp.Key;
                                command.Parameters["@trans"].Value = kvp.Value;

                                try {
                                    command.ExecuteNonQuery();
                                    logHandler(
                                            new StatusMessage(
                                                    "Overwriting translation for resource #" + kvp.Key + "...",
                                                    StatusMessage.StatusMessageType.Info));
                                    // Counts rows written, whether they were inserts or
                                    // replacements.
                                    ++translationsCopied;
                                } catch(Exception ex) {
                                    logHandler(
                                            new StatusMessage(
                                                    "Error adding translation for resource #" + kvp.Key + ": " +
                                                    ex.Message,
                                                    StatusMessage.StatusMessageType.Error));
                                }

                                // Cancellation is checked after each row; throwing skips the
                                // commit, so nothing copied so far is kept.
                                if(worker != null && worker.CancellationPending)
                                    throw new Exception("Aborted");
                            }
                        } else {
                            // Without overwrite a plain INSERT is used, and any existing
                            // destination row makes it fail.
                            command.CommandText = string.Format("INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (@tID, @lang, @trans, @comment)",
                                    db.TablePrefix);

                            foreach(KeyValuePair<object, object> kvp in translations) {
                                command.Parameters["@tID"].Value = kvp.Key;
                                command.Parameters["@trans"].Value = kvp.Value;

                                try {
                                    command.ExecuteNonQuery();
                                    logHandler(
                                            new StatusMessage("Copied translation for resource #" + kvp.Key + "...",
                                                    StatusMessage.StatusMessageType.Info));
                                    ++translationsCopied;
                                } catch {
                                    logHandler(
                                            new StatusMessage("Translation for resource #" + kvp.Key +
                                                              " exists, skipping...",
                                                    StatusMessage.StatusMessageType.Error));
                                }
                            }

                            // In this mode cancellation is checked only once, after all rows were
                            // tried.
                            if(worker != null && worker.CancellationPending)
                                throw new Exception("Aborted");
                        }

                        // The summary count and the English language names form the Complete
                        // message.
                        logHandler(
                                new StatusMessage(
                                        string.Format("Copied {0} translations from {1} to {2}",
                                                translationsCopied,
                                                sourceLanguageName, destLanguageName),
                                        StatusMessage.StatusMessageType.Complete));
                    }

                    transaction.Commit();
                }
            } catch(Exception ex) {
                // Failures, including "Aborted", are logged as errors before being rethrown.
                logHandler(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns the total number of language rows across the given resource IDs, e.g. two
        /// resources with 3 and 2 languages give 5.
        /// </summary>
        public static int GetResourceAvailability(IEnumerable<int> resourceIds) {
            Database db = null;
            int returnValue = -1;
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("SELECT COUNT(language) FROM {0}resources WHERE {1}",
                            db.TablePrefix, db.GenerateInClause("resourceid",
                                    resourceIds.Select(id => id.ToString()).ToArray(), false));
                    // The ?? 0 covers a null scalar; a NULL count value is not covered by it.
                    returnValue = Convert.ToInt32(command.ExecuteScalar() ?? 0);
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns how many elements reference any of the given resource IDs.
        /// </summary>
        public static int GetAffectedElements(int[] resourceIds) {
            Database db = null;
            int returnValue = -1;
            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("SELECT COUNT(id) FROM {0}elements WHERE {1}",
                            db.TablePrefix, db.GenerateInClause("resourceid",
                                    resourceIds.Select(id => id.ToString()).ToArray(), false));
                    returnValue = Convert.ToInt32(command.ExecuteScalar() ?? 0);
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return returnValue;
        }
        #endregion

        #region Wizard Page 3
        /// <summary>
        /// Returns the bundles and per-language completion of the specified applications
        /// </summary>
        /// <param name="applicationIds"></param>
        /// <param name="includeNotInUse"></param>
        /// <param name="combined"></param>
        /// <returns></returns>
        public static List<ApplicationSummary> GetResourceCompletionSummary(
                IEnumerable<string> applicationIds, bool includeNotInUse, bool combined) {

            // Builds per-application summaries of bundles, element counts and per-language
            // completion. With combined set, all given applications are merged into one summary
            // titled "Combined".
            Database db = null;
            List<string> errorLog = new List<string>();
            List<ApplicationSummary> summaries = new List<ApplicationSummary>();

            {
                try {
                    db = new Database();
                    db.OpenConnection();

                    using(Command command = db.CreateCommand()) {
                        string bundleQueryFull, availableQueryFull, defaultLang = null;
                        string getApplicationsSql, getLanguagesInUseSql;

                        // The combined queries use one parameter per application ID in an IN list
                        // instead of the single @app parameter.
                        if(combined) {
                            StringBuilder applicationParameters = new StringBuilder();
                            int applicationIndex = 0;
                            // Numbered names such as @combinedApp0, @combinedApp1 are comma-joined
                            // in the order the IDs are listed.
                            foreach(string id in applicationIds) {
                                string parameterName = "@combinedApp" + applicationIndex++;
                                if(applicationParameters.Length > 0)
                                    applicationParameters.Append(", ");
                                applicationParameters.Append(parameterName);
                                command.AddParameterWithValue(parameterName, id);
                            }
                            string applicationIdsString = applicationParameters.ToString();

                            // Four query texts are prepared once and reused for every application
                            // in the loop below.
                            getApplicationsSql = string.Format(@"SELECT displayname, defaultLanguage, languages FROM {0}applications WHERE id IN ({1})", db.TablePrefix, applicationIdsString);
                            bundleQueryFull = string.Format(@"SELECT name, (SELECT COUNT(bundle) FROM {0}elements AS e WHERE e.bundle = b.id) AS number FROM {0}bundles AS b WHERE application IN ({1})", db.TablePrefix, applicationIdsString);
                            availableQueryFull = string.Format(@"SELECT COUNT(language) FROM {0}elements AS e LEFT JOIN {0}resources AS r ON e.resourceid = r.resourceid WHERE language = @abbrev AND applicationid IN ({1})", db.TablePrefix, applicationIdsString);
                            getLanguagesInUseSql = string.Format("SELECT DISTINCT language FROM {0}elements AS e LEFT JOIN {0}resources AS r ON e.resourceid = r.resourceid WHERE applicationid IN ({1})", db.TablePrefix, applicationIdsString);

                            // make sure all applications share the same default language
                            string newDefaultLang;
                            // All applications in a combined summary must share one default
                            // language, since totals are counted in that language.
                            command.CommandText = getApplicationsSql;
                            using(DbDataReader reader = command.ExecuteReader()) {
                                while(reader.Read()) {
                                    newDefaultLang = reader["defaultlanguage"].ToString();
                                    if(defaultLang == null) {
                                        defaultLang = newDefaultLang;
                                    } else if(newDefaultLang != defaultLang) {
                                        // This throw is caught by the outer catch, so the caller
                                        // gets a MultipleException with a connection-error message
                                        // instead of a summary.
                                        throw new RenreNorException("Default language must be the same for all applications view a combines summary");
                                    }
                                }
                                reader.Close();
                            }
                        } else {
                            // The per-application texts all use @app, which the loop sets for each
                            // ID.
                            getApplicationsSql = string.Format(@"SELECT displayname, defaultLanguage, languages FROM {0}applications WHERE id = @app",
                                db.TablePrefix);
                            bundleQueryFull = string.Format(@"SELECT name, (SELECT COUNT(bundle) FROM {0}elements AS e WHERE e.bundle = b.id) AS number FROM {0}bundles AS b WHERE application = @app",
                                    db.TablePrefix);
                            availableQueryFull = string.Format(@"SELECT COUNT(language) FROM {0}elements AS e LEFT JOIN {0}resources AS r ON e.resourceid = r.resourceid WHERE language = @abbrev AND applicationid = @app",
                                    db.TablePrefix);
                            getLanguagesInUseSql = string.Format(@"SELECT DISTINCT language FROM {0}elements AS e LEFT JOIN {0}resources AS r ON e.resourceid = r.resourceid WHERE applicationid = @app",
                                    db.TablePrefix);
                        }

                        // @app and @abbrev are added after any combined parameters, so all of them
                        // coexist on the command.
                        command.AddParameterWithValue("@app", string.Empty);
                        command.AddParameterWithValue("@abbrev", string.Empty);

                        foreach(string applicationId in applicationIds) {

                            command.CommandText = getApplicationsSql;
                            // In combined mode @app is set but the query text filters with the
                            // combined parameters instead.
                            command.Parameters["@app"].Value = applicationId;
                            try {
                                DbDataReader reader = command.ExecuteReader();
                                // The result of Read is not checked; an ID with no row fails on
                                // the column reads, and the error is logged for that application.
                                reader.Read();
                                string appTitle;

                                // Get list of languages in app
                                List<string> languagesInApp;
                                // The combined summary starts with the first application's
                                // language list and adds languages from the other rows only if not
                                // already present.
                                if(combined) {
                                    appTitle = "Combined";
                                    languagesInApp =
                                            new List<string>(
                                                    reader["languages"].ToString()
                                                            .Split(
                                                                    new string[] {","},
                                                                    StringSplitOptions.
                                                                            RemoveEmptyEntries));
                                    while(reader.Read()) {
                                        string[] appLanguages =
                                                reader["languages"].ToString().Split(new string[] {","},
                                                        StringSplitOptions.RemoveEmptyEntries);
                                        // Duplicates are skipped, e.g. "de,fr" and "fr,es" merge
                                        // to de, fr, es.
                                        languagesInApp.AddRange(appLanguages.Where(lang => !languagesInApp.Contains(lang)));
                                    }
                                } else {
                                    // Single mode takes title and default language from the
                                    // application's own row.
                                    appTitle = reader["displayname"].ToString();
                                    defaultLang = reader["defaultlanguage"].ToString();
                                    languagesInApp =
                                            new List<string>(
                                                    reader["languages"].ToString().Split(
                                                            new string[] {","},
                                                            StringSplitOptions.RemoveEmptyEntries));
                                }

                                reader.Close();
                                ApplicationSummary summary =
                                        new ApplicationSummary(appTitle);

                                // Add languages in use
                                if(includeNotInUse) {
                                    // Languages that have element translations but are not in the
                                    // application's list are added as well, skipping blank codes.
                                    command.CommandText = getLanguagesInUseSql;
                                    reader = command.ExecuteReader();
                                    while(reader.Read()) {
                                        String lang =
                                                (reader[0] ?? string.Empty).ToString();
                                        if(lang.Length > 0 && !languagesInApp.Contains(lang)) {
                                            languagesInApp.Add(lang);
                                        }
                                    }
                                    reader.Close();
                                }

                                // Count elements per bundle
                                command.CommandText = bundleQueryFull;
                                reader = command.ExecuteReader();
                                // Produces entries such as "Errors (1 Element)" or "Errors (5
                                // Elements)" with localized words.
                                const string fmt = "{0} ({1} {2})";
                                while(reader.Read()) {
                                    try {
                                        // The element count must be readable as a 32-bit integer;
                                        // if it cannot be, that bundle is logged and skipped.
                                        int n = reader.GetInt32(1);
                                        summary.Bundles.Add(string.Format(fmt, reader["name"].ToString(), n,
                                                n == 1
                                                        ? I18nUtils.GetString("UIStrings",
                                                                "Element")
                                                        : I18nUtils.GetString("UIStrings", "Elements")));
                                    } catch(Exception ex) {
                                        errorLog.Add(I18nUtils.GetString("Errors",
                                                "CouldNotReadBundle") + ": " + ex.Message);
                                    }

                                }
                                reader.Close();

                                // Sum up elements in app
                                command.CommandText = availableQueryFull;
                                // The total is the number of elements with a translation in the
                                // default language.
                                command.Parameters["@abbrev"].Value = defaultLang;
                                try {
                                    // Any failure to read the total is replaced by the localized
                                    // ErrorReadingNumElements message, which the outer catch logs
                                    // for this application.
                                    summary.TotalElements = int.Parse(command.ExecuteScalar().ToString());
                                } catch {
                                    throw new Exception(I18nUtils.GetString("Errors",
                                            "ErrorReadingNumElements"));
                                }

                                // parse completion data
                                foreach(string lang in languagesInApp) {
                                    // For each language the same count is taken, so available
                                    // divided by TotalElements gives that language's completion.
                                    command.Parameters["@abbrev"].Value = lang;
                                    int available = 0;
                                    string iso3166 = null;
                                    System.Globalization.CultureInfo culture = null;
                                    // If culture lookup fails, iso3166 stays null, and a failing
                                    // count leaves available at 0.
                                    try {
                                        available = int.Parse(command.ExecuteScalar().ToString());
                                        culture = System.Globalization.CultureInfo.GetCultureInfo(lang);
                                        iso3166 = Utils.GetISO3166(culture);
                                    } catch(Exception ex) {
                                        // The fallback may return null, in which case the sort
                                        // below fails and this application's summary is dropped
                                        // with a logged error.
                                        culture = Utils.GetCultureInfo(lang);
                                        Console.WriteLine("Error: Could not parse culture for " + lang + ": "
                                                          + ex.Message);
                                    }
                                    summary.CompletionMap.Add(
                                            new LanguageCompletion(culture, iso3166, available));
                                }


                                // Languages are ordered by English culture name, e.g. French
                                // before German.
                                summary.CompletionMap.Sort(
                                        delegate (LanguageCompletion a, LanguageCompletion b) {
                                            return a.Culture.EnglishName.CompareTo(b.Culture.EnglishName);
                                        });

                                summaries.Add(summary);

                                // The combined summary covers every application at once, so only
                                // one pass is needed.
                                if(combined)
                                    break;
                            } catch(Exception ex) {
                                // Errors for one application are collected and the loop moves on
                                // to the next.
                                errorLog.Add(ex.Message);
                            }
                        }
                    }
                } catch(Exception ex) {
                    // Anything thrown outside the loop, including the default-language check, is
                    // logged with this prefix.
                    errorLog.Add("Error connecting to the database: " + ex.Message);
                } finally {
                    if(db != null && db.Connected) {
                        try { db.CloseConnection(); }
                        catch { }
                    }
                }
            }

            // If any error was logged, no summaries are returned; the caller receives a
            // MultipleException whose first line is "Non-fatal errors:".
            if(errorLog.Count > 0) {
                errorLog.Insert(0, "Non-fatal errors:");
                throw new MultipleException(errorLog);
            }

            return summaries;
        }

        /// <summary>
        /// Maps each application display name to the "bundle - element" entries that use the given
        /// resource.
        /// </summary>
        public static Dictionary<string, List<string>> GetResourceUsage(int resourceId) {
            Database db = null;
            Dictionary<string, List<string>> returnVal =
                    new Dictionary<string, List<string>>();

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {

                    // Inner joins leave out elements whose bundle or application row no longer
                    // exists; rows are ordered by application name, then bundle, then element.
                    command.CommandText = String.Format(@"SELECT a.displayname AS app, b.name AS bundle, e.elementname AS element FROM {0}elements AS e 
                                                          INNER JOIN {0}bundles as b ON bundle = b.id INNER JOIN {0}applications AS a ON a.id = b.application 
                                                          WHERE resourceid = @resourceId ORDER BY displayname, bundle, elementname",
                            db.TablePrefix);
                    command.AddParameterWithValue("@resourceId", resourceId);

                    DbDataReader reader = command.ExecuteReader();

                    string appName, bundleName, elementName;
                    string previousAppName = string.Empty;

                    while(reader.Read()) {
                        appName = reader["app"].ToString();
                        bundleName = reader["bundle"].ToString();
                        elementName = reader["element"].ToString();

                        // A new list starts whenever the application name changes; the ordering
                        // keeps rows of one name together, so each key is added once.
                        if(appName != previousAppName) {
                            previousAppName = appName;
                            returnVal.Add(appName, new List<string>());
                        }

                        // Entries look like "Errors - SaveFailed", in the order the query returned
                        // them.
                        returnVal[appName].Add(string.Format("{0} - {1}", bundleName, elementName));
                    }
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return returnVal;
        }

        #endregion

        #region Wizard Page 4 (Bulk Adding)
        /// <summary>
        /// Turns each non-empty text into an element of one bundle, reusing an existing resource
        /// with the same translation in resourceLanguage or creating a new one, all in one
        /// transaction.
        /// </summary>
        public static void BulkAddElements(string applicationId, string bundle, string resourceLanguage,
                IEnumerable<string> newTranslations,
                StatusMessage.StatusChangedEventHandler logHandler) {
            Database db = null;
            int numElements = 0, addedResources = 0, series = 1;

            try {
                // Without a handler, progress messages go to the console.
                if(logHandler == null)
                    logHandler = delegate (StatusMessage message) { Console.WriteLine(message); };

                // Count() enumerates the sequence once here, and the loop below enumerates it
                // again.
                if(newTranslations.Count() == 0)
                    throw new RenreNorException("No elements found");

                db = new Database();
                db.OpenConnection();

                using(DbTransaction transaction = db.BeginTransaction()) {
                    // Five prepared commands share the transaction: find element, find
                    // translation, add element, add or update translation, and find the highest
                    // resource ID.
                    using(Command getE = db.CreateCommand(transaction))
                    using(Command getT = db.CreateCommand(transaction))
                    using(Command addE = db.CreateCommand(transaction))
                    using(Command addT = db.CreateCommand(transaction))
                    using(Command getMaxT = db.CreateCommand(transaction)) {
                        // select element
                        #region prepare statements
                        getE.CommandText = "SELECT resourceid FROM " + db.TablePrefix
                                           +
                                           "elements WHERE applicationid = @appId AND bundle = @bundle AND elementname = @element";
                        // Placeholder values on these commands are overwritten for each text in
                        // the loop.
                        getE.AddParameterWithValue("@appId", applicationId);
                        getE.AddParameterWithValue("@bundle", bundle);
                        getE.AddParameterWithValue("@element", string.Empty);

                        // select translation
                        getT.CommandText = "SELECT resourceid FROM " + db.TablePrefix
                                           + "resources WHERE language = @language AND translation = @translation";
                        getT.AddParameterWithValue("@language", resourceLanguage);
                        getT.AddParameterWithValue("@translation", string.Empty);

                        // insert element
                        addE.CommandText = "INSERT INTO " + db.TablePrefix
                                           +
                                           "elements (applicationid, bundle, elementname, resourceid) VALUES (@appId, @bundle, @element, @tId)";
                        addE.AddParameterWithValue("@appId", applicationId);
                        addE.AddParameterWithValue("@bundle", bundle);
                        addE.AddParameterWithValue("@element", string.Empty);
                        addE.AddParameterWithValue("@tId", string.Empty);

                        #region insert/update resource
                        // The upsert writes only resource ID, language and translation;
                        // translatorcomment is not touched.
                        switch(db.InstanceType) {
                            case DatabaseType.MySQL:
                                addT.CommandText = string.Format(@"INSERT INTO {0}resources (resourceid, language, translation) VALUES (@tId, @language, @translation) ON DUPLICATE KEY UPDATE translation = @translation",
                                        db.TablePrefix);
                                break;

                            case DatabaseType.SQLServer:
                                addT.CommandText = String.Format(@"UPDATE {0}resources SET translation = @translation WHERE resourceid = @tId AND language = @language; IF @@ROWCOUNT = 0 INSERT INTO {0}resources (resourceid, language, translation) VALUES (@tId, @language, @translation)",
                                        db.TablePrefix);
                                break;

                            case DatabaseType.SQLite:
                                addT.CommandText = String.Format(@"INSERT OR REPLACE INTO {0}resources (resourceid, language, translation) VALUES (@tId, @language, @translation)",
                                        db.TablePrefix);
                                break;
                        }

                        addT.AddParameterWithValue("@tId", string.Empty);
                        addT.AddParameterWithValue("@language", resourceLanguage);
                        addT.AddParameterWithValue("@translation", string.Empty);
                        #endregion

                        // The next resource ID is the current maximum plus one, read again for
                        // each new resource so IDs inserted earlier in this transaction are
                        // counted.
                        getMaxT.CommandText = "SELECT MAX(resourceid) FROM " + db.TablePrefix
                                              + "resources";

                        #endregion

                        #region process each translation
                        numElements = 0;
                        addedResources = 0;
                        series = 1;

                        // Anything that is not an ASCII letter, digit or asterisk is removed from
                        // element names.
                        Regex nonAlphaNumeric = new Regex("[^0-9A-Za-z*]");

                        string elementName = null, trimmedValue = null;

                        int tID;

                        foreach(string value in newTranslations) {
                            try {
                                // Empty strings are skipped without a log message and without
                                // using an Element number.
                                if(value.Length == 0)
                                    continue;

                                // For "Save file?" the name becomes "Savefile"; a text of only
                                // symbols, like "???", becomes "Element1", then "Element2" for the
                                // next such text.
                                elementName = nonAlphaNumeric.Replace(value, "");
                                // Names longer than 30 characters are cut to 29, e.g. a
                                // 40-character name keeps its first 29 characters.
                                if(elementName.Length > 30)
                                    elementName = elementName.Remove(29);
                                else if(elementName.Length == 0)
                                    elementName = String.Format("Element{0}", series++);
                                // The trimmed text is used only in log messages.
                                trimmedValue = Utils.TrimText(value, 30);

                                tID = 0;

                                #region create new resource if required
                                // An exact match on translation in resourceLanguage means the
                                // existing resource is reused instead of inserted.
                                getT.Parameters["@translation"].Value = value;
                                DbDataReader reader = getT.ExecuteReader();

                                // When several resources match, the first row's ID is used.
                                if(reader.HasRows) {
                                    // Resource found, don't insert
                                    reader.Read();
                                    Int32.TryParse(reader[0].ToString(), out tID);
                                    reader.Close();

                                    logHandler(new StatusMessage(
                                            string.Format(
                                                    "An identical resource exists for '{0}', adding an element...",
                                                    trimmedValue), StatusMessage.StatusMessageType.Complete));
                                } else {

                                    // no resources matching our query exist.
                                    reader.Close();

                                    // find an available resourceid
                                    DbDataReader tReader = getMaxT.ExecuteReader(CommandBehavior.SingleRow);

                                    try {
                                        // With an existing maximum of 99 the new ID is 100; on an
                                        // empty table TryParse fails, tID stays 0, and the
                                        // increment gives 1.
                                        if(tReader.HasRows) {
                                            // If line exits, get largest ID & add 1
                                            tReader.Read();
                                            Int32.TryParse(tReader[0].ToString(), out tID);
                                            ++tID;
                                        }

                                        tReader.Close();
                                    } finally {
                                        if(tReader != null)
                                            tReader.Dispose();
                                    }

                                    // insert resource
                                    addT.Parameters["@tId"].Value = tID;
                                    // The full original text is stored as the translation, not the
                                    // trimmed log text.
                                    addT.Parameters["@translation"].Value = value;
                                    try {
                                        addT.ExecuteNonQuery();
                                        ++addedResources;
                                    } catch(Exception ex) {
                                        logHandler(new StatusMessage(
                                                string.Format(
                                                        "Error adding resource '{0}': {1}",
                                                        trimmedValue, ex.Message),
                                                StatusMessage.StatusMessageType.Error));
                                        // If the resource cannot be written, no element is created
                                        // for this text.
                                        continue;
                                    }
                                }
                                #endregion

                                #region create element if required
                                getE.Parameters["@appId"].Value = applicationId;
                                getE.Parameters["@bundle"].Value = bundle;
                                getE.Parameters["@element"].Value = elementName;

                                reader = getE.ExecuteReader();

                                // A name already used in this bundle gets a generated ID appended;
                                // the extra characters can take it past the 30-character cut
                                // applied above.
                                if(reader.HasRows) {
                                    //rename element if it already exits
                                    elementName += Utils.GenID(true);
                                }
                                reader.Close();

                                addE.Parameters["@appId"].Value = applicationId;
                                addE.Parameters["@bundle"].Value = bundle;
                                addE.Parameters["@tId"].Value = tID;
                                addE.Parameters["@element"].Value = elementName;
                                // A failing element insert is caught by the per-text catch,
                                // logged, and processing goes on with the next text.
                                addE.ExecuteNonQuery();

                                ++numElements;

                                logHandler(new StatusMessage(
                                        string.Format(
                                                "'{0}' added as element '{1}' (resource #{2})",
                                                trimmedValue, elementName, tID),
                                        StatusMessage.StatusMessageType.Info));
                                #endregion
                            } catch(Exception ex) {
                                logHandler(new StatusMessage(
                                        string.Format(
                                                "Error adding resource '{0}': {1}",
                                                value, ex.Message),
                                        StatusMessage.StatusMessageType.Error));
                            }
                        }
                        #endregion

                        // The final message reports how many resources and elements were added;
                        // skipped and failed texts are not counted.
                        logHandler(new StatusMessage(
                                string.Format("Added {0} resources and {1} elements",
                                        addedResources, numElements),
                                StatusMessage.StatusMessageType.Info));
                    }

                    // The commit keeps every text that succeeded even if others were logged as
                    // errors.
                    transaction.Commit();
                }
            } catch(Exception ex) {
                // Failures outside the loop, such as an empty input or a connection error, are
                // logged and rethrown, and nothing is committed.
                logHandler(new StatusMessage(ex.Message, StatusMessage.StatusMessageType.Error));
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }
        #endregion

        #region Wizard Page 5+
        /// <summary>
        /// Inserts a new element into the database
        /// </summary>
        /// <param name="element">the new element to insert/save</param>
        /// <param name="desiredResourceID">If saving a new resource, this will be used to save the resource if no other resource in the database exists with this ID</param>
        /// <param name="bundleID">the selected bundle's ID</param>
        public static void SaveElement(RBElement element, int desiredResourceID, string bundleID) {
            // Saves the element's resource first using desiredResourceID, then inserts or updates
            // the element row pointing to the ID that was actually used.
            RBResource resource = element.Resource;
            resource.ID = desiredResourceID;
            // SaveResource commits its own transaction before the element transaction starts, so a
            // later element failure leaves the resource saved. A desiredResourceID of -1 creates a
            // new ID, and an existing ID has its translations upserted.
            int resourceID = SaveResource(resource);
            element.Resource.ID = resourceID;

            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(DbTransaction transaction = db.BeginTransaction()) {
                    using(Command command = db.CreateCommand(transaction)) {
                        // A positive element ID updates that row; zero or negative inserts a new
                        // element, whose ID the database assigns.
                        if(element.ID > 0) {
                            command.CommandText = string.Format("UPDATE {0}elements SET bundle = @bundle, elementname = @element, resourceid = @rID, comment = @comment WHERE id = @id",
                                    db.TablePrefix);
                            command.AddParameterWithValue("@id", element.ID);
                        } else {
                            command.CommandText = string.Format("INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid, comment) VALUES (@appId, @bundle, @element, @rID, @comment)",
                                    db.TablePrefix);
                            // The application ID is written only on insert; an update keeps the
                            // element in its current application.
                            command.AddParameterWithValue("@appId", element.Application.ID);
                        }

                        command.AddParameterWithValue("@rID", resourceID);
                        command.AddParameterWithValue("@bundle", bundleID);
                        command.AddParameterWithValue("@element", element.Name);
                        command.AddParameterWithValue("@comment", element.Comment);
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            } catch(Exception ex) {
                // Any failure, including from the element write, is wrapped with the original
                // exception kept as the inner exception; a SaveResource failure is thrown before
                // this try and reaches the caller unwrapped.
                throw new RenreNorException("Error saving element: " + ex.Message, ex);
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Deletes the specified element from the database
        /// </summary>
        /// <param name="applicationId">ID of the application containing the element</param>
        /// <param name="elementId">ID of the element to delete</param>
        public static void DeleteElement(string applicationId, string elementId) {
            // Deletes one element; the application ID must match too, so an element of another
            // application is left untouched.
            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // No error is raised when nothing matches.
                    command.CommandText = "DELETE FROM " + db.TablePrefix
                                          + "elements WHERE applicationid = @pID AND id = @eID";
                    command.AddParameterWithValue("@pID", applicationId);
                    command.AddParameterWithValue("@eID", elementId);

                    command.ExecuteNonQuery();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }
        #endregion

        #region template Management
        /// <summary>
        /// Add a new template.  The name must be unique.
        /// </summary>
        /// <param name="template"></param>
        public static void AddTemplate(RBTemplate template) {
            // Inserts a template after checking that no template has the same name.
            Database db = new Database();

            try {
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("SELECT COUNT(id) FROM {0}templates WHERE name = @name",
                            db.TablePrefix);
                    command.AddParameterWithValue("@name", template.Name);
                    // The count is parsed through its string form; a positive count aborts before
                    // the insert.
                    int entries = int.Parse(command.ExecuteScalar().ToString());
                    if(entries > 0)
                        throw new Exception(I18nUtils.GetString("Errors",
                                "TemplateAlreadyExists"));

                    // The @name parameter from the check is reused for the insert; the template ID
                    // is left to the database.
                    command.CommandText = string.Format("INSERT INTO {0}templates (name, filename, filestart, line, fileend) VALUES (@name, @filename, @filestart, @line, @fileend)",
                            db.TablePrefix);
                    command.AddParameterWithValue("@filename", template.FileName);
                    command.AddParameterWithValue("@filestart", template.FileStart);
                    command.AddParameterWithValue("@line", template.FileLine);
                    command.AddParameterWithValue("@fileend", template.FileEnd);
                    command.ExecuteNonQuery();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Edit a template.  The name must remain unique
        /// </summary>
        /// <param name="template"></param>
        public static void EditTemplate(RBTemplate template) {
            // Updates a template's fields by ID, rejecting a name another template already has.
            Database db = new Database();

            try {
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // The template's own ID is excluded so it can keep its current name.
                    command.CommandText = string.Format("SELECT COUNT(id) FROM {0}templates WHERE name = @name AND id != @id",
                            db.TablePrefix);
                    command.AddParameterWithValue("@name", template.Name);
                    command.AddParameterWithValue("@id", template.ID);
                    int entries = int.Parse(command.ExecuteScalar().ToString());
                    if(entries > 0)
                        throw new Exception("Template already exists");

                    command.CommandText = string.Format("UPDATE {0}templates SET name = @name, filename = @filename, filestart = @filestart, line = @line, fileend = @fileend WHERE id = @id",
                            db.TablePrefix);
                    command.AddParameterWithValue("@filename", template.FileName);
                    command.AddParameterWithValue("@filestart", template.FileStart);
                    command.AddParameterWithValue("@line", template.FileLine);
                    command.AddParameterWithValue("@fileend", template.FileEnd);
                    command.ExecuteNonQuery();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Delete the specified template
        /// </summary>
        /// <param name="templateId"></param>
        public static void DeleteTemplate(int templateId) {
            // Deletes the template row with the given ID; an unknown ID deletes nothing and raises
            // no error.
            Database db = new Database();

            try {
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("DELETE FROM {0}templates WHERE id = @templateId",
                            db.TablePrefix);
                    command.AddParameterWithValue("@templateId", templateId);

                    command.ExecuteNonQuery();
                }

            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Retrieve a list of format strings
        /// </summary>
        /// <returns></returns>
        public static SortedDictionary<string, string> GetResourceGenerationTypes() {
            // Builds a name-to-identifier list of output formats: the entries of
            // Constants.ResourceType plus every stored template, sorted by name.
            SortedDictionary<string, string> returnVal =
                    new SortedDictionary<string, string>();


            Database db = null;

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // The enum entries are added with each pair reversed, so the Value of
                    // EnumHelper.ToList's pair becomes the key.
                    foreach(KeyValuePair<string, string> kvp in
                            EnumHelper.ToList(typeof (Constants.ResourceType))) {
                        returnVal.Add(kvp.Value, kvp.Key);
                    }

                    command.CommandText = "SELECT id, name FROM " + db.TablePrefix + "templates";
                    DbDataReader reader = command.ExecuteReader();

                    while(reader.Read()) {
                        // Template names share the key space with the enum entries; a repeated
                        // name throws ArgumentException, which is reported as error 453.
                        returnVal.Add(reader["name"].ToString(), reader["id"].ToString());
                    }
                }
            } catch(Exception ex) {
                // Every failure is reported as RenreNorException 453 with the inner message.
                throw new RenreNorException(453,
                        "Error #453: Could not load resource formats - " + ex.Message);
            } finally {
                // No null check on db: if the constructor failed, the resulting exception is
                // swallowed by the empty catch.
                try { db.CloseConnection(); }
                catch { }
            }

            return returnVal;
        }

        /// <summary>
        /// Retrieves a template from the database
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns></returns>
        public static RBTemplate GetTemplate(string templateId) {
            // Loads one template's fields by ID into a new RBTemplate.
            Database db = null;

            RBTemplate template = new RBTemplate();

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = "SELECT * FROM " + db.TablePrefix
                                          + "templates WHERE id = @templateId";
                    command.AddParameterWithValue("@templateId", templateId);
                    DbDataReader reader = command.ExecuteReader();

                    // A missing template raises ArgumentException, which the catch below rewraps
                    // with the CouldNotLoadTemplateData prefix.
                    if(!reader.Read())
                        throw new ArgumentException(I18nUtils.GetString("Errors",
                                "TemplateNotFoundName", templateId));

                    // All fields are read while the reader is on the single matching row.
                    template.ID = Convert.ToInt32(reader["id"] ?? "-1");
                    template.Name = reader["name"].ToString();
                    template.FileName = reader["filename"].ToString();
                    template.FileStart = reader["filestart"].ToString();
                    template.FileEnd = reader["fileend"].ToString();
                    template.FileLine = reader["line"].ToString();
                    reader.Close();
                }
            } catch(Exception ex) {
                // Callers see a RenreNorException whose message combines the localized prefix with
                // the inner message; the inner exception itself is not attached.
                throw new RenreNorException(I18nUtils.GetString("Errors", "CouldNotLoadTemplateData")
                                                   + ": " + ex.Message);
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return template;
        }

        /// <summary>
        /// Retrieves all templates.  Handy for batch.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<RBTemplate> GetTemplates() {
            // Loads every stored template, skipping rows that cannot be converted.
            Database db = null;

            List<RBTemplate> templates = new List<RBTemplate>();

            try {
                db = new Database();
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    command.CommandText = string.Format("SELECT * FROM {0}templates", db.TablePrefix);
                    DbDataReader reader = command.ExecuteReader();

                    while(reader.Read()) {
                        try {
                            // A row that fails, e.g. with an id that Convert.ToInt32 rejects, is
                            // written to the console and left out, while the other rows are still
                            // returned.
                            templates.Add(new RBTemplate(Convert.ToInt32(reader["id"] ?? "-1"),
                                    reader["name"].ToString(),
                                    reader["filename"].ToString(),
                                    reader["filestart"].ToString(),
                                    reader["fileend"].ToString(),
                                    reader["line"].ToString()));
                        } catch(Exception ex) {
                            Console.WriteLine("Invalid template: " + ex.Message);
                        }
                    }
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }

            return templates;
        }

        /// <summary>
        /// Inserts or updates a template stored in the database
        /// </summary>
        /// <param name="template">the template to save</param>
        public static void SaveTemplate(RBTemplate template) {
            // Inserts or updates a template by its ID after checking that the name is unique among
            // other templates.
            Database db = new Database();

            try {
                db.OpenConnection();

                using(Command command = db.CreateCommand()) {
                    // make sure name is unique.
                    command.CommandText = string.Format("SELECT COUNT(id) FROM {0}templates WHERE name = @name AND id != @id",
                            db.TablePrefix);
                    // For a new template the check compares against its current ID, so every
                    // existing template with the same name counts as a conflict.
                    command.AddParameterWithValue("@name", template.Name);
                    command.AddParameterWithValue("@id", template.ID);

                    int entries = int.Parse(command.ExecuteScalar().ToString());
                    if(entries > 0)
                        throw new Exception("Template already exists");

                    // The same parameter set serves both statements; the INSERT text just does not
                    // reference @id.
                    if(template.ID > 0) // an existing entry has a positive ID, so update; otherwise, insert
                    {
                        command.CommandText = string.Format("UPDATE {0}templates SET name = @name, filename = @filename, filestart = @filestart, line = @line, fileend = @fileend WHERE id = @id",
                                db.TablePrefix);
                    } else {
                        command.CommandText = string.Format("INSERT INTO {0}templates (name, filename, filestart, line, fileend) VALUES (@name, @filename, @filestart, @line, @fileend)",
                                db.TablePrefix);
                    }

                    command.AddParameterWithValue("@filename", template.FileName);
                    command.AddParameterWithValue("@filestart", template.FileStart);
                    command.AddParameterWithValue("@line", template.FileLine);
                    command.AddParameterWithValue("@fileend", template.FileEnd);
                    command.ExecuteNonQuery();
                }
            } catch {
                throw;
            } finally {
                if(db != null && db.Connected) {
                    try { db.CloseConnection(); }
                    catch { }
                }
            }
        }
        #endregion
    }
}
