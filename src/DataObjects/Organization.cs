using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// The signed-in user's organisation. Logo is the logo's file name on the server, null when
    /// there is none; Members is never null.
    /// </summary>
    public class Organization : INotifyPropertyChanged
    {
        private string _name;
        private string _logo;
        private ObservableCollection<Member> _members = new ObservableCollection<Member> ();

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged ("Name"); } }
        public string Logo { get { return _logo; } set { _logo = value; RaisePropertyChanged ("Logo"); } }
        public ObservableCollection<Member> Members { get { return _members; } set { _members = value ?? new ObservableCollection<Member> (); RaisePropertyChanged ("Members"); } }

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
