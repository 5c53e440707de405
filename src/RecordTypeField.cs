/*
 * Holds one field of a record type and maps its Type to an image path, notifying listeners about
 * that path whenever Type is set.
 */
using System.ComponentModel;

namespace ElroNex
{
    public class RecordTypeField : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int Index { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        private string _Type;
        public string Type {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
                if (this.PropertyChanged != null)
                {
                    // Only ImgBasedOnType is announced, not Type, and it fires even when the value
                    // is unchanged.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ImgBasedOnType"));
                }
                
            }
        }
        public string ImgBasedOnType {
            get
            {
                // The comparison is exact and case-sensitive, so "Text" or null gives an empty
                // path.
                if (this.Type=="text")
                    return "../Resources/images/eye.png";
                else if (this.Type == "password")
                    return "../Resources/images/eye-crossed.png";
                else
                    return "";
            }
        }
    }
}
