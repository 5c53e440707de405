using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;

namespace ElroNex
{
    /// <summary>
    /// Wraps the folder, record type and team calls of TeamsServiceAPI and turns their replies
    /// into the objects the windows use. A reply with status "error" becomes a failure carrying
    /// the server's message; a missing reply becomes a failure with a general message.
    /// </summary>
    class ViewModel
    {
        public static readonly ViewModel Instance = new ViewModel();

        /// <summary>
        /// Result of a call that reports a ServiceAPIErrorCode; None means success.
        /// </summary>
        public class ServiceResult
        {
            public ServiceAPIErrorCode Code;
            public string Message;
        }

        private ViewModel() { }

        private static bool IsOffline
        {
            get { return Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected; }
        }

        #region Teams and counts

        /// <summary>
        /// Reloads the team list (from the offline cache when offline) into User.MyTeams. Known
        /// teams are updated in place, so selections and loaded record lists are kept. A failed
        /// reload leaves the list as it was.
        /// </summary>
        public async Task RefreshTeams()
        {
            bool offline = IsOffline;
            JObject reply = null;
            try
            {
                if (offline)
                {
                    reply = JObject.Parse(OfflineDataManager.GetTeams());
                }
                else
                {
                    reply = await TeamsServiceAPI.GetTeams(User.Instance.id, User.Instance.Organization.Id);
                }

                if (reply == null || User.ReadString(reply["status"]) == "error")
                {
                    Log.Instance.WriteLine("RefreshTeams - " + User.GetMessage(reply, "no reply"));
                    return;
                }

                ObservableCollection<Team> teams = JSONParser.ParseTeams(reply);
                User.Instance.MyTeamsJson = reply;
                // Keeps the cached team list current; the cache exists only with offline mode
                // on and a PIN set.
                if (!offline && Preferences.Instance.IsOfflineEnabled && !App.IsDownloadingOfflineData
                    && !string.IsNullOrEmpty(Properties.Settings.Default.OfflinePIN))
                {
                    OfflineDataManager.UpdateTeams(reply);
                }
                MergeTeams(User.Instance.MyTeams, teams);
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("RefreshTeams - " + ex.Message);
            }
        }

        private static void MergeTeams(ObservableCollection<Team> myTeams, ObservableCollection<Team> teams)
        {
            for (int i = 0; i < teams.Count; i++)
            {
                Team team = teams[i];
                Team existing = myTeams.FirstOrDefault(t => t.Id == team.Id);
                if (existing == null)
                {
                    myTeams.Insert(i, team);
                    continue;
                }

                // Only what the team list carries is copied; CreatedDate and UserId stay.
                existing.Name = team.Name;
                existing.MemberCount = team.MemberCount;
                existing.RecordCount = team.RecordCount;
                existing.IsCreator = team.IsCreator;
                existing.IsAdmin = team.IsAdmin;
                int index = myTeams.IndexOf(existing);
                if (index != i)
                {
                    myTeams.Move(index, i);
                }
            }
            while (myTeams.Count > teams.Count)
            {
                myTeams.RemoveAt(myTeams.Count - 1);
            }
        }

        /// <summary>
        /// Brings the personal, shared and favourite lists, whose counts the main window shows, in
        /// line with AllRecords: records no longer in AllRecords are dropped, and favourites that
        /// are no longer marked favourite.
        /// </summary>
        public void Refresh_AllRecordsCount()
        {
            User user = User.Instance;
            HashSet<int> allIds = new HashSet<int>(user.AllRecords.Select(r => r.Id));

            RemoveWhere(user.MyRecords, r => !allIds.Contains(r.Id));
            RemoveWhere(user.SharedRecords, r => !allIds.Contains(r.Id));
            RemoveWhere(user.FavoriteRecords, r => !allIds.Contains(r.Id) || !r.IsFavorite);
        }

        private static void RemoveWhere(ObservableCollection<Record> records, Func<Record, bool> remove)
        {
            for (int i = records.Count - 1; i >= 0; i--)
            {
                if (remove(records[i]))
                {
                    records.RemoveAt(i);
                }
            }
        }

        #endregion

        #region Folders

