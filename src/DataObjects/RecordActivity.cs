/*
 * Maps a service reply into a list of activity entries, each holding a description, a creation
 * time and a user name.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
namespace ElroNex.DataObjects
{
    public class RecordActivity
    {
        public string Description { get; set; }
        public string CreatedAt { get; set; }
        public string UserName { get; set; }

        internal static List<RecordActivity> Parse(JObject JResult)
        {
            List<RecordActivity> result = new List<RecordActivity>();

            // An empty list comes back when the reply is null or its status isn't "success". A
            // reply with no status key throws instead. So does a success reply whose response
            // isn't an array of objects with description, created_at and name.
            if (JResult != null && JResult["status"].ToString() == "success")
            {
                foreach (JObject activity in JResult["response"] as JArray)
                {
                    RecordActivity _activity = new RecordActivity();
                    _activity.Description = activity["description"].ToString();
                    _activity.CreatedAt = activity["created_at"].ToString();
                    _activity.UserName = activity["name"].ToString();
                    result.Add(_activity);
                }
            }

            return result;
        }
    }
}
