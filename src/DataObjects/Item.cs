/*
 * Base for teams, folders and members that holds an id and a name. Setting Name raises
 * PropertyChanged so bound views update, and Member's Copy builds on Copy here.
 */
using System.ComponentModel;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// Shared base of teams, folders and members: an id and a display name.
    /// </summary>
    public class Item : INotifyPropertyChanged
    {
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id raises no change event, so a binding to it is not refreshed when it is set.
        /// </summary>
        public int Id { get; set; }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged ("Name"); } }

        internal void Copy (Item srcItem)
        {
            Id = srcItem.Id;
            Name = srcItem.Name;
        }

        protected void RaisePropertyChanged (string propertyName)
        {
            // Reading the handler into a local first means it cannot turn null between the check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler (this, new PropertyChangedEventArgs (propertyName));
            }
        }
    }
}
