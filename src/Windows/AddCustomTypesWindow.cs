/*
 * Lets the user create a custom record type or edit an existing one through a working copy bound
 * to this window. The constructor fills that copy either with six blank text fields or with copies
 * of the given type's fields and identity, and sets the button text and edit flag. Saving checks
 * connectivity and input, drops fields with blank labels, renumbers the rest, and sends the copy
 * to ViewModel's add or edit call. On success it reloads the main window's templates and closes.
 */
using ElroNex.Others;
using System;
using System.ComponentModel;
using System.Windows;
using ElroNex.DataObjects;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for AddCustomTypesWindow.xaml
    /// </summary>
    public partial class AddCustomTypesWindow : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the constructor and read by the save handler to pick EditRecordType or
        /// AddRecordType.
        /// </summary>
        public bool isEdit = false;

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        private RecordType _recordType;
        public RecordType RecordType
        {
            get { return _recordType; }
            set
            {
                _recordType = value;
                RaisePropertyChanged(nameof(RecordType));
            }
        }

        public RecordType recordType { get; set; }

        private string _btnTitle = "Save";
        /// <summary>
        /// The setter raises no change notification, so the constructor raises BtnTitle itself once
        /// DataContext is set.
        /// </summary>
        public string BtnTitle
        {
            get { return _btnTitle; }
            set
            {
                _btnTitle = value;
            }
        }

        public AddCustomTypesWindow(RecordType type)
        {
            InitializeComponent();

            // The window always edits new objects: the passed type and its fields are copied
            // rather than bound, so they stay untouched while the user edits.
            RecordType = new RecordType();
            if (type == null)
            {
                BtnTitle = "Save";
                isEdit = false;
                for (int x = 0; x < 6; x++)
                {
                    RecordTypeField fld = new RecordTypeField();
                    fld.Index = x;
                    fld.Label = "";
                    fld.Name = "Field" + (x + 1);
                    fld.Type = "text";
                    RecordType.TypeFields.Add(fld);
                }
            }
            else
            {
                for (int i = 0; i < type.TypeFields.Count; i++)
                {
                    RecordTypeField newFld = new RecordTypeField();
                    newFld.Index = type.TypeFields[i].Index;
                    newFld.Label = type.TypeFields[i].Label;
                    // Name is rebuilt from position rather than copied, so the third field becomes
                    // "Field3" whatever it was called before, while Index keeps the source value.
                    newFld.Name = "Field" + (i + 1);
                    newFld.Type = type.TypeFields[i].Type;
                    RecordType.TypeFields.Add(newFld);
                }
                RecordType.Id = type.Id;
                RecordType.Name = type.Name;
                RecordType.CreatedAt = type.CreatedAt;
                RecordType.UpdatedAt = type.UpdatedAt;

                BtnTitle = "Update";
                isEdit = true;
            }
            this.DataContext = this;
            RaisePropertyChanged(nameof(BtnTitle));
            RaisePropertyChanged("ImgPath");
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (App.IsInternetConnected == false)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            if (IsMinimumDataEntered() == false)
                return;

            // This runs only after validation has found at least one labelled field, so the type
            // sent to the service keeps at least one field.
            RemoveEmptyFields();
            RecordProgressContainer.Visibility = Visibility.Visible;
            ErrorObj error = null;
            if (isEdit)
            {
                error = await ViewModel.Instance.EditRecordType(RecordType);
            }
            else
            {
                error = await ViewModel.Instance.AddRecordType(RecordType);
            }

            if (error.Code == AppStateCode.OK)
            {
                // Any other owner is taken to be ManageTypesWindow, whose own owner is MainWindow;
                // templates are reloaded there and the manage list is fetched again.
                if (this.Owner.GetType() == (typeof(MainWindow)))
                    await ((MainWindow)this.Owner).LoadTemplates();
                else
                {
                    await ((MainWindow)this.Owner.Owner).LoadTemplates();
                    ((ManageTypesWindow)this.Owner).FetchData();
                }
                    
                RecordProgressContainer.Visibility = Visibility.Collapsed;
                this.Close();
            }
            else
            {
                RecordProgressContainer.Visibility = Visibility.Collapsed;
                App.ShowMessage(error.Message, true);
            }

            error = null;

        }


        /// <summary>
        /// Removes every field whose label is empty or whitespace, walking backwards so RemoveAt
        /// doesn't shift entries not yet visited, then renumbers only if something went. Example:
        /// labels "A", " ", "B" lose the middle one, leaving Index 0 and 1 named Field1 and Field2.
        /// </summary>
        private void RemoveEmptyFields()
        {
            bool removed = false;
            for (int i = RecordType.TypeFields.Count - 1; i >= 0; i--)
            {
                if (RecordType.TypeFields[i].Label.Trim().Length == 0)
                {
                    RecordType.TypeFields.RemoveAt(i);
                    removed = true;
                }
            }

            if (removed)
            {
                for (int i = 0; i <this.RecordType.TypeFields.Count; i++)
                {
                    this.RecordType.TypeFields[i].Index = i;
                    this.RecordType.TypeFields[i].Name = "Field" + (i + 1);
                }
            }
        }



        /// <summary>
        /// Shows a message and returns false if the name is null or empty, or if every label is
        /// blank after trimming; an empty field list counts as all blank.
        /// </summary>
        private bool IsMinimumDataEntered()
        {
            if (String.IsNullOrEmpty(RecordType.Name))
            {
                App.ShowMessage("Please enter type name", true);
                return false;
            }

            bool allLabelsBlank = true;
            for (int i = 0; i < RecordType.TypeFields.Count; i++)
            {
                if (this.RecordType.TypeFields[i].Label.Trim().Length > 0)
                {
                    allLabelsBlank = false;
                    break;
                }
            }
            if (allLabelsBlank)
            {
                App.ShowMessage(string.Format(App.LoadString("PleaseFillField"), ""), true);
                return false;
            }
            return true;
        }

        private void AddFieldBtn_Click(object sender, RoutedEventArgs e)
        {
            RecordTypeField fld = new RecordTypeField();
            // Appends with a zero-based Index equal to the current count and a one-based name:
            // with six fields the new one gets Index 6 and Name Field7.
            fld.Index = RecordType.TypeFields.Count;
            fld.Label = "";
            fld.Name = "Field"+ (RecordType.TypeFields.Count+1);
            fld.Type = "text";
            this.RecordType.TypeFields.Add(fld);
            this.RaisePropertyChanged("RecordType");
            this.LabelValueList.Items.Refresh();
        }

        private void ShowHideBtn_Click(object sender, RoutedEventArgs e)
        {
            if ((e.Source as FrameworkElement).Name == "ShowHideBtn")
            {
                // Climbs three visual parents from the clicked button and searches that ancestor's
                // tree for the Popup named ShowHidePopup, so this depends on how deeply the button
                // is nested in its template.
                MahApps.Metro.Controls.TreeHelper.FindChild<Popup>(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent((Button)sender))), "ShowHidePopup").IsOpen = true;
                
            }
        }
    }
}
