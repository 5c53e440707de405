/*
 * An observable notification list that its constructor seeds with one fixed sample entry, so a new
 * instance is never empty.
 */
using System.Collections.ObjectModel;

namespace ElroNex.DataObjects
{
    public class Notifications : ObservableCollection<Notification>
    {
        public Notifications()
        {
            this.Add(new Notification { CreatorName = "Jordan Blake", Event = "new added", Key = "Record", TimeElapsed = "10 secs ago" });
        }
    }
}
