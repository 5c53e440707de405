/*
 * Declares the callbacks that an implementer receives when records and folders are edited, saved
 * or deleted, or when the session expires, the server refreshes, migration succeeds or templates
 * load.
 */
using System.Threading.Tasks;

namespace ElroNex
{
    public interface ICallacks
    {
        void OnEditRecord(ElroNex.DataObjects.Record record);
        void OnDupicateRecord(ElroNex.DataObjects.Record record);
        void OnCancelEdit();
        /// <summary>
        /// Returns a Task, unlike most handlers here, so it can be awaited; bNew is passed
        /// alongside the saved record.
        /// </summary>
        Task OnSaveRecordSuccess(ElroNex.DataObjects.Record record, bool bNew);
        void OnDeleteRecordSuccess(ElroNex.DataObjects.Record record);

        void OnSessionExpired();
        void OnRefreshFromServer();

        void OnDeleteFolderSuccess(ElroNex.DataObjects.Folder aFolder);
        void OnEditFolderSuccess(ElroNex.DataObjects.Folder aFolder);
        void OnSaveFolderSuccess(ElroNex.DataObjects.Folder aFolder);

        Task OnSaveFolderToRecordSuccess(ElroNex.DataObjects.Folder aFolder, ElroNex.DataObjects.Record aRecord);

        void OnMigrationFromSplashIdSuccess();

        Task LoadTemplates();
    }
}
