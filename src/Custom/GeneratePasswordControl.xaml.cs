/*
 * Fills the RecordField held in the control's Tag with a newly generated password, using the
 * length, numbers and symbols options read from application settings.
 */
using ElroNex.DataObjects;
using System.Windows;
using System.Windows.Controls;
using ElroNex.Properties;

namespace ElroNex.Custom
{
    /// <summary>
    /// Interaction logic for GeneratePasswordControl.xaml
    /// </summary>
    public partial class GeneratePasswordControl : UserControl
    {
        public GeneratePasswordControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each click overwrites the field's value. Tag must already hold a RecordField, and the
        /// settings must hold an int and two bools for the casts to succeed.
        /// </summary>
        private void GenerateBtn_Click(object sender, RoutedEventArgs e)
        {
            ((RecordField)Tag).Value = Utils.GeneratePassword((int)Settings.Default["GeneratePassLength"], 
                                                              (bool)Settings.Default["GeneratePassNumbers"], 
                                                              (bool)Settings.Default["GeneratePassSymbols"]);
        }
    }
}
