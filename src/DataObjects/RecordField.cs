/*
 * Holds one label/value line of a record for binding. Label and Value turn null into empty.
 * Setting IsMask also sets IsPassword to the same value and raises change events for both. Copy
 * builds a separate field, so an edited copy leaves the source unchanged.
 */
using System.ComponentModel;

namespace ElroNex.DataObjects
{
    /// <summary>
    /// One label/value line of a record. Id 0 or less is a field not yet saved. Label and Value are
    /// never null; IsPassword is the shown/hidden state and follows IsMask whenever IsMask is set.
    /// </summary>
    public class RecordField : INotifyPropertyChanged
    {
        private string _label = "";
        private string _value = "";
        private bool _isMask;
        private bool _isPassword;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string Type { get; set; }
        public string CreatedDate { get; set; }
        public string UpdatedDate { get; set; }

        public string Label { get { return _label; } set { _label = value ?? ""; RaisePropertyChanged ("Label"); } }
        public string Value { get { return _value; } set { _value = value ?? ""; RaisePropertyChanged ("Value"); } }

        public bool IsMask
        {
            get { return _isMask; }
            set
            {
                _isMask = value;
                RaisePropertyChanged ("IsMask");
                // This overwrites any earlier shown/hidden choice. A field just masked starts
                // hidden, and one just unmasked starts shown.
                IsPassword = value;
            }
        }

        public bool IsPassword { get { return _isPassword; } set { _isPassword = value; RaisePropertyChanged ("IsPassword"); } }

        internal static RecordField Copy (RecordField srcField)
        {
            RecordField field = new RecordField {
                Id = srcField.Id,
                Type = srcField.Type,
                Label = srcField.Label,
                Value = srcField.Value,
                IsMask = srcField.IsMask,
                CreatedDate = srcField.CreatedDate,
                UpdatedDate = srcField.UpdatedDate
            };
            // This is set after the initializer because assigning IsMask there resets IsPassword.
            // Without it, a masked field that is shown in the source would come out hidden in the
            // copy.
            field.IsPassword = srcField.IsPassword;
            return field;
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
