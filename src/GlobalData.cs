using System.Collections.Generic;
using ElroNex.DataObjects;

namespace ElroNex
{
    /// <summary>
    /// The record type catalogue last loaded by MainWindow.LoadTemplates; null until then.
    /// </summary>
    static class GlobalData
    {
        public static List<RecordType> AllRecords { get; private set; }

        public static void SetAllRecords(List<RecordType> types)
        {
            AllRecords = types;
        }
    }
}
