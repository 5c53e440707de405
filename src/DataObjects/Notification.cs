/*
 * Holds one notification: who triggered it, the message, key, event, elapsed-time text, related
 * team and record, and read state.
 */
using System.Windows.Media.Imaging;

namespace ElroNex.DataObjects
{
    public class Notification
    {
        public int Id;
        public BitmapImage CreatorPic { get; set; }
        public string CreatorName { get; set; }
        public string Message { get; set; }
        public string Key { get; set; }
        public string Event { get; set; }
        public string TimeElapsed { get; set; }
        public int TeamId;
        public int RecordId;
        public bool IsRead { get; set; }

        public Notification () { CreatorPic = null; }
    }
}
