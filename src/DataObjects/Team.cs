/*
 * Team model built on Item with change notification for record data, equality by Id, and a Copy
 * that takes over scalar details but not records.
 */
using System;
using System.Collections.ObjectModel;

namespace ElroNex.DataObjects
{
    public class Team : Item, IEquatable<Team>
    {
        private int _recordCount;
        public ObservableCollection<Record> _records;

        public int UserId { get; set; }
        public bool IsCreator { get; set; }
        public bool IsAdmin { get; set; }
        public int MemberCount { get; set; }
        public int RecordCount { get { return _recordCount; } set { _recordCount = value; RaisePropertyChanged ("RecordCount"); } }
        public string CreatedDate { get; set; }
        /// <summary>
        /// Setting Records also sets RecordCount from its count, so a null collection cannot be
        /// assigned.
        /// </summary>
        public ObservableCollection<Record> Records { get { return _records; } set { _records = value; RaisePropertyChanged ("Records"); RecordCount = _records.Count; } }

        internal void Copy (Team srcTeam)
        {
            base.Copy (srcTeam);
            UserId = srcTeam.UserId;
            IsCreator = srcTeam.IsCreator;
            IsAdmin = srcTeam.IsAdmin;
            MemberCount = srcTeam.MemberCount;
            RecordCount = srcTeam.RecordCount;
            CreatedDate = string.Copy (srcTeam.CreatedDate ?? "");
        }

        /// <summary>
        /// Two teams are equal when their Ids match, whatever their names or counts.
        /// </summary>
        public bool Equals(Team other)
        {
            if (other == null) return false;
            return (this.Id == other.Id);
        }

        public Team () { }
    }
}
