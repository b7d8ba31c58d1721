/*
 * Exposes the association currently selected in the diagram editor as bindable text and two
 * checkbox lists, one for each bit field (PrepFlags and QualityMask). Selection comes from editor
 * events and from Communicator shape events, and every source goes through the SelectedConn
 * setter, which refreshes the lists and raises change notifications. Checkbox clicks are turned
 * back into a new bit value and passed to Editor, so the association's fields are only read here.
 * Communicator connection, heartbeat and debugger events decide whether the Synchro and Force
 * dialogs can be opened and whether the bit lists can be edited.
 */
using Drawio;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using IxmeDex.Culture;

using IxmeDex.DbAccess;

using IxmeDex.Hardware;
using IxmeDex.Models;
using IxmeDex.Translator;

namespace IxmeDex.ViewModels
{
    public class AssociationViewModel : ViewModel
    {
        protected readonly Communicator commDevice;
        private readonly Editor editor;
        private UnitViewModel owner;
        private Association selectedConn;
        private bool hasAss;

        /// <summary>
        /// Both editing flags start true and are switched together by SetEditMode; a debugger state
        /// event with ActiveFlag set turns them off.
        /// </summary>
        public bool IsPrepFlagsEditing { get; private set; } = true;
        public ObservableCollection<ItemCheckView> PrepFlagsCheckList { get; } = new ObservableCollection<ItemCheckView>();

        public bool IsQualityMaskEditing { get; private set; } = true;
        public ObservableCollection<ItemCheckView> QualityMaskCheckList { get; } = new ObservableCollection<ItemCheckView>();

        /// <summary>
        /// Single entry point for every selection source. A non-null value refreshes the check
        /// states and all display properties through DoUpdateViewState; null only clears HasAss.
        /// </summary>
        public Association SelectedConn
        {
            get { return selectedConn; }
            set
            {
                selectedConn = value;
                if (selectedConn != null)
                {
                    // Selecting an association clears the parent's unit selection, so only one of
                    // the two is current.
                    if (owner.HasModule)
                        owner.SelectedUnit = null;
                    HasAss = true;
                    DoUpdateViewState();
                }
                else
                    HasAss = false;
            }
        }

        /// <summary>
        /// False with no selection; otherwise Editor.CheckVisibleAssociation gives the result for
        /// the selected association.
        /// </summary>
        public bool Visible
        {
            get
            {
                if (selectedConn == null)
                    return false;
                return editor.CheckVisibleAssociation(selectedConn);
            }
        }
        /// <summary>
        /// The checkbox lists are built once, on the first non-null selection, and then reused;
        /// each later selection only rewrites check states from the association's bits. Example:
        /// QualityMask 0x000A has bits 1 and 3 set, so the items labelled TextMaskSource and
        /// TextMaskValueForce (bitVal 1 and 3) end up checked and the other two unchecked.
        /// </summary>
        private void DoUpdateViewState()
        {
            if (selectedConn != null)
            {
                if (PrepFlagsCheckList.Count == 0)
                    FillPrepFlagsList(PrepFlagsCheckList, DoCheckedPrepFlagsItem);
                foreach (ItemCheckView item in PrepFlagsCheckList)
                {
                    // Item with bitVal n is checked when bit n of the flags is 1; for example,
                    // PrepFlags 0x01 checks the bitVal 0 item.
                    item.UpdateChackState((selectedConn.PrepFlags & (1 << item.bitVal)) != 0);
                }
                //
                if (QualityMaskCheckList.Count == 0)
                    FillQualityMaskList(QualityMaskCheckList, DoCheckedQualityMaskItem);
                foreach (ItemCheckView item in QualityMaskCheckList)
                {
                    item.UpdateChackState((selectedConn.QualityMask & (1 << item.bitVal)) != 0);
                }
            }
            else
                ClearLists();
            //
            OnPropertyChanged(nameof(ID));
            OnPropertyChanged(nameof(FullID));
            OnPropertyChanged(nameof(Visible));
            OnPropertyChanged(nameof(PrepFlags));
            OnPropertyChanged(nameof(QualityMask));
            OnPropertyChanged(nameof(IsControlButtonEnabled));
            OnPropertyChanged(nameof(IsForceButtonEnabled));
        }

        public string ID => selectedConn != null ? selectedConn.ID.ToString() : string.Empty;
        /// <summary>
        /// Empty without a selection; otherwise the localized format receives the source type
        /// label, source ID and source output label, then the same three for the destination and
        /// its input.
        /// </summary>
        public string FullID => selectedConn != null ? string.Format(Strings.FullAssociationIDFormat,
                                            selectedConn.Source.UnitType.Label,
                                            selectedConn.Source.ID,
                                            selectedConn.SrcOut.Label,
                                            selectedConn.Destination.UnitType.Label,
                                            selectedConn.Destination.ID,
                                            selectedConn.DstIn.Label) : string.Empty;
        public bool HasAss
        {
            get { return hasAss; }
            set
            {
                hasAss = value;
                OnPropertyChanged(nameof(HasAss));
            }
        }

