/*
 * Keeps an offline cache in a local SQLite file, reached through one shared instance. Open creates
 * the connection on first use and creates any missing tables; most save and get methods call it
 * first. Save methods encrypt text with Cryptor, double any single quotes, and format it into a
 * SQLiteConstants template. The single-value getters decrypt only the first row returned, while
 * the record-list getters return the stored text without decrypting it. Every statement runs
 * through ExecuteCommand or ExecuteQuery, which log errors and swallow them, so callers see a
 * failed write as a silent no-op and a failed read as an empty result.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace ElroNex.Database
{
    class OfflineDatabase : IDisposable
    {
        public OfflineDatabase()
        {
        }

        static OfflineDatabase _Instance = new OfflineDatabase();
        internal static OfflineDatabase Instance { get { return _Instance; } }
        internal static readonly string dbPathName = Utils.GetAppDataPath() + "teamscache_v2";

        /// <summary>
        /// Null until Open runs, and set back to null by Close so that the next Open reconnects.
        /// </summary>
        SQLiteConnection SqliteConn;

        /// <summary>
        /// Set by BeginTransaction and committed by EndTransaction, so the two calls must come in
        /// that order.
        /// </summary>
        SQLiteTransaction SqliteTransaction;

        /// <summary>
        /// Doubles single quotes so the value can sit inside the quoted '{n}' slots of the
        /// templates, e.g. it's becomes it''s. A null stays null, which string.Format renders as
        /// empty text.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs on the current connection without opening it, so callers must have called Open
        /// first. Errors are only logged, and the caller cannot tell that the command failed.
        /// </summary>
        internal void ExecuteCommand(string command)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(command))
                {
                    cmd.Connection = this.SqliteConn;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("**********  COMMAND FAILED : " + command);
                Log.Instance.WriteLine(ex.Message);
                Log.Instance.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads column 0 of each row as a string. A NULL or non-text value makes the cast throw,
        /// which ends the read, but rows already read stay in the list.
        /// </summary>
        internal List<string> ExecuteQuery(string query)
        {
            List<string> returnStrings = new List<string>();

            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query))
                {
                    cmd.Connection = this.SqliteConn;
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            returnStrings.Add((string)rdr[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("**********  Query FAILED : " + query);
                Log.Instance.WriteLine(ex.Message);
                Log.Instance.WriteLine(ex.StackTrace);
            }
            // On failure the list may be empty; the getters return null then.
            return returnStrings;
        }

        /// <summary>
        /// Only the first call does any work. The create statements use "if not exists", so
        /// reopening an existing file keeps its data.
        /// </summary>
        internal void Open()
        {
            if (SqliteConn == null)
            {
                SqliteConn = new SQLiteConnection("URI=File:" + dbPathName);
                SqliteConn.Open();
                // Runs the create statements one by one. A failed create is logged, and the
                // getters on that table then return empty results or null.
                ExecuteCommand(SQLiteConstants.Query_CreateOrgDetailsTable);
                ExecuteCommand(SQLiteConstants.Query_CreateLoginInfoTable);
                ExecuteCommand(SQLiteConstants.Query_CreateOrgTeamsTable);
                ExecuteCommand(SQLiteConstants.Query_CreateTemplatesTable);
                ExecuteCommand(SQLiteConstants.Query_CreateFoldersTable);
                ExecuteCommand(SQLiteConstants.Query_CreateRecordsTable);
                ExecuteCommand(SQLiteConstants.Query_CreateRecTeamMappingTable);
                ExecuteCommand(SQLiteConstants.Query_CreateRecUserMappingTable);
            }
        }

        internal void Close()
        {
            if (SqliteConn != null)
            {
                SqliteConn.Close();
                SqliteConn = null;
            }
        }

        /// <summary>
        /// Unlike the other writers, this does not call Open. JRecord needs integer "id" and
        /// "is_favorite" values. A plain insert on an existing id breaks the primary key, so the
        /// error is logged and the old row is kept.
        /// </summary>
        internal void AddRecord(JObject JRecord)
        {
            string encryptednewjson = Cryptor.Instance.EncryptText(JRecord.ToString(), "");
            string query = string.Format(SQLiteConstants.Query_InsertRecordsTable, (int)JRecord["id"], EscapeLiteral(encryptednewjson), (int)JRecord["is_favorite"]);
            ExecuteCommand(query);

            // A missing or non-array "teams" gives null through "as", and no mappings are written.
            // Each element needs an integer "team_id", and a repeated record/team pair is rejected
            // by the composite key.
            var teams = JRecord["teams"] as JArray;
            if (teams != null)
            {
                foreach (JObject team in teams)
                {
                    string recteammap = string.Format(SQLiteConstants.Query_InsertRecTeamMappingTable, (int)JRecord["id"], (int)team["team_id"]);
                    ExecuteCommand(recteammap);
                }
            }
        }

        /// <summary>
        /// Removes all rows but keeps the tables. It does not call Open.
        /// </summary>
        internal void DeleteAllData()
        {
            ExecuteCommand(SQLiteConstants.Query_DeleteOrgDetailsTable);
            ExecuteCommand(SQLiteConstants.Query_DeleteLoginInfoTable);
            ExecuteCommand(SQLiteConstants.Query_DeleteOrgTeamsTable);
            ExecuteCommand(SQLiteConstants.Query_DeleteRecordsTable);
            ExecuteCommand(SQLiteConstants.Query_DeleteTemplatesTable);
            ExecuteCommand(SQLiteConstants.Query_DeleteFoldersTable);
            ExecuteCommand(SQLiteConstants.Query_DeleteRecTeamMappingTable);
            ExecuteCommand(SQLiteConstants.Query_DeleteRecUserMappingTable);
        }

        internal void BeginTransaction()
        {
            // Needs an open connection. Commands run afterwards on the same connection join this
            // transaction until EndTransaction.
            SqliteTransaction = SqliteConn.BeginTransaction();
        }

        internal void EndTransaction()
        {
            SqliteTransaction.Commit();
        }

        /// <summary>
        /// Adds another row each time and never clears earlier ones, so GetOrgDetails decrypts only
        /// the first row the select returns. The same applies to teams, folders, templates and
        /// login data.
        /// </summary>
        internal void SaveOrgDetails(string jObject)
        {
            this.Open();
            string encrypteddetailsjson = Cryptor.Instance.EncryptText(jObject, "");
            string query = string.Format(SQLiteConstants.Query_InsertOrgDetailsTable, EscapeLiteral(encrypteddetailsjson));
            ExecuteCommand(query);
        }

        internal string GetOrgDetails()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectOrgDetailsTable);
            if (queryResult.Count > 0)
            {
                return Cryptor.Instance.DecryptText(queryResult[0], "");
            }
            else
                return null;
        }

        internal void SaveOrgTeams(string jObject)
        {
            this.Open();
            string encrypteddetailsjson = Cryptor.Instance.EncryptText(jObject, "");
            string query = string.Format(SQLiteConstants.Query_InsertOrgTeamsTable, EscapeLiteral(encrypteddetailsjson));
            ExecuteCommand(query);
        }

        internal string GetOrgTeams()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectOrgTeamsTable);
            if (queryResult.Count > 0)
            {
                return Cryptor.Instance.DecryptText(queryResult[0], "");
            }
            else
                return null;
        }

        internal void SaveLoginData(string loginData)
        {
            this.Open();
            // Passes the current user's email to Cryptor where the other saves pass an empty
            // string. GetLoginData passes it too, so both calls must see the same email.
            string encreptedData = Cryptor.Instance.EncryptText(loginData, DataObjects.User.Instance.email);
            string query = string.Format(SQLiteConstants.Query_InsertLoginInfoTable, EscapeLiteral(encreptedData));
            ExecuteCommand(query);
        }

        internal string GetLoginData()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectLoginInfoTable);
            if (queryResult.Count > 0)
            {
                return Cryptor.Instance.DecryptText(queryResult[0], DataObjects.User.Instance.email);
            }
            else
            { 
                return null;
            }
        }

        /// <summary>
        /// Returns the record_json values still encrypted. Callers decrypt each item themselves.
        /// </summary>
        internal List<string> GetRecordsAll()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectAllRecordsTable);
            return queryResult;
        }

        /// <summary>
        /// The underlying query takes a team id, which is not formatted in here, so it fails and is
        /// logged, returning an empty list.
        /// </summary>
        internal List<string> GetAllUserRecords()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectAllUsersRecordsTable);
            return queryResult;
        }

        /// <summary>
        /// Returns, still encrypted, the records that have at least one team mapping.
        /// </summary>
        internal List<string> GetAllSharedRecords()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectAllSharedRecordsTable);
            return queryResult;
        }

        /// <summary>
        /// Matches only rows whose is_favorite is exactly 1.
        /// </summary>
        internal List<string> GetAllFavoriteRecords()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectAllFavoriteRecordsTable);
            return queryResult;
        }

        internal void SaveFolders(string folders)
        {
            this.Open();
            string encrypteddata = Cryptor.Instance.EncryptText(folders, "");
            string query = string.Format(SQLiteConstants.Query_InsertFoldersTable, EscapeLiteral(encrypteddata));
            ExecuteCommand(query);
        }

        internal string GetAllFolders()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectAllFoldersTable);
            if (queryResult.Count > 0)
            {
                return Cryptor.Instance.DecryptText(queryResult[0], "");
            }
            else
                return null;
        }

        internal void SaveTemplates(string templates)
        {
            this.Open();
            string encryptedtemplate = Cryptor.Instance.EncryptText(templates, "");
            string query = string.Format(SQLiteConstants.Query_InsertTemplatesTable, EscapeLiteral(encryptedtemplate));
            ExecuteCommand(query);
        }

        internal string GetAllTemplates()
        {
            this.Open();
            List<string> queryResult = ExecuteQuery(SQLiteConstants.Query_SelectAllTemplatesTable);
            if (queryResult.Count > 0)
            {
                return Cryptor.Instance.DecryptText(queryResult[0], "");
            }
            else
                return null;
        }

        /// <summary>
        /// Returns null if no row has this id.
        /// </summary>
        internal string GetRecordWithId(int recordId)
        {
            this.Open();
            // The id is formatted as an integer and needs no quoting.
            string query = string.Format(SQLiteConstants.Query_SelectRecordsTable_WithId, recordId);
            List<string> queryResult = ExecuteQuery(query);
            if (queryResult.Count > 0)
            {
                return Cryptor.Instance.DecryptText(queryResult[0], "");
            }
            else
                return null;
        }

        /// <summary>
        /// Finds the records through the mapping table and returns them still encrypted.
        /// </summary>
        internal List<string> GetAllRecordsInTeam(int teamId)
        {
            this.Open();
            string query = string.Format(SQLiteConstants.Query_SelectAllRecordsTable_WithTeamId, teamId);
            List<string> queryResult = ExecuteQuery(query);
            return queryResult;
        }

        /// <summary>
        /// Only closes the connection. The shared instance can still be used, because the next call
        /// to Open reconnects.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Works as an upsert, so a missing id is inserted. The id comes from recordId, not from
        /// JRecord["id"], and team mappings are not changed.
        /// </summary>
        internal void UpdateRecord(int recordId, JObject JRecord)
        {
            this.Open();
            string encryptednewjson = Cryptor.Instance.EncryptText(JRecord.ToString(), "");
            string updateQuery = string.Format(SQLiteConstants.Query_UpdateRecordsTable, recordId, EscapeLiteral(encryptednewjson), (int)JRecord["is_favorite"]);
            ExecuteCommand(updateQuery);
        }

        internal void UpdateRecord_favorite(int recordId, bool IsFavorite)
        {
            this.Open();
            // The flag is stored as 1 or 0 so that the favorites query, which tests is_favorite =
            // 1, matches it.
            string updateQuery = string.Format(SQLiteConstants.Query_UpdateFavorite, IsFavorite ? 1 : 0, recordId);
            ExecuteCommand(updateQuery);
        }

        internal void DeleteRecord(int recordId)
        {
            this.Open();
            // Removes only the records_table row, and any mapping rows for this id stay in place.
            string deleteRecordQuery = string.Format(SQLiteConstants.Query_DeleteRecordFromRecordsTable, recordId);
            ExecuteCommand(deleteRecordQuery);
        }
    }
}
