using System.Collections.ObjectModel;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// A record template: a named list of field labels and kinds.
    /// </summary>
    public class RecordType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }
        public ObservableCollection<RecordTypeField> TypeFields { get; set; }

        public RecordType ()
        {
            TypeFields = new ObservableCollection<RecordTypeField> ();
        }

        /// <summary>
        /// The types combo has no DisplayMemberPath, so this is the text it shows.
        /// </summary>
        public override string ToString ()
        {
            return Name ?? "";
        }
    }
}