        /// <summary>
        /// Returns an ObservableCollection of Folder, or an ErrorObj when the server fails. Offline,
        /// the cached list is read; no cached list gives an empty one.
        /// </summary>
        public async Task<object> GetFolders()
        {
            JObject reply;
            if (IsOffline)
            {
                try
                {
                    reply = await OfflineDataManager.GetAllFolders();
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteLine("GetFolders - " + ex.Message);
                    return new ObservableCollection<Folder>();
                }
            }
            else
            {
                reply = await TeamsServiceAPI.GetFolderList();
            }

            ErrorObj error = ToErrorObj(reply, "Failed to load folders. Please try again.");
            if (error.Code != ErrorObj.ErrorCode.Success)
                return error;

            try
            {
                ObservableCollection<Folder> folders = ParseFolders(reply);
                User.Instance.FoldersJson = reply;
                return folders;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("GetFolders - " + ex.Message);
                return new ErrorObj() { Code = ErrorObj.ErrorCode.Failure, Message = "Failed to load folders. Please try again." };
            }
        }

        /// <summary>
        /// The folder list is the "response" array (or "folders").
        /// </summary>
        private static ObservableCollection<Folder> ParseFolders(JObject reply)
        {
            JArray jsonFolders = (reply["response"] as JArray) ?? (reply["folders"] as JArray);
            return jsonFolders == null ? new ObservableCollection<Folder>() : User.ParseFolders(jsonFolders);
        }

        public async Task<ErrorObj> AddFolder(string folderName)
        {
            JObject reply = await TeamsServiceAPI.CreateFolder(folderName);
            return ToErrorObj(reply, "Failed to add folder. Please try again.");
        }

        public async Task<ErrorObj> EditFolder(Folder folder)
        {
            JObject reply = await TeamsServiceAPI.EditFolder(folder);
            return ToErrorObj(reply, "Failed to rename folder. Please try again.");
        }

        public async Task<ErrorObj> DeleteFolder(int folderId)
        {
            JObject reply = await TeamsServiceAPI.DeleteFolder(folderId);
            return ToErrorObj(reply, "Failed to delete folder. Please try again.");
        }

        public async Task<ServiceResult> AddRecordToFolder(int folderId, IList<int> recordIds)
        {
            JObject reply = await TeamsServiceAPI.AddRecordToFolder(folderId, recordIds);
            ErrorObj error = ToErrorObj(reply, "Failed to move the record to the folder. Please try again.");
            return new ServiceResult()
            {
                Code = error.Code == ErrorObj.ErrorCode.Success ? ServiceAPIErrorCode.None : ServiceAPIErrorCode.Failure,
                Message = error.Message
            };
        }

        #endregion

        #region Record types

        /// <summary>
        /// Returns the user's own record types as a List of RecordType. A failure is shown to the
        /// user and gives an empty list.
        /// </summary>
        public async Task<object> GetRecordTypes()
        {
            JObject reply = await TeamsServiceAPI.GetRecordTypes();
            ErrorObj error = ToErrorObj(reply, "Failed to load record types. Please try again.");
            if (error.Code == ErrorObj.ErrorCode.Success)
            {
                try
                {
                    return JSONParser.ParseRecordTypes(reply);
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteLine("GetRecordTypes - " + ex.Message);
                    error.Message = "Failed to load record types. Please try again.";
                }
            }
            App.ShowMessage(error.Message, true);
            return new List<RecordType>();
        }

        public async Task<ErrorObj> AddRecordType(RecordType recordType)
        {
            JObject reply = await TeamsServiceAPI.CreateRecordType(recordType);
            return ToErrorObj(reply, "Failed to add record type. Please try again.");
        }

        public async Task<ErrorObj> EditRecordType(RecordType recordType)
        {
            JObject reply = await TeamsServiceAPI.EditRecordType(recordType);
            return ToErrorObj(reply, "Failed to update record type. Please try again.");
        }

        public async Task<ErrorObj> DeleteRecordType(int typeId)
        {
            JObject reply = await TeamsServiceAPI.DeleteRecordType(typeId);
            return ToErrorObj(reply, "Failed to delete record type. Please try again.");
        }

        #endregion

        #region Reply helpers

        /// <summary>
        /// Only status "error" or a missing reply count as failure, as elsewhere in the client.
        /// </summary>
        private static ErrorObj ToErrorObj(JObject reply, string failureMessage)
        {
            if (reply == null)
                return new ErrorObj() { Code = ErrorObj.ErrorCode.Failure, Message = failureMessage };

            if (User.ReadString(reply["status"]) == "error")
                return new ErrorObj() { Code = ErrorObj.ErrorCode.Failure, Message = User.GetMessage(reply, failureMessage) };

            return new ErrorObj() { Code = ErrorObj.ErrorCode.Success, Message = User.GetMessage(reply, "") };
        }

        #endregion
    }
}
