/*
 * Tag model attached to records, with a Copy that builds an independent tag.
 */
namespace ElroNex.DataObjects
{
    public class RecordTag
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CreatedDate { get; set; }
        public string UpdatedDate { get; set; }

        public RecordTag () { Id = 0; Name = ""; }

        /// <summary>
        /// Null text fields become empty strings in the copy; for example, a source with a null
        /// CreatedDate yields a copy whose CreatedDate is "".
        /// </summary>
        internal static RecordTag Copy (RecordTag SrcTag)
        {
            return new RecordTag {
                Id = SrcTag.Id,
                Name = string.Copy (SrcTag.Name ?? ""),
                CreatedDate = string.Copy (SrcTag.CreatedDate ?? ""),
                UpdatedDate = string.Copy(SrcTag.UpdatedDate ?? "")
            };
        }
    }
}
