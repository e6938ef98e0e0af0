/*
 * Declares a form-like worksheet object with name, data and source strings, a property map, data
 * get and set, state saving and an export data string.
 */
using System.Collections.Generic;

namespace SolmeNex.Interfaces
{
    public interface IWorksheetObject
    {
        WorkSheetObjectType xtype { get; set; }
        string formName { get; set; }
        string formData { get; set; }
        string formSource { get; set; }
        /// <summary>
        /// Nullable, so callers must handle null as well as true and false.
        /// </summary>
        bool? isChanged { get; }
        Dictionary<string, string> WorkSheetObjectProperties { get; set; }
        void setData(Dictionary<string, string> data);
        void saveState();
        Dictionary<string, string> getData();
        string GetExportDataFile();
    }
    public enum WorkSheetObjectType
    {
        UNDEFINED = -1,
        TASKSQL = 0,
        /// <summary>
        /// Value 1 is unassigned.
        /// </summary>
        TASKEXEC = 2
    }
}
