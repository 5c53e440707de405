namespace ElroNex.Windows
{
    /// <summary>
    /// MainWindow declares a field of this type; PIN entry is done by ChangePINWindow and
    /// CheckPINWindow.
    /// </summary>
    public class PIN
    {
    }
}
