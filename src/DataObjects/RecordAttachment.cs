namespace ElroNex.DataObjects
{
    /// <summary>
    /// A file attached to a record. Id 0 is a file not yet uploaded; PathFileName is the local copy,
    /// empty until the file is picked or downloaded.
    /// </summary>
    public class RecordAttachment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string PathFileName { get; set; }
        public bool IsDeleted { get; set; }

        internal static RecordAttachment Copy (RecordAttachment srcAttachment)
        {
            return new RecordAttachment {
                Id = srcAttachment.Id,
                Name = srcAttachment.Name,
                PathFileName = srcAttachment.PathFileName,
                IsDeleted = srcAttachment.IsDeleted
            };
        }
    }
}
