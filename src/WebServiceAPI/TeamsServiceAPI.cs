/*
 * Wraps the server's REST endpoints in static async methods. Each method builds a request, sends
 * it through the shared NetworkCall instance and returns the reply parsed as a JObject. Most
 * methods write a JSON body with a JsonTextWriter over a StringBuilder. Some send multipart form
 * data carrying file bytes, and reads are plain GET calls on a base URL from Constants plus one of
 * the path constants below, sometimes with an id appended. Server replies pass through
 * ParseResponse, which returns null for text that is not a JSON object, so callers check for null
 * as well as for the fields they expect. The single private instance registers itself as
 * NetworkCall's unauthorized callback; its OnUnauthorized logs in again with the credentials held
 * in User.Instance and raises refCallbackCriticalAuthError if that fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElroNex.DataObjects;
using Microsoft.Win32;
using System.Net;

namespace ElroNex.WebServiceAPI
{
    /// <summary>
    /// Every request method is static and needs no object; the class implements
    /// IUnauthorizedCallback only so that the one instance in Instance can be handed to
    /// NetworkCall.
    /// </summary>
    class TeamsServiceAPI : IUnauthorizedCallback
    {
        /// <summary>
        /// Created by the static field initializer, which runs before any static field of the class
        /// is first read. Every request method reads a path constant to build its URL, so the
        /// constructor has registered the callback before the first request goes out.
        /// </summary>
        private static TeamsServiceAPI Instance = new TeamsServiceAPI();
        /// <summary>
        /// The paths are relative and are appended to Constants.Instance.API_BASE or API_BASE2,
        /// depending on the method. Entries ending in "/" get an id appended, so API_RECORDS_TEAM
        /// with team 42 becomes "passwords/team/42".
        /// </summary>
        static private string API_LOGIN                 = "login";
        static private string API_LOGOUT                = "logout";
        static private string API_OAUTH_GOOGLE_PASSWORD = "oauth/google/password";
        static private string API_OAUTH_GOOGLE = "oauth/google";
        static private string API_ORG_USERS_ADD         = "organizations/users/add";
        static private string API_ORG_USERS_REMOVE      = "organizations/users/remove";
        static private string API_ORG_GET               = "organizations";
        static private string API_ORG_LEAVE             = "organizations/leave";
        static private string API_ORG_GET_USERS         = "organizations/users";
        static private string API_ORG_STORE             = "organizations/store";
        static private string API_ORG_UPDATE_LOGO       = "organizations/update/logo";
        static private string API_ORG_UPDATE_NAME       = "organizations/update/name";
        static private string API_ORG_UPDATE_ROLE       = "organizations/user/role";
        static private string API_RECORD_CREATE         = "passwords/create";
        static private string API_RECORD_ATTACHMENT     = "passwords/attachments";
        static private string API_RECORD_DELETE         = "passwords/delete";
        static private string API_RECORD_GET            = "passwords/record";
        static private string API_RECORD_UPDATE_PERMISSIONS = "passwords/update/editors";
        static private string API_RECORD_UPDATE         = "passwords/update/detail/field";
        static private string API_RECORD_TAG_UPDATE     = "passwords/update/tags";
        static private string API_RECORD_TEAMS          = "passwords/update/teams";
        static private string API_RECORD_FIELD_UPDATE   = "passwords/update/field";
        static private string API_RECORDS_ORG_          = "passwords/organization";
        static private string API_RECORD_ATTACHMENT_GET = "passwords/file/";
        static private string API_RECORDS_TEAM          = "passwords/team/";
        static private string API_RECORDS_USER          = "passwords/user";
        static private string API_RECORD_ACTIVITY       = "activity/record/";
        static private string API_RECORD_MOVETO_ORG     = "passwords/to/organization";
        static private string API_RECORDS_ORG_FULL      = "passwords/organization/full";
        static private string API_RECORDS_USER_FULL     = "passwords/user/full";
        static private string API_RECORDS_COMMENT_NEW = "passwords/comments/new";
        static private string API_RECORDS_FAVORITE_CREATE = "passwords/favorite/create";
        static private string API_RECORDS_FAVORITE_DELETE = "passwords/favorite/delete";
        static private string API_RECORDS_FAVORITES = "passwords/favorites";
        static private string API_RECORDS_ONETIME_CREATE = "passwords/onetime/create";

        /// <summary>
        /// Used by UpdateRecord against API_BASE2. It is separate from the field-level update paths
        /// above, which the other update methods use against API_BASE.
        /// </summary>
        static private string API_RECORD_UPDATE2 = "passwords/update";

        /// <summary>
        /// These three listing paths are read with GET against API_BASE2, not API_BASE.
        /// </summary>
        static private string API_RECORDS_ALL = "records/all";
        static private string API_RECORDS_BY_USER = "records/user";
        static private string API_RECORDS_SHARED = "records/shared";

        static private string API_TEAM_USER_ADD          = "teams/users/add";
        static private string API_TEAM_CREATE            = "teams/create";
        static private string API_TEAM_DELETE            = "teams/delete/";
        static private string API_TEAM_GET               = "teams/";
        static private string API_TEAM_USER_REMOVE       = "teams/users/remove";
        static private string API_TEAM_UPDATE            = "teams/update";
        static private string API_TEAM_USER_ROLE         = "teams/users/role";
        static private string API_TEAM_USER_ALL = "teams/users/all";

        /// <summary>
        /// CreateFolder appends the escaped folder name directly after this trailing slash, so the
        /// name becomes the last path segment.
        /// </summary>
        static private string API_FOLDER_CREATE = "folders/create/";
        static private string API_FOLDER_GET = "folders";

        /// <summary>
        /// Target of MigrateFromSplashID, which posts an email and password for another account
        /// here on API_BASE2.
        /// </summary>
        static private string API_MIGRATE_SPLASHID = "passwords/import/splsafe";

        static private string API_ALLTEMPLATE_TYPES = "passwords/types/all";
        static private string API_RECORD_TYPES = "passwords/types/user";
        static private string API_RECORDTYPE_DELETE = "passwords/types/delete";
        static private string API_RECORDTYPE_EDIT = "passwords/types/edit";
        static private string API_RECORDTYPE_CREATE = "passwords/types/new";

        static private string API_USER_REGISTER = "users/store";
        static private string API_USER_CHANGE_PWD = "users/password/change";
        static private string API_USER_INVITE_DELETE = "users/invite/delete";
        static private string API_USER_INVITE = "users/invite";
        static private string API_USER_RESET_PASSWORD = "users/password/reset";
        static private string API_USER_ASK_RESET_PASSWORD = "users/ask/reset/try";
        static private string API_USER_CHALLENGE_VERIFY = "users/challenge/verify";
        static private string API_USER_GETINFO = "users/getinfo";
        static private string API_USER_NOTIFICATION_ALL = "users/notifications/all";

        static private string API_USER_PROFILE_PIC = "users/profile/update";
        static private string API_USER_PROFILE_CLEAR = "users/profile/clear";

        /// <summary>
        /// A complete URL rather than a relative path. CallIconFinderApi fills the {0} placeholder
        /// with the escaped search text and fetches it without NetworkCall, so no base URL or
        /// session applies.
        /// </summary>
        static private string API_ICON_FINDER = "https://api.iconfinder.com/v2/icons/search?query={0}&count=10&style=&vector=all&premium=0&minimum_size=128&style=flat&access_token=YOUR_ICONFINDER_ACCESS_TOKEN";

        /// <summary>
        /// Raised by OnUnauthorized when a silent re-login fails. It is read there without a null
        /// check, so other code has to assign it before any request can be rejected as
        /// unauthorized.
        /// </summary>
        public static ICallbackCriticalAuthError refCallbackCriticalAuthError = null;

        /// <summary>
        /// Private, so only the Instance initializer constructs it. Assigning this as
        /// UnauthorizedCallback gives NetworkCall the object whose OnUnauthorized performs the
        /// re-login.
        /// </summary>
        private TeamsServiceAPI()
        {
            NetworkCall.Instance.UnauthorizedCallback = this;
        }

        public static async Task<JObject> Login(string email, string passwrd)
        {
            // Build Login request params
            StringBuilder json = new StringBuilder();
            // Disposing the JsonTextWriter at the end of the using block flushes all output into
            // the StringBuilder, so json.ToString() has to run after the block. Every JSON-body
            // method below follows the same pattern.
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                // {"email":"test@test","password":"password"}
                writer.WriteStartObject();

                writer.WritePropertyName("email");
                writer.WriteValue(email);

                writer.WritePropertyName("password");
                writer.WriteValue(passwrd);

                writer.WriteEndObject();
            }

            // Send Login request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_LOGIN, json.ToString());
            // ParseResponse logs the error and returns null for unparsable text, so null here
            // means the reply was not a JSON object. A rejected login that still returns JSON
            // comes back as a normal JObject.
            return ParseResponse(res);
        }

        /// <summary>
        /// Logout is a GET with no body; its reply is parsed like any other.
        /// </summary>
        public static async Task<JObject> Logout()
        {
            // Send Logout request
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_LOGOUT);
            return ParseResponse(res);
        }

        /// <summary>
        /// Posts the Google sign-in data to "oauth/google" on API_BASE. is_mobile is fixed at 1,
        /// and name, email and user_id are written as given, so a null goes out as JSON null.
        /// </summary>
        public static async Task<JObject> LoginWithGoogle(String googleCode, String name, String email, String userId, String id_token)
        {
            // Build Login request params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                
                writer.WriteStartObject();

                writer.WritePropertyName("code");
                writer.WriteValue(googleCode);

                writer.WritePropertyName("is_mobile");
                writer.WriteValue(1);

                writer.WritePropertyName("name");
                writer.WriteValue(name);

                writer.WritePropertyName("email");
                writer.WriteValue(email);

                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);

                // id_token is included only when its length is above zero. An empty string leaves
                // the property out of the object entirely instead of sending "".
                if (id_token.Length > 0)
                {
                    writer.WritePropertyName("id_token");
                    writer.WriteValue(id_token);
                }

                writer.WriteEndObject();

            }

            // Send Login request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_OAUTH_GOOGLE, json.ToString());
            return ParseResponse(res);

        }

        /// <summary>
        /// Used both for the first sign-in and for the silent re-login in OnUnauthorized, which
        /// passes true for bIsLogin. The body holds only google_code, password and is_login.
        /// </summary>
        public static async Task<JObject> LoginWithGooglePassword(String googleCode, String password, bool bIsLogin)
        {
            // Build Login request params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {

                writer.WriteStartObject();

                writer.WritePropertyName("google_code");
                writer.WriteValue(googleCode);

                writer.WritePropertyName("password");
                writer.WriteValue(password);

                writer.WritePropertyName("is_login");
                // The flag is a C# bool, so it is written as JSON true or false, not as the
                // "1"/"0" strings that several other methods send.
                writer.WriteValue(bIsLogin);

                writer.WriteEndObject();
                
            }

            // Send Login request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_OAUTH_GOOGLE_PASSWORD, json.ToString());
            return ParseResponse(res);

        }

        /// <summary>
        /// A bare GET on "organizations". No id or body is sent; the request carries only the path.
        /// </summary>
        public static async Task<JObject> GetOrganizationDetails()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_ORG_GET);
            return ParseResponse(res);
        }
        
        /// <summary>
        /// The same bare GET pattern as GetOrganizationDetails, against the organization users
        /// path.
        /// </summary>
        public static async Task<JObject> GetOrganizationUsersList()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_ORG_GET_USERS);
            return ParseResponse(res);
        }
        
        /// <summary>
        /// An empty or null logoURL means removal: the form then carries remove_logo "true" instead
        /// of a new_logo file part. The form uses NetworkCall.Boundary as its separator.
        /// </summary>
        public static async Task<JObject> UpdateOrgLogo(string logoURL)
        {
            // Read the [logo] image.
            MultipartFormDataContent formContent = new MultipartFormDataContent(NetworkCall.Boundary);
            if (!string.IsNullOrEmpty(logoURL))
            {
                // The whole file is read into memory synchronously before the request starts. A
                // missing path makes File.ReadAllBytes throw here, before anything is sent.
                ByteArrayContent image = new ByteArrayContent(File.ReadAllBytes(logoURL));
                // Only the file name is used for the part, so the local folder path is not sent.
                formContent.Add(image, "new_logo", Path.GetFileName(logoURL));
            }
            else
            {
                // In this branch the form holds no file at all, only the single remove_logo text
                // part.
                formContent.Add(new StringContent("true"), "remove_logo");
            }

            string res = await NetworkCall.Instance.PostRequestMultipart(Constants.Instance.API_BASE + API_ORG_UPDATE_LOGO, formContent);
            return ParseResponse(res);
        }

        /// <summary>
        /// The body is {"user_id":n}, posted to the organization user remove path on API_BASE.
        /// </summary>
        public static async Task<JObject> RemoveOrgMember(int userId)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_ORG_USERS_REMOVE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// The body is {"new_name":...}; a null name is written as JSON null.
        /// </summary>
        public static async Task<JObject> UpdateOrgName(string newName)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("new_name");
                writer.WriteValue(newName);
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_ORG_UPDATE_NAME, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// organization_id and user_id stay JSON numbers, but the role is converted to its decimal
        /// text. Role 2 therefore goes out as "value":"2".
        /// </summary>
        public static async Task<JObject> UpdateOrgUserRole(int orgId, int userId, int role)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                writer.WritePropertyName("organization_id");
                writer.WriteValue(orgId);
                
                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);

                writer.WritePropertyName("value");
                writer.WriteValue(role.ToString());
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_ORG_UPDATE_ROLE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Creates a record of the given template type and posts it to API_BASE2. The body lists
        /// every field of newRecord, then the note, the reminder, the ids of the editor teams and
        /// members, and the tags string.
        /// </summary>
        public static async Task<JObject> CreateRecord(int type_id, Record newRecord)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                writer.WritePropertyName("type_id");
                writer.WriteValue(type_id);

                writer.WritePropertyName("description");
                writer.WriteValue(newRecord.Description);

                writer.WritePropertyName("favorite");
                // This endpoint takes booleans as the numbers 1 and 0, so a favorite record sends
                // "favorite":1.
                writer.WriteValue(newRecord.IsFavorite ? 1 : 0);

                writer.WritePropertyName("field");
                writer.WriteStartArray();

                // Every field is written, whatever its Id, and none of them carries a pk.
                // UpdateRecord instead splits fields by Id.
                foreach (RecordField field in newRecord.Fields)
                {
                    writer.WriteStartObject();
                        
                        // Each field object carries type, label, value and mask in that order,
                        // with the values exactly as the RecordField holds them.
                        writer.WritePropertyName("type");
                        writer.WriteValue(field.Type);

                        writer.WritePropertyName("label");
                        writer.WriteValue(field.Label);

                        writer.WritePropertyName("value");
                        writer.WriteValue(field.Value);

                        writer.WritePropertyName("mask");
                        // Convert.ToUInt16 turns the bool into 1 or 0, so mask goes out as a
                        // number, not as true or false.
                        writer.WriteValue(Convert.ToUInt16(field.IsMask));

                    writer.WriteEndObject();
                }

                writer.WriteEndArray();

                writer.WritePropertyName("note");
                writer.WriteValue(newRecord.Note);

                writer.WritePropertyName("remind_at");
                writer.WriteValue(newRecord.RemindDate);

                // Only teams marked IsEditor are listed. With three teams of which one is an
                // editor, the array holds that one id. With no editors it is [], the same as when
                // Teams is empty.
                writer.WritePropertyName("teams");
                if(newRecord.Teams.Count>0)
                {
                    writer.WriteStartArray();
                    foreach (EditorTeam team in newRecord.Teams)
                    {
                        if (team.IsEditor)
                        {
                            writer.WriteValue(team.Id);
                        }
                    }
                    writer.WriteEndArray();
                }
                else
                {
                    // This branch writes the same [] the loop produces when nothing matches, so
                    // "teams" is always present as an array and never as null.
                    writer.WriteStartArray();    
                    writer.WriteEndArray();
                }

                // The same rule as for teams: only members with IsEditor set contribute their ids,
                // and "editors" is always written as an array.
                writer.WritePropertyName("editors");

                if (newRecord.Members.Count>0)
                {
                    writer.WriteStartArray();
                    foreach (EditorMember member in newRecord.Members)
                    {
                        if (member.IsEditor)
                        {
                            writer.WriteValue(member.Id);
                        }
                    }
                    writer.WriteEndArray();
                }
                else
                {
                    writer.WriteStartArray();                    
                    writer.WriteEndArray();
                }

                writer.WritePropertyName("tags");
                // Tags go as one string built by the record, not as a JSON array. UpdateRecordTags
                // sends an array of names instead.
                writer.WriteValue(newRecord.GetTagsAsCommaSeparatedString());

                writer.WriteEndObject();
            }


            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_RECORD_CREATE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Sends the full current state of a record to "passwords/update" on API_BASE2 in one
        /// request. The body holds existing fields, new fields, ids to delete, the note, the
        /// reminder, editor teams and members, and tags. Fields are split between two arrays by
        /// their Id.
        /// </summary>
        internal static async Task<JObject> UpdateRecord(Record currentRecord, List<RecordField> deletedFields)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                // The record is identified by its Id under record_id; CreateRecord sends type_id
                // in this position instead.
                writer.WritePropertyName("record_id");
                writer.WriteValue(currentRecord.Id);

                writer.WritePropertyName("description");
                writer.WriteValue(currentRecord.Description);

                writer.WritePropertyName("favorite");
                writer.WriteValue(currentRecord.IsFavorite ? 1 : 0);

                writer.WritePropertyName("field");
                writer.WriteStartArray();

                foreach (RecordField field in currentRecord.Fields)
                {
                    // Fields with a positive Id count as stored fields and carry it as "pk". For
                    // fields with Ids 5, 0 and -1, only the one with Id 5 lands in this array.
                    if (field.Id > 0)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("pk");
                        writer.WriteValue(field.Id);
                        
                        writer.WritePropertyName("type");
                        writer.WriteValue(field.Type);

                        writer.WritePropertyName("label");
                        writer.WriteValue(field.Label);

                        writer.WritePropertyName("value");
                        writer.WriteValue(field.Value);

                        writer.WritePropertyName("mask");
                        writer.WriteValue(Convert.ToUInt16(field.IsMask));

                        writer.WriteEndObject();
                    }
                }

                writer.WriteEndArray();

                writer.WritePropertyName("new_fields");
                writer.WriteStartArray();
                foreach (RecordField field in currentRecord.Fields)
                {
                    // This test is the complement of the one above, so each field lands in exactly
                    // one of the two arrays. In the 5, 0, -1 example, the 0 and -1 fields go here,
                    // without a pk.
                    if (field.Id <= 0)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("type");
                        writer.WriteValue(field.Type);

                        writer.WritePropertyName("label");
                        writer.WriteValue(field.Label);

                        writer.WritePropertyName("value");
                        writer.WriteValue(field.Value);

                        writer.WritePropertyName("mask");
                        writer.WriteValue(Convert.ToUInt16(field.IsMask));

                        writer.WriteEndObject();
                    }
                }
                writer.WriteEndArray();

                // Only the Id of each deleted field is sent. The array is always written and is
                // empty when nothing was removed, whereas UpdateRecordDetails leaves the property
                // out in that case.
                writer.WritePropertyName("delete_fields");
                writer.WriteStartArray();
                foreach(RecordField field in deletedFields)
                {
                    writer.WriteValue(field.Id);
                }
                writer.WriteEndArray();

                writer.WritePropertyName("note");
                writer.WriteValue(currentRecord.Note);

                writer.WritePropertyName("remind_at");
                writer.WriteValue(currentRecord.RemindDate);

                // The same editor filtering as in CreateRecord: teams and members without IsEditor
                // are dropped, and both arrays are always present.
                writer.WritePropertyName("teams");
                if (currentRecord.Teams.Count > 0)
                {
                    writer.WriteStartArray();
                    foreach (EditorTeam team in currentRecord.Teams)
                    {
                        if (team.IsEditor)
                        {
                            writer.WriteValue(team.Id);
                        }
                    }
                    writer.WriteEndArray();
                }
                else
                {
                    writer.WriteStartArray();
                    writer.WriteEndArray();
                }

                writer.WritePropertyName("editors");

                if (currentRecord.Members.Count > 0)
                {
                    writer.WriteStartArray();
                    foreach (EditorMember member in currentRecord.Members)
                    {
                        if (member.IsEditor)
                        {
                            writer.WriteValue(member.Id);
                        }
                    }
                    writer.WriteEndArray();
                }
                else
                {
                    writer.WriteStartArray();
                    writer.WriteEndArray();
                }

                // The tags string is rebuilt from currentRecord, so it replaces whatever tag text
                // the record had before.
                writer.WritePropertyName("tags");
                writer.WriteValue(currentRecord.GetTagsAsCommaSeparatedString());

                writer.WriteEndObject();
            }

            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_RECORD_UPDATE2, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// One endpoint serves two actions, chosen by fileNamePath. An empty or null path deletes
        /// the attachment with attachmentId; any other path uploads that file for recordId, and
        /// attachmentId is then not sent.
        /// </summary>
        public static async Task<JObject> CreateUpdateAttachment(int recordId, int orgId, string fileNamePath, int attachmentId)
        {
            // This form uses its own fixed boundary string, where the other multipart methods use
            // NetworkCall.Boundary.
            MultipartFormDataContent formContent = new MultipartFormDataContent("----WebKitFormBoundary7MA4YWxkTrZu0gW");
            if (string.IsNullOrEmpty(fileNamePath))
            {
                // Delete
                formContent.Add(new StringContent(Convert.ToString(attachmentId)), "attachment_id");
                // A delete sends only attachment_id and delete "true"; recordId and orgId are not
                // used on this path.
                formContent.Add(new StringContent("true"), "delete");
            }
            else
            {
                // Create
                ByteArrayContent image = new ByteArrayContent(File.ReadAllBytes(fileNamePath));
                // The file part is named "file" and carries only the file name, not its folder.
                formContent.Add(image, "file", Path.GetFileName(fileNamePath));
                // Form fields are strings, so the record id is sent as its decimal text.
                formContent.Add(new StringContent(Convert.ToString(recordId)), "record_id");

                // If orgId is 0, inform the API to set the org_id to be NULL.
                if (orgId != 0) formContent.Add(new StringContent(Convert.ToString(orgId)), "organization_id");
                else formContent.Add(new StringContent("null"), "organization_id");
            }

            string res = await NetworkCall.Instance.PostRequestMultipart(Constants.Instance.API_BASE + API_RECORD_ATTACHMENT, formContent);
            return ParseResponse(res);
        }

        /// <summary>
        /// Deletes one or more records in one call to API_BASE2. Ids 3 and 7 give
        /// {"record_id":[3,7]}; an empty list sends an empty array.
        /// </summary>
        public static async Task<JObject> DeleteRecord(List<int> recordIds)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_id");
                writer.WriteStartArray();
                foreach (int id in recordIds)
                {
                    writer.WriteValue(id);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_RECORD_DELETE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Fetches one record by posting its id with is_organization, a JSON boolean, to API_BASE2.
        /// Unlike the list reads, it is a POST with a body rather than a GET.
        /// </summary>
        public static async Task<JObject> GetRecord(int id,bool bIsOrg)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("id");
                writer.WriteValue(id);
                writer.WritePropertyName("is_organization");
                writer.WriteValue(bIsOrg);
                
                writer.WriteEndObject();
            }

            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_RECORD_GET, json.ToString());
            return ParseResponse(res);

        }

        /// <summary>
        /// Shared by every method that returns a server reply. JObject.Parse turns the text into a
        /// JObject; a JsonReaderException, raised for text that is not a valid JSON object, is
        /// logged and turned into null. Exceptions of any other type are not caught and reach the
        /// caller.
        /// </summary>
        private static JObject ParseResponse(String json)
        {
            try
            {
                return JObject.Parse(json);
            }
            catch (JsonReaderException e)
            {
                // Only the exception message is logged, not the reply text.
                Log.Instance.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sets the teams of several records at once. Records [4,9] and teams with Ids 2 and 5 give
        /// {"record_id":[4,9],"value":[2,5]}. Unlike CreateRecord, no IsEditor filter applies, so
        /// every team passed in is sent.
        /// </summary>
        public static async Task<JObject> UpdateRecordTeams(List<int> recordIds, List<Team> teamsRecordAvailableTo)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_id");
                writer.WriteStartArray();
                foreach (int id in recordIds)
                {
                    writer.WriteValue(id);
                }
                writer.WriteEndArray();
                writer.WritePropertyName("value");
                writer.WriteStartArray();
                foreach (Team t in teamsRecordAvailableTo)
                {
                    writer.WriteValue(t.Id);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORD_TEAMS, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// The same body shape as UpdateRecordTeams, with member Ids as value; every member in
        /// recordEditors is sent, with no filter.
        /// </summary>
        public static async Task<JObject> UpdateRecordPermissions(List<int> recordIds, List<Member> recordEditors)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_id");
                writer.WriteStartArray();
                foreach (int id in recordIds)
                {
                    writer.WriteValue(id);
                }
                writer.WriteEndArray();
                writer.WritePropertyName("value");
                writer.WriteStartArray();
                foreach (Member m in recordEditors)
                {
                    writer.WriteValue(m.Id);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORD_UPDATE_PERMISSIONS, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// A field-level variant of UpdateRecord, sent to "passwords/update/detail/field" on
        /// API_BASE. It carries only the record and field lists, not note, tags or editors.
        /// </summary>
        public static async Task<JObject> UpdateRecordDetails(int orgId, int recordId, ObservableCollection<RecordField> fields, 
            List<RecordField> deletedFields)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                // An orgId of 0 is written as JSON null rather than the number 0, so the property
                // is present in both cases.
                writer.WritePropertyName("organization_id");
                if (orgId==0) writer.WriteNull();
                else writer.WriteValue(orgId);

                writer.WritePropertyName("record_id");
                writer.WriteValue(recordId);

                writer.WritePropertyName("field");
                writer.WriteStartArray();

                foreach (RecordField field in fields)
                {
                    // Positive Ids are existing fields and carry their pk, as in UpdateRecord.
                    if (field.Id > 0)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("pk");
                        writer.WriteValue(field.Id);

                        writer.WritePropertyName("type");
                        writer.WriteValue(field.Type);

                        writer.WritePropertyName("label");
                        writer.WriteValue(field.Label);

                        writer.WritePropertyName("value");
                        writer.WriteValue(field.Value);

                        writer.WritePropertyName("mask");
                        writer.WriteValue(Convert.ToUInt16(field.IsMask));

                        writer.WriteEndObject();
                    }
                }

                writer.WriteEndArray();

                writer.WritePropertyName("new_fields");
                writer.WriteStartArray();
                foreach (RecordField field in fields)
                {
                    // Only fields whose Id is exactly 0 are written into new_fields here.
                    if (field.Id == 0)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("type");
                        writer.WriteValue(field.Type);

                        writer.WritePropertyName("label");
                        writer.WriteValue(field.Label);

                        writer.WritePropertyName("value");
                        writer.WriteValue(field.Value);

                        writer.WritePropertyName("mask");
                        writer.WriteValue(Convert.ToUInt16(field.IsMask));

                        writer.WriteEndObject();
                    }
                }
                writer.WriteEndArray();

                // delete_fields is omitted when no field was removed. The body then holds only
                // organization_id, record_id, field and new_fields.
                if (deletedFields.Count>0)
                {
                    writer.WritePropertyName("delete_fields");
                    writer.WriteStartArray();
                    foreach (RecordField field in deletedFields)
                    {
                        writer.WriteValue(field.Id);
                    }
                    writer.WriteEndArray();
                }

                writer.WriteEndObject();
            }

            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORD_UPDATE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Replaces a record's tags with the names in tags, sent as a JSON array of strings. For
        /// the names "work", "" and "bank", the array is ["work","bank"], because null or empty
        /// names are skipped.
        /// </summary>
        public static async Task<JObject> UpdateRecordTags(int recordId, ICollection<RecordTag> tags)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_id");
                writer.WriteValue(recordId);
                writer.WritePropertyName("value");
                writer.WriteStartArray();
                foreach (RecordTag t in tags)
                {
                    if (!string.IsNullOrEmpty(t.Name)) writer.WriteValue(t.Name);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORD_TAG_UPDATE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Updates a record through a multipart form on the field update path. With an image path,
        /// it uploads that file as the icon and sets image_only. Otherwise, it sends fieldName and
        /// fieldValue as name and value. Part names are passed already wrapped in double quotes,
        /// unlike those in the multipart methods above.
        /// </summary>
        public static async Task<JObject> UpdateRecordUserIcon(int id, int orgId, bool imageOnly, string imageFileName, string fieldName = "", string fieldValue = "")
        {
            // Create
            MultipartFormDataContent formContent = new MultipartFormDataContent(NetworkCall.Boundary);

            // Add Record ID
            formContent.Add(new StringContent(Convert.ToString(id)), "\"pk\"");

            // Add Organization - if Zero, Inform the API to set the org_id to be NULL.
            if (orgId != 0) formContent.Add(new StringContent(Convert.ToString(orgId)), "\"organization_id\"");
            else formContent.Add(new StringContent(""), "\"organization_id\"");
            
            // A non-empty path selects the image branch. An empty one selects the name/value
            // branch, whose parameters default to empty strings.
            if (imageFileName.Length > 0)
            {
                // As in the other upload methods, the file is read whole and synchronously; a
                // missing file throws before the request is sent.
                ByteArrayContent image = new ByteArrayContent(File.ReadAllBytes(imageFileName));
                // The MIME type is looked up from the file extension in the Windows registry's
                // HKEY_CLASSES_ROOT Content Type value; an extension without one is sent as
                // application/octet-stream.
                string mimeType = Registry.GetValue("HKEY_CLASSES_ROOT\\" + Path.GetExtension(imageFileName), "Content Type", null) as string;
                image.Headers.ContentType = MediaTypeHeaderValue.Parse(mimeType ?? "application/octet-stream");

                // Specify Type [image]
                formContent.Add(image, "\"image\"", Path.GetFileName(imageFileName));
                // image_only "true" goes together with the file part, so the server receives the
                // image without a name/value pair.
                formContent.Add(new StringContent("true"), "\"image_only\"");
            }
            else
            {
                // Name and value are sent as given, so the default empty strings produce two empty
                // parts.
                formContent.Add(new StringContent(fieldName), "\"name\"");
                formContent.Add(new StringContent(fieldValue), "\"value\"");
            }

            // String Response
            string res = await NetworkCall.Instance.PostRequestMultipart(Constants.Instance.API_BASE + API_RECORD_FIELD_UPDATE, formContent);
            return ParseResponse(res);
        }

        /// <summary>
        /// Has the same request shape as UpdateRecordUserIcon, but the icon comes from an in-memory
        /// ImageSource instead of a file. strIconUri is used only to name the uploaded part.
        /// </summary>
        public static async Task<JObject> UpdateRecordUserIconOnDuplicate(int id, int orgId, ImageSource iconSource, 
            string strIconUri)
        {
            // Create
            MultipartFormDataContent formContent = new MultipartFormDataContent(NetworkCall.Boundary);

            // Add Record ID
            formContent.Add(new StringContent(Convert.ToString(id)), "\"pk\"");

            // Add Organization - if Zero, Inform the API to set the org_id to be NULL.
            if (orgId != 0) formContent.Add(new StringContent(Convert.ToString(orgId)), "\"organization_id\"");
            else formContent.Add(new StringContent(""), "\"organization_id\"");

            // Only a BitmapSource has pixels the PNG encoder can take. Any other ImageSource, such
            // as a drawing, goes to the else branch and sends empty name and value instead of an
            // image.
            if (iconSource != null && iconSource is BitmapSource)
            {
                // Convert the ImageSource to ByteArray.
                BitmapSource bitmapSource = (iconSource as BitmapSource);
                // The bitmap becomes the single frame of a PNG encoding. For example, an icon
                // named "icons/logo.jpg" is uploaded as PNG bytes under the name "logo.png".
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                byte[] bytes = null;
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    // ToArray copies the encoded bytes out of the stream before the using block
                    // disposes it.
                    bytes = stream.ToArray();
                }

                // Convert the ByteArray to ByteArrayContent for Form.
                ByteArrayContent image = new ByteArrayContent(bytes);
                // The bytes are PNG whatever the extension of strIconUri, so they are labelled and
                // named as PNG.
                image.Headers.ContentType = MediaTypeHeaderValue.Parse("image/png");

                // Specify Type [image]
                formContent.Add(image, "\"image\"", Path.ChangeExtension(Path.GetFileName(strIconUri), ".png"));
                formContent.Add(new StringContent("true"), "\"image_only\"");
            }
            else
            {
                // With no usable bitmap, the form carries empty name and value parts in place of
                // an image, as UpdateRecordUserIcon does with its default arguments.
                formContent.Add(new StringContent(""), "\"name\"");
                formContent.Add(new StringContent(""), "\"value\"");
            }

            // String Response
            string res = await NetworkCall.Instance.PostRequestMultipart(Constants.Instance.API_BASE + API_RECORD_FIELD_UPDATE, formContent);
            return ParseResponse(res);
        }


        /// <summary>
        /// Lists a team's records with a GET whose path ends in the team id; team 42 gives API_BASE
        /// + "passwords/team/42".
        /// </summary>
        public static async Task<JObject> GetRecordsByTeamsId(int teamId)
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_RECORDS_TEAM + teamId);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of the current user's records; no id is sent.
        /// </summary>
        public static async Task<JObject> GetUserRecords()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_RECORDS_USER);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of the organization's records, again with no parameters.
        /// </summary>
        public static async Task<JObject> GetOrganizationRecords()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_RECORDS_ORG_);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of a record's activity, with the record id appended to "activity/record/".
        /// </summary>
        public static async Task<JObject> GetActivityByRecord(int recordId)
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_RECORD_ACTIVITY + recordId);
            return ParseResponse(res);

        }

        /// <summary>
        /// Downloads an attachment to Attachment.PathFileName and returns the boolean from
        /// NetworkCall.DownloadFile instead of a parsed reply. The URL ends in the attachment's Id.
        /// </summary>
        public static async Task<bool> GetAttachmentFile(RecordAttachment Attachment)
        {
            bool res = await NetworkCall.Instance.DownloadFile(Constants.Instance.API_BASE + API_RECORD_ATTACHMENT_GET + Attachment.Id, Attachment.PathFileName);

            return res;
        }

        /// <summary>
        /// Adds several members to one team in a single call on API_BASE2. Each member becomes an
        /// object with user_id and is_admin, for example
        /// {"team_id":3,"members":[{"user_id":8,"is_admin":"1"}]}.
        /// </summary>
        public static async Task<JObject> AddUsersToTeam(int teamId,IList<Member> members)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("team_id");
                writer.WriteValue(teamId);

                writer.WritePropertyName("members");
                writer.WriteStartArray();
                foreach (Member p in members)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("user_id");
                    writer.WriteValue(p.Id);
                    writer.WritePropertyName("is_admin"); // Setting IsAdmin = 0 for mem and 1 for admin.
                    // is_admin is a JSON string, not a number or boolean.
                    writer.WriteValue(p.IsAdmin ? "1" : "0");

                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_TEAM_USER_ADD, json.ToString());
            return ParseResponse(res);

        }

        //teams: An array of team IDs to add this user to. 
        public static async Task<JObject> AddUserToTeams(IList<Team> teams, int userId)
        {
            // Uses the same "teams/users/add" path as AddUsersToTeam, but on API_BASE and with the
            // reverse shape: team_id is an array and a single user_id follows, for example
            // {"team_id":[1,2],"user_id":8}.
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("team_id");
                writer.WriteStartArray();
                foreach (Team t in teams)
                {
                    writer.WriteValue(t.Id);
                }
                writer.WriteEndArray();
                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_TEAM_USER_ADD, json.ToString());
            return ParseResponse(res);
        }

        //teams: An array of team IDs to remove this user from. 
        public static async Task<JObject> RemoveUserFromTeams(IList<Team> teams, int userId)
        {
            // Builds the same body as AddUserToTeams and posts it to the team user remove path.
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("team_id");
                writer.WriteStartArray();
                foreach (Team t in teams)
                {
                    writer.WriteValue(t.Id);
                }
                writer.WriteEndArray();
                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_TEAM_USER_REMOVE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// teamMembers is a non-generic IList, so foreach casts each element to Member. Any other
        /// element type throws InvalidCastException while the body is being built, before anything
        /// is sent.
        /// </summary>
        public static async Task<JObject> CreateTeam(String name, IList teamMembers)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("name");
                writer.WriteValue(name);
                writer.WritePropertyName("members");
                writer.WriteStartArray();
                foreach (Member m in teamMembers)
                {
                    writer.WriteValue(m.Id);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            // The body is {"name":...,"members":[ids]}; members are given as bare ids, with no
            // admin flag.
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_TEAM_CREATE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Deletion is a GET with the team id appended, for example "teams/delete/3", and has no
        /// body.
        /// </summary>
        public static async Task<JObject> DeleteTeam(int teamId)
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_TEAM_DELETE + teamId);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET on "teams/" plus the team id, for example "teams/3".
        /// </summary>
        public static async Task<JObject> GetTeamDetails(int teamId)
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_TEAM_GET + teamId);
            return ParseResponse(res);
        }

        /// <summary>
        /// The body is {"name":...,"team_id":n}, posted to the team update path.
        /// </summary>
        public static async Task<JObject> UpdateTeamName(int teamId, String name)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("name");
                writer.WriteValue(name);
                writer.WritePropertyName("team_id");
                writer.WriteValue(teamId);
                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_TEAM_UPDATE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// The role goes as a JSON number here, whereas UpdateOrgUserRole sends its role as a
        /// string.
        /// </summary>
        public static async Task<JObject> UpdateUserTeamRole(int teamId, int userId, int role)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("team_id");
                writer.WriteValue(teamId);

                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);

                writer.WritePropertyName("role");
                writer.WriteValue(role);

                writer.WriteEndObject();
            }
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_TEAM_USER_ROLE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Lists teams by posting the user and organization ids to "teams/users/all". Both are
        /// written as numbers, including an orgId of 0.
        /// </summary>
        public static async Task<JObject> GetTeams(int userId,int orgId)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);
                writer.WritePropertyName("organization_id");
                writer.WriteValue(orgId);
                writer.WriteEndObject();
            }
           
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_TEAM_USER_ALL, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// The name is the only data and travels in the URL; the body is an empty string.
        /// </summary>
        public static async Task<JObject> CreateFolder(string aFolderName)
        {          
            // The folder name is escaped, so "/", "?" or "#" in it stay part of the name.
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_FOLDER_CREATE + Uri.EscapeDataString(aFolderName),"");

            return ParseResponse(res);
        }

        public static async Task<JObject> EditFolder(Folder aFolder)
        {
            // The new name is escaped and appended to the path, as in CreateFolder, and the body is
            // empty.
            string api = "folders/" + aFolder.Id.ToString() + "/rename/" + Uri.EscapeDataString(aFolder.Name);
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + api,"");

            return ParseResponse(res);
        }

        /// <summary>
        /// The path is built from the id, so folder 12 gives "folders/12/delete". It is posted with
        /// an empty body.
        /// </summary>
        public static async Task<JObject> DeleteFolder(int aFolderId)
        {
            string api = "folders/"+aFolderId.ToString()+"/delete";
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + api, "");
            return ParseResponse(res);

        }

        /// <summary>
        /// GET of all folders on API_BASE2.
        /// </summary>
        public static async Task<JObject> GetFolderList()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE2 + API_FOLDER_GET);
            return ParseResponse(res);
        }

        /// <summary>
        /// Adds records to the folder whose id is in the path, for example
        /// "folders/12/records/add".
        /// </summary>
        public static async Task<JObject> AddRecordToFolder(int folderId, IList<int> recordIds)
        {
            string api = "folders/" + folderId.ToString() + "/records/add";

            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_ids");

                    writer.WriteStartArray();
                    foreach (int id in recordIds)
                    {
                        // Record ids are written as strings, so ids 4 and 9 give
                        // {"record_ids":["4","9"]}.
                        writer.WriteValue(id.ToString());
                    }
                    writer.WriteEndArray();

                writer.WriteEndObject();
            }
           
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + api, json.ToString());
            return ParseResponse(res);
        }


        /// <summary>
        /// Posts another account's email and password to the import path on API_BASE2, under
        /// splashid_email and splashid_pwd.
        /// </summary>
        public static async Task<JObject> MigrateFromSplashID(String email,String password)
        {
            // Build Add request params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("splashid_email");
                writer.WriteValue(email);

                writer.WritePropertyName("splashid_pwd");
                writer.WriteValue(password);

                writer.WriteEndObject();
            }

            // Send Add request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_MIGRATE_SPLASHID, json.ToString());
            return ParseResponse(res);
        }


        /// <summary>
        /// GET of all template types on API_BASE2.
        /// </summary>
        public static async Task<JObject> GetAllTemplateTypes()
        {            
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE2 + API_ALLTEMPLATE_TYPES);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of the user's own record types on API_BASE2.
        /// </summary>
        public static async Task<JObject> GetRecordTypes()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE2 + API_RECORD_TYPES);
            return ParseResponse(res);
        }



        /// <summary>
        /// type_id is sent as a string, so type 7 goes out as {"type_id":"7"}.
        /// </summary>
        public static async Task<JObject> DeleteRecordType(int aTypeId)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("type_id");
                writer.WriteValue(aTypeId.ToString());
                writer.WriteEndObject();
            }

            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_RECORDTYPE_DELETE, json.ToString());
            return ParseResponse(res);
        }


        /// <summary>
        /// Creates a record type from its name and its field list, posted to API_BASE2. Each field
        /// is sent as an object with index, label, name and type, in the order of type.TypeFields.
        /// </summary>
        public static async Task<JObject> CreateRecordType(RecordType type)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("name");
                writer.WriteValue(type.Name);
                writer.WritePropertyName("fields");
                
                writer.WriteStartArray();
                foreach (RecordTypeField f in type.TypeFields)
                {
                    // {"index":1,"label":"asdasdasd","name":"Bankname","type":"Name"}

                    writer.WriteStartObject();

                    writer.WritePropertyName("index");
                    writer.WriteValue(f.Index);

                    writer.WritePropertyName("label");
                    writer.WriteValue(f.Label);

                    writer.WritePropertyName("name");
                    writer.WriteValue(f.Label);

                    writer.WritePropertyName("type");
                    writer.WriteValue(f.Type);

                    writer.WriteEndObject();

                }
                writer.WriteEndArray();
            }

            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_RECORDTYPE_CREATE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Builds the same body as CreateRecordType, with type_id written first, and posts it to
        /// the edit path.
        /// </summary>
        public static async Task<JObject> EditRecordType(RecordType type)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("type_id");
                // The type's Id goes as a JSON number, unlike DeleteRecordType, which sends it as
                // a string.
                writer.WriteValue(type.Id);
                writer.WritePropertyName("name");
                writer.WriteValue(type.Name);
                writer.WritePropertyName("fields");

                writer.WriteStartArray();
                foreach (RecordTypeField f in type.TypeFields)
                {
                    // {"index":1,"label":"asdasdasd","name":"Bankname","type":"Name"}

                    writer.WriteStartObject();

                    writer.WritePropertyName("index");
                    writer.WriteValue(f.Index);

                    writer.WritePropertyName("label");
                    writer.WriteValue(f.Label);

                    writer.WritePropertyName("name");
                    writer.WriteValue(f.Label);

                    writer.WritePropertyName("type");
                    writer.WriteValue(f.Type);

                    writer.WriteEndObject();

                }
                writer.WriteEndArray();
            }

            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE2 + API_RECORDTYPE_EDIT, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Registers an account on API_BASE. google_code is always written, so a null code goes out
        /// as JSON null rather than being left out.
        /// </summary>
        public static async Task<JObject> RegisterUser(String name, String email, String password, String googleCode)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                writer.WritePropertyName("name");
                writer.WriteValue(name);
                
                writer.WritePropertyName("email");
                writer.WriteValue(email);
                
                writer.WritePropertyName("password");
                writer.WriteValue(password);

                writer.WritePropertyName("google_code");
                writer.WriteValue(googleCode);

                writer.WriteEndObject();

            }

            // Send Register request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_USER_REGISTER, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Cancels an invitation by email; the body is {"invite_email":...}.
        /// </summary>
        public static async Task<JObject> DeleteInvite(String email)
        {
            // Build params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("invite_email");
                writer.WriteValue(email);

                writer.WriteEndObject();
            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_USER_INVITE_DELETE, json.ToString());
            return ParseResponse(res);
        }


        // Invite User API.
        public static async Task<JObject> InviteUser(String email, List<String> teamIds, bool isOrgAdmin)
        {
            // Build params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                writer.WritePropertyName("invite_email");
                writer.WriteValue(email);

                // teams is left out entirely when teamIds is empty. The ids are already strings
                // and are written as JSON strings.
                if (teamIds.Count > 0)
                {
                    writer.WritePropertyName("teams");
                    writer.WriteStartArray();
                    foreach (string teamId in teamIds)
                    {
                        writer.WriteValue(teamId);
                    }
                    writer.WriteEndArray();
                }

                // is_admin goes as "1" or "0".
                writer.WritePropertyName("is_admin");
                writer.WriteValue(isOrgAdmin ? "1" : "0");

                writer.WritePropertyName("google_apps");
                // google_apps is copied from User.Instance, so the inviting user's setting is sent
                // with every invitation.
                writer.WriteValue(User.Instance.GoogleApps);

                writer.WriteEndObject();

            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_USER_INVITE, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// The body carries current_password and password, the new one, posted to the change path
        /// on API_BASE.
        /// </summary>
        public static async Task<JObject> ChangePassword(String current, String newPassword)
        {
            // Build params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                writer.WritePropertyName("current_password");
                writer.WriteValue(current);
                
                writer.WritePropertyName("password");
                writer.WriteValue(newPassword);

                writer.WriteEndObject();
            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_USER_CHANGE_PWD, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Resets the password of the user with the given id; only user_id is sent.
        /// </summary>
        public static async Task<JObject> ResetPassword(int userId)
        {
            // Build params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("user_id");
                writer.WriteValue(userId);

                writer.WriteEndObject();
            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_USER_RESET_PASSWORD, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Starts a reset for an email address; only the email is sent.
        /// </summary>
        public static async Task<JObject> AskResetPassword(String email)
        {
            // Build params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("email");
                writer.WriteValue(email);

                writer.WriteEndObject();
            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_USER_ASK_RESET_PASSWORD, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Calls the icon search service directly through WebClient rather than NetworkCall, so the
        /// API base URLs, session handling and unauthorized callback do not apply.
        /// </summary>
        public static async Task<JObject> CallIconFinderApi(string query)
        {
            // The query is escaped before it replaces {0}. "credit card" becomes "credit%20card",
            // and an & in the query stays part of the query value.
            String url = String.Format(API_ICON_FINDER, Uri.EscapeDataString(query));
            try
            {
                var webClient = new WebClient();
                string json = await webClient.DownloadStringTaskAsync(url);
                // An empty body returns null without parsing. A network or HTTP error surfaces as
                // WebException and also gives null, while other exceptions propagate to the
                // caller.
                if (json.Length > 0) return ParseResponse(json);
                else return null;
            }
            catch (WebException) { return null; }
        }

        /// <summary>
        /// Posts a single record id to the move-to-organization path on API_BASE.
        /// </summary>
        internal static async Task<JObject> MoveToOrganisation(int recordId)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_id");
                writer.WriteValue(recordId);
                writer.WriteEndObject();
            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORD_MOVETO_ORG, json.ToString());
            return ParseResponse(res);
        }


        /// <summary>
        /// The JSON counterpart of the icon upload. Instead of image bytes, it sends iconUri in
        /// value, with name "image" and cdn_image "true", to the same field update path.
        /// </summary>
        internal static async Task<JObject> UpdateRecordCDNIcon(string iconUri, int orgId, int recordId)
        {
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("pk");
                writer.WriteValue(recordId.ToString());
                writer.WritePropertyName("organization_id");
                // pk and organization_id are strings here, and organization_id is the literal text
                // "null" when orgId is 0, not a JSON null.
                writer.WriteValue(orgId != 0 ? orgId.ToString() : "null");
                writer.WritePropertyName("value");
                writer.WriteValue(iconUri);
                writer.WritePropertyName("name");
                writer.WriteValue("image");
                writer.WritePropertyName("cdn_image");
                writer.WriteValue("true");
                writer.WriteEndObject();
            }

            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORD_FIELD_UPDATE, json.ToString());
            return ParseResponse(res);
        }

        #region IUnauthorizedCallback Members
        /// <summary>
        /// Runs on the instance registered with NetworkCall and logs in again with the credentials
        /// kept in User.Instance. A non-empty stored googleCode selects the Google password path
        /// with is_login true; otherwise, the email and password login is used.
        /// </summary>
        public async Task OnUnauthorized()
        {
            JObject jo = null;

            // Check for 2FACTOR.
            if (User.Instance.googleCode != null && User.Instance.googleCode.Length > 0)
                jo = await LoginWithGooglePassword(User.Instance.googleCode, User.Instance.Password, true);

            else jo = await Login(User.Instance.email, User.Instance.Password);

            // A null reply, an empty object or an object without a "user" entry counts as failure.
            // A reply that contains "user" ends the method with no further action.
            if (jo == null || !jo.HasValues || jo["user"] == null)
            {
                // When the reply reports password_changed as "1", the user is shown a message
                // first. The critical-error callback then follows in every failure case.
                if (jo != null && jo["password_changed"] != null && jo["password_changed"].ToString() == "1")
                    App.ShowMessage("PasswordChanged", false);

                refCallbackCriticalAuthError.OnCriticalAuthError();
            }
        }
        #endregion IUnauthorizedCallback Members

        /// <summary>
        /// GET of the organization's records from the "full" path.
        /// </summary>
        public static async Task<JObject> GetAllOrgRecords()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_RECORDS_ORG_FULL);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of the current user's records from the "full" path.
        /// </summary>
        public static async Task<JObject> GetAllUserRecords()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_RECORDS_USER_FULL);
            return ParseResponse(res);
        }

        /// <summary>
        /// Sends a two-factor challenge token and code. digit_code goes as a JSON number and
        /// trust_signature as "1" or "0".
        /// </summary>
        internal static async Task<JObject> Verify2FCode(string challengeToken, int digitCode, bool isTrustSignature)
        {
            // Build Verify request params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("challenge_token");
                writer.WriteValue(challengeToken);

                writer.WritePropertyName("digit_code");
                writer.WriteValue(digitCode);

                writer.WritePropertyName("trust_signature");
                writer.WriteValue(isTrustSignature ? "1" : "0");

                writer.WriteEndObject();
            }

            // Send Verify request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_USER_CHALLENGE_VERIFY, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of the current user's info, with no parameters.
        /// </summary>
        internal static async Task<JObject> GetInfo()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_USER_GETINFO);
            return ParseResponse(res);
        }

        /// <summary>
        /// Posts a comment on a record. notify_to lists member ids and tagged_teams lists team ids;
        /// both are written as arrays even when empty, and reply_to is sent exactly as given.
        /// </summary>
        internal static async Task<JObject> AddNewComment(int recordId, int replyTo, string comment, List<Member> usersToNotify, List<Team> teamsToNotify)
        {
            // Build Comment request params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_id");
                writer.WriteValue(recordId);

                writer.WritePropertyName("reply_to");
                writer.WriteValue(replyTo);

                writer.WritePropertyName("comment");
                writer.WriteValue(comment);

                writer.WritePropertyName("notify_to");
                writer.WriteStartArray();
                foreach (Member member in usersToNotify)
                {
                    writer.WriteValue(member.Id);
                }
                writer.WriteEndArray();
         
                writer.WritePropertyName("tagged_teams");
                writer.WriteStartArray();
                foreach (Team team in teamsToNotify)
                {
                    writer.WriteValue(team.Id);
                }
                writer.WriteEndArray();

                writer.WriteEndObject();
            }

            // Send Comment request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORDS_COMMENT_NEW, json.ToString());
            return ParseResponse(res);

        }

        /// <summary>
        /// GET of all notifications for the current user.
        /// </summary>
        internal static async Task<JObject> GetAllNotifications()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_USER_NOTIFICATION_ALL);
            return ParseResponse(res);
        }

        /// <summary>
        /// One method covers both directions. true posts {"record_id":n,"favorite":1} to the create
        /// path; false posts favorite 0 to the delete path, so the flag decides both the URL and
        /// the body value.
        /// </summary>
        internal static async Task<JObject> MakeFavorite(int recordId, bool bMakeFavorite)
        {
            // Build Favorite request params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("record_id");
                writer.WriteValue(recordId);

                writer.WritePropertyName("favorite");
                writer.WriteValue(bMakeFavorite?1:0);

                writer.WriteEndObject();
            }
            
            // Send Favorite request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + (bMakeFavorite?API_RECORDS_FAVORITE_CREATE : API_RECORDS_FAVORITE_DELETE), json.ToString());
            return ParseResponse(res);

        }

        /// <summary>
        /// GET of the favorite records.
        /// </summary>
        public static async Task<JObject> GetFavoriteRecords()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE + API_RECORDS_FAVORITES);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of all records from the "records/all" path on API_BASE2.
        /// </summary>
        public static async Task<JObject> GetAllRecords()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE2 + API_RECORDS_ALL);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of the user's records from "records/user" on API_BASE2.
        /// </summary>
        public static async Task<JObject> GetAllRecordsByUser()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE2 + API_RECORDS_BY_USER);
            return ParseResponse(res);
        }

        /// <summary>
        /// GET of shared records from "records/shared" on API_BASE2.
        /// </summary>
        public static async Task<JObject> GetSharedRecords()
        {
            string res = await NetworkCall.Instance.GetRequest(Constants.Instance.API_BASE2 + API_RECORDS_SHARED);
            return ParseResponse(res);
        }

        /// <summary>
        /// Uploads a profile image together with the current user's id from User.Instance. An empty
        /// or null fileName sends the multipart form with no parts at all.
        /// </summary>
        public static async Task<JObject> UpdateProfilePic(string fileName)
        {
            // Read the profile image.
            MultipartFormDataContent formContent = new MultipartFormDataContent(NetworkCall.Boundary);
            if (!string.IsNullOrEmpty(fileName))
            {
                ByteArrayContent image = new ByteArrayContent(File.ReadAllBytes(fileName));
                formContent.Add(image, "image", Path.GetFileName(fileName));
                // The user id is taken from the global User.Instance, not from a parameter, so
                // only the signed-in user's picture can be set this way.
                formContent.Add(new StringContent(User.Instance.id.ToString()), "user_id");
            }
           
            string res = await NetworkCall.Instance.PostRequestMultipart(Constants.Instance.API_BASE + API_USER_PROFILE_PIC, formContent);
            return ParseResponse(res);
        }

        /// <summary>
        /// Clears the profile picture; the whole body is {"confirm":1}.
        /// </summary>
        public static async Task<JObject> RemoveProfilePic()
        {
            // Build params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();
                
                writer.WritePropertyName("confirm");
                writer.WriteValue(1);

                writer.WriteEndObject();
            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE +API_USER_PROFILE_CLEAR, json.ToString());
            return ParseResponse(res);
        }

        /// <summary>
        /// Requests a one-time share link for a record. Every address in emails is written into the
        /// "email" array, so two addresses give two entries and an empty list gives [].
        /// </summary>
        public static async Task<JObject> GenerateOneTimeShareLink(int recordId, List<string> emails)
        {
            // Build params
            StringBuilder json = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(json)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("record_id");
                writer.WriteValue(recordId);

                writer.WritePropertyName("email");
                writer.WriteStartArray();
                foreach(string email in emails)
                {
                    writer.WriteValue(email);
                }
                writer.WriteEndArray();

                writer.WriteEndObject();
            }

            // Send request
            string res = await NetworkCall.Instance.PostRequest(Constants.Instance.API_BASE + API_RECORDS_ONETIME_CREATE, json.ToString());
            return ParseResponse(res);
        }
    }
}
