/*
 * Drives the "new project" page: it gathers name, folder, author, comment, page size, grid step,
 * device and device version, then creates the project. Page size lists, their selected indices and
 * the target folder are read from and written to the shared module Settings, so those choices
 * persist between sessions. Device data comes from a ManifestAction built from the manifest file
 * named in Settings, and the constructor fails if that file is not set or does not exist.
 * CreateCommand checks every input in its can-execute, builds the database through the manifest,
 * creates and loads the module, then records new page sizes and saves settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

using IxmeDex.DbAccess;
using IxmeDex.Files;
using IxmeDex.Culture;
using IxmeDex.Core;

namespace IxmeDex.ViewModels
{
    public class HomeNewViewModel : ViewModel, IHomeViewModel
    {
        private readonly IDialogService dialogService;

        private string projectName;
        private string author;
        private string comment;
        /// <summary>
        /// Typed page size, kept apart from the Widths/WidthsIndex pair; CreateCommand checks and
        /// uses this value, not the list item at the index.
        /// </summary>
        private int currentWidth;
        private int currentHeight;

        private readonly ManifestAction manifest;
        private string currentDevice;
        /// <summary>
        /// Parsed device version; 0 means no version is chosen, and CreateCommand will not run
        /// while it is 0.
        /// </summary>
        private uint selectedDeviceVesrion;

        private RelayCommand overviewCommand;
        private RelayCommand createCommand;
        private bool isVisible;

        public ObservableCollection<string> Files { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Public field backing Enable, which HomeVM.IsEnabled reads and writes.
        /// </summary>
        public bool isEnable = true;

        public HomeNewViewModel(IDialogService dialogService)
        {
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // новый проект
            if (string.IsNullOrEmpty(Settings.ManifestFile))
                throw new Exception(Strings.ManifestNoFileError);
            if (!File.Exists(Settings.ManifestFile))
                throw new Exception(Strings.ManifestErrorNotFind);

            // The author defaults to the logged-in Windows user name, and the user can change it
            // later.
            author = Environment.UserName;
            manifest = new ManifestAction(Settings.ManifestFile);
            // Fills Files from the saved project folder so the page shows the existing project
            // files before the user browses.
            UpdateFileList();
        }

        public string ProjectName
        {
            get { return projectName; }
            set
            {
                projectName = value; 
                OnPropertyChanged("ProjectName");
            }
        }

        /// <summary>
        /// Stored straight in Settings.NewPath, so the folder is remembered. Setting it also
        /// refreshes the file list.
        /// </summary>
        public string ProjectPath
        {
            get { return Settings.NewPath; }
            set
            {
                Settings.NewPath = value;
                UpdateFileList();
                OnPropertyChanged("ProjectPath");
            }
        }

        public string Author
        {
            get { return author; }
            set
            {
                author = value;
                OnPropertyChanged("Author");
            }
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public List<int> Widths
        {
            get { return Settings.NewWidths; }
        }

        public int WidthsIndex
        {
            get { return Settings.NewWidthsIndex; }
            set
            {
                Settings.NewWidthsIndex = value;
                OnPropertyChanged("WidthsIndex");
            }
        }

        public int CurrentWidth
        {
            get { return currentWidth; }
            set
            {
                currentWidth = value;
                OnPropertyChanged("CurrentWidth");
            }
        }

        public List<int> Heights
        {
            get { return Settings.NewHeights; }
        }

        public int HeightsIndex
        {
            get { return Settings.NewHeightsIndex; }
            set
            {
                Settings.NewHeightsIndex = value;
                OnPropertyChanged("HeightsIndex");
            }
        }

        public int CurrentHeight
        {
            get { return currentHeight; }
            set
            {
                currentHeight = value;
                OnPropertyChanged("CurrentHeight");
            }
        }

        public List<int> GridSteps
        {
            // ToList returns a new copy on each read, so changes to the returned list never reach
            // Settings.
            get { return Settings.GridSteps.ToList(); }
        }

        public int GridStepsIndex
        {
            get { return Settings.NewGridStepsIndex; }
            set
            {
                Settings.NewGridStepsIndex = value;
                OnPropertyChanged("GridStepsIndex");
            }
        }

        public List<string> Devices
        {
            get {
                return manifest.QueryDevices(); }
        }

        /// <summary>
        /// Versions and the device picture depend on currentDevice, so their change notifications
        /// are raised here as well, prompting the view to re-query them.
        /// </summary>
        public string SelectedDevice
        {
            get { return currentDevice; }
            set
            {
                currentDevice = value;
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("DeviceVersions");
                OnPropertyChanged("DeviceImage");
            }
        }

        public List<string> DeviceVersions
        {
            // Queried from the manifest on each read, with no caching.
            get { return manifest.QueryDeviceVersions(currentDevice); }
        }

        /// <summary>
        /// The getter turns the stored number back into text with ConvertVersion. The setter parses
        /// text with ParseVersion, and null resets the value to 0.
        /// </summary>
        public string SelectedDeviceVesrion
        {
            get { return ManifestAction.ConvertVersion(selectedDeviceVesrion); }
            set
            {
                if (value != null)
                    selectedDeviceVesrion = ManifestAction.ParseVersion(value);
                else
                    selectedDeviceVesrion = 0;
                OnPropertyChanged("SelectedDeviceVesrion");
            }
        }

        /// <summary>
        /// Lists only top-level files that match the project file template, showing names without
        /// their folder. If the folder does not exist, the previous list is kept as it was.
        /// </summary>
        void UpdateFileList()
        {
            if (Directory.Exists(ProjectPath))
            {
                string[] f = Directory.GetFiles(ProjectPath, TypeStoragePresentation.DIADEM_FILE_TEMPLATE, SearchOption.TopDirectoryOnly);
                Files.Clear();
                foreach (string s in f)
                {
                    Files.Add(Path.GetFileName(s));
                }
            }
        }

        public RelayCommand OverviewCommand
        {
            get
            {
                return overviewCommand ??
                  (overviewCommand = new RelayCommand(p =>
                  {
                      // Opens the folder dialog at the current path; a null result means the user
                      // cancelled. Assigning ProjectPath saves it and refreshes Files.
                      string str = dialogService.GetFolder(true, ProjectPath, "");
                      if (str == null) return;
                      ProjectPath = str;
                  }));
            }
        }

        public RelayCommand CreateCommand
        {
            get
            {
                return createCommand ??
                  (createCommand = new RelayCommand(p =>
                  {

                      // пробуем создать проект
                      DatabaseService db;
                      try
                      {
                          // The device database is built and localized before any file is created,
                          // so a manifest error stops the command before the project file exists.
                          db = manifest.CreateProject(currentDevice, selectedDeviceVesrion);
                          manifest.LocalizationProject(db.Data);

                          // создаём полное имя файла проекта
                          string fn = Path.Combine(ProjectPath, ProjectName) + TypeStoragePresentation.DIADEM_EXTENSION;
                          // The grid step is read from a fresh copy of the list at the saved
                          // index, and the page size from the typed values.
                          var current = Module.FileNew(new FileNewOptions()
                          {
                              Data = db.Data,
                              GridStep = GridSteps[GridStepsIndex],
                              PageWidth = CurrentWidth,
                              PageHeight = CurrentHeight,
                              Filename = fn,
                              Author = author,
                              Comment = comment
                          });

                          // проверяем наличие имени в списке последних открытых файлов
                          if (Settings.OpenLastFiles.All(f => !f.ToLower().Equals(fn.ToLower())))
                              Settings.OpenLastFiles.Add(fn);
                          Module.Shell.LoadModule(current);
                      }
                      catch (Exception ex)
                      {
                          dialogService.ShowMessage(ex.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                          return;
                      }

                      // если это новое значение в списке, то инсертим и
                      if (!Settings.NewWidths.Contains(CurrentWidth))
                      {
                          Settings.NewWidths.Add(CurrentWidth);
                          Settings.NewWidthsIndex = Settings.NewWidths.Count - 1;
                      }
                      if (!Settings.NewHeights.Contains(CurrentHeight))
                      {
                          Settings.NewHeights.Add(CurrentHeight);
                          Settings.NewHeightsIndex = Settings.NewHeights.Count - 1;
                      }
                      Module.Shell.SaveSettings();
                  },
                  p =>
                  {
                      // The command stays disabled until the name and folder are set, no project
                      // file of that name exists yet, width and height are within the Settings
                      // limits, and a device and a non-zero version are chosen.
                      if (string.IsNullOrEmpty(ProjectName)) return false;

                      if (string.IsNullOrEmpty(ProjectPath)) return false;
                      if (!Directory.Exists(ProjectPath)) return false;

                      if (File.Exists(Path.Combine(ProjectPath, ProjectName) + TypeStoragePresentation.DIADEM_EXTENSION)) return false;

                      if (currentWidth < IxmeDex.Settings.MIN_PAGE_WIDTH || currentWidth > IxmeDex.Settings.MAX_PAGE_WIDTH) return false;
                      if (currentHeight < IxmeDex.Settings.MIN_PAGE_HEIGHT || currentHeight > IxmeDex.Settings.MAX_PAGE_HEIGHT) return false;
                      if (string.IsNullOrEmpty(currentDevice)) return false;
                      if (selectedDeviceVesrion == 0) return false;
                      
                      return true;
                  }));
            }
        }

        /// <summary>
        /// Resolved on every access, so this view model always uses the module's current Settings
        /// object.
        /// </summary>
        private Settings Settings { get { return Module.Settings; } }

        public string Title
        {
            get { return Strings.CreateTitleWindow; }
        }

        public HomeMode Mode
        {
            get { return HomeMode.New; }
        }

        public bool Visible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnPropertyChanged("Visible");

            }
        }

        public bool Enable
        {
            get { return isEnable; }
            set
            {
                isEnable = value;
                OnPropertyChanged("Enable");
            }
        }

        /// <summary>
        /// Returns a new image on each read. With no device selected it is an empty, uninitialized
        /// bitmap. Any exception from building the URI out of the manifest's image file name is
        /// swallowed between BeginInit and EndInit.
        /// </summary>
        public BitmapImage DeviceImage
        {
            get
            {
                BitmapImage result = new BitmapImage();
                if (!string.IsNullOrEmpty(currentDevice))
                {
                    result.BeginInit();
                    try
                    {

                        result.UriSource = new Uri(manifest.GetDeviceImageFileName(currentDevice), UriKind.Absolute);
                    }
                    catch
                    {
                    }
                    result.EndInit();
                }
                return result;
            }
        }
    }
    // FileNewOptions: built in src/Files/FileNewOptions.cs (IxmeDex.Files).
}
