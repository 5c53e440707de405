namespace ElroNex.DataObjects
{
    /// <summary>
    /// A team listed on a record; IsEditor marks the teams the record is shared with. Equality is
    /// Team's, by id.
    /// </summary>
    public class EditorTeam : Team
    {
        private bool _isEditor;

        public bool IsEditor { get { return _isEditor; } set { _isEditor = value; RaisePropertyChanged ("IsEditor"); } }

        internal void Copy (EditorTeam srcTeam)
        {
            base.Copy (srcTeam);
            IsEditor = srcTeam.IsEditor;
        }
    }
}
