using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// One stored record with its fields, tags, attachments, sharing and comments. Description and
    /// Note are never null, and every collection exists from construction.
    /// </summary>
    public class Record : INotifyPropertyChanged
    {
        private string _description = "";
        private string _note = "";
        private bool _isFavorite;
        // Kept as object so Copy never needs the WPF image types.
        private object _icon;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public int UserId { get; set; }
        public int OrgId { get; set; }
        public int FolderId { get; set; }
        public int TypeId { get; set; }
        public int LastModifierId { get; set; }
        public int ViewCount { get; set; }

        public string Description { get { return _description; } set { _description = value ?? ""; RaisePropertyChanged ("Description"); } }
        public string Note { get { return _note; } set { _note = value ?? ""; RaisePropertyChanged ("Note"); } }
        public string RemindDate { get; set; }
        public string CreatedDate { get; set; }
        public string UpdatedDate { get; set; }
        /// <summary>
        /// Null until a type name is looked up; MainWindow relies on that.
        /// </summary>
        public string TypeName { get; set; }
        public string StrIconUri { get; set; }

        public bool IsFavorite { get { return _isFavorite; } set { _isFavorite = value; RaisePropertyChanged ("IsFavorite"); } }
        public bool HasPermission { get; set; }
        /// <summary>
        /// The list group: 'A' to 'Z', or '#' for anything else.
        /// </summary>
        public char GroupChar { get; set; }

        public ImageSource Icon { get { return (ImageSource)_icon; } set { _icon = value; RaisePropertyChanged ("Icon"); } }

        public ObservableCollection<RecordField> Fields { get; set; }
        public ObservableCollection<RecordTag> Tags { get; set; }
        public ObservableCollection<RecordAttachment> Attachments { get; set; }
        public ObservableCollection<EditorMember> Members { get; set; }
        public ObservableCollection<EditorTeam> Teams { get; set; }
        public Comments Comments { get; set; }
        public Member Creator { get; set; }

        public Record ()
        {
            StrIconUri = "";
            Fields = new ObservableCollection<RecordField> ();
            Tags = new ObservableCollection<RecordTag> ();
            Attachments = new ObservableCollection<RecordAttachment> ();
            Members = new ObservableCollection<EditorMember> ();
            Teams = new ObservableCollection<EditorTeam> ();
            Comments = new Comments ();
            Creator = new Member ();
        }

        /// <summary>
        /// Makes this record a copy of srcRecord and returns it. Collections are new and hold
        /// copied elements, so editing the copy leaves the source unchanged; the icon image and
        /// the profile pictures are shared.
        /// </summary>
        public Record Copy (Record srcRecord)
        {
            Id = srcRecord.Id;
            UserId = srcRecord.UserId;
            OrgId = srcRecord.OrgId;
            FolderId = srcRecord.FolderId;
            TypeId = srcRecord.TypeId;
            LastModifierId = srcRecord.LastModifierId;
            ViewCount = srcRecord.ViewCount;
            Description = srcRecord.Description;
            Note = srcRecord.Note;
            RemindDate = srcRecord.RemindDate;
            CreatedDate = srcRecord.CreatedDate;
            UpdatedDate = srcRecord.UpdatedDate;
            TypeName = srcRecord.TypeName;
            StrIconUri = srcRecord.StrIconUri;
            IsFavorite = srcRecord.IsFavorite;
            HasPermission = srcRecord.HasPermission;
            GroupChar = srcRecord.GroupChar;
            _icon = srcRecord._icon;
            RaisePropertyChanged ("Icon");

            Fields = new ObservableCollection<RecordField> ();
            foreach (RecordField field in srcRecord.Fields)
                Fields.Add (RecordField.Copy (field));

            Tags = new ObservableCollection<RecordTag> ();
            foreach (RecordTag tag in srcRecord.Tags)
                Tags.Add (RecordTag.Copy (tag));

            Attachments = new ObservableCollection<RecordAttachment> ();
            foreach (RecordAttachment attachment in srcRecord.Attachments)
                Attachments.Add (RecordAttachment.Copy (attachment));

            Members = new ObservableCollection<EditorMember> ();
            foreach (EditorMember member in srcRecord.Members)
            {
                EditorMember newMember = new EditorMember ();
                newMember.Copy (member);
                Members.Add (newMember);
            }

            Teams = new ObservableCollection<EditorTeam> ();
            foreach (EditorTeam team in srcRecord.Teams)
            {
                EditorTeam newTeam = new EditorTeam ();
                newTeam.Copy (team);
                Teams.Add (newTeam);
            }

            Comments = new Comments ();
            foreach (Comment comment in srcRecord.Comments)
                Comments.Add (Comment.Copy (comment));

            Creator = new Member ();
            Creator.Copy (srcRecord.Creator);

            return this;
        }

        /// <summary>
        /// Search match for an already lowercased word: the description, note, tag names, field
        /// labels and the values of fields that are not masked are compared ignoring case. An empty
        /// word matches every record.
        /// </summary>
        public bool ContainsText (string text)
        {
            if (string.IsNullOrEmpty (text))
                return true;

            if (Contains (Description, text) || Contains (Note, text))
                return true;

            foreach (RecordTag tag in Tags)
            {
                if (Contains (tag.Name, text))
                    return true;
            }

            foreach (RecordField field in Fields)
            {
                if (Contains (field.Label, text))
                    return true;
                // Hidden values are not searched, so a search can't reveal a password.
                if (!field.IsMask && field.Type != "password" && Contains (field.Value, text))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Trimmed tag names joined by commas, blank names left out: tags " a", "", "b" give "a,b".
        /// </summary>
        public string GetTagsAsCommaSeparatedString ()
        {
            List<string> names = new List<string> ();
            foreach (RecordTag tag in Tags)
            {
                string name = (tag.Name ?? "").Trim ();
                if (name.Length > 0)
                    names.Add (name);
            }
            return string.Join (",", names);
        }

        private static bool Contains (string source, string text)
        {
            return source != null && source.ToLower ().Contains (text);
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
