/*
 * Exercises the offline cache through OfflineDataManager and OfflineDatabase.Instance, using the
 * database file under the test config folder. Most tests call Seed, which clears the data, opens
 * the database and stores four records with different descriptions, favorite flags and team lists.
 * Records and Ids then turn the "records" object of a read into its letter groups or a sorted list
 * of ids.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ElroNex.Database;
using ElroNex.DataObjects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElroNex.Tests
{
    public class OfflineCacheTests
    {
        /// <summary>
        /// The descriptions start with a lower-case letter, a digit and an upper-case letter, and
        /// record 4 has no teams key at all.
        /// </summary>
        private static void Seed()
        {
            OfflineDataManager.ClearData();
            OfflineDatabase.Instance.Open();
            OfflineDatabase.Instance.AddRecord(JObject.Parse("{id:1, description:'beta', is_favorite:0, teams:[{team_id:7},{team_id:8}]}"));
            OfflineDatabase.Instance.AddRecord(JObject.Parse("{id:2, description:'alpha', is_favorite:1, teams:[]}"));
            OfflineDatabase.Instance.AddRecord(JObject.Parse("{id:3, description:'42 notes', is_favorite:0, teams:[{team_id:8}]}"));
            OfflineDatabase.Instance.AddRecord(JObject.Parse("{id:4, description:'Bravo', is_favorite:0}"));
        }

        private static async Task<JObject> Records(Task<JObject> read)
        {
            return (JObject)(await read)["records"];
        }

        private static int[] Ids(JObject records)
        {
            // Flattens every group and sorts the ids, so the checks ignore group and row order.
            return records.Properties().SelectMany(p => p.Value).Select(r => (int)r["id"]).OrderBy(i => i).ToArray();
        }

        [Fact]
        public async Task SavedRecordsReadBackGroupedByFirstLetter()
        {
            Seed();
            // An empty description has no first letter, and the assertions below show that it
            // lands in the "#" group with the digit-led '42 notes'.
            OfflineDatabase.Instance.AddRecord(JObject.Parse("{id:5, description:'', is_favorite:0}"));

            JObject records = await Records(OfflineDataManager.GetAllRecords());

            // Groups come out as "#" and then the letters, and 'beta' and 'Bravo' share "B", so
            // grouping by first letter ignores case.
            Assert.Equal(new[] { "#", "A", "B" }, records.Properties().Select(p => p.Name));
            Assert.Equal(new[] { 3, 5 }, records["#"].Select(r => (int)r["id"]));
            Assert.Equal("alpha", (string)records["A"][0]["description"]);
            Assert.Equal(new[] { 1, 4 }, records["B"].Select(r => (int)r["id"]));
        }

        [Fact]
        public void StoredRowsAreEncrypted()
        {
            Seed();

            // Latin1 maps each byte to one character, so the whole file can be searched as text;
            // the table name shows, but no record key or value does.
            string raw = File.ReadAllText(OfflineDatabase.dbPathName, Encoding.Latin1);

            Assert.Contains("records_table", raw);
            Assert.DoesNotContain("description", raw);
            Assert.DoesNotContain("alpha", raw);
        }

        [Fact]
        public async Task TeamAndSharedListsFollowTeamMappings()
        {
            Seed();

            // Team 8 is on records 1 and 3. The shared list also gives 1 and 3, leaving out record
            // 2, which has an empty team list, and record 4, which has none.
            Assert.Equal(new[] { 1, 3 }, Ids(await Records(OfflineDataManager.GetTeamRecords(8))));
            Assert.Equal(new[] { 1, 3 }, Ids(await Records(OfflineDataManager.GetAllSharedRecords())));
            Assert.Equal(2, OfflineDatabase.Instance.ExecuteQuery(string.Format(SQLiteConstants.Query_SelectAllUsersRecordsTable, 8)).Count);
        }

        [Fact]
        public void MissingRowsReadBackAsNull()
        {
            OfflineDataManager.ClearData();

            Assert.Null(OfflineDataManager.GetRecord(1, false));
            Assert.Null(OfflineDataManager.GetTeams());
            Assert.Null(OfflineDataManager.GetOrganizationDetails());
        }

        [Fact]
        public async Task EditsAreSavedWhileOfflineIsEnabled()
        {
            Seed();
            // The edit methods write only while this setting is on, and the finally block turns it
            // off again for later tests.
            Properties.Settings.Default.IsOfflineEnabled = true;
            try
            {
                OfflineDataManager.UpdateRecord(2, JObject.Parse("{id:2, description:'gamma', is_favorite:1}"));
                OfflineDataManager.UpdateRecord_Favorite(1, true);
                // The update of record 2 above kept is_favorite at 1, so this later call decides
                // its favorite state.
                OfflineDataManager.UpdateRecord_Favorite(2, false);
                OfflineDataManager.DeleteRecord(3);
            }
            finally
            {
                Properties.Settings.Default.IsOfflineEnabled = false;
            }

            JObject details = OfflineDataManager.GetRecord(2, false);
            Assert.Equal("gamma", (string)details["record"]["description"]);
            Assert.False((bool)details["hasPermission"]);
            // Deleting record 3 empties "#", and renaming 'alpha' to 'gamma' moves record 2 from
            // "A" to "G".
            Assert.Equal(new[] { "B", "G" }, (await Records(OfflineDataManager.GetAllRecords())).Properties().Select(p => p.Name));
            Assert.Equal(new[] { 1 }, Ids(await Records(OfflineDataManager.GetAllFavoriteRecords())));
            // Record 3 also drops out of the team 8 list, so deleting a record removes its team
            // mapping as well.
            Assert.Equal(new[] { 1 }, Ids(await Records(OfflineDataManager.GetTeamRecords(8))));
        }

        [Fact]
        public async Task EditsAreIgnoredWhileOfflineIsDisabled()
        {
            Seed();
            Properties.Settings.Default.IsOfflineEnabled = false;

            OfflineDataManager.UpdateRecord(2, JObject.Parse("{id:2, description:'gamma', is_favorite:0}"));
            OfflineDataManager.UpdateRecord_Favorite(1, true);
            OfflineDataManager.DeleteRecord(3);

            // All four ids, the old description and the single favorite show that none of the
            // three edits reached the cache.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(await Records(OfflineDataManager.GetAllRecords())));
            Assert.Equal("alpha", (string)OfflineDataManager.GetRecord(2, false)["record"]["description"]);
            Assert.Equal(new[] { 2 }, Ids(await Records(OfflineDataManager.GetAllFavoriteRecords())));
        }

        [Fact]
        public void LoginDataReadsBackOnlyForTheSameEmail()
        {
            string email = User.Instance.email;
            OfflineDataManager.ClearData();
            try
            {
                User.Instance.email = "ann@example.com";
                OfflineDatabase.Instance.SaveLoginData("{\"status\":\"success\"}");
                Assert.Equal("{\"status\":\"success\"}", OfflineDataManager.GetLoginData());

                User.Instance.email = "bob@example.com";
                // Reading under a different current email fails to decrypt, so the login data
                // reads back only under the email it was saved with.
                Assert.Throws<CryptographicException>(() => OfflineDataManager.GetLoginData());
            }
            finally
            {
                User.Instance.email = email;
            }
        }

        [Fact]
        public void TeamsAndOrganizationDetailsReadBackAsLastStored()
        {
            JObject teams = User.Instance.MyTeamsJson;
            OfflineDataManager.ClearData();
            try
            {
                // Storing "old" and then "new" checks that read-back returns the second save, not
                // the first.
                foreach (string name in new[] { "old", "new" })
                {
                    User.Instance.MyTeamsJson = JObject.Parse("{teams:[{id:1, name:'" + name + "'}]}");
                    OfflineDataManager.UpdateTeams(User.Instance.MyTeamsJson);
                    OfflineDataManager.UpdateOrgDetails(JObject.Parse("{organization:{id:5, name:'" + name + "'}}"));
                }

                Assert.Equal("new", (string)JObject.Parse(OfflineDataManager.GetTeams())["teams"][0]["name"]);
                Assert.Equal("new", (string)JObject.Parse(OfflineDataManager.GetOrganizationDetails())["organization"]["name"]);
            }
            finally
            {
                User.Instance.MyTeamsJson = teams;
            }
        }

        [Fact]
        public async Task DeleteCacheRemovesTheFile()
        {
            Seed();

            // Once the file is gone, a read gives an empty records object instead of throwing.
            Utils.DeleteCache();

            Assert.False(File.Exists(OfflineDatabase.dbPathName));
            Assert.Empty(await Records(OfflineDataManager.GetAllRecords()));
        }
    }
}
