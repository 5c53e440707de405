/*
 * Keeps a local copy of the user's records and related data in the offline database and serves it
 * back as JSON. DownloadData fetches every user record and, if offline mode is still enabled,
 * rebuilds the database in one transaction; otherwise it clears the cache. The read methods open
 * the shared database instance, and record lists pass through GetGroupedRecords, which decrypts
 * them and groups them by first letter. The update and delete methods write single changes through
 * to the cache only while offline mode is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ElroNex.DataObjects;
using System.Windows;
using ElroNex.WebServiceAPI;

namespace ElroNex
{
    static class OfflineDataManager
    {
        internal static async Task DownloadData()
        {
            // The flag is set for the whole download and cleared on both exit paths below.
            App.IsDownloadingOfflineData = true;
            JObject JResultUser;
            JResultUser = await TeamsServiceAPI.GetAllUserRecords();

            // The setting is read after the fetch returns, so turning offline mode off while the
            // request is pending discards the result and wipes the cache.
            if (ElroNex.Properties.Settings.Default.IsOfflineEnabled == false)
            {
                App.IsDownloadingOfflineData = false;
                Utils.DeleteCache();
                return;
            }
            // The database work runs through Task.Factory.StartNew, so under the default scheduler
            // it stays off the caller's thread while records are written.
            await Task.Factory.StartNew(() =>
            {
                // An unsuccessful or absent response leaves the existing cache untouched; only the
                // flag is cleared.
                if (JResultUser != null && JResultUser["status"] != null && JResultUser["status"].ToString() == "success")
                {
                    Database.OfflineDatabase.Instance.Open();
                    Database.OfflineDatabase.Instance.BeginTransaction();
                    // Everything is deleted before the inserts, inside the same transaction, so
                    // the cache is replaced in full rather than merged.
                    Database.OfflineDatabase.Instance.DeleteAllData();

                    JObject Jrecords = null;
                    if (JResultUser["records"].HasValues)
                    {
                        // The response's records object holds one array of record objects per key.
                        // The arrays are flattened here into individual rows, so the grouping keys
                        // themselves are not stored.
                        Jrecords = JObject.Parse(JResultUser["records"].ToString());
                        foreach (var prop in Jrecords.Properties().Select(p => p.Name).ToList())
                        {
                            foreach (JObject record in (Jrecords[prop] as JArray))
                            {
                                Database.OfflineDatabase.Instance.AddRecord(record);
                            }
                        }
                    }
                    // Login data, templates, folders, teams and organization details come from the
                    // in-memory user, not from this response, so they must already be loaded.
                    Database.OfflineDatabase.Instance.SaveLoginData(DataObjects.User.Instance.LoginJSON.ToString());
                    Database.OfflineDatabase.Instance.SaveTemplates(DataObjects.User.Instance.TemplatesJson.ToString());
                    Database.OfflineDatabase.Instance.SaveFolders(DataObjects.User.Instance.FoldersJson.ToString());
                    Database.OfflineDatabase.Instance.SaveOrgTeams(DataObjects.User.Instance.MyTeamsJson.ToString());
                    Database.OfflineDatabase.Instance.SaveOrgDetails(DataObjects.User.Instance.OrgDetailsJson.ToString());

                    Database.OfflineDatabase.Instance.EndTransaction();
                    Database.OfflineDatabase.Instance.Close();
                   
                }
                App.IsDownloadingOfflineData = false;
            });
        }

        internal static void ClearData()
        {
            // Unlike DownloadData, this wipes the cache whatever the offline setting is, again
            // inside one transaction.
            Database.OfflineDatabase.Instance.Open();
            Database.OfflineDatabase.Instance.BeginTransaction();
            Database.OfflineDatabase.Instance.DeleteAllData();
            Database.OfflineDatabase.Instance.EndTransaction();
            Database.OfflineDatabase.Instance.Close();
        }

        internal static string GetLoginData()
        {
            return Database.OfflineDatabase.Instance.GetLoginData();
        }

        internal 
        static string GetOrganizationDetails()
        {
            return Database.OfflineDatabase.Instance.GetOrgDetails();
        }

        internal static async Task<JObject> GetAllRecords()
        {
            return await Task.Factory.StartNew<JObject>(() =>
            {
                // Each grouped read opens the shared instance and wraps the grouped result as
                // {"records": {...}}. This is the same object-of-arrays shape that DownloadData
                // reads from the service.
                Database.OfflineDatabase.Instance.Open();

                JObject JrecordsObj = new JObject();
                JObject JorganizedRecord = GetGroupedRecords(Database.OfflineDatabase.Instance.GetRecordsAll());
                JrecordsObj.Add("records", JorganizedRecord);
                return JrecordsObj;
            });
        }

        internal static async Task<JObject> GetAllUserRecords()
        {
            return await Task.Factory.StartNew<JObject>(() =>
            {
                Database.OfflineDatabase.Instance.Open();

                JObject JrecordsObj = new JObject();
                JObject JorganizedRecord = GetGroupedRecords(Database.OfflineDatabase.Instance.GetAllUserRecords());
                JrecordsObj.Add("records", JorganizedRecord);
                return JrecordsObj;
            });
        }

        internal static async Task<JObject> GetAllSharedRecords()
        {
            return await Task.Factory.StartNew<JObject>(() =>
            {
                Database.OfflineDatabase.Instance.Open();

                JObject JrecordsObj = new JObject();
                JObject JorganizedRecord = GetGroupedRecords(Database.OfflineDatabase.Instance.GetAllSharedRecords());
                JrecordsObj.Add("records", JorganizedRecord);
                return JrecordsObj;
            });
        }

        internal static async Task<JObject> GetAllFavoriteRecords()
        {
            return await Task.Factory.StartNew<JObject>(() =>
            {
                Database.OfflineDatabase.Instance.Open();

                JObject JrecordsObj = new JObject();
                JObject JorganizedRecord = GetGroupedRecords(Database.OfflineDatabase.Instance.GetAllFavoriteRecords());
                JrecordsObj.Add("records", JorganizedRecord);
                return JrecordsObj;
            });
        }

        /// <summary>
        /// The result has the same shape as the other grouped reads, limited to the given team's
        /// records.
        /// </summary>
        internal static async Task<JObject> GetTeamRecords(int teamId)
        {
            return await Task.Factory.StartNew<JObject>(() =>
            {
                Database.OfflineDatabase.Instance.Open();

                JObject JrecordsObj = new JObject();
                JObject JorganizedRecord = GetGroupedRecords(Database.OfflineDatabase.Instance.GetAllRecordsInTeam(teamId));

                JrecordsObj.Add("records", JorganizedRecord);
                return JrecordsObj;
            });
        }

        /// <summary>
        /// Groups records as {"#": [...], "A": [...], ...}. Descriptions starting with anything
        /// other than A to Z, after uppercasing, go under "#", and so do records with an empty or
        /// missing description. Letter keys follow alphabetical order, "#" comes first, and
        /// letters with no records are left out.
        /// </summary>
        private static JObject GetGroupedRecords(List<string> Records)
        {
            JObject JResult = new JObject();

            List<char> FirstLetters = new List<char>();
            JArray JnoDescRecords = new JArray();
            List<JArray> DescRecords = new List<JArray>();
            foreach (string record in Records)
            {
                // Stored rows are encrypted JSON strings; each one is decrypted and parsed before
                // its description is read.
                JObject JRecord = JObject.Parse(Cryptor.Instance.DecryptText(record, ""));
                string description = JRecord["description"]?.ToString();
                // For example, "apple" gives 'A', and "42" gives '4', which the range check below
                // sends to "#". A null or empty description gives '#' directly.
                char firstLetter = String.IsNullOrEmpty(description) ? '#' : Char.ToUpper(description[0]);
                bool isHavingFirstLetter = false;

                if (firstLetter < 'A' || firstLetter > 'Z')
                {
                    JnoDescRecords.Add(JRecord);
                }
                else
                {
                    // FirstLetters and DescRecords are parallel lists, so FirstLetters[i] is the
                    // letter whose records sit in DescRecords[i]. Each letter appears at most
                    // once, so the first match is the only one.
                    for (int index = 0; index < FirstLetters.Count; index++)
                    {
                        if (FirstLetters[index] == firstLetter)
                        {
                            DescRecords[index].Add(JRecord);
                            isHavingFirstLetter = true;
                            break;
                        }
                    }

                    if (!isHavingFirstLetter)
                    {
                        FirstLetters.Add(firstLetter);
                        JArray flRecords = new JArray();
                        flRecords.Add(JRecord);
                        DescRecords.Add(flRecords);
                    }
                }
            }

            if (JnoDescRecords.Count > 0)
            {
                JResult.Add("#", JnoDescRecords);
            }
            // The output is built by walking A to Z rather than by first appearance, because
            // JObject keeps insertion order. For descriptions "banana", "Apple" and "42" the
            // result is {"#": [42], "A": [Apple], "B": [banana]}, and records inside a group stay
            // in input order.
            for (int i = (int)'A'; i <= (int)'Z'; i++)
            {
                for (int index = 0; index < DescRecords.Count; index++)
                {
                    if (FirstLetters[index] == i)
                    {
                        JResult.Add(FirstLetters[index].ToString(), DescRecords[index]);
                        break;
                    }
                }
            }
            return JResult;
        }

        internal static string GetTeams()
        {
            return Database.OfflineDatabase.Instance.GetOrgTeams();
        }

        /// <summary>
        /// Offline results never grant permission, and isOrgRecord is ignored. A record that is not
        /// cached gives null.
        /// </summary>
        internal static JObject GetRecord(int recordId, bool isOrgRecord)
        {
            // The row is parsed as JSON just as it is returned, without the DecryptText step that
            // the grouped reads use.
            string jsonRecRow = Database.OfflineDatabase.Instance.GetRecordWithId(recordId);
            if (jsonRecRow == null)
                return null;
            JObject JResult = new JObject();

            JObject JRecord = JObject.Parse(jsonRecRow);
            // The "status": "success" pair matches the status value DownloadData checks on service
            // responses.
            JResult.Add("status", "success");
            JResult.Add("record", JRecord);
            JResult.Add("hasPermission", false);
            return JResult;
        }

        internal static async Task<JObject> GetAllTemplates()
        {
            return await Task.Factory.StartNew<JObject>(() =>
            {
                Database.OfflineDatabase.Instance.Open();
                // Templates and folders are stored as whole JSON documents, copied from the
                // in-memory user during DownloadData, and come back parsed from that saved text.
                return JObject.Parse(Database.OfflineDatabase.Instance.GetAllTemplates());
            });
        }

        internal static async Task<JObject> GetAllFolders()
        {
            return await Task.Factory.StartNew<JObject>(() =>
            {
                Database.OfflineDatabase.Instance.Open();
                return JObject.Parse(Database.OfflineDatabase.Instance.GetAllFolders());
            });
        }

        internal static void UpdateRecord(int recordId, JObject JRecord)
        {
            // This write-through, and the favorite and delete ones below, are skipped while
            // offline mode is disabled, so nothing is written to the cache in that state.
            if (ElroNex.Properties.Settings.Default.IsOfflineEnabled)
            {
                Database.OfflineDatabase.Instance.UpdateRecord(recordId, JRecord);
            }
        }

        internal static void UpdateRecord_Favorite(int recordId, bool IsFavorite)
        {
            if (ElroNex.Properties.Settings.Default.IsOfflineEnabled)
            {
                Database.OfflineDatabase.Instance.UpdateRecord_favorite(recordId, IsFavorite);
            }
        }

        internal static void DeleteRecord(int recordId)
        {
            if (ElroNex.Properties.Settings.Default.IsOfflineEnabled)
            {
                Database.OfflineDatabase.Instance.DeleteRecord(recordId);
            }
        }

        /// <summary>
        /// Replaces the stored team list with the user's current one; the argument is ignored.
        /// </summary>
        internal static void UpdateTeams(JObject jObject)
        {
            // This is not guarded by the offline setting. MyTeamsJson on the user must already
            // hold the new team list, because it is what gets saved after the old rows are
            // deleted.
            Database.OfflineDatabase.Instance.Open();
            Database.OfflineDatabase.Instance.ExecuteCommand(Database.SQLiteConstants.Query_DeleteOrgTeamsTable);
            Database.OfflineDatabase.Instance.SaveOrgTeams(DataObjects.User.Instance.MyTeamsJson.ToString());
        }

        /// <summary>
        /// Replaces the stored organization details, which GetOrganizationDetails reads offline.
        /// </summary>
        internal static void UpdateOrgDetails(JObject jObject)
        {
            Database.OfflineDatabase.Instance.Open();
            // The old details are deleted before saving, so the table then holds only the details
            // passed in here.
            Database.OfflineDatabase.Instance.ExecuteCommand(Database.SQLiteConstants.Query_DeleteOrgDetailsTable);
            Database.OfflineDatabase.Instance.SaveOrgDetails(jObject.ToString());
        }
    }
}
