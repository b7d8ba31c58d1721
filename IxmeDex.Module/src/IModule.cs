/*
 * Declares what a document module offers the shell: its content, title, project info and modified
 * state, activation, and file, edit, device and debugging commands. Most commands come paired with
 * a CanExecute query that a command binding can check first. Handlers are added and removed
 * through Registry and Deregistry method pairs instead of exposed events.
 */
using IxmeDex.Models;
using System;

namespace IxmeDex
{
    public interface IModule
    {
        event EventHandler OnModified;
        event EventHandler OnInternalClosed;
        event EventHandler<int> OnScaleChanged;

        int Scale { get; }

        object Container { get; set; }
        object Content { get; }
        string Title { get; }
        string ProjectInfo { get; }
        bool IsModified { get; }
        string FullFilePath { get; }

        void Activate();
        void Deactivate();
        bool IsActive { get; }

        /// <summary>
        /// Returns a bool, like FileSave and FileSaveAs, unlike most void commands here.
        /// </summary>
        bool FileClose();

        //common file menu
        bool FileSave();
        bool FileSaveCanExecute();
        bool FileSaveAs();
        void FilePageSetup();
        bool FilePageSetupCanExecute();
        void FilePrint();
        bool FilePrintCanExecute();
        void FileSavePageImage();
        bool FileSavePageImageCanExecute();

        void FileOpenInfo();

        //common edit menu
        void EditUndo();
        /// <summary>
        /// The count defaults to one, so a caller may ask about one step or several.
        /// </summary>
        bool EditUndoCanExecute(int count = 1);
        void EditRedo();
        bool EditRedoCanExecute(int count = 1);
        void EditCut();
        bool EditCutCanExecute();
        void EditCopy();
        bool EditCopyCanExecute();
        void EditPaste();
        bool EditPasteCanExecute();
        void EditDelete();
        bool EditDeleteCanExecute();
        void EditSelectAll();
        void EditPage();
        bool EditSelectAllCanExecute();
        void EditMoveToLibrary();
        bool EditMoveToLibraryCanExecute();
        void DeviceControl();
        bool DeviceControlCanExecute();
        void VersionConvert();
        bool VersionConvertCanExecute();
        bool TypeCommunicationEnabled { get; }
        TypeCommunication TypeCommunication{ get; set; }

        /// <summary>
        /// Each Registry method has a Deregistry counterpart taking the same handler type, so a
        /// handler added through one can be removed through the other.
        /// </summary>
        void EventCommunicatorRegistry(EventHandler<CommunicatorEventArgs> eventHandler);
        void EventCommunicatorDeregistry(EventHandler<CommunicatorEventArgs> eventHandler);

        void EventPanelVisibleRegistry(EventHandler<PanelVisibleEventArgs> eventHandler);
        void EventPanelVisibleDeregistry(EventHandler<PanelVisibleEventArgs> eventHandler);

        void EventLogVisibleRegistry(EventHandler eventHandler);
        void EventLogVisibleDeregistry(EventHandler eventHandler);

        //common service menu
        void StartRealtimeDebuging();
        /// <summary>
        /// Step-by-time is the only debugging start here that takes an argument, the time step.
        /// </summary>
        void StartStepTimeDebuging(uint timeStep);
        void StartStepTagDebuging();
        void StopDebuging();

        bool IsMain { get; }
        bool IsDocMacroSelect { get; }
        void OpenDocMacroTemplate();
        bool IsLockPassword();
        void SetLockPassword();
        void ResetLockPassword();

        void Activated();
        void Deactivated();
    }
}
