/*
 * Main-window view model for a WPF shell. Its constructor builds routed commands with key gestures
 * and adds them to a supplied CommandBindingCollection. Most command handlers forward to the
 * module that is current, and are enabled only when one is current and that module agrees. Loaded
 * modules and side panels are held in observable collections, and `Current` is the hinge between
 * them: changing it unhooks and deactivates the old module, then hooks and activates the new one
 * and refreshes panel, scale and communication bindings. `LoadModule`, `ActiveModule` and
 * `ModuleClosed` change the module list, and `SyncView` then toggles between the portal and
 * project views.
 */
using IxmeDex.Core;
using IxmeDex.Culture;
using IxmeDex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace IxmeDex.ViewModels
{
	/// <summary>
	/// Serves as the IShell that modules use to register panels through AddView and to be loaded,
	/// selected or closed; OnPropertyChanged comes from the ViewModel base.
	/// </summary>
	public class MainWindowViewModel : ViewModel, IShell
	{
		/// <summary>
		/// Backing field for Current; replace it only through the Current setter so event
		/// registration and Activate/Deactivate stay paired, though command handlers read it
		/// directly.
		/// </summary>
		private ModuleViewModel current;
        private PanelViewModel currentLeftPanel;
        private PanelViewModel currentRightPanel;
        private PanelViewModel currentBottomPanel;

		/// <summary>
		/// Created on first read of BackCommand and reused afterwards.
		/// </summary>
		private ICommand backCommand;

		/// <summary>
		/// Raised by the FileExit command with that command's sender and arguments; acting on it is
		/// left to subscribers.
		/// </summary>
		public event EventHandler RequestClose;

		public RoutedUICommand FileNew { get; }
		public RoutedUICommand FileOpen { get; }
		public RoutedUICommand FileClose { get; }
		public RoutedUICommand FileSave { get; }
		public RoutedUICommand FileSaveAs { get; }
		public RoutedUICommand FileSaveAll { get; }
		public RoutedUICommand FileInfo { get; }
		public RoutedUICommand FilePageSetup { get; }
		public RoutedUICommand FilePrint { get; }
		public RoutedUICommand FileSavePageImage { get; }
		public RoutedUICommand FileExit { get; }

		public RoutedUICommand EditUndo { get; }
		public RoutedUICommand EditRedo { get; }
		public RoutedUICommand EditCut { get; }
		public RoutedUICommand EditCopy { get; }
		public RoutedUICommand EditPaste { get; }
		public RoutedUICommand EditDelete { get; }
		public RoutedUICommand EditSelectAll { get; }
		public RoutedUICommand EditPage { get; }

        public RoutedUICommand MoveToLib { get; }

        public RoutedUICommand DeviceControl { get; }
		public RoutedCommand VersionConvert {  get; }

		public RoutedCommand HelpSoftwareAbout { get; }

        public IDialogService DialogService { get; }

		public string ApplicationVersion { get; set; }

		/// <summary>
		/// Modules keeps load order; Views receives every panel added through AddView, whatever its
		/// side.
		/// </summary>
		public ObservableCollection<ModuleViewModel> Modules { get; private set; } = new ObservableCollection<ModuleViewModel>();
        public ObservableCollection<PanelViewModel> LeftPanels { get; private set; } = new ObservableCollection<PanelViewModel>();
        public ObservableCollection<PanelViewModel> RightPanels { get; private set; } = new ObservableCollection<PanelViewModel>();
        public ObservableCollection<PanelViewModel> BottomPanels { get; private set; } = new ObservableCollection<PanelViewModel>();
        public ObservableCollection<PanelViewModel> Views { get; private set; } = new ObservableCollection<PanelViewModel>();

        /// <summary>
        /// Starts as the bare application title; GetMainTitle appends the loaded module's file
        /// path.
        /// </summary>
        private string mainTitle = AppStrings.ApplicationTitle;
        public string MainTitle
        {
            get { return mainTitle; }
            set
            {
                mainTitle = value;
                OnPropertyChanged("MainTitle");
            }
        }

        /// <summary>
        /// True at start, so the portal view shows until LoadModule switches to the project view;
        /// IsProjectView reads its negation.
        /// </summary>
        private bool isPortalView = true;

        /// <summary>
        /// t becomes the owner type of every RoutedUICommand. Each command property is assigned
        /// inside the CommandBinding constructor call, so the properties are set only by this
        /// registration; bindings and dialogService must not be null.
        /// </summary>
        public MainWindowViewModel(Type t, CommandBindingCollection bindings, IDialogService dialogService)
		{
			if(bindings == null)
			{
				throw new ArgumentNullException("bindings");
			}

			DialogService = dialogService ?? throw new ArgumentNullException("dialogService");

			// No CanExecute handler is given, so New is always enabled; it shows the portal before
			// asking the static Module to start a project.
			bindings.Add(new CommandBinding(FileNew = new RoutedUICommand(AppStrings.FileNew, "FileNew", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.N, ModifierKeys.Control)
				}), (s, e) =>
				{
                    IsPortalView = true;
                    IxmeDex.Module.NewProject();

                }));

			bindings.Add(new CommandBinding(FileOpen = new RoutedUICommand(AppStrings.FileOpen, "FileOpen", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.O, ModifierKeys.Control)
				}), (s, e) =>
				{
                    IsPortalView = true;
                    IxmeDex.Module.OpenProject();

                }));


			// The module is removed through ModuleClosed only when its FileClose returns true;
			// otherwise it stays loaded and current.
			bindings.Add(new CommandBinding(FileClose = new RoutedUICommand(AppStrings.FileClose, "FileClose", t), (s, e) =>
			{
				if(current.Module.FileClose())
				{
					ModuleClosed(current);
				}
			}, (s, e) =>
			{
				e.CanExecute = Modules.Count > 0;
			}));

			bindings.Add(new CommandBinding(FileSave = new RoutedUICommand(AppStrings.FileSave, "FileSave", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.S, ModifierKeys.Control)
				}), (s, e) =>
				{
					current.Module.FileSave();
				}, (s, e) =>
				{
					// The Executed handler above dereferences current without a check and relies
					// on this CanExecute keeping the command disabled while no module is current.
					e.CanExecute = current != null && current.Module.FileSaveCanExecute();
				}));

			bindings.Add(new CommandBinding(FileSaveAs = new RoutedUICommand(AppStrings.FileSaveAs, "FileSaveAs", t), (s, e) =>
			{
				current.Module.FileSaveAs();
			}, (s, e) =>
			{
				e.CanExecute = Current != null;
			}));

			bindings.Add(new CommandBinding(FileSaveAll = new RoutedUICommand(AppStrings.FileSaveAll, "FileSaveAll", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)
				}), (s, e) =>
				{
					SaveAll();
				}, (s, e) =>
				{
					e.CanExecute = Modules.Count > 0;
				}));

			bindings.Add(new CommandBinding(FileInfo = new RoutedUICommand(AppStrings.FileInfo, "FileInfo", t), (s, e) =>
			{
                IsPortalView = true;
                this.current.Module.FileOpenInfo();
            }, (s, e) =>
			{
				e.CanExecute = current != null;
			}));

			bindings.Add(new CommandBinding(FilePageSetup = new RoutedUICommand(AppStrings.FilePageSetup, "FilePageSetup", t), (s, e) =>
			{
				current.Module.FilePageSetup();
			}, (s, e) =>
			{
				e.CanExecute = current != null && current.Module.FilePageSetupCanExecute();
			}));

			bindings.Add(new CommandBinding(FilePrint = new RoutedUICommand(AppStrings.FilePrint, "FilePrint", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.P, ModifierKeys.Control)
				}), (s,e)=>
				{
					current.Module.FilePrint();
				}, (s,e)=>
				{
					e.CanExecute = (current != null && current.Module.FilePrintCanExecute()); 
				}));

			bindings.Add(new CommandBinding(FileSavePageImage = new RoutedUICommand(AppStrings.FileSavePageImage, "FileSavePageImage", t), (s, e) =>
			{
				current.Module.FileSavePageImage();
			}, (s, e) =>
			{
				e.CanExecute = current != null && current.Module.FileSavePageImageCanExecute();
			}));

			// Alt+F4 is bound with no CanExecute handler, so Exit is always enabled and only
			// raises RequestClose.
			bindings.Add(new CommandBinding(FileExit = new RoutedUICommand(AppStrings.FileExit, "FileExit", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.F4, ModifierKeys.Alt)
				}), (s, e) =>
				{
					RequestClose?.Invoke(s, e);
				}));

			bindings.Add(new CommandBinding(EditUndo = new RoutedUICommand(AppStrings.EditUndo, "EditUndo", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.Z, ModifierKeys.Control)
				}), (s, e) =>
				{
					current.Module.EditUndo();
				}, (s, e) =>
				{
					e.CanExecute = current != null && current.Module.EditUndoCanExecute(1);
				}));

			bindings.Add(new CommandBinding(EditRedo = new RoutedUICommand(AppStrings.EditRedo, "EditRedo", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.Y, ModifierKeys.Control)
				}), (s, e) =>
				{
					current.Module.EditRedo();
				}, (s, e) =>
				{
					e.CanExecute = current != null && current.Module.EditRedoCanExecute(1);
				}));

			bindings.Add(new CommandBinding(EditCut = new RoutedUICommand(AppStrings.EditCut, "EditCut", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.X, ModifierKeys.Control)
				}), (s, e) =>
				{
					current.Module.EditCut();
				}, (s, e) =>
				{
					e.CanExecute = current != null && current.Module.EditCutCanExecute();
				}));

			bindings.Add(new CommandBinding(EditCopy = new RoutedUICommand(AppStrings.EditCopy, "EditCopy", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.C, ModifierKeys.Control)
				}), (s, e) =>
				{
					current.Module.EditCopy();
				}, (s, e) =>
				{
					e.CanExecute = current != null && current.Module.EditCopyCanExecute();
				}));

			bindings.Add(new CommandBinding(EditPaste = new RoutedUICommand(AppStrings.EditPaste, "EditPaste", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.V, ModifierKeys.Control)
				}), (s, e) =>
				{
					current.Module.EditPaste();
				}, (s, e) =>
				{
					e.CanExecute = current != null && current.Module.EditPasteCanExecute();
				}));

			bindings.Add(new CommandBinding(EditDelete = new RoutedUICommand(AppStrings.EditDelete, "EditDelete", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.Delete)
				}), (s, e) =>
				{
					current.Module.EditDelete();
				}, (s, e) =>
				{
					e.CanExecute = current != null && current.Module.EditDeleteCanExecute();
				}));

			bindings.Add(new CommandBinding(EditSelectAll = new RoutedUICommand(AppStrings.EditSelectAll, "EditSelectAll", t,
				new InputGestureCollection()
				{
					new KeyGesture(Key.A, ModifierKeys.Control)
				}), (s, e) =>
				{
					current.Module.EditSelectAll();
				}, (s, e) =>
				{
					e.CanExecute = current != null && current.Module.EditSelectAllCanExecute();
				}));

			bindings.Add(new CommandBinding(EditPage = new RoutedUICommand(AppStrings.EditPage, "EditPage", t), (s, e) =>
			{
				current.Module.EditPage();
			}, (s,e)=>
			{
				e.CanExecute = current != null && current.Module.EditSelectAllCanExecute();
			}));

            bindings.Add(new CommandBinding(MoveToLib = new RoutedUICommand(AppStrings.MoveToLib, "MoveToLib", t,
                new InputGestureCollection()
                {
                    new KeyGesture(Key.L, ModifierKeys.Control)
                }), (s, e) =>
                {
                    current.Module.EditMoveToLibrary();
                }, (s, e) =>
                {
                    e.CanExecute = current != null && current.Module.EditMoveToLibraryCanExecute();
                }));

            bindings.Add(new CommandBinding(DeviceControl = new RoutedUICommand(AppStrings.DeviceControl, "DeviceControl", t), (s, e) =>
            {
                current.Module.DeviceControl();
            }, (s, e) =>
            {
                e.CanExecute = current != null && current.Module.DeviceControlCanExecute();
            }));

			bindings.Add(new CommandBinding(VersionConvert = new RoutedUICommand(AppStrings.VersionConvert, "VersionConvert", t), (s, e) => 
				{ current.Module.VersionConvert(); }, (s, e) => 
				{ e.CanExecute = current != null && current.Module.VersionConvertCanExecute(); }));

			// The About dialog is modal: ShowDialog blocks until it closes, and it is owned by the
			// application's main window.
			bindings.Add(new CommandBinding(HelpSoftwareAbout = new RoutedUICommand(AppStrings.HelpSoftwareAbout, "HelpSoftwareAbout", t), (s, e) =>
			{
				AboutWindowViewModel aboutWindowViewModel = new AboutWindowViewModel()
				{
					ApplicationVersion = ApplicationVersion
				};

				AboutWindow dialog = new AboutWindow()
				{
					Owner = Application.Current.MainWindow,
					DataContext = aboutWindowViewModel
				};

				dialog.ShowDialog();
			}));

			// Two communication types in fixed order; LoadModule gives every newly loaded module
			// entry 0 as its starting type.
			TypeCommunicationList = new ObservableCollection<TypeCommunication>
			{
				new TypeCommunicationSimulator(),
				new TypeCommunicationDevice()
			};
		}

		public ModuleViewModel Current
		{
			get
			{
				return current;
			}
			// Order matters: the outgoing module saves its left-panel choice, has its handlers
			// removed and is deactivated before the field changes, and only then is the new module
			// registered and activated. Without the deregistration, events from the old module
			// would keep updating this shell.
			set
			{
				if(current != null)
				{
                    // Stores the shell's current left panel on the outgoing module view model, so
                    // it can be restored when that module becomes current again.
                    current.CurrentLeftPanel = this.CurrentLeftPanel;

                    current.Module.EventCommunicatorDeregistry(this.DoCommunicatorAction);
                    current.Module.EventPanelVisibleDeregistry(this.DoTabPanelVisible);
                    current.Module.EventLogVisibleDeregistry(this.DoLogShowAction);
                    current.Module.Deactivate();
                    // This.Current still returns the outgoing module here, because the field is
                    // replaced only below.
                    this.Current.Module.OnScaleChanged -= Module_OnScaleChanged;
                }

				current = value;

				if(current != null)
				{
                    this.Current.Module.EventPanelVisibleRegistry(this.DoTabPanelVisible);
                    this.Current.Module.EventLogVisibleRegistry(this.DoLogShowAction);
                    current.Module.Activate();

                    this.Current.Module.EventCommunicatorRegistry(this.DoCommunicatorAction);

                    // Restores the panel this module last had, or falls back to the first left
                    // panel, which assumes AddView has already registered at least one left panel.
                    if (current.CurrentLeftPanel != null)
                    {
                        this.CurrentLeftPanel = current.CurrentLeftPanel;
                    }
                    else
                    {
                        this.CurrentLeftPanel = this.LeftPanels[0];
                    }

                    // Change notification for Current is raised only when the new value is
                    // non-null, while ProjectInfo is notified in both cases.
                    this.OnPropertyChanged("Current");

					UpdateCommunicationControls();

                    this.Current.Module.OnScaleChanged += Module_OnScaleChanged;
                    // The assigned string is not stored; assigning only raises PropertyChanged, so
                    // bindings re-read the getter, which formats the module's Scale, e.g. 150
                    // becomes "150%".
                    this.ScaleValue = current.Module.Scale.ToString();
                }

                this.OnPropertyChanged("ProjectInfo");
            }
		}

        /// <summary>
        /// e carries the module's new scale; assigning ScaleValue just triggers a re-read of the
        /// formatted value.
        /// </summary>
        private void Module_OnScaleChanged(object sender, int e)
        {
            this.ScaleValue = e.ToString();
        }

        public PanelViewModel CurrentLeftPanel
        {
            get
            {
                return this.currentLeftPanel;
            }

            set
            {
                this.currentLeftPanel = value;
                this.OnPropertyChanged("CurrentLeftPanel");
            }
        }

        /// <summary>
        /// The right and bottom selections are private and are set only by AddView.
        /// </summary>
        private PanelViewModel CurrentRightPanel
        {
            get
            {
                return this.currentRightPanel;
            }

            set
            {
                this.currentRightPanel = value;
                this.OnPropertyChanged("CurrentRightPanel");
            }
        }

        private PanelViewModel CurrentBottomPanel
        {
            get
            {
                return this.currentBottomPanel;
            }

            set
            {
                this.currentBottomPanel = value;
                this.OnPropertyChanged("CurrentBottomPanel");
            }
        }

        /// <summary>
        /// The getter is computed from Modules.Count and the setter ignores its value; SyncView
        /// assigns it only to raise the change notification after Modules changes.
        /// </summary>
        public bool HasModules
        {
            get { return Modules.Count > 0; }
            private set { OnPropertyChanged("HasModules"); }
        }

        public bool IsProjectView
        {
            get { return !this.isPortalView; }
            private set { this.isPortalView = !IsPortalView; }
        }

        /// <summary>
        /// Both properties are notified because IsProjectView is derived from the same field.
        /// </summary>
        public bool IsPortalView
        {
            get { return this.isPortalView; }
            private set
            {
                this.isPortalView = value;
                this.OnPropertyChanged("IsPortalView");
                this.OnPropertyChanged("IsProjectView");
            }
        }

        public ICommand BackCommand
        {
            get
            {
                // Leaves the portal for the project view and is enabled only while at least one
                // module is loaded.
                return this.backCommand ?? ( backCommand = new RelayCommand(p =>  { IsPortalView = false;  },q => { return this.Modules.Count > 0;  } ) );
            }
        }

        /// <summary>
        /// Calls FileSave on each loaded module in list order without consulting
        /// FileSaveCanExecute.
        /// </summary>
        private void SaveAll()
		{
			foreach(ModuleViewModel module in this.Modules)
			{
				module.Module.FileSave();
			}
		}

		/// <summary>
		/// Closes only the modules whose IsMain is true. The index advances only on a skip, because
		/// Remove shifts the next module into slot i. Example: [A main, B, C main] closes A, giving
		/// [B, C] with i=0; B is skipped, i=1; C closes, leaving [B], and the result is true. The
		/// loop stops with false at the first FileClose that returns false, and modules already
		/// removed stay removed.
		/// </summary>
		public bool CanCloseAll()
		{
			for(int i = 0; i <this.Modules.Count; )
			{
				ModuleViewModel module = this.Modules[i];
                if (module.Module.IsMain)
                {
                    if (!module.Module.FileClose())
                        {
                            return false;
                        }

                        this.Modules.Remove(module);
                }
                else
					i++;
			}

			return true;
		}

		/// <summary>
		/// Removes the module, then lets SyncView pick the view; once none remain the title falls
		/// back to the bare application title.
		/// </summary>
		public void ModuleClosed(ModuleViewModel moduleViewModel)
		{
			this.Modules.Remove(moduleViewModel);
			this.SyncView();

			if(this.Modules.Count == 0)
			{
				this.MainTitle = this.GetMainTitle(null);
			}
		}

		/// <summary>
		/// Wraps the view in a PanelViewModel, adds it to its side's list, notifies that side's
		/// visibility property (computed from the list count) and selects the new panel. Sides
		/// other than Left, Right and Bottom only reach Views; the panel view model is returned as
		/// object.
		/// </summary>
		public object AddView(IView view, RegionSide side)
		{
			PanelViewModel viewModel = new PanelViewModel(view);
			switch(side)
			{
                case RegionSide.Left:
                    LeftPanels.Add(viewModel);
                    OnPropertyChanged("LeftPanelVisible");
                    this.CurrentLeftPanel = viewModel;
                    break;

				case RegionSide.Right:
                    this.RightPanels.Add(viewModel);
                    OnPropertyChanged("RightPanelVisible");
                    this.CurrentRightPanel = viewModel;
					
					break;

				case RegionSide.Bottom:
                    this.BottomPanels.Add(viewModel);
                    OnPropertyChanged("BottomPanelVisible");
                    this.CurrentBottomPanel = viewModel;
					break;
			}

			this.Views.Add(viewModel);

			return viewModel;
		}

        public bool LeftPanelVisible
        {
            get
            {
                return this.LeftPanels.Count > 0;
            }
        }

        public bool RightPanelVisible
        {
            get
            {
                return this.RightPanels.Count > 0;
            }
        }

        public bool BottomPanelVisible
        {
            get
            {
                return this.BottomPanels.Count > 0;
            }
        }

        /// <summary>
        /// Notifies the communication bindings only while a module is current; with none current,
        /// both getters already return their empty values.
        /// </summary>
        private void UpdateCommunicationControls()
		{
			if(Current != null)
			{
				this.OnPropertyChanged("TypeCommunicationEnabled");
				this.OnPropertyChanged("SelectedTypeCommunication");
			}
		}

		/// <summary>
		/// A null module is ignored. Order: set the title, add, make current (hooks events,
		/// activates), run SyncView (which now sees a non-empty list and enables project info),
		/// switch to the project view, then assign the first communication type and refresh its
		/// controls.
		/// </summary>
		public void LoadModule(IModule module)
		{
			if(module != null)
			{
				ModuleViewModel moduleViewModel = new ModuleViewModel(module, this);

                this.MainTitle = this.GetMainTitle(module);
				this.Modules.Add(moduleViewModel);
				this.Current = moduleViewModel;
				this.SyncView();

                IsPortalView = false;
                this.Current.Module.TypeCommunication = this.TypeCommunicationList[0];
                this.UpdateCommunicationControls();
               
			}
		}

		/// <summary>
		/// Matches by reference; an already loaded module simply becomes current, and any other
		/// module is loaded through LoadModule.
		/// </summary>
		public void ActiveModule(IModule module)
		{
			if(module != null)
			{
				bool bLoaded = false;
				foreach(ModuleViewModel moduleViewModel in Modules)
				{
					if(moduleViewModel.Module == module)
					{
						this.Current = moduleViewModel;
						bLoaded = true;
						break;
					}
				}

				if(!bLoaded)
				{
					LoadModule(module);
				}
			}
		}

		/// <summary>
		/// The same reference search as ActiveModule, with no side effects; a null module gives
		/// false.
		/// </summary>
		public bool IsLoadedModule(IModule module)
		{
			bool bLoaded = false;
			if(module != null)
			{
				foreach(ModuleViewModel moduleViewModel in Modules)
				{
					if(moduleViewModel.Module == module)
					{
						bLoaded = true;
						break;
					}
				}
			}
			return bLoaded;
		}

		/// <summary>
		/// Refreshes the title of the first matching module view model; nothing happens if the
		/// module is null or not loaded.
		/// </summary>
		public void UpdateTitleModule(IModule module)
		{
			if(module != null)
			{
				foreach(ModuleViewModel moduleViewModel in Modules)
				{
					if(moduleViewModel.Module == module)
					{
						moduleViewModel.UpdateTitle();
						return;
					}
				}
			}
		}

		/// <summary>
		/// With no modules left it shows the portal, disables project info and calls the static
		/// OpenProject; otherwise it enables project info.
		/// </summary>
		private void SyncView()
		{
			this.HasModules = Modules.Count > 0;
            if (!this.HasModules)
            {
                IsPortalView = true;
                IxmeDex.Module.DisableProjectInfo();
                IxmeDex.Module.OpenProject();
            } else
            {
                IxmeDex.Module.EnableProjectInfo();
            }
        }

		public void SaveSettings()
		{
            Settings.Save();
		}

		/// <summary>
		/// False when no module is current; otherwise the current module decides.
		/// </summary>
		public bool TypeCommunicationEnabled
		{
			get
			{
				return Current != null && Current.Module.TypeCommunicationEnabled;
			}
		}

		public ObservableCollection<TypeCommunication> TypeCommunicationList { get; set; }

		/// <summary>
		/// Reads and writes go to the current module; with none current the getter returns null and
		/// the setter does nothing.
		/// </summary>
		public TypeCommunication SelectedTypeCommunication
		{
			get
			{
				return Current?.Module.TypeCommunication;
			}
			set
			{
				if(Current != null)
				{
					Current.Module.TypeCommunication = value;
				}
			}
		}

		/// <summary>
		/// Any communicator event just re-raises the communication properties so their controls
		/// re-read the module state.
		/// </summary>
		private void DoCommunicatorAction(object sender, CommunicatorEventArgs e)
		{
			UpdateCommunicationControls();
		}

		/// <summary>
		/// The height starts at 0 until something sets it; 200 is the minimum enforced when the log
		/// is shown.
		/// </summary>
		private int bottomPanelHeight;
		private const int BottomPanelHeightDefault = 200;

		public int BottomPanelHeight
		{
			get { return this.bottomPanelHeight; }
			set
			{
				this.bottomPanelHeight = value;
				OnPropertyChanged("BottomPanelHeight");
			}
		}

		private void DoLogShowAction(object sende, EventArgs e)
		{
			// Only grows the panel: a height of 50 becomes 200, while 300 stays as it is.
			if(this.BottomPanelHeight < BottomPanelHeightDefault)
			{
				this.BottomPanelHeight = BottomPanelHeightDefault;
			}
		}

        private void DoTabPanelVisible(object sender, PanelVisibleEventArgs e)
        {
            // The title is refreshed only when the sender is a `IxmeDex.Module`. Other senders
            // leave it unchanged.
            if(sender is IxmeDex.Module)
            {
                this.MainTitle = GetMainTitle((IxmeDex.Module)sender);
            }

            // For the left side, hiding selects the first left panel before the event's panel,
            // taken as a PanelViewModel, has its TabVisible set; other sides only get the title
            // update above.
            if (e.Side == RegionSide.Left)
            {
                if (!e.Visible)
                {
                    this.CurrentLeftPanel = this.LeftPanels[0];
                }
                (e.TabPanel as PanelViewModel).TabVisible = e.Visible;
            }
        }


        /// <summary>
        /// Empty string when no module is current; otherwise the current module view model's
        /// ProjectInfo.
        /// </summary>
        public string ProjectInfo
        {
            get
            {
                if (this.Current == null)
                    return string.Empty;
                else
                    return Current.ProjectInfo;
            }
        }

        /// <summary>
        /// Null when no module is current, so a bound label shows nothing.
        /// </summary>
        public string ScaleValue
        {
            get
            {
                if (this.Current == null)
                {
                    return null;
                }

                return $"{this.Current.Module.Scale}%";
            }

            set
            {
                this.OnPropertyChanged("ScaleValue");
            }
        }

        /// <summary>
        /// Passes window activation on to the current module, if any.
        /// </summary>
        public void Activated()
        {
            this.Current?.Module.Activated();
        }

        public void Deactivated()
        {
            this.Current?.Module.Deactivated();
        }

        /// <summary>
        /// A null module gives the bare title; otherwise the file path is appended in brackets,
        /// e.g. "Title - [path]".
        /// </summary>
        private string GetMainTitle(IModule module)
        {
            if (module == null)
            {
                return AppStrings.ApplicationTitle;
            }
            return $"{AppStrings.ApplicationTitle} - [{module.FullFilePath}]";
        }
    }
}
