/*
 * Checks JSON parsing into data objects: JSONParser.ParseTeams and ParseRecordTypes,
 * RecordActivity.Parse, and User.ParseLoginResponse, which fills a User and reports success or
 * failure through an ErrorObj. Each test builds its input inline and reads the result back field
 * by field.
 */
using System.Linq;
using ElroNex.DataObjects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElroNex.Tests
{
    public class ParsingTests
    {
        /// <summary>
        /// Two teams whose 0 and 1 flags must come out as booleans and whose userCount must land in
        /// MemberCount.
        /// </summary>
        private const string Teams = "[{id:3, name:'Ops', userCount:4, recordCount:9, is_creator:1, is_admin:0}, {id:5, name:'Dev', userCount:2, recordCount:0, is_creator:0, is_admin:1}]";

        [Fact]
        public void ParseTeamsReadsEveryTeam()
        {
            var teams = JSONParser.ParseTeams(JObject.Parse("{teams:" + Teams + "}"));

            Assert.Equal(new[] { 3, 5 }, teams.Select(t => t.Id));
            Assert.Equal("Ops", teams[0].Name);
            Assert.Equal(4, teams[0].MemberCount);
            Assert.Equal(9, teams[0].RecordCount);
            Assert.True(teams[0].IsCreator);
            Assert.False(teams[0].IsAdmin);
            Assert.True(teams[1].IsAdmin);
        }

        [Fact]
        public void ParseTeamsWithoutTeamsGivesEmptyList()
        {
            // A reply without a teams key gives an empty list, not null.
            Assert.Empty(JSONParser.ParseTeams(JObject.Parse("{status:'success'}")));
        }

        [Fact]
        public void ParseRecordTypesReadsTheNestedTemplate()
        {
            string template = "[{\"index\":0,\"label\":\"User name\",\"name\":\"user\",\"type\":\"text\"},{\"index\":1,\"label\":\"Password\",\"name\":\"pass\",\"type\":\"password\"}]";
            // The template is a JSON array stored as a string inside the record type, so the
            // parser has to parse that string again to fill TypeFields.
            var json = new JObject(new JProperty("response", new JArray(JObject.FromObject(new { id = 2, name = "Login", template, created_at = "2020-01-02", updated_at = "2021-03-04" }))));

            var types = JSONParser.ParseRecordTypes(json);

            RecordType type = Assert.Single(types);
            Assert.Equal(2, type.Id);
            Assert.Equal("Login", type.Name);
            Assert.Equal(new[] { "user", "pass" }, type.TypeFields.Select(f => f.Name));
            Assert.Equal("password", type.TypeFields[1].Type);
            Assert.Equal("Password", type.TypeFields[1].Label);
            Assert.Equal(1, type.TypeFields[1].Index);
        }

        [Fact]
        public void RecordActivityParseReadsEachActivity()
        {
            var activities = RecordActivity.Parse(JObject.Parse("{status:'success', response:[{description:'viewed', created_at:'2020-01-02', name:'Ann'}, {description:'edited', created_at:'2020-01-03', name:'Bob'}]}"));

            // The name of each activity is read into UserName.
            Assert.Equal(new[] { "viewed", "edited" }, activities.Select(a => a.Description));
            Assert.Equal("2020-01-03", activities[1].CreatedAt);
            Assert.Equal("Bob", activities[1].UserName);
        }

        [Fact]
        public void RecordActivityParseOfErrorIsEmpty()
        {
            // An error status, whose response is a message string rather than an array, gives an
            // empty list.
            Assert.Empty(RecordActivity.Parse(JObject.Parse("{status:'error', response:'Not allowed'}")));
        }

        [Fact]
        public void LoginResponseFillsTheUser()
        {
            var user = new User();
            var err = new ErrorObj();
            var reply = JObject.Parse("{status:'success', user:{id:5, name:'Ann', email:'ann@example.com', is_creator:1, image:null}, " +
                "users:[{user_id:5, name:'Ann'}, {user_id:6, name:'Bob'}], teams:" + Teams + ", folders:[{id:2, name:'Work', user_id:5}], templates:[]}");

            // The users list includes the logged-in user 5, yet Members ends up with Bob alone, so
            // the current user is left out.
            user.ParseLoginResponse(err, reply);

            Assert.Equal(ErrorObj.ErrorCode.Success, err.Code);
            Assert.Equal("ann@example.com", user.email);
            Assert.True(user.IsCreator);
            Assert.Equal("Bob", Assert.Single(user.Members).Name);
            Assert.Equal(new[] { 3, 5 }, user.MyTeams.Select(t => t.Id));
            Assert.Equal("Work", Assert.Single(user.MyFolders).Name);
            // Folders are kept both as parsed objects and as the raw reply JSON in FoldersJson.
            Assert.Equal(2, (int)user.FoldersJson["folders"][0]["id"]);
        }

        [Fact]
        public void LoginErrorGivesTheServerMessage()
        {
            var user = new User();
            var err = new ErrorObj();

            user.ParseLoginResponse(err, JObject.Parse("{status:'error', response:'Wrong password'}"));

            Assert.Equal(ErrorObj.ErrorCode.Failure, err.Code);
            Assert.Equal("Wrong password", err.Message);
            // A failure leaves the email of the new User as the empty string.
            Assert.Equal("", user.email);
        }

        [Fact]
        public void ForcedSecondFactorAsksForTheCode()
        {
            var user = new User();
            var err = new ErrorObj();

            user.ParseLoginResponse(err, JObject.Parse("{status:'success', multiFactorForced:true, challenge_token:'tok1'}"));

            // A forced second factor reports Failure even though the status is success, and it
            // keeps the challenge token for the code step.
            Assert.Equal(ErrorObj.ErrorCode.Failure, err.Code);
            Assert.True(user.IsMultiFactorForced);
            Assert.Equal("tok1", user.ChallengeToken);
        }
    }
}
