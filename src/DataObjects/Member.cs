using System.Windows.Media.Imaging;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// A user of the organisation or of a team. ProfilePic stays null until a picture is loaded.
    /// </summary>
    public class Member : Item
    {
        // Kept as object so copying a member never needs the WPF image types.
        private object _profilePic;

        public string Email { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsCreator { get; set; }
        public bool IsOrgAdmin { get; set; }
        public BitmapImage ProfilePic { get { return (BitmapImage)_profilePic; } set { _profilePic = value; RaisePropertyChanged ("ProfilePic"); } }
        public bool ProfilePicAvailable { get { return _profilePic != null; } }

        /// <summary>
        /// The picture is shared with the source, not cloned.
        /// </summary>
        internal void Copy (Member srcMember)
        {
            base.Copy (srcMember);
            Email = srcMember.Email;
            IsAdmin = srcMember.IsAdmin;
            IsCreator = srcMember.IsCreator;
            IsOrgAdmin = srcMember.IsOrgAdmin;
            _profilePic = srcMember._profilePic;
        }
    }
}
