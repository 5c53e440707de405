using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// The signed-in user, shared by the whole process through Instance. ParseLoginResponse and
    /// ParseOrgDetails fill it from the server's replies; the record lists are never null.
    /// </summary>
    public class User : INotifyPropertyChanged
    {
        private static readonly User _instance = new User ();

        public static User Instance
        {
            get
            {
                return _instance;
            }
        }

        private const string PlaceholderPictureUri = "pack://application:,,,/ElroNex;component/Resources/images/Image-Placeholder-Round.png";

        private ObservableCollection<Record> _allRecords = new ObservableCollection<Record> ();
        private ObservableCollection<Record> _myRecords = new ObservableCollection<Record> ();
        private ObservableCollection<Record> _sharedRecords = new ObservableCollection<Record> ();
        private ObservableCollection<Record> _favoriteRecords = new ObservableCollection<Record> ();
        private ObservableCollection<Team> _myTeams = new ObservableCollection<Team> ();
        private ObservableCollection<Folder> _myFolders = new ObservableCollection<Folder> ();
        private ObservableCollection<Member> _members = new ObservableCollection<Member> ();
        private Organization _organization = new Organization ();
        // Kept as object so the login parsing never needs the WPF image types.
        private object _userProfilePicture;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Record> AllRecords { get { return _allRecords; } set { _allRecords = value ?? new ObservableCollection<Record> (); RaisePropertyChanged ("AllRecords"); } }
        public ObservableCollection<Record> MyRecords { get { return _myRecords; } set { _myRecords = value ?? new ObservableCollection<Record> (); RaisePropertyChanged ("MyRecords"); } }
        public ObservableCollection<Record> SharedRecords { get { return _sharedRecords; } set { _sharedRecords = value ?? new ObservableCollection<Record> (); RaisePropertyChanged ("SharedRecords"); } }
        public ObservableCollection<Record> FavoriteRecords { get { return _favoriteRecords; } set { _favoriteRecords = value ?? new ObservableCollection<Record> (); RaisePropertyChanged ("FavoriteRecords"); } }
        public ObservableCollection<Team> MyTeams { get { return _myTeams; } set { _myTeams = value ?? new ObservableCollection<Team> (); RaisePropertyChanged ("MyTeams"); } }
        public ObservableCollection<Folder> MyFolders { get { return _myFolders; } set { _myFolders = value ?? new ObservableCollection<Folder> (); RaisePropertyChanged ("MyFolders"); } }
        public Organization Organization { get { return _organization; } set { _organization = value ?? new Organization (); RaisePropertyChanged ("Organization"); } }
        /// <summary>
        /// The organisation's members other than this user.
        /// </summary>
        public ObservableCollection<Member> Members { get { return _members; } set { _members = value ?? new ObservableCollection<Member> (); RaisePropertyChanged ("Members"); } }

        public ImageSource UserProfilePicture { get { return (ImageSource)_userProfilePicture; } set { _userProfilePicture = value; RaisePropertyChanged ("UserProfilePicture"); } }
        public bool IsProfilePictureSet { get; set; }
        public bool IsCreator { get; set; }

        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        /// <summary>
        /// Sign-in goes through Google only, so no password is held; empty (not null) marks a
        /// Google session, whose browser sign-in is ended on sign-out.
        /// </summary>
        public string Password { get; set; }
        public string googleCode { get; set; }
        public string GoogleApps { get; set; }
        public string GoogleAccessToken { get; set; }
        public string GoogleIdToken { get; set; }
        public string GoogleRefreshToken { get; set; }
        public string GoogleAuthCode { get; set; }
        public string oauthCode { get; set; }

        /// <summary>
        /// Set once the server asks for a second factor, and kept after the code is verified.
        /// ChallengeToken is what the code verification sends back.
        /// </summary>
        public bool IsMultiFactorForced { get; set; }
        public string ChallengeToken { get; set; }
        public bool Subscribe { get; set; }

        /// <summary>
        /// Raw replies kept for the offline cache.
        /// </summary>
        public JObject LoginJSON { get; set; }
        public JObject TemplatesJson { get; set; }
        public JObject FoldersJson { get; set; }
        public JObject MyTeamsJson { get; set; }
        public JObject OrgDetailsJson { get; set; }

        public User ()
        {
            email = "";
            name = "";
            Password = "";
            GoogleIdToken = "";
            LoginJSON = new JObject ();
            // The template list shape that ParseRecordTypes reads.
            TemplatesJson = new JObject (new JProperty ("response", new JArray ()));
            FoldersJson = new JObject ();
            MyTeamsJson = new JObject ();
            OrgDetailsJson = new JObject ();
        }

        /// <summary>
        /// Reads a login (or second-factor verification) reply. An error reply sets err to Failure
        /// with the server's message; a reply holding "multiFactorForced" sets Failure,
        /// IsMultiFactorForced and ChallengeToken. Otherwise the user's details, and whatever
        /// organisation, members, teams, folders and templates the reply carries, are taken.
        /// </summary>
        public void ParseLoginResponse (ErrorObj err, JObject result)
        {
            if (result == null)
            {
                err.Code = ErrorObj.ErrorCode.Failure;
                err.Message = "Failed to login. Please try again.";
                return;
            }

            if (IsSet (result["multiFactorForced"]))
            {
                IsMultiFactorForced = true;
                ChallengeToken = ReadString (result["challenge_token"]);
                err.Code = ErrorObj.ErrorCode.Failure;
                err.Message = GetMessage (result, "Please enter the verification code.");
                return;
            }

            JObject user = result["user"] as JObject;
            string status = ReadString (result["status"]);
            if (status == "error" || (user == null && status != "success"))
            {
                IsMultiFactorForced = false;
                err.Code = ErrorObj.ErrorCode.Failure;
                err.Message = GetMessage (result, "Failed to login. Please try again.");
                return;
            }

            LoginJSON = result;

            if (user != null)
            {
                id = ReadInt (user["id"]);
                name = ReadString (user["name"]) ?? "";
                email = ReadString (user["email"]) ?? email;
                IsCreator = ReadFlag (user["is_creator"]) || ReadFlag (result["is_creator"]);
                GoogleApps = ReadString (user["google_apps"] ?? result["google_apps"]) ?? GoogleApps;
                googleCode = ReadString (user["google_code"] ?? result["google_code"]) ?? googleCode;

                string picPath = GetImagePath (user["image"]);
                IsProfilePictureSet = picPath != null;
                try
                {
                    LoadUserPicture (picPath);
                }
                catch (Exception ex) { Log.Instance.WriteLine ("ParseLoginResponse - " + ex.Message); }
            }

            ParseOrgDetails (result);

            var jsonFolders = result["folders"] as JArray;
            if (jsonFolders != null)
            {
                MyFolders = ParseFolders (jsonFolders);
                FoldersJson = new JObject (new JProperty ("folders", jsonFolders.DeepClone ()));
            }

            // Same shape as the template list reply, whose list sits under "response".
            if (result["templates"] is JArray)
                TemplatesJson = new JObject (new JProperty ("response", result["templates"].DeepClone ()));

            err.Code = ErrorObj.ErrorCode.Success;
            err.Message = "";
        }

        /// <summary>
        /// Reads an organisation reply: the "organization" object gives Id, Name and Logo, a
        /// "users" list the members, and a "teams" list replaces MyTeams. Parts the reply lacks
        /// are left as they were; an error reply changes nothing.
        /// </summary>
        public void ParseOrgDetails (JObject result)
        {
            if (result == null || ReadString (result["status"]) == "error")
                return;

            JObject org = result["organization"] as JObject;
            if (org != null)
            {
                Organization.Id = ReadInt (org["id"]);
                Organization.Name = ReadString (org["name"]);
                string logo = ReadString (org["logo"]);
                Organization.Logo = string.IsNullOrEmpty (logo) ? null : logo;
            }

            JToken jsonUsers = result["users"] ?? (org != null ? org["users"] : null);
            if (jsonUsers != null && (jsonUsers is JArray || jsonUsers is JObject))
            {
                ObservableCollection<Member> orgMembers = new ObservableCollection<Member> ();
                ObservableCollection<Member> otherMembers = new ObservableCollection<Member> ();
                foreach (JObject jsonMember in GetObjects (jsonUsers))
                {
                    Member member = new Member
                    {
                        Id = ReadInt (jsonMember["user_id"] ?? jsonMember["id"]),
                        Name = ReadString (jsonMember["name"]) ?? "",
                        Email = ReadString (jsonMember["email"]) ?? "",
                        IsCreator = ReadFlag (jsonMember["is_creator"]),
                        IsAdmin = ReadFlag (jsonMember["is_admin"]),
                        IsOrgAdmin = ReadFlag (jsonMember["isOrgAdmin"])
                    };
                    string picPath = GetImagePath (jsonMember["image"]);
                    if (picPath != null)
                    {
                        try
                        {
                            LoadMemberPicture (member, picPath);
                        }
                        catch (Exception) { }
                    }

                    orgMembers.Add (member);
                    if (member.Id != id)
                        otherMembers.Add (member);
                }
                Organization.Members = orgMembers;
                Members = otherMembers;
            }

            if (result["teams"] is JArray)
            {
                // A team list of another shape leaves MyTeams as it was.
                try
                {
                    MyTeams = JSONParser.ParseTeams (result);
                    MyTeamsJson = new JObject (new JProperty ("teams", result["teams"].DeepClone ()));
                }
                catch (Exception ex) { Log.Instance.WriteLine ("ParseOrgDetails - " + ex.Message); }
            }
        }

        /// <summary>
        /// Each folder has id and name, and may have user_id and description.
        /// </summary>
        internal static ObservableCollection<Folder> ParseFolders (JArray jsonFolders)
        {
            ObservableCollection<Folder> folders = new ObservableCollection<Folder> ();
            foreach (JObject jsonFolder in GetObjects (jsonFolders))
            {
                folders.Add (new Folder
                {
                    Id = ReadInt (jsonFolder["id"]),
                    Name = ReadString (jsonFolder["name"]) ?? "",
                    UserId = ReadInt (jsonFolder["user_id"]),
                    Description = ReadString (jsonFolder["description"])
                });
            }
            return folders;
        }

        /// <summary>
        /// Without a usable address the round placeholder is shown.
        /// </summary>
        private void LoadUserPicture (string path)
        {
            Uri uri;
            if (path == null || !Uri.TryCreate (path, UriKind.Absolute, out uri))
                uri = new Uri (PlaceholderPictureUri);
            UserProfilePicture = new BitmapImage (uri);
        }

        private static void LoadMemberPicture (Member member, string path)
        {
            member.ProfilePic = new BitmapImage (new Uri (path));
        }

        /// <summary>
        /// The server sends a picture either as a plain address or as a JSON array whose first
        /// object holds the address as its first value, e.g. [{"url":"https://…/a.png"}]. Returns
        /// null when there is none.
        /// </summary>
        private static string GetImagePath (JToken image)
        {
            if (image == null || image.Type == JTokenType.Null)
                return null;

            JArray images = image as JArray;
            if (images == null)
            {
                string text = image.ToString ().Trim ();
                if (text.Length == 0)
                    return null;
                if (!text.StartsWith ("["))
                    return text;
                try
                {
                    images = JArray.Parse (text);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            if (images.Count == 0)
                return null;
            JObject first = images[0] as JObject;
            if (first == null || !first.HasValues)
                return ReadString (images[0]);
            return ReadString (FirstValue (first));
        }

        private static JToken FirstValue (JObject obj)
        {
            foreach (JProperty property in obj.Properties ())
                return property.Value;
            return null;
        }

        /// <summary>
        /// The members of a list, or the values of an object keyed by id.
        /// </summary>
        private static IEnumerable<JObject> GetObjects (JToken token)
        {
            IEnumerable<JToken> items = token is JObject ? ((JObject)token).PropertyValues () : token.Children ();
            foreach (JToken item in items)
            {
                JObject obj = item as JObject;
                if (obj != null)
                    yield return obj;
            }
        }

        /// <summary>
        /// Present and not false, 0 or null; an object counts as set.
        /// </summary>
        private static bool IsSet (JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return false;
            string text = ReadString (token);
            return text == null || (text != "0" && !string.Equals (text, "false", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The service's text of a reply: "response", else "message" or "error"; a list there is
        /// not a message. Without a reply or a text the fallback is given.
        /// </summary>
        internal static string GetMessage (JObject result, string fallback)
        {
            if (result == null)
                return fallback;
            string message = ReadString (result["response"]) ?? ReadString (result["message"]) ?? ReadString (result["error"]);
            return string.IsNullOrEmpty (message) ? fallback : message;
        }

        /// <summary>
        /// Only plain values are read; objects, lists and JSON null give null.
        /// </summary>
        internal static string ReadString (JToken token)
        {
            JValue value = token as JValue;
            if (value == null || value.Type == JTokenType.Null)
                return null;
            return value.ToString ();
        }

        internal static int ReadInt (JToken token)
        {
            int number;
            return int.TryParse (ReadString (token), out number) ? number : 0;
        }

        /// <summary>
        /// true, 1 and "1" count as set; anything else, including a missing value, does not.
        /// </summary>
        private static bool ReadFlag (JToken token)
        {
            string text = ReadString (token);
            if (text == null)
                return false;
            int number;
            if (int.TryParse (text, out number))
                return number != 0;
            return string.Equals (text, "true", StringComparison.OrdinalIgnoreCase);
        }

        private void RaisePropertyChanged (string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler (this, new PropertyChangedEventArgs (propertyName));
            }
        }
    }
}