        /// <summary>
        /// Two-digit hex; for example, PrepFlags 1 shows as 0x01.
        /// </summary>
        public string PrepFlags => selectedConn != null ? $"0x{selectedConn.PrepFlags:X2}" : string.Empty;

        /// <summary>
        /// Rebuilds the whole PrepFlags byte from the list on every click instead of toggling one
        /// bit. The clicked item's new state comes from e.Check and every other item's state from
        /// its Checked property, so the result does not depend on whether the sender's own Checked
        /// has already changed. Editor is called only when the value actually differs.
        /// </summary>
        private void DoCheckedPrepFlagsItem(object sender, CheckStateEventArgs e)
        {
            byte newPrepFlags = 0;
            foreach (ItemCheckView item in PrepFlagsCheckList)
            {
                if (item.Equals(sender))
                {
                    if (e.Check)
                        newPrepFlags |= (byte)(1 << item.bitVal);
                    continue;
                }
                if (item.Checked)
                    newPrepFlags |= (byte)(1 << item.bitVal);
            }
            if (selectedConn.PrepFlags != newPrepFlags)
                editor.ChangePrepFlags(selectedConn, newPrepFlags);
        }

        /// <summary>
        /// Four-digit hex; for example, QualityMask 10 shows as 0x000A.
        /// </summary>
        public string QualityMask => selectedConn != null ? $"0x{selectedConn.QualityMask:X4}" : string.Empty;

        /// <summary>
        /// Same rebuild as for PrepFlags, over 16 bits. Example: items 0 and 2 are checked (mask
        /// 0x0005) and the user unchecks item 2. The sender adds nothing because e.Check is false,
        /// item 0 adds bit 0, and the result 0x0001 differs, so it is sent to
        /// Editor.ChangeQualityMask.
        /// </summary>
        private void DoCheckedQualityMaskItem(object sender, CheckStateEventArgs e)
        {
            UInt16 newQualityMask = 0;
            foreach (ItemCheckView item in QualityMaskCheckList)
            {
                if (item.Equals(sender))
                {
                    if (e.Check)
                        newQualityMask |= (UInt16)(1 << item.bitVal);
                    continue;
                }
                if (item.Checked)
                    newQualityMask |= (UInt16)(1 << item.bitVal);
            }
            if (selectedConn.QualityMask != newQualityMask)
                editor.ChangeQualityMask(selectedConn, newQualityMask);
        }

        private void ClearLists()
        {
            PrepFlagsCheckList.Clear();
            QualityMaskCheckList.Clear();
        }

        /// <summary>
        /// Applies one flag to both lists and raises the notifications, because the auto-properties
        /// raise none themselves.
        /// </summary>
        private void SetEditMode(bool allowFlag)
        {
            IsPrepFlagsEditing = IsQualityMaskEditing = allowFlag;
            OnPropertyChanged(nameof(IsPrepFlagsEditing));
            OnPropertyChanged(nameof(IsQualityMaskEditing));
        }

        /// <summary>
        /// Adds one item per bit; the first constructor argument is the bit position that the
        /// handlers test and set. PrepFlags has a single item at bit 0, so a click rebuilds the
        /// byte as either 0 or 1.
        /// </summary>
        public void FillPrepFlagsList(ObservableCollection<ItemCheckView> itemChecks, EventHandler<CheckStateEventArgs> doCheckedHandler)
        {
            itemChecks.Add(new ItemCheckView(0, Strings.TextInversion, false, doCheckedHandler));
        }

        /// <summary>
        /// QualityMask items cover bits 0 to 3. A click rebuilds the mask only from these four
        /// items, so any higher bits of the 16-bit value are not carried into the new mask.
        /// </summary>
        public void FillQualityMaskList(ObservableCollection<ItemCheckView> itemChecks, EventHandler<CheckStateEventArgs> doCheckedHandler)
        {
            itemChecks.Add(new ItemCheckView(0, Strings.TextMaskOverflow, false, doCheckedHandler));
            itemChecks.Add(new ItemCheckView(1, Strings.TextMaskSource, false, doCheckedHandler));
            itemChecks.Add(new ItemCheckView(2, Strings.TextMaskAlgoritm, false, doCheckedHandler));
            itemChecks.Add(new ItemCheckView(3, Strings.TextMaskValueForce, false, doCheckedHandler));
        }

        /// <summary>
        /// All three dependencies are required. The editor subscriptions drive selection; the
        /// commDevice subscriptions drive button state and edit mode.
        /// </summary>
        public AssociationViewModel(Editor editor, Communicator commDevice, UnitViewModel owner)
        {
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.commDevice = commDevice ?? throw new ArgumentNullException(nameof(commDevice));
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            editor.OnSelected += DoSelectedShape;
            editor.OnShapeAdded += DoAddedShape;
            editor.OnSelectedAssociation += DoSelectedAssociation;
            commDevice.OnDeviceHeartbeat += DoDeviceHeartbeat;
            commDevice.OnCommunicatorEvent += DoCommunicatorEvent;
            commDevice.OnSelectedCommDevShape += DoSelectedCommDevShape;
            commDevice.OnDebugerState += DoDebugerStateEvent;
        }

