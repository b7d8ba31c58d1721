/*
 * Binds one drawing document's pages, toolbar settings, edit commands and debug controls to the
 * view. Pages mirrors editor.drawing.Pages and is kept in step through the editor's page events;
 * each handler finds the PageViewModel by reference to its Page. Toolbar properties read and write
 * the Driver directly. The debug button states are computed properties over module, Debuger and
 * allowDebugMode, so communicator events and the Debuger setter only raise change notifications to
 * make bindings read them again. Each command is created on first access and cached in its backing
 * field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Drawio;
using IxmeDex.DbAccess;
using IxmeDex.Debug;
using IxmeDex.DOM;
using IxmeDex.Models;
using IxmeDex.Culture;

namespace IxmeDex.ViewModels
{
    public class DocViewModel : ViewModel
    {
        private readonly Editor editor;
        private readonly Communicator commDevice;
        /// <summary>
        /// Null means editing mode; IsEditing, IsDebuging and many button states are derived from
        /// whether it is set.
        /// </summary>
        private Debuger debuger;
        private readonly Driver driver;

        private readonly ICommand moveToLib;
        private readonly ICommandCreator commander;
        /// <summary>
        /// Order matters: SelectedGridStyle takes index 0 as the line style and index 1 as the dot
        /// style.
        /// </summary>
        public List<GridStyleViewModel> GridStyles { get; }
        public ObservableCollection<PageViewModel> Pages { get; } = new ObservableCollection<PageViewModel>();

        private PageViewModel selectedPage;

        private IModule module;
        #region property for toolbar
        public GridStyle GridStyle
        {
            get => driver.GridStyle;
            set
            {
                driver.GridStyle = value;
                OnPropertyChanged(nameof(GridStyle));
                // SelectedGridStyle is computed from driver.GridStyle, so it has to be notified
                // here as well.
                OnPropertyChanged(nameof(SelectedGridStyle));
            }
        }
        public GridStyleViewModel SelectedGridStyle
        {
            // Any style other than Line maps to the dot entry.
            get => driver.GridStyle == Drawio.GridStyle.Line ? GridStyles[0] : GridStyles[1];
            set
            {
                driver.GridStyle = value.Type;
                OnPropertyChanged(nameof(SelectedGridStyle));
            }
        }
        public PageViewModel SelectedPage
        {
            get => selectedPage;

            set
            {
                // A null from the view is ignored, so the selection can never be cleared through
                // binding.
                if (value != null)
                {
                    selectedPage = value;
                    // The debugger is told before and after editor.ActivePage changes, so it can
                    // act on both sides of the switch.
                    if (IsDebuging)
                        debuger.ActivePageChanging();
                    editor.ActivePage = selectedPage.Page;
                    if (IsDebuging)
                        debuger.ActivePageChanged(selectedPage.Page);
                    // Goes through the PageText setter, which stores the new page's name as the
                    // pending rename text used by RenamePage.
                    PageText = selectedPage.PageSummary;
                    OnPropertyChanged(nameof(SelectedPage));
                    OnPropertyChanged(nameof(PageText));
                }
            }
        }
        public bool GridVisible
        {
            get => driver.GridVisible;
            set
            {
                // Writes made while the module is inactive are dropped.
                if(module.IsActive)
                {
                    // The incoming value is ignored and the driver flag is flipped, so each write
                    // from the view inverts the current state.
                    driver.GridVisible = !driver.GridVisible;
                    OnPropertyChanged(nameof(GridVisible));
                }
            }
        }
        public bool SnapToGrid
        {
            get => driver.SnapToGrid;
            set
            {
                if (module.IsActive)
                {
                    // Same toggle behaviour as GridVisible: the flag is flipped rather than set to
                    // value.
                    driver.SnapToGrid = !driver.SnapToGrid;
                    OnPropertyChanged(nameof(SnapToGrid));
                }
            }
        }
        #endregion
        private void DoDebugerPaused(object sender, EventArgs e)
        {
            UpdateDebugControlState();
        }
        /// <summary>
        /// Holds the drawing tool that was active when debugging started, so it can be restored
        /// when the debugger is cleared.
        /// </summary>
        private DrawTool edtDrawTool;
        public Debuger Debuger
        {
            get => debuger;
            set
            {
                if (debuger != value)
                {
                    // The pause handler is attached to a new debugger, and detached from the old
                    // one only when the debugger is being cleared to null.
                    if (value != null)
                        value.OnPaused += DoDebugerPaused;
                    else
                        debuger.OnPaused -= DoDebugerPaused;
                    debuger = value;
                    // set new
                    if (debuger != null)
                    {
                        // While debugging, the tool is forced to Select; the previous tool is put
                        // back in the else branch.
                        edtDrawTool = driver.DrawTool;
                        driver.DrawTool = DrawTool.Select;
                    }
                    else
                        driver.DrawTool = edtDrawTool;                      

                    // update public property
                    OnPropertyChanged(nameof(IsDebuging));
                    // These properties are derived from debuger, so they are re-announced after it
                    // changes.
                    OnPropertyChanged(nameof(IsEditing));
                    OnPropertyChanged(nameof(PageRenameEnable));
                    OnPropertyChanged(nameof(OpenMacroTemplateVisible));
                }
            }
        }
        public DrawTool DrawTool
        {
            get => driver.DrawTool;
            set
            {
                driver.DrawTool = value;
                OnPropertyChanged(nameof(DrawTool));
            }
        }
        public DocViewModel(IModule module, Editor editor, Communicator commDevice, Driver driver, ICommand moveToLib, ICommandCreator commander)
        {

            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.commDevice = commDevice ?? throw new ArgumentNullException(nameof(commDevice));
            this.driver = driver ?? throw new ArgumentNullException(nameof(driver));
            this.moveToLib = moveToLib ?? throw new ArgumentNullException(nameof(moveToLib));
            this.commander = commander ?? throw new ArgumentNullException(nameof(commander));
            this.module = module ?? throw new ArgumentNullException(nameof(module));
            // init objects that can't be set by XAML
            this.GridStyles = new List<GridStyleViewModel>()
            {
                new GridStyleViewModel() { GridName = Strings.StyleGridLine, Type = GridStyle.Line },
                new GridStyleViewModel() { GridName = Strings.StyleGridDot, Type = GridStyle.Dot }
            };
            // At least one page is required: an empty drawing makes Pages[0] throw. The field is
            // set directly, so the setter's editor and debugger calls and notifications do not run
            // here.
            editor.drawing.Pages.ForEach(p => MakePageViewModel(p));
            selectedPage = Pages[0];
            // for subscribe interface
            editor.OnPageAdded += PageAdded;
            editor.OnPageDeleted += PageDeleted;
            editor.OnPageRenamed += PageRenamed;
            editor.OnPagePropertiesChanged += OnPagePropertiesChanged;
            // Active-page changes made in the editor only update the selection through SwitchPage,
            // without writing editor.ActivePage back through the SelectedPage setter.
            editor.OnActivePageChanged += (object s, PageChangeEventArgs e) => { SwitchPage(e.CurrPage); };

            commDevice.OnCommunicatorEvent += DoCommunicatorEvent; // 通讯事件
            commDevice.OnDeviceHeartbeat += DoDeviceHeartbeat; // 按下设备心跳时
            commDevice.OnSelectedCommDevShape += DoDebugSelectedShape; // 通讯时外部选择某个断电
            commDevice.OnDebugerState += DoDebugerStateEvent; // 模版调试时状态变化
        }
        /// <summary>
        /// 当新的页面产生时，创建对应的viewmodel，同时刷新视图。
        /// </summary>
        /// <param name="p"></param>
        private void MakePageViewModel(Page p)
        {
            // The summary starts as the page name; rename and property events refresh it later.
            Pages.Add(new PageViewModel() { Page = p, PageSummary = p.Name });
        }
        private void OnPagePropertiesChanged(object sender, PageEventArgs e)
        {
            // Pages are matched by reference; an event for a page with no view model is ignored.
            var pgVw = Pages.Where((p) => p.Page == e.Page).FirstOrDefault();
            if (pgVw != null)
            {
                pgVw.PageSummary = e.Page.Name;
                // Assigning through the SelectedPage setter also makes the page active in the
                // editor and refreshes the pending rename text.
                SelectedPage = pgVw;
            }
        }
        private void PageAdded(object sender, PageEventArgs e)
        {
            // Forward runs of an add create the view model and select it; the reverse run removes
            // it and returns to the page that was active before.
            if(e.Executed)
            {
                this.MakePageViewModel(e.Page);
                SwitchPage(e.Page);
            }
            else
            {
                foreach (var pgVw in Pages)
                {
                    if (pgVw.Page == e.Page)
                    {
                        // Returning right after Remove is needed, because changing the collection
                        // while the foreach continues would break the enumeration.
                        Pages.Remove(pgVw);
                        SwitchPage(e.PrevPage);
                        return;
                    }
                }
                // Reversing an add for a page that has no view model is treated as an error.
                throw new Exception(Strings.PageErrorAddNotFind);
            }
        }

        private void PageDeleted(object sender, PageEventArgs e)
        {
            if (e.Executed)
            {
                foreach (var pgVw in Pages)
                {
                    if (pgVw.Page == e.Page)
                    {
                        // Same remove-then-return pattern as in PageAdded; reversing a delete
                        // recreates the view model and selects it.
                        Pages.Remove(pgVw);
                        SwitchPage(e.PrevPage);
                        return;
                    }
                }
                throw new Exception(Strings.PageErrorDelNotFind);
            }
            else
            {
                this.MakePageViewModel(e.Page);
                SwitchPage(e.Page);
            }
        }
        /// <summary>
        /// Only moves the selection field and notifies the view; it does not write
        /// editor.ActivePage or refresh PageText. It throws if the page has no view model yet, so
        /// callers add the view model before switching to a new page.
        /// </summary>
        private void SwitchPage(Page page)
        {
            foreach (var pgVw in Pages)
            {
                if (pgVw.Page == page)
                {
                    selectedPage = pgVw;
                    OnPropertyChanged(nameof(SelectedPage));
                    return;
                }
            }
            throw new Exception(Strings.PageErrorSwitchNotView);
        }
        /// <summary>
        /// Page renaming is disabled while a debugger is set.
        /// </summary>
        public bool PageRenameEnable => debuger == null; 
        /// <summary>
        /// Unlike the add and delete handlers, a page that cannot be found is silently ignored
        /// here.
        /// </summary>
        private void PageRenamed(object sender, PageEventArgs e)
        {
            foreach (var pgVw in Pages)
            {
                if (pgVw.Page == e.Page)
                {
                    pgVw.PageSummary = e.Page.Name;
                    SelectedPage = pgVw;
                    return;
                }
            }
        }
        #region property for container menu
        public ICommand MoveToLibCommand => moveToLib;
        #endregion
        #region cell commands
        public void RenamePage()
        {
            // The editor is given pageText, which is either the last text typed in the box or the
            // page name stored when the selection last changed through the setter.
            if (selectedPage != null)
            {
                editor.RenameActivePage(pageText);
            }
        }

        #region Edit Commands
        private ICommand cutCommand;
        /// <summary>
        /// The ?? assignment builds the command once; later reads return the same instance, so its
        /// CanExecute binding stays attached.
        /// </summary>
        public ICommand CutCommand => cutCommand ?? (cutCommand = commander.MakeCommand(p => {
            module.EditCut(); }, p => module.EditCutCanExecute()));

        private ICommand copyCommand;
        public ICommand CopyCommand => copyCommand ?? (copyCommand = commander.MakeCommand(p => {
            module.EditCopy(); }, p => module.EditCopyCanExecute()));

        private ICommand pasteCommand;
        public ICommand PasteCommand => pasteCommand ?? (pasteCommand = commander.MakeCommand(p => {
            module.EditPaste(); }, p => module.EditPasteCanExecute()));

        private ICommand deleteCommand;
        public ICommand DeleteCommand => deleteCommand ?? (deleteCommand = commander.MakeCommand(p => {
            module.EditDelete(); }, p => module.EditDeleteCanExecute()));

        private ICommand toGroupCommand;
        public ICommand ToGroupCommand => toGroupCommand ?? (toGroupCommand = commander.MakeCommand(
          p => { editor.GroupSelected(); },
          p => editor.GroupSelectedCanExecute));

        private ICommand unGroupCommand;
        public ICommand UnGroupCommand => unGroupCommand ?? (unGroupCommand = commander.MakeCommand(
          p => { editor.UngroupSelected(); },
          p => editor.UngroupSelected_CanExecute));

        private RelayCommand orderCommand;
        /// <summary>
        /// Built as a RelayCommand directly, with the parameter unboxed to ZOrder; a parameter that
        /// is not a ZOrder makes both delegates throw.
        /// </summary>
        public RelayCommand OrderCommand => orderCommand ?? (orderCommand = new RelayCommand(
          p => { editor.SetOrder((ZOrder)p); },
          p => editor.SetOrderCanExecute((ZOrder)p)));

        private RelayCommand alignCommand;
        /// <summary>
        /// Same as OrderCommand, but the parameter must be an Alignment.
        /// </summary>
        public RelayCommand AlignCommand => alignCommand ?? (alignCommand = new RelayCommand(
          p => { editor.SetAlignment((Alignment)p); },
          p => editor.SetAlignmentCanExecute((Alignment)p)));

        #endregion
        #region Page Commands
        private ICommand addPageCommand;
        public ICommand AddPageCommand => addPageCommand ?? (addPageCommand = commander.MakeCommand(
          p =>
          {
              // A new page copies the size of the first page and is numbered from the current
              // count; with three pages the new name is formatted with 4.
              var prototype = editor.drawing.Pages[0];
              string name = string.Format(Strings.PageDefaultName, editor.drawing.Pages.Count + 1);
              editor.AddPage(prototype.Width, prototype.Height, name);
          },
          null));

        private ICommand deletePageCommand;
        public ICommand DeletePageCommand => deletePageCommand ?? (deletePageCommand = commander.MakeCommand(
          p => { editor.DeletePage(editor.ActivePage); },
          p => editor.DeletePageCanExecute));

        #endregion
        #region technolygy commands
        /// <summary>
        /// Re-announces every debug toolbar property, because they are all computed on read and
        /// hold no stored state.
        /// </summary>
        public void UpdateDebugControlState()
        {
            OnPropertyChanged(nameof(StartRealtimeDebugEnable));
            OnPropertyChanged(nameof(StartStepTagDebugEnable));
            OnPropertyChanged(nameof(StartStepTimeDebugEnable));
            OnPropertyChanged(nameof(StartRealtimeDebugVisible));
            OnPropertyChanged(nameof(StartStepTimeDebugVisible));
            OnPropertyChanged(nameof(StartStepTagDebugVisible));

            OnPropertyChanged(nameof(StopDebugVisible));
            OnPropertyChanged(nameof(StopDebugEnable));
            OnPropertyChanged(nameof(DebugPassToVisible));
            OnPropertyChanged(nameof(DebugPassToEnable));
            OnPropertyChanged(nameof(DebugStepVisible));
            OnPropertyChanged(nameof(DebugStepEnable));
            OnPropertyChanged(nameof(DebugSelectorBindEnable));
            OnPropertyChanged(nameof(DebugSelectorBindChecked));
            OnPropertyChanged(nameof(DebugSelectorBindVisible));
            OnPropertyChanged(nameof(DebugStepEnable));

            OnPropertyChanged(nameof(DebugPauseToolTip));
            OnPropertyChanged(nameof(DebugPauseChecked));
            OnPropertyChanged(nameof(DebugPauseEnable));
            OnPropertyChanged(nameof(DebugPauseVisible));
        }
        /// <summary>
        /// Becomes true once a heartbeat shows the device runs this document's project, and false
        /// again when communication is deactivated; it gates every device-mode Enable property.
        /// </summary>
        bool allowDebugMode;
        private void DoCommunicatorEvent(object sender, CommunicatorEventArgs e)
        {
            if(e.Action == EventCommExsys.Deactivate) // 设备通讯退出
            {
                allowDebugMode = false;
                UpdateDebugControlState();
            }
        }
        private void DoDeviceHeartbeat(object sender, EventArgs e)
        {
            if (!allowDebugMode)
            {
                // Compares the string form of the document's UniqueId with the communicator's
                // project id, case-sensitively; the check only runs while the flag is false, so
                // later heartbeats do nothing.
                if (editor.Document.UniqueId.ToString().Equals(commDevice.ProjectUniqueID))
                { // 通讯项目文件对上了
                    allowDebugMode = true;
                    UpdateDebugControlState();
                }
            }
        }
        private void DoDebugSelectedShape(object sender, SelectedCommDevShapeEventArgs e)
        {
            // Which shape is selected decides whether pause and pass-to can act, since both need a
            // selected GenericTag.
            this.OnPropertyChanged(nameof(DebugPauseEnable));
            this.OnPropertyChanged(nameof(DebugPassToEnable));
        }
        /// <summary>
        /// dest: param.StauteChanged 状态转换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoDebugerStateEvent(object sender, DebugerStateEventArgs e)
        {
            // 更新调试面板
            UpdateDebugControlState();
            // The lock button depends on debuger.IsActive, which UpdateDebugControlState does not
            // cover.
            OnPropertyChanged(nameof(LockMacroTemplateEnable));
        }
        /// <summary>
        /// The Enable rule repeated in several places: main module only, and either the simulator
        /// or a device whose project matched through a heartbeat.
        /// </summary>
        public bool StartRealtimeDebugEnable => module.IsMain && (module.TypeCommunication is TypeCommunicationSimulator 
            || (module.TypeCommunication is TypeCommunicationDevice && allowDebugMode));
        /// <summary>
        /// The Visible properties read Debuger.Mode only after IsEditing or IsDebuging has been
        /// checked, so they do not touch a null debugger.
        /// </summary>
        public bool StartRealtimeDebugVisible => module.IsMain && (this.IsEditing || (Debuger.Mode != DebugerMode.Realtime && Debuger.Mode != DebugerMode.Pause));
        private ICommand startRealtimeDebugCommand;
        public ICommand StartRealtimeDebugCommand => startRealtimeDebugCommand ?? (startRealtimeDebugCommand = commander.MakeCommand(p => {
            module.StartRealtimeDebuging();
        }, null));

        public bool StartStepTimeDebugEnable => module.IsMain && (module.TypeCommunication is TypeCommunicationSimulator
            || (module.TypeCommunication is TypeCommunicationDevice && allowDebugMode));
        public bool StartStepTimeDebugVisible => module.IsMain && (this.IsEditing || Debuger.Mode == DebugerMode.Stop || Debuger.Mode == DebugerMode.Pause);
        private ICommand startStepTimeDebugCommand;
        public ICommand StartStepTimeDebugCommand => startStepTimeDebugCommand ?? (startStepTimeDebugCommand = commander.MakeCommand(p =>
        {
            // Uses the last nonzero interval accepted by DebugTime, or 0 if none was ever
            // accepted.
            module.StartStepTimeDebuging(debugTime);
        }, null));

        public bool StartStepTagDebugEnable => module.IsMain && (module.TypeCommunication is TypeCommunicationSimulator 
            || 
            (module.TypeCommunication is TypeCommunicationDevice && allowDebugMode));
        public bool StartStepTagDebugVisible => module.IsMain && (this.IsEditing || Debuger.Mode == DebugerMode.Stop || Debuger.Mode == DebugerMode.Pause);
        private ICommand startStepTagDebugCommand;
        public ICommand StartStepTagDebugCommand => startStepTagDebugCommand ?? (startStepTagDebugCommand = commander.MakeCommand(p =>
        {
            module.StartStepTagDebuging();
        }, null));

        public bool StopDebugEnable => module.IsMain && IsDebuging;
        public bool StopDebugVisible => module.IsMain && IsDebuging && (Debuger.Mode != DebugerMode.Stop);
        private ICommand stopDebugCommand;
        public ICommand StopDebugCommand => stopDebugCommand ?? (stopDebugCommand = commander.MakeCommand(p =>
        {
            // Realtime runs are stopped through the communicator; every other mode is stopped by
            // the module.
            if (Debuger.Mode == DebugerMode.Realtime)
            {
                this.commDevice.Stop();
            }
            else
                module.StopDebuging();
        }, null));

        public bool DebugPassToEnable
        {
            get {
                // Beyond the usual Enable rule, a selected shape whose Data is a GenericTag is
                // required, because pass-to targets that tag's ID.
                return module.IsMain && IsDebuging && (module.TypeCommunication is TypeCommunicationSimulator ||
                    (module.TypeCommunication is TypeCommunicationDevice && allowDebugMode)) 
                    && Debuger.SelectedShape != null && 
                    Debuger.SelectedShape.Data is GenericTag;
            }
        }
        public bool DebugPassToVisible => module.IsMain && IsDebuging && Debuger.Mode == DebugerMode.StepByTag;
        private ICommand debugPassToCommand;
        public ICommand DebugPassToCommand => debugPassToCommand ?? (debugPassToCommand = commander.MakeCommand(p =>
        {
            // If debuger is null, the null-conditional call skips the argument as well, so
            // SelectedShape is not read in that case.
            debuger?.PassTo((Debuger.SelectedShape.Data as GenericTag).ID);
        }, null));

        /// <summary>
        /// Does not check IsDebuging; DebugStepVisible hides the button when there is no debugger.
        /// </summary>
        public bool DebugStepEnable => module.IsMain && (module.TypeCommunication is TypeCommunicationSimulator 
            || (module.TypeCommunication is TypeCommunicationDevice && allowDebugMode));
        public bool DebugStepVisible => module.IsMain 
            && IsDebuging && 
            (Debuger.Mode == DebugerMode.StepByTag || Debuger.Mode == DebugerMode.StepByTime);
        private ICommand debugStepCommand;
        public ICommand DebugStepCommand => debugStepCommand ?? (debugStepCommand = commander.MakeCommand(p =>
        {
            debuger?.Step();
        }, null));

        public bool DebugSelectorBindEnable => module.IsMain && (module.TypeCommunication is TypeCommunicationSimulator 
            || (module.TypeCommunication is TypeCommunicationDevice && allowDebugMode));
        public bool DebugSelectorBindVisible => module.IsMain &&
            IsDebuging && (Debuger.Mode == DebugerMode.StepByTag);
        public bool DebugSelectorBindChecked
        {
            // Reads false when not debugging; writes made then are ignored.
            get => IsDebuging && Debuger.FollowShape; 
            set
            {
                if (IsDebuging)
                    Debuger.FollowShape = value;
            }
        }

        public string DebugPauseToolTip => DebugPauseChecked ? Strings.DebugingPauseOffTagToolTip : Strings.DebugingPauseOnTagToolTip;
        /// <summary>
        /// Pausing needs the same tagged-shape selection as pass-to, because the pause point is the
        /// tag's ID.
        /// </summary>
        public bool DebugPauseEnable => module.IsMain && 
            (module.TypeCommunication is TypeCommunicationSimulator || (module.TypeCommunication is TypeCommunicationDevice && allowDebugMode)) 
            && (IsDebuging && Debuger.SelectedShape != null && Debuger.SelectedShape.Data is GenericTag);
        public bool DebugPauseVisible => module.IsMain &&
            IsDebuging && 
            (Debuger.Mode == DebugerMode.Realtime || Debuger.Mode == DebugerMode.Pause);
        public bool DebugPauseChecked
        {
            // Checked means the debugger is in Pause mode.
            get { return IsDebuging && Debuger.Mode == DebugerMode.Pause; }
            set
            {
                // Checking pauses at the selected tag; unchecking restarts realtime debugging. The
                // setter raises no notification itself, and the state is read again when
                // UpdateDebugControlState runs.
                if (value)
                {
                    if (IsDebuging && Debuger.SelectedShape != null && Debuger.SelectedShape.Data is GenericTag)
                            Debuger.Paused((Debuger.SelectedShape.Data as GenericTag).ID);
                }
                else
                {
                    if (IsDebuging)
                        Debuger.Start(DebugerMode.Realtime, 0);
                }
            }
        }
        #endregion

        public bool IsEditing => debuger == null;
        public bool IsDebuging => debuger != null;
        /// <summary>
        /// Keeps its previous value when new input is zero or invalid.
        /// </summary>
        public uint debugTime = 0;
        public string strDebugTime;
        public string DebugTime
        {
            get => strDebugTime;

            set
            {
                try
                {
                    // Accepts 0 to 65535. For example, "250" enables the button and sets debugTime
                    // to 250; "0", "abc" or "70000" disable it and leave debugTime unchanged. A
                    // null string converts to 0 and disables it.
                    var n = System.Convert.ToUInt16(value);
                    if (n == 0)
                        DebugTimeBtnEnable = false;
                    else
                    {
                        DebugTimeBtnEnable = true;
                        debugTime = n;
                    }
                }
                catch (Exception)
                {
                    DebugTimeBtnEnable = false;
                }
                // The raw text is kept even when it is invalid, so the box shows what was typed.
                strDebugTime = value;
                OnPropertyChanged(nameof(DebugTimeBtnEnable));
                OnPropertyChanged(nameof(DebugTime));
            }
        }
        /// <summary>
        /// Changed only by the DebugTime setter, which raises its notification; its own setter
        /// raises none.
        /// </summary>
        public bool DebugTimeBtnEnable { get; set; }

        /// <summary>
        /// 打开库管理
        /// </summary>
        public bool OpenMacroTemplateVisible => true;
        private ICommand openMacroTemplateCommand;
        public ICommand OpenMacroTemplateCommand => openMacroTemplateCommand ?? (openMacroTemplateCommand = commander.MakeCommand(p =>
        {
            // The view can run this command only while the module reports IsDocMacroSelect.
            module.OpenDocMacroTemplate();
        }, s => module.IsDocMacroSelect));

        /// <summary>
        /// 按钮提示标签
        /// </summary>
        public string LockMacroTemplateToolTip => LockMacroTemplateChecked ? Strings.LockMacroTemplateOnToolTip : Strings.LockMacroTemplateOffToolTip;
        /// <summary>
        /// 按钮可用性
        /// </summary>
        public bool LockMacroTemplateEnable => !module.IsMain && (!IsDebuging || (IsDebuging && !debuger.IsActive));
        /// <summary>
        /// 按钮可见性，主模块不允许设置密锁
        /// </summary>
        public bool LockMacroTemplateVisible => !module.IsMain;
        /// <summary>
        /// 按钮选择性
        /// </summary>
        public bool LockMacroTemplateChecked
        {
            // The checked state is read from the module each time rather than stored here.
            get => module.IsLockPassword();
            set
            {
                if (value)
                    module.SetLockPassword();
                else
                    module.ResetLockPassword();
                // The tooltip depends on the checked state, so it is re-announced after the lock
                // changes.
                OnPropertyChanged(nameof(LockMacroTemplateToolTip));
            }
        }
        /// <summary>
        /// DocView面板上的页面编辑框的内容
        /// </summary>
        private string pageText;
        public string PageText
        {
            // The getter returns the selected page's summary rather than pageText, so typed text
            // is not echoed back; the setter only stores it for RenamePage.
            get => selectedPage.PageSummary;
            set => pageText = value;
        }
        /// <summary>
        /// Like the order and align commands, created as a RelayCommand directly instead of through
        /// commander.
        /// </summary>
        private RelayCommand takeShapeCommand;
        /// <summary>
        /// 获取当前选择的节点到剪切板
        /// </summary>
        public RelayCommand TakeShapeCommand => takeShapeCommand ?? (takeShapeCommand = new RelayCommand(
            p => editor.TakeShape(), p => editor.TakeShapeCanExecute));
        /// <summary>
        /// Its CanExecute asks the editor each time whether a shape can be pulled.
        /// </summary>
        private RelayCommand pullShapeCommand;
        /// <summary>
        /// 从剪切板中获取一个单元，加入到当前文档中
        /// </summary>
        public RelayCommand PullShapeCommand => pullShapeCommand ?? (pullShapeCommand = new RelayCommand(
            (p) => editor.PullShape(), (p) => editor.PullShapeCanExecute));
        #endregion
    }
}
