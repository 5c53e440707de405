/*
 * Turns Newtonsoft JSON responses into the app's data objects: record lists, single detailed
 * records, record types, teams, icon images and team details. Parse walks a records object keyed
 * by group letter. It sorts each record into all, personal, shared and favorite collections and
 * hands them to a callback. ParseSingleRecord builds one record with its fields, tags, teams,
 * members, attachments and creator, and returns null on an error status. Both record parsers
 * resolve icon addresses through GetIconURI while showing the bundled logo as the icon.
 * ParseIconUri scans on a background task but creates each bitmap on the UI dispatcher.
 */
using ElroNex.DataObjects;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// Holds only static parsing methods and keeps no state between calls.
    /// </summary>
    class JSONParser
    {
        /// <summary>
        /// Receives the four collections Parse builds; the subsets hold the same Record instances
        /// as All, so a change made through a subset shows in All too.
        /// </summary>
        internal delegate void ValuesDelegate (ObservableCollection<Record> All, ObservableCollection<Record> My, ObservableCollection<Record> Shared, ObservableCollection<Record> Favorite);

        /// <summary>
        /// Builds fresh collections on each call and calls callback once, synchronously, after
        /// parsing; when JResult is null or its records are empty, all four collections arrive
        /// empty.
        /// </summary>
        internal static void Parse (JObject JResult, ValuesDelegate callback)
        {
            ObservableCollection<Record> allRecords = new ObservableCollection<Record> ();
            ObservableCollection<Record> myRecords = new ObservableCollection<Record> ();
            ObservableCollection<Record> sharedRecords = new ObservableCollection<Record> ();
            ObservableCollection<Record> favoriteRecords = new ObservableCollection<Record> ();

            // When JResult is non-null, "records" must exist; an empty records value skips parsing
            // entirely.
            if (JResult != null && JResult["records"].HasValues)
            {
                // Parsed again from its text into a JObject so the group keys can be enumerated;
                // each key's value must be an array of record objects.
                JObject recordsResponse = JObject.Parse (JResult["records"].ToString ());
                foreach (string propertyName in recordsResponse.Properties ().Select (p => p.Name).ToList ())
                {
                    var jsonRecordsArray = recordsResponse[propertyName] as JArray;
                    foreach (JObject jsonRecord in jsonRecordsArray)
                    {
                        Record newRecord = new Record ();
                        // Each group key must be a one-character string, because
                        // Convert.ToChar(string) rejects any other length.
                        char group = Char.ToUpper (Convert.ToChar (propertyName));
                        // Only A to Z (codes 65 to 90) keep their letter, and anything else groups
                        // under '#'. Example: key "m" becomes 'M', while key "3" becomes '#'.
                        newRecord.GroupChar = (group < 65 || 91 <= group) ? '#' : group;
                        newRecord.Id = Convert.ToInt32 (jsonRecord["id"].ToString ());
                        newRecord.UserId = Convert.ToInt32 (jsonRecord["user_id"].ToString ());
                        // organization_id and folder_id must be present; an empty text becomes 0.
                        string strOrgId = jsonRecord["organization_id"].ToString ();
                        newRecord.OrgId = Convert.ToInt32 (strOrgId.Length > 0 ? strOrgId : "0");
                        string strFolderId = jsonRecord["folder_id"].ToString ();
                        newRecord.FolderId = Convert.ToInt32 (strFolderId.Length > 0 ? strFolderId : "0");
                        // A missing or empty type_id gives 0 here, whereas ParseSingleRecord uses
                        // 1 in that case.
                        newRecord.TypeId = (jsonRecord["type_id"] != null && jsonRecord["type_id"].ToString ().Length > 0) ? Convert.ToInt32 (jsonRecord["type_id"].ToString ()) : 0;
                        // A missing or empty last_modifier_id ends up as 0.
                        string strLastModifierId = jsonRecord["last_modifier_id"] != null ? jsonRecord["last_modifier_id"]?.ToString () : "";
                        newRecord.LastModifierId = Convert.ToInt32 (strLastModifierId.Length > 0 ? strLastModifierId : "0");
                        // Only the exact text "1" marks the image as a CDN address, which
                        // GetIconURI then returns unchanged.
                        bool bIsCDNIcon = jsonRecord["cdnIcon"] != null && jsonRecord["cdnIcon"].ToString () == "1";
                        // The "image" key must be present; a JSON null there resolves to the
                        // bundled logo address.
                        string strIconUri = GetIconURI (jsonRecord["image"].Type == JTokenType.Null ? null : jsonRecord["image"].ToString (), newRecord.OrgId, bIsCDNIcon);
                        // Icon is always the bundled logo here; the resolved address is kept only
                        // in StrIconUri.
                        newRecord.Icon = new BitmapImage (new Uri ("pack://application:,,,/ElroNex;component/Resources/images/elronex_logo.png"));
                        newRecord.StrIconUri = strIconUri;
                        newRecord.Description = jsonRecord["description"].ToString ();
                        newRecord.Note = jsonRecord["note"] != null ? jsonRecord["note"].ToString () : "";
                        newRecord.ViewCount = Convert.ToInt32 (jsonRecord["view_count"] != null ? jsonRecord["view_count"].ToString () : "0");
                        // Dates stay as the server's raw text, and a missing key gives the text
                        // "0".
                        newRecord.RemindDate = jsonRecord["remind_at"]?.ToString () ?? "0";
                        newRecord.CreatedDate = jsonRecord["created_at"]?.ToString () ?? "0";
                        newRecord.UpdatedDate = jsonRecord["updated_at"]?.ToString () ?? "0";

                        // Fields is used without a null check here, unlike ParseSingleRecord, and
                        // is emptied before parsed entries are added.
                        newRecord.Fields.Clear ();

                        // "flds" takes precedence; when both keys exist, "details" is ignored.
                        if (jsonRecord["flds"] != null)
                        {
                            var jsonFieldsArray = (jsonRecord["flds"] as JArray);
                            if (jsonFieldsArray != null)
                            {
                                foreach (JObject jsonField in jsonFieldsArray)
                                {
                                    // The short "flds" form carries only type, label and value, so
                                    // Id, IsMask and the dates keep their defaults.
                                    RecordField newField = new RecordField
                                    {
                                        Type = (string)jsonField["type"],
                                        Label = (string)jsonField["label"],
                                        Value = (string)jsonField["value"]
                                    };
                                    newRecord.Fields.Add (newField);
                                }
                            }
                        }
                        else if (jsonRecord["details"] != null)
                        {
                            var jsonFieldsArray = (jsonRecord["details"] as JArray);
                            if (jsonFieldsArray != null)
                            {
                                foreach (JObject jsonField in jsonFieldsArray)
                                {
                                    // The "details" form also carries id, mask flag and dates.
                                    // Labels are trimmed here but not in ParseSingleRecord, and
                                    // is_mask is read as a number, so 1 gives true and 0 gives
                                    // false.
                                    RecordField newField = new RecordField
                                    {
                                        Id = (int)jsonField["id"],
                                        Type = (string)jsonField["type"],
                                        Label = ((string)jsonField["label"]).Trim (),
                                        Value = (string)jsonField["value"],
                                        IsMask = Convert.ToBoolean (Convert.ToInt16 (jsonField["is_mask"])),
                                        CreatedDate = (string)jsonField["created_at"],
                                        UpdatedDate = (string)jsonField["updated_at"]
                                    };
                                    newRecord.Fields.Add (newField);
                                }
                            }
                        }

                        // Tags are optional; only the tag text is read, so Id stays 0 as set by
                        // the RecordTag constructor.
                        var jsonTagsArray = (jsonRecord["tags"] as JArray);
                        if (jsonTagsArray != null)
                        {
                            foreach (JObject jsonTag in jsonTagsArray)
                            {
                                RecordTag newTag = new RecordTag
                                {
                                    Name = (string)jsonTag["tag"]
                                };
                                newRecord.Tags.Add (newTag);
                            }
                        }

                        // is_favorite is required and read as numeric text: "1" gives true and "0"
                        // gives false.
                        newRecord.IsFavorite = Convert.ToBoolean (Convert.ToInt16 (jsonRecord["is_favorite"].ToString ()));

                        // A missing hasPermission counts as permitted.
                        newRecord.HasPermission = jsonRecord["hasPermission"] != null ? Convert.ToBoolean (Convert.ToInt16 (jsonRecord["hasPermission"].ToString ())) : true;

                        // Every record goes into All, then into exactly one of My (OrgId 0 or
                        // less) or Shared (OrgId above 0), and also into Favorite when flagged.
                        // Example: a favorite with OrgId 5 lands in All, Shared and Favorite.
                        allRecords.Add (newRecord);

                        if (newRecord.IsFavorite)
                            favoriteRecords.Add (newRecord);
                        if (newRecord.OrgId > 0)
                            sharedRecords.Add (newRecord);
                        if (newRecord.OrgId <= 0)
                            myRecords.Add (newRecord);
                    }
                }
            }

            // Runs after every group is processed, passing the same collection instances created
            // at the start.
            callback (allRecords, myRecords, sharedRecords, favoriteRecords);
        }

        /// <summary>
        /// Returns null when JResult is null or its status is "error". Otherwise it builds a Record
        /// from JResult["record"] plus the top-level teams, members, comments and hasPermission
        /// entries, so "status" must always be present.
        /// </summary>
        internal static Record ParseSingleRecord (JObject JResult)
        {
            Record parsedRecord = null;

            if (JResult != null && JResult["status"].ToString () != "error")
            {
                parsedRecord = new Record ();
                JObject recordResponse = JResult["record"] as JObject;
                // Ids here go through Convert.ToInt32 on the token itself. organization_id,
                // folder_id and last_modifier_id fall back to 0 only for an explicit JSON null, so
                // those keys must exist.
                parsedRecord.Id = Convert.ToInt32 (recordResponse["id"]);
                parsedRecord.UserId = Convert.ToInt32 (recordResponse["user_id"]);
                string strOrgId = recordResponse["organization_id"].Type != JTokenType.Null ? recordResponse["organization_id"].ToString () : "0";
                parsedRecord.OrgId = Convert.ToInt32 (strOrgId);
                string strFolderId = recordResponse["folder_id"].Type != JTokenType.Null ? recordResponse["folder_id"].ToString () : "0";
                parsedRecord.FolderId = Convert.ToInt32 (strFolderId);
                bool bIsCDNIcon = recordResponse["cdnIcon"] != null && recordResponse["cdnIcon"].ToString () == "1";
                // As in Parse, the visible Icon is the bundled logo and the resolved address goes
                // to StrIconUri.
                parsedRecord.Icon = new BitmapImage (new Uri ("pack://application:,,,/ElroNex;component/Resources/images/elronex_logo.png"));
                parsedRecord.StrIconUri = GetIconURI (recordResponse["image"].Type == JTokenType.Null ? null : recordResponse["image"].ToString (), parsedRecord.OrgId, bIsCDNIcon);
                // The default type is 1 here when type_id is missing or empty.
                parsedRecord.TypeId = (recordResponse["type_id"] != null && recordResponse["type_id"].ToString ().Length > 0) ? Convert.ToInt32 (recordResponse["type_id"].ToString ()) : 1;
                parsedRecord.LastModifierId = Convert.ToInt32 (recordResponse["last_modifier_id"].Type != JTokenType.Null ? recordResponse["last_modifier_id"] : 0);
                parsedRecord.Description = (string)recordResponse["description"];
                parsedRecord.Note = (string)recordResponse["note"];
                parsedRecord.ViewCount = Convert.ToInt32 (recordResponse["view_count"]);
                parsedRecord.RemindDate = (string)recordResponse["remind_at"];
                parsedRecord.CreatedDate = (string)recordResponse["created_at"];
                
                // created_at must be a parseable date string. It is read with US English culture
                // rules and rewritten as an abbreviated month, a two-digit day and a four-digit
                // year, while UpdatedDate and RemindDate stay raw.
                string strDT = parsedRecord.CreatedDate;
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US", true);
                DateTime convertedDate = DateTime.Parse(strDT, provider);
                parsedRecord.CreatedDate = string.Format("{0:MMM dd, yyyy}", convertedDate);
                
                parsedRecord.UpdatedDate = (string)recordResponse["updated_at"];

                // Fields, Tags, Teams and Members are each created when null and cleared
                // otherwise, so no entries from earlier content remain.
                if (parsedRecord.Fields == null)
                    parsedRecord.Fields = new ObservableCollection<RecordField> ();
                parsedRecord.Fields.Clear ();
                // Without a details array, Fields stays empty.
                var jsonDetailsArray = recordResponse["details"] as JArray;
                if (jsonDetailsArray != null)
                {
                    foreach (JObject jsonDetail in jsonDetailsArray)
                    {
                        RecordField newField = new RecordField
                        {
                            Id = (int)jsonDetail["id"],
                            Type = (string)jsonDetail["type"],
                            Label = (string)jsonDetail["label"],
                            Value = (string)jsonDetail["value"],
                            IsMask = Convert.ToBoolean (Convert.ToInt16 (jsonDetail["is_mask"])),
                            CreatedDate = (string)jsonDetail["created_at"],
                            UpdatedDate = (string)jsonDetail["updated_at"]
                        };
                        parsedRecord.Fields.Add (newField);
                    }
                }

                if (parsedRecord.Tags == null)
                    parsedRecord.Tags = new ObservableCollection<RecordTag> ();
                parsedRecord.Tags.Clear ();
                var jsonTagsArray = recordResponse["tags"] as JArray;
                if (jsonTagsArray != null)
                {
                    foreach (JObject jsonTag in jsonTagsArray)
                    {
                        RecordTag newTag = new RecordTag
                        {
                            Id = (int)jsonTag["id"],
                            Name = (string)jsonTag["tag"],
                            CreatedDate = (string)jsonTag["created_at"],
                            UpdatedDate = (string)jsonTag["updated_at"]
                        };
                        // Each tag object needs a "tag" value, since Name is trimmed here; blank
                        // or whitespace-only tags are dropped, and kept tags also carry their id
                        // and dates.
                        if (newTag.Name.Trim ().Length > 0)
                            parsedRecord.Tags.Add (newTag);
                    }
                }

                if (parsedRecord.Teams == null)
                    parsedRecord.Teams = new ObservableCollection<EditorTeam> ();
                parsedRecord.Teams.Clear ();
                // Teams come from the top-level "teams" list, not from the record, and are kept
                // only when User.Instance.MyTeams reports containing them.
                var tmpTeamArray = JResult["teams"] as JArray;
                if (tmpTeamArray != null)
                {
                    foreach (JObject jsonTeam in tmpTeamArray)
                    {
                        EditorTeam teamInfo = new EditorTeam
                        {
                            Id = (int)jsonTeam["id"],
                            Name = (string)jsonTeam["name"],
                            UserId = (int)jsonTeam["user_id"],
                            IsCreator = Convert.ToBoolean (Convert.ToInt16 (jsonTeam["is_creator"])),
                            MemberCount = (int)jsonTeam["userCount"]
                        };

                        if (User.Instance.MyTeams.Contains (teamInfo))
                            parsedRecord.Teams.Add (teamInfo);
                    }
                }

                // The record's own "teams" entries mark editing rights. Each team_id that matches
                // an already kept team sets IsEditor, so this must run after the list above is
                // built; ids of teams that were not kept are ignored.
                tmpTeamArray = recordResponse["teams"] as JArray;
                if (tmpTeamArray != null)
                {
                    foreach (JObject jsonTeam in tmpTeamArray)
                    {
                        foreach (EditorTeam addedTeam in parsedRecord.Teams)
                        {
                            if (addedTeam.Id == (int)jsonTeam["team_id"])
                            {
                                addedTeam.IsEditor = true;
                                break;
                            }
                        }
                    }
                }

                // Members come from the top-level "members" list, and the signed-in user, matched
                // by User.Instance.id, is left out.
                var tmpMemberArray = JResult["members"] as JArray;
                if (parsedRecord.Members == null)
                    parsedRecord.Members = new ObservableCollection<EditorMember> ();
                parsedRecord.Members.Clear ();
                if (tmpMemberArray != null)
                {
                    foreach (JObject jsonMember in tmpMemberArray)
                    {
                        EditorMember memberInfo = new EditorMember
                        {
                            Id = (int)jsonMember["id"],
                            Name = (string)jsonMember["name"],
                            Email = (string)jsonMember["email"],
                            IsCreator = Convert.ToBoolean (Convert.ToInt16 (jsonMember["is_creator"])),
                        };
                        
                        // Any failure while reading or loading the picture is swallowed;
                        // ProfilePic stays unset and the member is still added.
                        try
                        {
                            var imageJArray = JArray.Parse (jsonMember["image"].ToString ());
                            if (imageJArray != null)
                            {
                                string picPath = (string)(imageJArray[0] as JObject).Properties().ElementAt(0);
                                memberInfo.ProfilePic = new BitmapImage (new Uri (picPath));
                            }
                        }
                        catch (Exception) {}
                        if (memberInfo.Id != User.Instance.id)
                            parsedRecord.Members.Add (memberInfo);
                    }
                }

                // Each permission's user_id that matches a kept member sets that member's
                // IsEditor. Unknown ids, including the signed-in user's, change nothing, and this
                // depends on Members being filled first.
                var tmpPermsArray = recordResponse["permissions"] as JArray;
                if (tmpPermsArray != null)
                {
                    foreach (var jsonPerm in tmpPermsArray)
                    {
                        int permMemberId = (int)((JObject)jsonPerm)["user_id"];
                        foreach (EditorMember addedMember in parsedRecord.Members)
                        {
                            if (addedMember.Id == permMemberId)
                            {
                                addedMember.IsEditor = true;
                                break;
                            }
                        }
                    }
                }

                // Attachments
                var jsonAttachArray = recordResponse["files"] as JArray;
                // Attachments are reset only when "files" is an array; otherwise the collection is
                // left as it was.
                if (jsonAttachArray != null)
                {
                    if (parsedRecord.Attachments == null)
                        parsedRecord.Attachments = new ObservableCollection<RecordAttachment> ();
                    parsedRecord.Attachments.Clear ();
                    foreach (JObject jsonAttach in jsonAttachArray)
                    {
                        RecordAttachment Attach = new RecordAttachment ();
                        Attach.Id = (int)jsonAttach["id"];
                        Attach.Name = (string)jsonAttach["name"];
                        parsedRecord.Attachments.Add (Attach);
                    }
                }

                // The grouping letter comes from the description's first character, so the
                // description must be non-empty; characters outside A to Z give '#', as in Parse.
                char group = Char.ToUpper (parsedRecord.Description[0]);
                parsedRecord.GroupChar = (group < 65 || 91 <= group) ? '#' : group;
                // Has access permission to the record
                parsedRecord.HasPermission = Convert.ToBoolean (JResult["hasPermission"].ToString ());
                if (JResult["comments"] != null)
                {
                    // The raw comments JSON text is passed to the existing Comments object's own
                    // parser.
                    parsedRecord.Comments.Parse (JResult["comments"].ToString ());
                }

                // is_favorite is cast straight from the token here, rather than read as numeric
                // text as in Parse.
                parsedRecord.IsFavorite = (bool)recordResponse["is_favorite"];

                // Creator
                if (recordResponse["creator"] != null && recordResponse["creator"].HasValues)
                {
                    // The existing Creator object is filled in place only when the creator entry
                    // has content; its picture is read in the same guarded way as member pictures.
                    parsedRecord.Creator.Name = (string)recordResponse["creator"]["name"];
                    parsedRecord.Creator.Id = (int)recordResponse["creator"]["id"];
                    try
                    {
                        if (recordResponse["creator"]["image"] != null)
                        {
                            var imageJArray = JArray.Parse (recordResponse["creator"]["image"].ToString ());
                            if (imageJArray != null)
                            {
                                string picPath = (string)(imageJArray[0] as JObject).Properties ().ElementAt (0);
                                parsedRecord.Creator.ProfilePic = new BitmapImage (new Uri (picPath));
                            }
                        }
                    }
                    catch (Exception) { }
                }

                // Type
                if (recordResponse["type"] != null && recordResponse["type"].HasValues)
                {
                    // TypeName is set only when a non-empty type object is present.
                    parsedRecord.TypeName = recordResponse["type"]["name"].ToString ();
                }
            }

            return parsedRecord;
        }

        /// <summary>
        /// Resolves an icon address in priority order. A null image gives the bundled logo, and a
        /// CDN image is returned as given. Otherwise the file name is joined to
        /// Constants.Instance.URI_BASE under the user folder when orgId is 0 or less, or under that
        /// organization's folder. Example: "a.png" with orgId 12 gives URI_BASE +
        /// "/upload/images/organization/12/a.png".
        /// </summary>
        static string GetIconURI (string image, int orgId, bool bIsCDNIcon)
        {
            if (image == null)
                return "pack://application:,,,/ElroNex;component/Resources/images/elronex_logo.png";
            if (bIsCDNIcon)
                return image;

            if (orgId <= 0)
                return Constants.Instance.URI_BASE + "/upload/images/user/" + image;
            else
                return $"{Constants.Instance.URI_BASE}/upload/images/organization/{orgId}/{image}";
        }

        /// <summary>
        /// Expects JTemplates["response"] to be an array of templates, each with id, name, dates
        /// and a "template" list of field definitions.
        /// </summary>
        internal static List<RecordType> ParseRecordTypes (JObject JTemplates)
        {
            List<RecordType> recTypesList = new List<RecordType> ();

            var templatesArray = JTemplates["response"] as JArray;
            foreach (JObject template in templatesArray)
            {
                RecordType newType = new RecordType
                {
                    Id = (int)template["id"],
                    Name = (string)template["name"]
                };
                // Parsed again from text, so the field list may arrive either as an embedded JSON
                // string or as a nested array.
                var typeFieldsArray = JArray.Parse(template["template"].ToString());
                foreach (JObject field in typeFieldsArray)
                {
                    RecordTypeField newField = new RecordTypeField
                    {
                        Index = (int)field["index"],
                        Label = (string)field["label"],
                        Name = (string)field["name"],
                        Type = (string)field["type"]
                    };
                    // TypeFields is used without a null check, so RecordType must supply the
                    // collection.
                    newType.TypeFields.Add (newField);
                }
                newType.CreatedAt = template["created_at"].ToString ();
                newType.UpdatedAt = template["updated_at"].ToString ();

                recTypesList.Add (newType);

            }

            return recTypesList;
        }

        /// <summary>
        /// Returns an empty collection, not null, when JResult is null or has no teams. Each team
        /// must carry id, name, userCount, recordCount and numeric creator and admin flags, and any
        /// nonzero flag reads as true.
        /// </summary>
        internal static ObservableCollection<Team> ParseTeams (JObject JResult)
        {
            ObservableCollection<Team> TeamsList = new ObservableCollection<Team> ();

            if (JResult != null && JResult["teams"] != null && JResult["teams"].HasValues)
            {
                foreach (JObject jsonTeam in JResult["teams"])
                {
                    Team newTeam = new Team
                    {
                        Id = (int)jsonTeam["id"],
                        Name = (string)jsonTeam["name"],
                        MemberCount = (int)jsonTeam["userCount"],
                        RecordCount = (int)jsonTeam["recordCount"],
                        IsCreator = Convert.ToBoolean ((int)jsonTeam["is_creator"]),
                        IsAdmin = Convert.ToBoolean ((int)jsonTeam["is_admin"])
                    };

                    TeamsList.Add (newTeam);
                }
            }
            return TeamsList;
        }

        /// <summary>
        /// The scan runs on a thread-pool task, but each BitmapImage is created on the UI thread
        /// through the dispatcher, so the interface can use the images. Additions to IconsList
        /// therefore happen one at a time there, and the list is complete once the awaited task
        /// ends.
        /// </summary>
        internal static async Task<List<ImageSource>> ParseIconUri (JObject JResult)
        {
            List<ImageSource> IconsList = new List<ImageSource> ();
            await Task.Factory.StartNew (() =>
            {
                // Only the first icon is checked for raster sizes before every icon is walked.
                if (JResult != null && JResult["icons"].Count () > 0 && JResult["icons"][0].HasValues && JResult["icons"][0]["raster_sizes"].HasValues)
                {
                    foreach (var icon in JResult["icons"] as JArray)
                    {
                        foreach (JObject rasterSize in ((JObject)icon)["raster_sizes"] as JArray)
                        {
                            int icon_size = 0;
                            // Raster sizes are scanned in order, and only the first one above 60
                            // is used; every preview_url among its formats becomes an image, then
                            // the break skips the rest. Example: sizes 16, 64 and 128 give images
                            // only from the 64 entry.
                            if (int.TryParse (rasterSize["size"].ToString (), out icon_size) && icon_size > 60)
                            {
                                JArray format_array = rasterSize["formats"] as JArray;
                                foreach (var format in format_array)
                                {
                                    // A failing format is logged together with the whole format
                                    // list and skipped, so one bad address doesn't stop the
                                    // others.
                                    try
                                    {
                                        string iconUri = format["preview_url"] != null ? format["preview_url"].ToString () : "";
                                        if (iconUri.Length > 0)
                                        {
                                            Application.Current.Dispatcher.Invoke (() =>
                                            {
                                                IconsList.Add (new BitmapImage (new Uri (iconUri)));
                                            });
                                        }
                                    }
                                    catch (Exception ex) { Log.Instance.WriteLine ("ParseIconUri - " + ex.Message + format_array.ToString ()); }
                                }
                                break;
                            }
                        }
                    }
                }
            });
            return IconsList;
        }

        /// <summary>
        /// All four outputs start as empty collections or empty strings, and they stay that way
        /// unless status is exactly "success".
        /// </summary>
        internal static void ParseTeamDetails (JObject JResult, out ObservableCollection<Member> Members, out ObservableCollection<Member> NonMembers, out string CreatedDate, out string CreatedBy)
        {
            Members = new ObservableCollection<Member> ();
            NonMembers = new ObservableCollection<Member> ();
            CreatedDate = "";
            CreatedBy = "";

            if (JResult != null && JResult["status"].ToString () == "success")
            {
                // The team's creation date is read with US English rules and rewritten in the same
                // short month, day and year form used for records.
                CreatedDate = JResult["team"]["created_at"].ToString ();
                string strDT = CreatedDate;
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo ("en-US", true);
                DateTime convertedDate = DateTime.Parse (strDT, provider);
                CreatedDate = string.Format ("{0:MMM dd, yyyy}", convertedDate);
                
                if (JResult["creator"] != null && JResult["creator"].HasValues)
                {
                    CreatedBy = JResult["creator"]["name"].ToString ();
                }

                // Team members come from team.users and take their Id from user_id, with creator,
                // admin and organization-admin flags read as 0/1 numbers.
                var membersJArray = JResult["team"]["users"] as JArray;

                // Team Members
                if (membersJArray != null)
                {
                    foreach (JObject jsonMember in membersJArray)
                    {
                        Member memberInfo = new Member
                        {
                            Id = (int)jsonMember["user_id"],
                            Name = jsonMember["name"].ToString (),
                            Email = jsonMember["email"].ToString (),
                            IsCreator = Convert.ToBoolean (Convert.ToInt16 (jsonMember["is_creator"])),
                            IsAdmin = Convert.ToBoolean (Convert.ToInt16 (jsonMember["is_admin"])),
                            IsOrgAdmin = Convert.ToBoolean (Convert.ToInt16 (jsonMember["isOrgAdmin"]))
                        };
                        // Profile Pic
                        try
                        {
                            // Picture failures are swallowed here as well, leaving ProfilePic
                            // unset while the member is still added.
                            var imageJArray = JArray.Parse (jsonMember["image"].ToString ());
                            if (imageJArray != null)
                            {
                                string picPath = (string)(imageJArray[0] as JObject).Properties().ElementAt(0);
                                memberInfo.ProfilePic = new BitmapImage (new Uri (picPath));
                            }
                        }
                        catch (Exception) { }


                        Members.Add (memberInfo);
                    }
                }

                // Non-members come from the top-level "users" object, whose property names are not
                // used; each value gives id, name, email and creator flag. Unlike
                // ParseSingleRecord, the signed-in user is not filtered out.
                var outsideJObj = JResult["users"] as JObject;
                if (outsideJObj != null)
                {
                    foreach (string propertyName in outsideJObj.Properties ().Select (p => p.Name).ToList ())
                    {
                        var memberObj = outsideJObj[propertyName] as JObject;
                        Member newMember = new Member
                        {
                            Id = (int)memberObj["id"],
                            Name = memberObj["name"].ToString (),
                            Email = memberObj["email"].ToString (),
                            IsCreator = Convert.ToBoolean (Convert.ToInt16 (memberObj["is_creator"]))
                        };

                        NonMembers.Add (newMember);
                    }
                }
            }
        }

    }
}
