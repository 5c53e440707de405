/*
 * Checks Record: ContainsText searching, a Copy that shares nothing changeable with its source,
 * and the comma-joined tag string, all on the sample record built by NewRecord.
 */
using ElroNex.DataObjects;
using Xunit;
using Record = ElroNex.DataObjects.Record;

namespace ElroNex.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// The tags carry stray spaces and one blank, the PIN field is masked and Login is a
        /// password field, covering each case the tests pick apart.
        /// </summary>
        private static Record NewRecord()
        {
            var record = new Record { Id = 9, Description = "My Bank", Note = "Call before noon" };
            record.Tags.Add(new RecordTag { Name = " finance" });
            record.Tags.Add(new RecordTag { Name = "" });
            record.Tags.Add(new RecordTag { Name = "home " });
            record.Fields.Add(new RecordField { Label = "Username", Value = "jdoe", Type = "text" });
            record.Fields.Add(new RecordField { Label = "PIN", Value = "hunter2", Type = "text", IsMask = true });
            record.Fields.Add(new RecordField { Label = "Login", Value = "s3cret", Type = "password" });
            return record;
        }

        /// <summary>
        /// Matching ignores case and reaches the description, tags, field labels and field values,
        /// but not the values of masked or password fields; empty text matches.
        /// </summary>
        [Theory]
        [InlineData("", true)]
        [InlineData("bank", true)]
        [InlineData("finance", true)]
        [InlineData("username", true)]
        [InlineData("jdoe", true)]
        [InlineData("hunter2", false)]
        [InlineData("s3cret", false)]
        public void ContainsTextSearchesAllButHiddenValues(string text, bool found)
        {
            Assert.Equal(found, NewRecord().ContainsText(text));
        }

        [Fact]
        public void CopyIsIndependentOfTheSource()
        {
            Record source = NewRecord();
            source.Teams.Add(new EditorTeam { Id = 3, Name = "Ops", IsEditor = true });
            source.Members.Add(new EditorMember { Id = 6, Name = "Bob" });

            // Copy fills the new Record from source, and the changes made to the copy afterwards
            // must leave the fields, tags, teams and members of the source untouched.
            Record copy = new Record().Copy(source);
            Assert.True(copy.Teams[0].IsEditor);
            copy.Fields[0].Value = "changed";
            copy.Tags.Clear();
            copy.Teams[0].IsEditor = false;
            copy.Members.Add(new EditorMember { Id = 7 });

            Assert.Equal("My Bank", copy.Description);
            Assert.Equal("jdoe", source.Fields[0].Value);
            Assert.Equal(3, source.Tags.Count);
            Assert.True(source.Teams[0].IsEditor);
            Assert.Single(source.Members);
            Assert.Equal(3, copy.Fields.Count);
            Assert.True(copy.Fields[1].IsMask);
        }

        [Fact]
        public void TagsJoinTrimmedWithoutBlanks()
        {
            // The tags are trimmed and the blank one is dropped before they are joined with commas
            // and no spaces.
            Assert.Equal("finance,home", NewRecord().GetTagsAsCommaSeparatedString());
        }
    }
}