        /// <summary>
        /// Only a single selected shape whose Data is an Association selects it; an empty
        /// selection, several shapes or any other data clears the selection.
        /// </summary>
        private void DoSelectedShape(object sender, EventArgs e)
        {
            if (editor.Selected.Count() == 1)
            {
                if (editor.Selected.First().Data != null && editor.Selected.First().Data is Association)
                    SelectedConn = editor.Selected.First().Data as Association;
                else
                    SelectedConn = null;
            }
            else
                SelectedConn = null;
        }

        private void DoSelectedCommDevShape(object sender, SelectedCommDevShapeEventArgs e)
        {
            if (e.SelectedShape != null && e.SelectedShape.Data is Association)
                SelectedConn = e.SelectedShape.Data as Association;
            else
                SelectedConn = null;
        }

        /// <summary>
        /// Adding any shape drops the current association selection.
        /// </summary>
        private void DoAddedShape(object sender, ShapeEventArgs e)
        {
            if (SelectedConn != null)
                SelectedConn = null;
        }

        private void DoSelectedAssociation(object sender, SelectedAssociationEventArgs e)
        {
            if (e.SelectedAssociation != null)
                SelectedConn = e.SelectedAssociation;
            else
                SelectedConn = null;
        }

        /// <summary>
        /// Shared by the Synchro and Force buttons. It returns true only when the algorithm is
        /// ready, the link is Connected, the device's ProjectUniqueID equals the open document's
        /// UniqueId as a string, and editor.IsMainDoc is true.
        /// </summary>
        private bool GetControlButtonEnabled()
        {
            if (commDevice.AlgoritmReady && commDevice.CommState == StateCommExsys.Connected)
            {
                if (commDevice.ProjectUniqueID.Equals(editor.Document.UniqueId.ToString()))
                {
                    return editor.IsMainDoc;
                }
            }
            return false;
        }

        /// <summary>
        /// Both device events only re-evaluate the button state.
        /// </summary>
        private void DoCommunicatorEvent(object sender, CommunicatorEventArgs e)
        {
            DeviceStateDispatch();
        }

        private void DoDeviceHeartbeat(object sender, EventArgs e)
        {
            DeviceStateDispatch();
        }

        /// <summary>
        /// While the debugger is active the bit lists are read-only; when it stops they become
        /// editable again.
        /// </summary>
        private void DoDebugerStateEvent(object sender, DebugerStateEventArgs e)
        {
            SetEditMode(!e.ActiveFlag);
        }

        /// <summary>
        /// If called off the UI thread, the method re-runs itself synchronously through the
        /// application dispatcher, where CheckAccess succeeds and the notifications are raised.
        /// </summary>
        private void DeviceStateDispatch()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnPropertyChanged(nameof(IsControlButtonEnabled));
                OnPropertyChanged(nameof(IsForceButtonEnabled));
            }
            else Application.Current.Dispatcher.Invoke(() => { DeviceStateDispatch(); });
        }

        private RelayCommand synchroCommand;
        /// <summary>
        /// Created once, on first read. Each run opens a modal AssociationSynchroView owned by the
        /// main window, with a new view model that receives this instance; the call blocks until
        /// the dialog closes.
        /// </summary>
        public RelayCommand SynchroCommand
        {
            get
            {
                return synchroCommand ??
                    (synchroCommand = new RelayCommand((p) =>
                    {
                        var model = new AssociationSynchroViewModel(editor, commDevice, this);
                        var window = new AssociationSynchroView{ DataContext = model, Owner = Application.Current.MainWindow };
                        window.ShowDialog();
                    }
                    ));
            }
        }

        /// <summary>
        /// Not cached: each read re-evaluates device and document state, so the UI changes only
        /// when PropertyChanged is raised for it.
        /// </summary>
        public bool IsControlButtonEnabled => GetControlButtonEnabled();

        public bool IsHintControlButton => true;

        private RelayCommand forceCommand;
        /// <summary>
        /// Same pattern as SynchroCommand, but it opens the modal Force dialog.
        /// </summary>
        public RelayCommand ForceCommand
        {
            get
            {
                return forceCommand ??
                    (forceCommand = new RelayCommand((p) =>
                    {
                        var model = new AssociationForceViewModel(editor, commDevice, this);
                        var window = new AssociationForceView{ DataContext = model, Owner = Application.Current.MainWindow };
                        window.ShowDialog();
                    }
                    ));
            }
        }

        public bool IsForceButtonEnabled => GetControlButtonEnabled();

        public bool IsHintForceButton => true;
    }
}
