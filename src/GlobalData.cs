using System.Collections.Generic;
using ElroNex.DataObjects;

namespace ElroNex
{
    /// <summary>
    /// The record type catalogue last loaded by MainWindow.LoadTemplates; null until then.
    /// </summary>
    static class GlobalData
    {
        public static List<RecordType> AllRecordTypes { get; private set; }

        public static void SetAllRecordTypes(List<RecordType> types)
        {
            AllRecordTypes = types;
        }
    }
}
