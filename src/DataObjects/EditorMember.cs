namespace ElroNex.DataObjects
{
    /// <summary>
    /// A member listed on a record; IsEditor marks the members the record is shared with.
    /// </summary>
    public class EditorMember : Member
    {
        private bool _isEditor;

        public bool IsEditor { get { return _isEditor; } set { _isEditor = value; RaisePropertyChanged ("IsEditor"); } }

        internal void Copy (EditorMember srcMember)
        {
            base.Copy (srcMember);
            IsEditor = srcMember.IsEditor;
        }
    }
}
