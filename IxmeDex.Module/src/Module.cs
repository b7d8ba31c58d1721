using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using IxmeDex.Files;
using IxmeDex.Hardware;
using IxmeDex.Helpers;
using IxmeDex.Models;
using IxmeDex.Translator;
using IxmeDex.Views;
using IxmeDex.ViewModels;
using IxmeDex.Jumps;
using IxmeDex.Debug;
using Drawio;
using Drawio.Stencils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;

namespace IxmeDex
{
    /// <summary>
    /// Главный модуль программы
    /// </summary>
    public sealed class Module : IModule
    {
        /// <summary>
        /// Список открытых модулей
        /// </summary>
        static private List<Module> modules = new List<Module>();

        #region Static types

        /// <summary>
        /// Шаблон поиска файла манифеста
        /// </summary>
        public static string MANIFEST_FILE_TEMPLATE = "*.cfg";
        /// <summary>
        /// Шаблон поиска файла ключа устройства
        /// </summary>
        public static string DEV_KEY_FILE_TEMPLATE = "*.key";
        /// <summary>
        /// Шаблон поиска файла лицензии устройтства
        /// </summary>
        public static string DEV_LIC_FILE_TEMPLATE = "*.lic";
        /// <summary>
        /// Шаблон поиска файла сертификата
        /// </summary>
        public static string CERTIFICATE_FILE_TEMPLATE = "*.crt;*.pem;*.der";
        /// <summary>
        /// Расширение файла загрузки в устройство
        /// </summary>
        public static string BIN_FILE_EXTENSION = ".bin";
        /// <summary>
        /// Расширение файла ядра 
        /// </summary>
        public static string CORE_FILE_EXTENSION = ".exe";

        /// <summary>
        /// Расширение файла фторамата JPEG
        /// </summary>
        public static string JPG_FORMAT_EXTENSION = "jpg";
        /// <summary>
        /// Расширение файла фторамата PNG
        /// </summary>
        public static string PNG_FORMAT_EXTENSION = "png";
        /// <summary>
        /// Расширение файла фторамата BITMAP
        /// </summary>
        public static string BMP_FORMAT_EXTENSION = "bmp";

        #endregion

        static private readonly CommandCreator commandCreator = new CommandCreator();
        static private readonly Models.Clipboard clipboard = new Models.Clipboard();
        static public int COMMAND_COUNT = 32;

        /// <summary>
        /// Количество предыдущих версий сохраняемых в папке истории оборудования.
        /// </summary>
        static public int LAST_APPLIED_VERSIONS = 2;

        // представления, общие для всех экземпляров модуля
        static private readonly LibView libView = new LibView();
        static private readonly UnitView unitView = new UnitView();
        static private readonly HistoryView historyView = new HistoryView();
        static private readonly JumpsView jumpsView = new JumpsView();
        static private readonly MacroTypeView macroTypeView = new MacroTypeView();
        static private readonly LogView logView = new LogView();
        static private HomeView homeView;

        //проверка конфигурации
        static private readonly ConfigChecker configChecker = new ConfigChecker();
        static private readonly ConfigCheckerViewModel configCheckerLogViewModel = new ConfigCheckerViewModel();

        static private HomeViewModel homeViewModel;
        static private HomeNewViewModel homeNewViewModel;
        static private HomeOpenViewModel homeOpenViewModel;
        static private HomeOptionsViewModel homeOptionsViewModel;
        static private HomeInfoViewModel homeInfoViewModel;

        // вкладки панелей, видимостью которых управляет модуль
        static private object tabLibViewModel;
        static private object tabMacroTypeViewModel;

        #region Document

        private Document document;

        /// <summary>
        /// Возвращает текущий документ для редактирования
        /// </summary>
        public Document Document
        {
            get { return this.document; }
        }

        private readonly IStorage storage;

        /// <summary>
        /// Возвращает текущий открытый файл проекта
        /// </summary>
        public IStorage Storage
        {
            get { return storage; }
        }

        private readonly DocView docView;

        private MacroStencil stencil;

        #endregion

        /// <summary>
        /// Возвращает версию Drawio
        /// </summary>
        /// <returns>Возвращает номер текущей версии</returns>
        public static string DrawioVersion()
        {
            return typeof(Drawio.DrawingEditor).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Возвращает имя сборки Drawio
        /// </summary>
        /// <returns>Возвращает имя сборки</returns>
        public static string DrawioAssemblyName()
        {
            return typeof(Drawio.DrawingEditor).Assembly.GetName().ToString();
        }

        /// <summary>
        /// Возвращает версию Drawio.Controls
        /// </summary>
        /// <returns>Возвращает номер текущей версии</returns>
        public static string DrawioControlsVersion()
        {
            return typeof(Drawio.Drawbox).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Возвращает имя сборки Drawio.Controls
        /// </summary>
        /// <returns>Возвращает имя сборки</returns>
        public static string DrawioControlsAssemblyName()
        {
            return typeof(Drawio.Drawbox).Assembly.GetName().ToString();
        }

        /// <summary>
        /// Возвращает номер версии модуля IxmeDex
        /// </summary>
        /// <returns>Возвращает номер текущей версии</returns>
        public static string ModuleVersion()
        {
            return typeof(Module).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Возвращает имя сборки модуля IxmeDex
        /// </summary>
        /// <returns>Возвращает имя сборки</returns>
        public static string ModuleAssemblyName()
        {
            return typeof(Module).Assembly.GetName().ToString();
        }

        /// <summary>
        /// Возвращает номер версии модуля DBAccess
        /// </summary>
        /// <returns>Возвращает номер текущей версии</returns>
        public static string DbAccessVersion()
        {
            return typeof(DataRepository).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Возвращает имя сборки модуля DBAccess
        /// </summary>
        /// <returns>Возвращает имя сборки</returns>
        public static string DbAccessAssemblyName()
        {
            return typeof(DataRepository).Assembly.GetName().ToString();
        }

        /// <summary>
        /// Возвращает номер версии модуля Transalator
        /// </summary>
        /// <returns>Возвращает номер текущей версии</returns>
        public static string TranslatorVersion()
        {
            return typeof(ExSysApplication).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Возвращает имя сборки модуля Transalator
        /// </summary>
        /// <returns>Возвращает имя сборки</returns>
        public static string TranslatorAssemblyName()
        {
            return typeof(ExSysApplication).Assembly.GetName().ToString();
        }

        /// <summary>
        /// Возвращает номер версии модуля DOM
        /// </summary>
        /// <returns>Возвращает номер текущей версии</returns>
        public static string DOMVersion()
        {
            return typeof(Document).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Возвращает имя сборки модуля DOM
        /// </summary>
        /// <returns>Возвращает имя сборки</returns>
        public static string DOMAssemblyName()
        {
            return typeof(Document).Assembly.GetName().ToString();
        }

        private Debuger DocDebuger
        {
            get; set;
        }


        /// <summary>
        /// Описывает текущий экземпляр интерфейса
        /// </summary>
        public static IShell Shell { get; private set; }

        /// <summary>
        /// Создает объект для передачи команд
        /// </summary>
        public static ICommandCreator Commander
        {
            get { return commandCreator; }
        }

        private readonly Models.Editor editor;
        /// <summary>
        /// Предоставляет класс для работы с документом
        /// </summary>
        public Editor Editor
        {
            get { return editor; }
        }

        private readonly Communicator commDevice;
        public Communicator CommDevice
        {
            get { return commDevice; }
        }

        /// <summary>
        /// Внешнее событие об изменении
        /// </summary>
        public event EventHandler OnModified;
        /// <summary>
        /// Внутреннее событие об закрытии модуля
        /// </summary>
        public event EventHandler OnInternalClosed;

        /// <summary>
        /// Кешируемый контейнер пользователя
        /// </summary>
        public object Container { get; set; }

        /// <summary>
        /// Возвращает представление документа
        /// </summary>
        public object Content { get { return this.docView; } }

        /// <summary>
        /// Возвращает признак модификации документа
        /// </summary>
        public bool IsModified
        {
            get { return Editor.IsModified; }
        }

        /// <summary>
        /// Настройки приложения
        /// </summary>
        internal static Settings Settings { get; private set; }

        /// <summary>
        /// Возвращает заголовок модуля
        /// </summary>
        public string Title
        {
            get
            {
                if (stencil == null)
                {
                    return GetDocumTille();
                }
                return stencil.Title;
            }
        }

        /// <summary>
        /// Возвращает описание устройства проекта
        /// </summary>
        public string ProjectInfo
        {
            get
            {
                // The version is shown in the manifest's notation, e.g. "<type> v<converted
                // version>".
                return string.Format("{0} v{1}", document.Data.DeviceInfo.DeviceType,
                    ManifestAction.ConvertVersion(document.Data.DeviceInfo.Version));
            }
        }

        /// <summary>
        /// Формирует заголовок документа
        /// </summary>
        /// <returns>Возвращает заголовок документа</returns>
        private string GetDocumTille()
        {
            // A template's title is shown under the main project's title; a main module shows the
            // file name without its extension.
            if (MainModule != null)
            {
                return MainModule.Title + "\\" + document.FullName;
            }
            return Path.GetFileNameWithoutExtension(storage.Title);
        }

        /// <summary>
        /// Создает настройки по умолчанию
        /// </summary>
        /// <returns>Возвращает объект настроек</returns>
        public static object CreateDefaultSettings()
        {
            // The timestamp string is passed to Settings.
            Settings = new Settings(DateTime.Now.ToString());
            return Settings;
        }

        /// <summary>
        /// Устанавливает переданные настройки
        /// </summary>
        /// <param name="settings">Объект настроек</param>
        /// <returns>Возвращает true если настройки приняты</returns>
        public static bool TrySetSettings(object settings)
        {
            if (settings is Settings value)
            {
                Settings = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Производит инициализацию модуля
        /// </summary>
        /// <param name="shell">Оболочка приложения</param>
        /// <param name="homeView">Представление домашней страницы</param>
        public static void Initialize(IShell shell, HomeView homeView)
        {
            // Settings must be set through CreateDefaultSettings or TrySetSettings before this
            // call; otherwise it throws. A missing manifest file is asked for once, and cancelling
            // that dialog aborts start-up.
            Shell = shell ?? throw new ArgumentNullException(nameof(shell));
            Module.homeView = homeView ?? throw new ArgumentNullException(nameof(homeView));
            if (Settings == null)
            {
                throw new Exception(Culture.Strings.SettingsNoClassError);
            }
            if (string.IsNullOrEmpty(Settings.ManifestFile))
            {
                throw new Exception(Culture.Strings.ManifestNoFileError);
            }
            if (!File.Exists(Settings.ManifestFile))
            {
                string manifestFile = Shell.DialogService.GetFile(Settings.ManifestFile,
                    string.Format(Culture.Strings.ManifestFileTemplate, MANIFEST_FILE_TEMPLATE), string.Empty);
                if (string.IsNullOrEmpty(manifestFile))
                {
                    throw new Exception(Culture.Strings.ManifestNoFileError);
                }
                Settings.ManifestFile = manifestFile;
            }
            // The order of this array sets the page indices used below: 0 open, 1 new, 2 options,
            // 3 info. NewProject, OpenProject, EnableProjectInfo and FileOpenInfo depend on it.
            homeNewViewModel = new HomeNewViewModel(Shell.DialogService);
            homeView.homeNewView.DataContext = homeNewViewModel;
            homeOpenViewModel = new HomeOpenViewModel(Shell.DialogService);
            homeView.homeOpenView.DataContext = homeOpenViewModel;
            homeOptionsViewModel = new HomeOptionsViewModel();
            homeView.homeOptionsView.DataContext = homeOptionsViewModel;
            homeInfoViewModel = new HomeInfoViewModel();
            homeView.homeInfoView.DataContext = homeInfoViewModel;
            homeViewModel = new HomeViewModel(new IHomeViewModel[]
            {
                homeOpenViewModel, homeNewViewModel, homeOptionsViewModel, homeInfoViewModel
            });
            homeView.DataContext = homeViewModel;
            // The panels are static and shared by all modules. Activate rebinds their DataContext
            // to the active module's view models.
            shell.AddView(unitView, RegionSide.Left);
            // The tab objects are kept so panel visibility can be toggled later through
            // OnPanelVisibleEvent.
            tabLibViewModel = shell.AddView(libView, RegionSide.Left);
            shell.AddView(jumpsView, RegionSide.Left);
            tabMacroTypeViewModel = shell.AddView(macroTypeView, RegionSide.Left);
            shell.AddView(historyView, RegionSide.Right);
            shell.AddView(logView, RegionSide.Bottom);
        }

        /// <summary>
        /// Переключает домашнюю страницу на создание проекта
        /// </summary>
        public static void NewProject()
        {
            homeViewModel.SelectedView = homeViewModel.Views[1];
        }

        /// <summary>
        /// Переключает домашнюю страницу на открытие проекта
        /// </summary>
        public static void OpenProject()
        {
            homeViewModel.SelectedView = homeViewModel.Views[0];
        }

        /// <summary>
        /// Разрешает страницу информации о проекте
        /// </summary>
        public static void EnableProjectInfo()
        {
            homeViewModel.Views[3].IsEnabled = true;
        }

        /// <summary>
        /// Запрещает страницу информации о проекте
        /// </summary>
        public static void DisableProjectInfo()
        {
            homeViewModel.Views[3].IsEnabled = false;
        }

        /// <summary>
        /// Отображает информацию о проекте
        /// </summary>
        public void FileOpenInfo()
        {
            // The comment page always shows the main project, even when a template module asks for
            // it.
            homeInfoViewModel.BindProjectCommentView(IsMain ? new ProjectCommentView(this) : new ProjectCommentView(MainModule));
            homeViewModel.SelectedView = homeViewModel.Views[3];
        }

        /// <summary>
        /// Сохраняет проект под другим именем
        /// </summary>
        public static void SaveProjectAs()
        {
        }

        /// <summary>
        /// Определяет открыт ли проект для редактирования
        /// </summary>
        /// <param name="filename">Полный путь к файлу проекта</param>
        /// <returns>Возвращает true если проект уже открыт</returns>
        public static bool ProjectEditing(string filename)
        {
            foreach (Module module in modules)
            {
                if (module.storage.FileName.ToLower().Equals(filename))
                {
                    return true;
                }
            }
            return false;
        }

        private readonly DocViewModel docViewModel;

        private readonly LibraryViewModel libViewModel;

        private readonly HistoryViewModel historyViewModel;

        private readonly UnitViewModel unitViewModel;

        private readonly JumpsViewModel jumpsViewModel;

        private readonly MacroTypeViewModel macroTypeViewModel;

        private readonly LogViewModel logViewModel;

        private bool isActive = false;

        /// <summary>
        /// Создает модуль для документа
        /// </summary>
        /// <param name="storageParam">Хранилище проекта</param>
        /// <param name="documentParam">Документ проекта</param>
        /// <param name="stencil">Шаблон макроса</param>
        public Module(IStorage storageParam, Document documentParam, MacroStencil stencil)
        {
            // Shell and Settings must already be initialised: Shell.DialogService is used here.
            storage = storageParam;
            document = documentParam;
            this.stencil = stencil;
            logViewModel = new LogViewModel();
            logViewModel.OnLogType += DoLogTypeAction;
            // The communicator and the editor log into this module's own log view model.
            commDevice = new Communicator() { LogService = LogService };
            commDevice.OnCommunicatorEvent += DoCommunicatorEvent;
            commDevice.OnProjectApply += DoProjectApplyEvent;
            editor = new Models.Editor(document, COMMAND_COUNT, Shell.DialogService, LogService, clipboard);
            docView = new DocView() { Module = this };
            docView.drawbox.OnScaleChanged += Drawbox_OnScaleChanged;
            docViewModel = docView.ViewModel;
            libViewModel = new LibraryViewModel(this, ShowBookNameDialog, commandCreator, LoadImage, Shell.DialogService, LogService,
                (object p) => { UpdateLibraryView(); });
            historyViewModel = new HistoryViewModel(this);
            unitViewModel = new UnitViewModel(editor, commDevice, commandCreator);
            jumpsViewModel = new JumpsViewModel(editor);
            macroTypeViewModel = new MacroTypeViewModel(this, editor, commandCreator);
            editor.OnModified += (s, e) => { OnModified?.Invoke(s, e); };
            editor.OnMacroDocumentAdd += DoMacroDocumentAdd;
            editor.OnMacroDocumentDel += DoMacroDocumentDel;
        }

        /// <summary>
        /// Запускает отладку главного документа и связанных макрошаблонов
        /// </summary>
        /// <param name="type">Тип отладчика</param>
        /// <param name="mode">Режим отладки</param>
        /// <param name="timeStep">Шаг по времени</param>
        private void StartMainDebuging(DebugerType type, DebugerMode mode, uint timeStep = 0)
        {
            StartDebuging(type, mode, timeStep);
            // Templates are started after the main module and use the type the main debugger
            // actually got; when the main debugger failed to start it is closed already, and they
            // are not started.
            if (DocDebuger == null)
                return;
            foreach (Module module in ChildModules)
            {
                module.StartDebuging(DocDebuger.Type, mode, timeStep);
            }
        }

        /// <summary>
        /// Запускает отладку документа
        /// </summary>
        /// <param name="type">Тип отладчика</param>
        /// <param name="mode">Режим отладки</param>
        /// <param name="timeStep">Шаг по времени</param>
        private void StartDebuging(DebugerType type, DebugerMode mode, uint timeStep = 0)
        {
            // On the first start the debugger is created. The current selection is captured before
            // Unselect and handed to the debugger afterwards, so the shape the user chose stays in
            // focus.
            if (DocDebuger == null)
            {
                Shape selected = editor.Selected.Count() > 0 ? editor.Selected.First() : null;
                DocDebuger = new Debuger(editor, commDevice, Document, editor.ActivePage, type);
                // While the debugger exists, editing is locked: DebugMode is on, the library and
                // template panels are hidden, and every Edit*CanExecute that checks DocDebuger
                // returns false.
                docView.SetDebuger(DocDebuger, new DebugerHint(commDevice, Document), hintOptions);
                jumpsViewModel.Debuger = DocDebuger;
                DisableLibPanel();
                DisableMacroTypePanel();
                editor.Unselect();
                editor.DebugMode = true;
                if (selected != null)
                {
                    DocDebuger.SelectedShape = selected;
                }
            }
            else if (DocDebuger.Mode == DebugerMode.StepByTag)
            {
                Shape selected = DocDebuger.SelectedShape;
                DocDebuger.RestoreActivePage();
                if (selected != null)
                {
                    DocDebuger.SelectedShape = selected;
                }
            }
            // Only the main module talks to the simulator or device. If Start fails, the debugger
            // is torn down at once, so the UI does not stay locked. Template modules only follow
            // the main one through VirtualStart.
            if (IsMain)
            {
                if (DocDebuger.Start(mode, timeStep))
                {
                    docView.ViewModel.UpdateDebugControlState();
                    return;
                }
                CloseDebuging();
                return;
            }
            DocDebuger.VirtualStart();
        }

        /// <summary>
        /// Запускает отладку в реальном времени
        /// </summary>
        public void StartRealtimeDebuging()
        {
            // Render properties for debugging are set only once, when no debugger exists yet; a
            // later call just changes the mode.
            if (DocDebuger == null)
            {
                Debuger.SetDebugRenderProperties();
            }
            // Which debugger is used follows the selected connection: Simulator for
            // TypeCommunicationSimulator, Device otherwise.
            StartMainDebuging(TypeCommunication is TypeCommunicationSimulator ? DebugerType.Simulator : DebugerType.Device,
                DebugerMode.Realtime, 0);
        }

        /// <summary>
        /// Запускает пошаговую отладку по времени
        /// </summary>
        /// <param name="timeStep">Шаг по времени</param>
        public void StartStepTimeDebuging(uint timeStep)
        {
            if (DocDebuger == null)
            {
                Debuger.SetDebugRenderProperties();
            }
            StartMainDebuging(TypeCommunication is TypeCommunicationSimulator ? DebugerType.Simulator : DebugerType.Device,
                DebugerMode.StepByTime, timeStep);
        }

        /// <summary>
        /// Запускает пошаговую отладку по тегам
        /// </summary>
        public void StartStepTagDebuging()
        {
            if (DocDebuger == null)
            {
                Debuger.SetDebugRenderProperties();
            }
            StartMainDebuging(TypeCommunication is TypeCommunicationSimulator ? DebugerType.Simulator : DebugerType.Device,
                DebugerMode.StepByTag, 0);
        }

        /// <summary>
        /// Закрывает отладчик документа
        /// </summary>
        private void CloseDebuging()
        {
            // The selected shape is read before the debugger is closed and selected again in the
            // editor after DebugMode is off, so the selection survives leaving debug mode.
            Shape selected = DocDebuger.SelectedShape;
            jumpsViewModel.Debuger = null;
            EnableLibPanel();
            // The template panel is shown again only for the main module; template modules keep it
            // hidden (see Activate).
            if (IsMain)
            {
                EnableMacroTypePanel();
            }
            editor.DebugMode = false;
            docView.SetDebuger(null, null, null);
            DocDebuger.Close();
            DocDebuger = null;
            if (selected != null)
            {
                editor.SelectShape(selected);
            }
        }

        /// <summary>
        /// Останавливает отладку
        /// </summary>
        public void StopDebuging()
        {
            if (DocDebuger != null)
            {
                // The main module stops the device or simulator exchange. A local simulator core
                // is stopped only for the Simulator type. Children are stopped before anything is
                // closed and closed after the main one. A template module alone only stops
                // virtually and stays in debug mode.
                if (IsMain)
                {
                    DocDebuger.Stop();
                    if (DocDebuger.Type == DebugerType.Simulator)
                    {
                        DocDebuger.StopLocalCore();
                    }
                    ChildModules.ForEach(delegate (Module module) { module.StopDebuging(); });
                    CloseDebuging();
                    ChildModules.ForEach(delegate (Module module) { module.CloseDebuging(); });
                    docView.ViewModel.UpdateDebugControlState();
                    return;
                }
                DocDebuger.VirtualStop();
            }
        }

        /// <summary>
        /// Формирует изображение шаблона
        /// </summary>
        /// <param name="stencil">Шаблон для отрисовки</param>
        /// <returns>Возвращает изображение шаблона</returns>
        private BitmapImage LoadImage(MacroStencil stencil)
        {
            // Renders a stencil page off-screen into a PNG-backed BitmapImage for the library
            // view.
            Canvas canvas = new()
            {
                Width = stencil.Width,
                Height = stencil.Height,
                DataContext = stencil
            };
            new Drawio.Render(canvas).Page = stencil.Page;
            int width = (int)canvas.Width;
            int height = (int)canvas.Height;
            // The bitmap uses the stencil content size at 96 DPI, so one bitmap pixel matches one
            // layout unit.
            RenderTargetBitmap bitmap = new(stencil.ContentWidth, stencil.ContentHeight, 96, 96, PixelFormats.Pbgra32);
            // An element that is not in the visual tree has to be measured and arranged by hand,
            // or it renders empty.
            canvas.Measure(new System.Windows.Size(width, height));
            canvas.Arrange(new System.Windows.Rect(new System.Windows.Size(width, height)));
            bitmap.Render(canvas);
            PngBitmapEncoder encoder = new();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream stream = new())
            {
                encoder.Save(stream);
                BitmapImage image = new();
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad decodes the pixels during EndInit, so the image stays usable after the
                // MemoryStream is disposed when this block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// Запрашивает у пользователя имя новой книги библиотеки
        /// </summary>
        /// <returns>Возвращает имя книги или null при отказе</returns>
        private string ShowBookNameDialog()
        {
            BookNameViewModel viewModel = new(libViewModel.ValidateBookName, commandCreator)
            {
                Name = libViewModel.GetNewBookName()
            };
            Views.BookNameDialog view = new()
            {
                DataContext = viewModel,
                Owner = Shell.DialogService.Owner as Window
            };
            viewModel.OnCloseWindow += view.OnCloseWindow;

            bool? result = view.ShowDialog();
            if (result != true)
            {
                return null;
            }
            return viewModel.Name;
        }

        /// <summary>
        /// Меняет состояние активности модуля
        /// </summary>
        public void Activate()
        {
            // Points the shared panels at this module. The library panel is hidden while this
            // module is debugging. The template panel is shown only for a main module that is not
            // debugging, because templates cannot open further templates.
            isActive = true;

            logView.DataContext = logViewModel;
            unitView.DataContext = unitViewModel;
            unitView.grdAss.DataContext = unitViewModel.AssViewModel;
            jumpsView.Init(jumpsViewModel);
            libView.DataContext = libViewModel;
            historyView.DataContext = historyViewModel;
            macroTypeView.DataContext = macroTypeViewModel;
            //файл открыт в режиме отладки
            if (DocDebuger != null)
            {
                DisableLibPanel();
            }
            else
            {
                EnableLibPanel();
            }

            if (IsMain)
            {
                if (DocDebuger != null)
                {
                    DisableMacroTypePanel();
                }
                else
                {
                    EnableMacroTypePanel();
                }
            }
            else
            {
                DisableMacroTypePanel();
                // A template module refreshes its unit type list on every activation, so it shows
                // types changed in the main document.
                unitViewModel.UpdateUnitTypeList();
            }
        }

        /// <summary>
        /// Меняет состояние активности модуля
        /// </summary>
        public void Deactivate()
        {
            isActive = false;

            // Detaches the shared panels so they do not hold on to a module that is no longer
            // active.
            unitView.DataContext = null;
            unitView.grdAss.DataContext = null;
            libView.DataContext = null;
            macroTypeView.DataContext = null;
            historyView.DataContext = null;
            logView.DataContext = null;
        }

        /// <summary>
        /// Возвращает флаг активности модуля
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
        }

        /// <summary>
        /// Создает новый документ
        /// </summary>    
        /// <param name="options">Параметры для создания нового документа</param>
        /// <returns>Возвращает экземпляр открытого файла</returns>
        public static IModule FileNew(FileNewOptions options)
        {
            // The new project is written to disk at once, with its first version, before the
            // module is created, so the file exists and FileName points at it.
            Document document = new Document(options.GridStep, options.Data, options.Data.MainChain)
            {
                Author = options.Author,
                Comment = options.Comment
            };
            Drawio.Page page = new Drawio.Page(document, options.PageWidth, options.PageHeight, string.Format(Culture.Strings.PageDefaultName, 1));
            document.Pages.Add(page);

            string filename = options.Filename;
            document.FullName = filename;
            JsonStorage storage = JsonStorage.CreateNew(filename, Shell.DialogService, TypeStoragePresentation.GetStoragePresentation(filename));
            document.UpdateVersion();
            storage.Save(document);
            Module module = new(storage, document, null);
            modules.Add(module);
            module.Activate();
            return module;
        }

        /// <summary>
        /// Открывает файл и активизирует модуль
        /// </summary>
        /// <param name="filename">Полное путь к файлу проекта</param>
        /// <returns>Возвращает экземпляр открытого файла если успешно и null если отказано в открытии</returns>
        public static Module FileOpen(string filename)
        {
            // Macro files are not opened as projects; null means the file was not opened.
            if (TypeStoragePresentation.GetFileType(filename) == ProjectFilesType.MACRO_FILE)
            {
                return null;
            }
            IStoragePresentation storageType = IxmeDex.Files.TypeStoragePresentation.GetStoragePresentation(filename);
            if (storageType == null)
            {
                return null;
            }
            JsonStorage storage = JsonStorage.CreateExisting(filename, Shell.DialogService, storageType);
            Document document = storage.Open();
            if (document == null)
            {
                return null;
            }
            // локализация проекта согласно манифесту
            if (!string.IsNullOrEmpty(Settings.ManifestFile) && File.Exists(Settings.ManifestFile))
            {
                new ManifestAction(Settings.ManifestFile).LocalizationProject(document.Data);
            }
            Module module = new(storage, document, null);
            modules.Add(module);
            module.Activate();
            return module;
        }

        /// <summary>
        /// Удаляет связанный модуль макрошаблона
        /// </summary>
        /// <param name="module">Удаляемый модуль</param>
        private void RemoveChildModule(Module module)
        {
            ChildModules.Remove(module);
            modules.Remove(module);
        }

        /// <summary>
        /// Закрывает документ
        /// </summary>
        /// <returns>Возвращает признак успешности завершения операции</returns>
        public bool FileClose()
        {
            // Modules built from a library stencil cannot be closed or saved through this path.
            if (stencil != null)
            {
                throw new NotSupportedException();
            }
            else
            {
                // если документ модифицирован
                if (Editor.IsModified)
                {
                    ShowMessageResult result = Shell.DialogService.ShowMessage(string.Format(Culture.Strings.SaveFileQuestion, storage.Title),
                        ShowBoxButton.YesNoCancel, ShowBoxImage.Question);
                    if (result == ShowMessageResult.Yes)
                        FileSave();
                    if (result == ShowMessageResult.Cancel)
                        return false;
                }
                // Only the main module releases the storage, the device connection and the
                // debugger; template modules share these with it.
                if (IsMain)
                {
                    // остановка обмена, отладки и закрытие всех макрошаблонов
                    CommDevice.Stop();
                    StopDebuging();
                    // Templates close from the last one back, before the storage they save into.
                    // If any of them refuses (the user pressed Cancel), closing stops with the
                    // main module still registered and its storage open.
                    while (ChildModules.Count > 0)
                    {
                        Module nextModule = ChildModules[ChildModules.Count - 1];
                        if (nextModule.FileClose())
                        {
                            // OnInternalClosed fires before the template is unregistered, so the
                            // shell can drop its view while the module is still a known child.
                            nextModule.OnInternalClosed?.Invoke(this, new EventArgs());
                            RemoveChildModule(nextModule);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    storage.Close();
                    modules.Remove(this);
                }
            }
            return true;
        }

        /// <summary>
        /// Предоставляет полное имя документа включая путь
        /// </summary>
        public string FullFilePath
        {
            get { return this.storage.FileName; }
        }
        /// <summary>
        /// Сохраняет документ
        /// </summary>
        /// <returns>Возвращает признак успешности завершения операции</returns>
        public bool FileSave()
        {
            if (stencil != null)
            {
                throw new NotSupportedException();
            }

            try
            {
                // A template has no file of its own: saving it raises the main document's version
                // and writes the whole main document into the shared storage.
                if (MainModule == null)
                {
                    document.UpdateVersion();
                    storage.Save(document);
                }
                else
                {
                    MainModule.document.UpdateVersion();
                    storage.Save(MainModule.document);
                }
            }
            catch (StorageFileNotLockedExeption ex)
            {
                LogService.Error(this, ex.Message);
            }

            // Clears the editor's modified flag after writing; FileSaveCanExecute depends on it.
            Editor.Save();

            return true;
        }

        /// <summary>
        /// Определяет необходимо ли сохранять документ
        /// </summary>
        /// <returns>Возвращает признак успешности завершения операции</returns>
        public bool FileSaveCanExecute()
        {
            return Editor != null && Editor.IsModified;
        }

        /// <summary>
        /// Сохраняет документ в выбранный файл
        /// </summary>
        /// <returns>Возвращает признак успешности завершения операции</returns>
        public bool FileSaveAs()
        {
            string directory = Settings.SaveAsPath;
            // The callback runs when the user picks a name. Returning false keeps the dialog from
            // accepting the file. An existing file is deleted up front, after the user confirms,
            // so the save then creates it anew.
            string fileName = Shell.DialogService.SaveFile(ref directory, string.Empty,
                    string.Format(Culture.Strings.AppFilesTemplate, TypeStoragePresentation.DIADEM_FILE_TEMPLATE), (string s) =>
                    {
                        if (File.Exists(s))
                        {
                            if (ShowMessageResult.Yes == Shell.DialogService.ShowMessage(string.Format(Culture.Strings.FileExistsQuestion, s),
                                ShowBoxButton.YesNo, ShowBoxImage.Question))
                            {
                                try
                                {
                                    File.Delete(s);
                                }
                                catch (Exception exception)
                                {
                                    Shell.DialogService.ShowMessage(exception.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        return true;
                    }, string.Empty);
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            // The folder is remembered only after a name was chosen, so a cancelled dialog does
            // not change the setting.
            Settings.SaveAsPath = directory;
            // The storage is created with a null dialog service and disposed at once; the open
            // project keeps using its own storage.
            using (JsonStorage storage = JsonStorage.CreateNew(fileName, null, IxmeDex.Files.TypeStoragePresentation.GetStoragePresentation(fileName)))
            {
                // Save As writes a copy with an empty UniqueId and a new version. Afterwards, also
                // when the write fails, the identity and VersionId of the open document are put
                // back, so the open project stays linked to its original file.
                Guid uniqueId = document.UniqueId;
                document.UniqueId = Guid.Empty;
                uint verionId = document.VersionId;
                document.UpdateVersion();
                try
                {
                    storage.SaveAs(document, fileName);
                }
                catch (Exception ex)
                {
                    Shell.DialogService.ShowMessage(ex.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                    return false;
                }
                finally
                {
                    document.UniqueId = uniqueId;
                    document.VersionId = verionId;
                }
                LogService.Info(this, string.Format(Culture.Strings.ProjectSuccessSave, fileName));
            }
            return true;
        }

        /// <summary>
        /// Пользователь устанавливает параметры страницы
        /// </summary>
        public void FilePageSetup()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Определяет может ли пользователь менять параметры страницы
        /// </summary>
        /// <returns>Возвращает признак успешности завершения операции</returns>
        public bool FilePageSetupCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Печатает документ
        /// </summary>
        public void FilePrint()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Определяет может ли пользователь печатать документ
        /// </summary>
        /// <returns>Возвращает признак возможности печати документа</returns>
        public bool FilePrintCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Сохраняет активную страницу в выбранный файл
        /// </summary>
        public void FileSavePageImage()
        {
            string filter = string.Format("{0}|*.{1}|{2}|*.{3}|{4}|*.{5}",
                                               JPG_FORMAT_EXTENSION.ToUpper(), JPG_FORMAT_EXTENSION,
                                               PNG_FORMAT_EXTENSION.ToUpper(), PNG_FORMAT_EXTENSION,
                                               BMP_FORMAT_EXTENSION.ToUpper(), BMP_FORMAT_EXTENSION);
            string directory = Settings.SavePageImagePath;
            string fileName = Shell.DialogService.SaveFile(ref directory, string.Empty, filter, (string s) =>
            {
                if (File.Exists(s))
                {
                    if (ShowMessageResult.Yes == Shell.DialogService.ShowMessage(string.Format(Culture.Strings.FileExistsQuestion, s),
                                ShowBoxButton.YesNo, ShowBoxImage.Question))
                    {
                        try
                        {
                            File.Delete(s);
                        }
                        catch (Exception exception)
                        {
                            Shell.DialogService.ShowMessage(exception.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }, string.Empty);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            BitmapEncoder encoder = null;
            // The encoder is chosen by the exact lowercase extension: ".jpg", ".png" or ".bmp".
            // Any other extension, including uppercase ".PNG", writes nothing and gives no
            // message.
            if (Path.GetExtension(fileName) == string.Format(".{0}", JPG_FORMAT_EXTENSION))
            {
                encoder = new JpegBitmapEncoder();
            }
            if (Path.GetExtension(fileName) == string.Format(".{0}", PNG_FORMAT_EXTENSION))
            {
                encoder = new PngBitmapEncoder();
            }
            if (Path.GetExtension(fileName) == string.Format(".{0}", BMP_FORMAT_EXTENSION))
            {
                encoder = new BmpBitmapEncoder();
            }
            if (encoder == null)
            {
                return;
            }
            try
            {
                MemoryStream stream = editor.GetPageImage(this.docView.drawbox, encoder);
                // The image stream is rewound before copying, or CopyTo would start at its end and
                // write an empty file.
                stream.Position = 0;
                using (FileStream file = File.Create(fileName))
                {
                    stream.CopyTo(file);
                    file.Close();
                }
                // The folder is remembered only after the image was written.
                Settings.SavePageImagePath = directory;
            }
            catch (Exception ex)
            {
                Shell.DialogService.ShowMessage(ex.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// Определяет может ли пользователь сохранить активную страницу ивображением как...
        /// </summary>
        /// <returns>Возвращает признак возможности сохранения страницы</returns>
        public bool FileSavePageImageCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Отменяет последнее действия пользователя
        /// </summary>
        public void EditUndo()
        {
            Editor.Undo(1);
        }

        /// <summary>
        /// Определяет может ли пользователь отменить последнее действие
        /// </summary>
        /// <returns>Возвращает признак возможности отменить действия пользователя</returns>
        public bool EditUndoCanExecute(int count = 1)
        {
            return this.DocDebuger == null && Editor.CanUndo(count);
        }

        /// <summary>
        /// Восстанавливает последнее отменное действия пользователя
        /// </summary>
        public void EditRedo()
        {
            Editor.Redo(1);
        }

        /// <summary>
        /// Определяет может ли пользователь повторить последнее отмененное действие
        /// </summary>
        /// <returns>Возвращает признак возможности повторить действия пользователя</returns>
        public bool EditRedoCanExecute(int count = 1)
        {
            return this.DocDebuger == null && Editor.CanRedo(count);
        }

        /// <summary>
        /// Пользователь вырезает в буфер выделенные блоки
        /// </summary>
        public void EditCut()
        {
            PageFragment item = Editor.Cut();
            if (item != null)
            {
                clipboard.Push(item);
            }
        }

        /// <summary>
        /// Определяет может ли пользователь вырезать выделенные объекты
        /// </summary>
        /// <returns>Возвращает признак возможности вырезки выделенных объектов</returns>
        public bool EditCutCanExecute()
        {
            return this.DocDebuger == null && Editor.CutCanExecute;
        }

        /// <summary>
        /// Пользователь копирует в буфер выделенные блоки
        /// </summary>
        public void EditCopy()
        {
            PageFragment item = Editor.Copy();
            if (item != null)
            {
                clipboard.Push(item);
            }
        }

        /// <summary>
        /// Определяет может ли пользователь скопировать выделенные объекты
        /// </summary>
        /// <returns>Возвращает признак возможности копирования выделенных объектов</returns>
        public bool EditCopyCanExecute()
        {
            return this.DocDebuger == null && Editor.CopyCanExecute;
        }

        /// <summary>
        /// Пользователь вставляет фрагмент из буфера обмена
        /// </summary>
        public void EditPaste()
        {
            double activeX = 0;
            double activeY = 0;
            if (Editor.Selected.Count() > 0)
            {
                Drawio.Rect bound = PageFragment.CalcBound(Editor.Selected.ToList<Shape>());
                activeX = bound.X;
                activeY = bound.Y;
            }
            // Pull takes the grid step so the fragment is laid out to match this document.
            PageFragment item = clipboard.Pull(document.GridStep);
            // Places the fragment relative to the top-left of the current selection, or of the
            // origin (0,0) when nothing is selected, plus the clipboard's own offset. For example,
            // selection at X 100, fragment bound at X 40 and Offset 20 gives offsetX 80.
            int offsetX = clipboard.Offset + (int)(activeX - item.Bound.X);
            int offsetY = clipboard.Offset + (int)(activeY - item.Bound.Y);
            Editor.PasteWithOffset(item, offsetX, offsetY);
            Editor.Paste(item);
        }

        /// <summary>
        /// Определяет может ли пользователь вставить фрагмент из буфера обмена
        /// </summary>
        /// <returns>Возвращает признак возможности вставки из буфера обмена</returns>
        public bool EditPasteCanExecute()
        {
            return this.DocDebuger == null && clipboard.Fragment != null;
        }

        /// <summary>
        /// Пользователь удаляет выделенные блоки
        /// </summary>
        public void EditDelete()
        {
            Editor.Delete();
        }

        /// <summary>
        /// Определяет может ли пользователь удалить выделенные блоки
        /// </summary>
        /// <returns>Возвращает признак возможности удаления блоков</returns>
        public bool EditDeleteCanExecute()
        {
            return this.DocDebuger == null && Editor.DeleteCanExecute;
        }

        /// <summary>
        /// Пользователь выделяет все блоки
        /// </summary>
        public void EditSelectAll()
        {
            Editor.SelectAll();
        }

        /// <summary>
        /// Определяет может ли пользователь выделить все блоки
        /// </summary>
        /// <returns>Возвращает признак возможности выделить все блоки</returns>
        public bool EditSelectAllCanExecute()
        {
            return this.DocDebuger == null;
        }


        /// <summary>
        /// Пользователь устанавливает параметры страницы
        /// </summary>
        public void EditPage()
        {
            try
            {
                PagePropertiesDialog dialog = new()
                {
                    Page = editor.ActivePage,
                    Owner = Application.Current.MainWindow,
                };
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    editor.ChangePageProperties(dialog.PageName, dialog.PageWidth, dialog.PageHeight, dialog.SelectedGridStep);
                }
            }
            finally
            {
                // восстанавливаем зеркалирование
                docView.drawbox.Render.RestoreMirror();
            }
        }

        /// <summary>
        /// Определяет возможно ли добавить страницу документа
        /// </summary>
        /// <returns>Возвращает признак возможности добавления страницы</returns>
        public bool EditAddPageCanExecute()
        {
            return this.DocDebuger == null;
        }

        /// <summary>
        /// Пользуователь перемещает выделенные объекты в библиотеку
        /// </summary>
        public void EditMoveToLibrary()
        {
            StencilNameViewModel viewModel = new(commandCreator);
            StencilNameDialog view = new()
            {
                DataContext = viewModel,
                Owner = Shell.DialogService.Owner as Window
            };
            viewModel.OnCloseWindow += view.OnCloseWindow;

            bool? result = view.ShowDialog();
            if (result != true)
            {
                return;
            }
            libViewModel.SelectedBook.AddStencil(viewModel.Name);
        }

        /// <summary>
        /// Определяет возможно ли произвести перенос объект в библиотеку
        /// </summary>
        /// <returns>Возвращает признак успешности выполнения условий</returns>
        public bool EditMoveToLibraryCanExecute()
        {
            return this.Editor.CopyCanExecute && libViewModel.SelectedBook != null;
        }

        /// <summary>
        /// Отображает внешний вид консоли управления контроллером
        /// </summary>
        public void DeviceControl()
        {
            /* 
             * так сделано, потому что содержание окна используется на разных вкладках 
             * приложения и одновременное наличие в них привязки к одному объекту таит в себе
             * опастность
             */
            DeviceInformViewModel deviceInform = new(CommDevice);
            // Fresh view models are created for each dialog, and their events are unhooked after
            // it closes, so every opening starts with a clean state.
            DeviceLoaderViewModel deviceLoader = new(CommDevice, document, editor);
            DeviceLicenseViewModel deviceLicense = new(CommDevice, document, Shell.DialogService);
            deviceInform.EventRegistry();
            deviceLoader.EventRegistry();
            deviceLicense.EventRegistry();
            DeviceViewModel deviceContainer = new(CommDevice, new IDeviceViewModel[]
            {
                deviceInform, deviceLoader, deviceLicense
            });
            deviceContainer.EventRegistry();
            DeviceWindow deviceDialog = new()
            {
                Owner = Application.Current.MainWindow,
                DataContext = deviceContainer,
                deviceInformView = {
                    DataContext = deviceInform
                },
                deviceLoaderView = {
                    DataContext = deviceLoader
                },
                deviceLicenseView = {
                    DataContext = deviceLicense
                }
            };
            deviceDialog.ShowDialog();
            // для общности при изменения ссылки при работе одного контроллера
            CommDevice.LogService = LogService;
            deviceContainer.EventDeregistry();
            deviceInform.EventDeregistry();
            deviceLoader.EventDeregistry();
            deviceLicense.EventDeregistry();
        }

        /// <summary>
        /// Определяет может ли пользователь использовать консоль управления контроллером
        /// </summary>
        /// <returns>Возвращает признак возможности запуска консоли управления</returns>
        public bool DeviceControlCanExecute()
        {
            return TypeCommunication is TypeCommunicationDevice;
        }


        /// <summary>
        /// Конвертирует проект составленый под версию V3 в формат V4
        /// </summary>
        public void VersionConvert()
        {

            if (string.IsNullOrEmpty(Settings.ManifestFile))
            {
                throw new Exception(Culture.Strings.ManifestNoFileError);
            }
            if (!File.Exists(Settings.ManifestFile))
            {
                throw new Exception(Culture.Strings.ManifestErrorNotFind);
            }
            // The converter gets a factory for empty documents that carry the current grid step,
            // data and main chain.
            VersionConverterViewModel converter = new(new ManifestAction(Settings.ManifestFile), editor,
                new MakeDocument(delegate () { return new Document(document.GridStep, document.Data, document.Data.MainChain); }),
                Shell.DialogService, LogService);


            Views.VersionConverter converterWindow = new()
            {
                Owner = Application.Current.MainWindow,
                DataContext = converter
            };
            _ = converterWindow.ShowDialog();
        }
        /// <summary>
        /// Флаг возможности конвертации версий
        /// </summary>
        /// <returns>Возвращает признак возможности конвертации</returns>
        public bool VersionConvertCanExecute()
        {
            return IsMain;
        }


        /// <summary>
        /// Предоставляет признак возможности использования команды выбора типа соединения
        /// </summary>
        public bool TypeCommunicationEnabled
        {
            get
            {
                // The connection type can change only in the main module: for the simulator when
                // no debugger runs, for a device while the exchange is inactive.
                return IsMain && (TypeCommunication is TypeCommunicationSimulator && DocDebuger == null ||
                    TypeCommunication is TypeCommunicationDevice && CommDevice.CommState == StateCommExsys.Unactive);
            }
        }

        private TypeCommunication typeCommunication;

        /// <summary>
        /// Получает или устанавливает тип соединения
        /// </summary>
        public TypeCommunication TypeCommunication
        {
            get { return typeCommunication; }
            set
            {
                typeCommunication = value;
                // Changing the connection type refreshes the debug controls, because the debugger
                // type depends on it.
                docViewModel.UpdateDebugControlState();
            }
        }

        /// <summary>
        /// Скрывает панель библиотеки
        /// </summary>
        private void DisableLibPanel()
        {
            OnPanelVisibleEvent?.Invoke(this, new PanelVisibleEventArgs(tabLibViewModel, false, RegionSide.Left));
        }

        /// <summary>
        /// Отображает панель библиотеки
        /// </summary>
        private void EnableLibPanel()
        {
            OnPanelVisibleEvent?.Invoke(this, new PanelVisibleEventArgs(tabLibViewModel, true, RegionSide.Left));
        }

        /// <summary>
        /// Скрывает панель объектов документа
        /// </summary>
        private void DisableMacroTypePanel()
        {
            OnPanelVisibleEvent?.Invoke(this, new PanelVisibleEventArgs(tabMacroTypeViewModel, false, RegionSide.Left));
        }

        /// <summary>
        /// Отображает панель объектов документа
        /// </summary>
        private void EnableMacroTypePanel()
        {
            OnPanelVisibleEvent?.Invoke(this, new PanelVisibleEventArgs(tabMacroTypeViewModel, true, RegionSide.Left));
        }

        /// <summary>
        /// Производит обработку событий коммуникатора устройства
        /// </summary>
        /// <param name="sender">Объект источника события</param>
        /// <param name="e">Аргументы события коммуникатора</param>
        private void DoCommunicatorEvent(object sender, CommunicatorEventArgs e)
        {
            // A lost connection ends debugging, so the editor is not left locked waiting for data.
            // The event comes on the link's thread; the views are touched on the UI thread.
            if (e.Action == EventCommExsys.Disconnecting)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(StopDebuging));
            }
        }

        /// <summary>
        /// Касается файлов конфигураций.
        /// Метод возвращает все предыдущие конфигурации проекта 
        /// которые отстают не менее чем на n-номеров от текущей
        /// conf.date.v20.conf
        /// </summary>
        /// <returns>
        /// Возвращает список подхтодящих на удаление файлов проекта
        /// </returns>
        private List<string> GetLastProjectVersions()
        {
            // Lists the saved applied versions "<name>.v<N><bak ext>" that sit next to the project
            // file. The returned list holds the files that may be deleted, not the ones kept.
            string ext = TypeStoragePresentation.DIADEM_BAK_EXTENSION;
            List<string> files = Directory.GetFiles(Path.GetDirectoryName(Document.FullName),
                    string.Format("{0}.v*{1}",
                    Path.GetFileNameWithoutExtension(Document.FullName), ext)).ToList();
            // Captures the version number N from the file name. A name that does not match exactly
            // once, or whose number does not parse, stays out of the list, so unrecognised files
            // are never deleted.
            Regex regex = new(string.Format(@"^.*.[vV](?<ver>\d+){0}", ext));
            // The index advances only when the current item is kept, because RemoveAt shifts the
            // following items down.
            for (int i = 0; i < files.Count;)
            {
                MatchCollection matches = regex.Matches(files[i]);
                bool remove = true;
                if (matches.Count == 1)
                {
                    // A file is marked for deletion when N <= VersionId - LAST_APPLIED_VERSIONS.
                    // For example, with VersionId 20 and LAST_APPLIED_VERSIONS 2, versions up to
                    // v18 are deleted and v19 stays; v20 itself is then written by
                    // DoProjectApplyEvent.
                    if (UInt32.TryParse(matches[0].Groups["ver"].Value, out UInt32 ver) &&
                        ver <= (Document.VersionId - LAST_APPLIED_VERSIONS))
                    {
                        remove = false;
                    }
                }
                if (remove)
                {
                    files.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            return files;
        }

        /// <summary>
        /// Метод обрабатывает событие формирования конфигурации для контроллера
        /// Метод производит консервацию бинарного файла согласно 
        /// требованиям последнего формата
        /// </summary>
        /// <param name="sender">Объект - источник события</param>
        /// <param name="args">Аргументы коммуникатора</param>
        private void DoProjectApplyEvent(object sender, EventArgs args)
        {
            // Runs when a configuration is loaded onto the device. A copy of the document is kept
            // as "<dir>\<name>.v<VersionId><bak ext>", so the applied version can be recovered
            // later.
            LogService.Info(this, string.Format(Culture.Strings.ProjectApplyInfo, Document.VersionId));
            string fullFile = string.Format(@"{0}\{1}.v{2}{3}",
                    Path.GetDirectoryName(Document.FullName),
                    Path.GetFileNameWithoutExtension(Document.FullName),
                    Document.VersionId,
                    TypeStoragePresentation.DIADEM_BAK_EXTENSION);
            // Old versions are pruned first. A file that cannot be deleted is logged and skipped;
            // it does not stop the backup.
            foreach (string file in GetLastProjectVersions())
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception exp)
                {
                    LogService.Error(this, exp.Message);
                }
            }
            // An existing backup with the same version number is replaced. If it cannot be
            // deleted, the method gives up, so a stale file is not reported as freshly saved.
            if (File.Exists(fullFile))
            {
                try
                {
                    File.Delete(fullFile);
                }
                catch (Exception exp)
                {
                    LogService.Error(this, exp.Message);
                    return;
                }
            }
            // A separate storage is opened without a dialog service, so writing the backup shows
            // no dialogs and does not touch the storage of the open project. Errors only go to the
            // log.
            using (JsonStorage storage = JsonStorage.CreateNew(fullFile, null, TypeStoragePresentation.GetStoragePresentation(fullFile)))
            {
                try
                {
                    storage.SaveAs(Document, fullFile);
                }
                catch (Exception ex)
                {
                    LogService.Error(this, ex.Message);
                    return;
                }
                LogService.Info(this, string.Format(Culture.Strings.AppliedProjectSaveInfo, fullFile));
            }
        }
        #region Implementation of IModule

        /// <summary>
        /// Регистрация событий связанных с обменом по каналу с устройством
        /// </summary>
        /// <param name="eventHandler">Обработчик события</param>
        public void EventCommunicatorRegistry(EventHandler<CommunicatorEventArgs> eventHandler)
        {
            CommDevice.OnCommunicatorEvent += eventHandler;
        }

        /// <summary>
        /// Закрепляет отменяет регистрацию события коммуникатора по ссылке на обработчик
        /// </summary>
        /// <param name="eventHandler">Обработчик коммуникационного события</param>
        public void EventCommunicatorDeregistry(EventHandler<CommunicatorEventArgs> eventHandler)
        {
            CommDevice.OnCommunicatorEvent -= eventHandler;
        }

        #region EventPanelVisible

        private event EventHandler<PanelVisibleEventArgs> OnPanelVisibleEvent;

        private event EventHandler OnLogPanelVisibleEvent;

        /// <summary>
        /// Производит обработку события при добавлении новой записи в журнал логирования
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Аргументы события</param>
        private void DoLogTypeAction(object sender, LogEventArgs e)
        {
            OnLogPanelVisibleEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Регистрация на событие об изменении видимости панели
        /// </summary>
        /// <param name="eventHandler">Обработчик события</param>
        public void EventPanelVisibleRegistry(EventHandler<PanelVisibleEventArgs> eventHandler)
        {
            OnPanelVisibleEvent += eventHandler;
        }

        /// <summary>
        /// Отмена регистрации на событие об изменении видимости панели
        /// </summary>
        /// <param name="eventHandler">Обработчик события</param>
        public void EventPanelVisibleDeregistry(EventHandler<PanelVisibleEventArgs> eventHandler)
        {
            OnPanelVisibleEvent -= eventHandler;
        }

        #endregion

        #region LogService

        /// <summary>
        /// Сервис журнала - просмотра
        /// </summary>
        public ILogService LogService
        {
            get { return logViewModel; }
        }

        /// <summary>
        /// Регистрация на событие об изменении видимости панели
        /// </summary>
        /// <param name="eventHandler">Обработчик события</param>
        public void EventLogVisibleRegistry(EventHandler eventHandler)
        {
            OnLogPanelVisibleEvent += eventHandler;
        }

        /// <summary>
        /// Отмена регистрации на событие об изменении видимости панели
        /// </summary>
        /// <param name="eventHandler">Обработчик события</param>
        public void EventLogVisibleDeregistry(EventHandler eventHandler)
        {
            OnLogPanelVisibleEvent -= eventHandler;
        }
        #endregion

        /// <summary>
        /// Предоставляет команду получения текущего масштаба документа 
        /// </summary>
        public int Scale
        {
            get
            {
                // Reports the drawbox scale as a whole percent: 1.25 becomes 125; fractions are
                // cut off.
                return (int)(this.docView.drawbox.Scale * 100);
            }
        }

        /// <summary>
        /// Предоставляет команду изменения масштаба
        /// </summary>
        public event EventHandler<int> OnScaleChanged;
        /// <summary>
        /// Методы обрабатывает событие порожденное изменением масштаба
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Аргументы события</param>
        private void Drawbox_OnScaleChanged(object sender, int e)
        {
            OnScaleChanged?.Invoke(this, e);
        }

        private readonly Drawio.HintOptions hintOptions = new()
        {
            BorderBrush = Brushes.Black,
            BorderThickness = 1,
            BorderBackground = Brushes.LightYellow,
            Padding = 4,
            TextForeground = Brushes.Black,
            TextSize = 10,
            TextWeight = FontWeights.Normal
        };

        #endregion

        /// <summary>
        /// Связанные модули - макрошаблоны
        /// </summary>
        public List<Module> ChildModules { get; } = new();

        /// <summary>
        /// Модуль - родитель для макрошаблонов
        /// </summary>
        public Module MainModule { get; set; }

        /// <summary>
        /// Предоставляет признак укзаания на главный документ плана а не макрошаблон
        /// </summary>
        public bool IsMain { get { return MainModule == null; } }

        /// <summary>
        /// Запрашивает у документа тип выбранного макрошаблона согласно условия
        /// -- режим редактирования документа -- MAIN
        /// -- режим отладки документа -- DEBUG
        /// </summary>
        /// <returns>
        /// Возвращает объект - описатель макрошаблона 
        /// - ссылка NULL 
        /// - ошибка определения типа
        /// В иных случаях объект - описатель макрошаблона 
        /// </returns>
        private IxmeDex.DbAccess.TemplMacroTagType SelectedDocMacroType()
        {
            // While debugging, the selected macro comes from the debugger, because the editor
            // selection is cleared then. Null means no macro is selected.
            return this.DocDebuger == null ? editor.MacroTagSelected() : this.DocDebuger.MacroTagSelected();
        }

        /// <summary>
        /// Определяет является ли выбранный объект макрошаблоном 
        /// </summary>
        public bool IsDocMacroSelect { get { return SelectedDocMacroType() != null; } }

        /// <summary>
        /// Производит создание нового макрошаблона для типа выбранного макроса
        /// </summary>
        public void CreateMacroTemplate()
        {
            editor.CreateMacroDocument(this);
        }

        /// <summary>
        /// Метод обновляет библиотку в родительских модулях
        /// </summary>
        private void UpdateLibraryView()
        {
            // All modules of a project share one library, so every list is rebuilt starting from
            // the main module.
            Module module = IsMain ? this : MainModule;
            module.libViewModel.UpdateBookList();
            module.ChildModules.ForEach(delegate (Module module) { module.libViewModel.UpdateBookList(); });
        }

        /// <summary>
        /// Проверяет наличие в документе защиты доступа паролем
        /// </summary>
        /// <returns>Возвращает true если защита включена, false в случае отсутствия защиты</returns>
        public bool IsLockPassword()
        {
            return !string.IsNullOrEmpty(Document.LockPassword);
        }

        /// <summary>
        /// Вычисляет SHA для переданной строки
        /// </summary>
        /// <param name="srcPassword">Исходная строка из котоарой производится вычисление</param>
        /// <returns>Возвращает строковое представление хеша</returns>
        private string ComputePasswordHash(string srcPassword)
        {
            // Hashes the password for storage and comparison. BinaryWriter.Write(string) first
            // writes a length prefix, then the UTF-8 bytes, so the hash covers the prefix too.
            // BitConverter.ToString gives uppercase hex pairs joined by hyphens, e.g. "3A-F0-...":
            // 32 bytes become 95 characters. Stored LockPassword values are compared with this
            // exact text, so any change to the encoding, prefix or format makes existing protected
            // templates reject correct passwords.
            MemoryStream stream = new();
            BinaryWriter writer = new(stream);
            writer.Write(srcPassword);
            stream.Position = 0;
            SHA256 sha256 = new SHA256CryptoServiceProvider();
            return BitConverter.ToString(sha256.ComputeHash(stream));
        }

        /// <summary>
        /// Производит установку (смену) пароля для защиты документа.
        /// </summary>
        public void SetLockPassword()
        {
            IxmeDex.MacroTemplate.MacroTypePasswordViewModel viewModel = new();
            IxmeDex.MacroTemplate.MacroTypeNewPasswordDialog dialog = new(Module.Shell.DialogService)
            {
                DataContext = viewModel,
                Owner = Shell.DialogService.Owner as Window
            };
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // The document keeps only the hash. An empty string (see ResetLockPassword) means
                // no protection, as IsLockPassword and CheckAccessToMacroDoc test it with
                // IsNullOrEmpty.
                editor.SetDocumentLockPassword(ComputePasswordHash(viewModel.Password));
            }
        }

        /// <summary>
        /// Производит сброс пароля для защиты документа.
        /// </summary>
        public void ResetLockPassword()
        {
            if (ShowMessageResult.Yes == Shell.DialogService.ShowMessage(Culture.Strings.MessageWarningResetLockPassword,
                ShowBoxButton.YesNo, ShowBoxImage.Question))
            {
                editor.SetDocumentLockPassword(string.Empty);
            }
        }

        /// <summary>
        /// Проверяет доступ к документу макрошаблона с целью защиты авторских шаблонов.
        /// </summary>
        /// <param name="macroDoc">Файл макрошаблона проверка которого производится</param>
        /// <returns>true если доступ разрешен</returns>
        private bool CheckAccessToMacroDoc(Document macroDoc)
        {
            // A template with no LockPassword opens without a prompt. Cancelling the dialog and
            // entering a wrong password both deny access.
            if (!string.IsNullOrEmpty(macroDoc.LockPassword))
            {
                IxmeDex.MacroTemplate.MacroTypePasswordViewModel viewModel = new();

                IxmeDex.MacroTemplate.MacroTypePasswordDialog dialog = new()
                {
                    DataContext = viewModel,
                    Owner = Shell.DialogService.Owner as Window
                };

                bool? result = dialog.ShowDialog();
                if (result != true)
                {
                    return false;
                }
                // Only the hashes are compared; the text the user types is never stored. The
                // comparison is ordinal and case-sensitive, so it relies on ComputePasswordHash
                // always producing the same uppercase format.
                string psw = ComputePasswordHash(viewModel.Password);
                if (!psw.Equals(macroDoc.LockPassword))
                {
                    Shell.DialogService.ShowMessage(Culture.Strings.MacroDocPasswordError,
                        ShowBoxButton.OK, ShowBoxImage.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Производит открытие макрошаблона по переданному типу
        /// </summary>
        /// <param name="macroType">Описатель типа из которого будет открыт макрошаблон</param>
        private void OpenMacroTemplate(IxmeDex.DbAccess.TemplMacroTagType macroType)
        {
            // Macro templates always belong to the main module. When this is called from a
            // template module, lookup and registration go through MainModule, so templates are
            // never nested under another template.
            Module module = IsMain ? this : MainModule;
            Module openTemplate = module.ChildModules.Find(delegate (Module x) { return x.document.Chain.MacroTagType == macroType; });
            if (openTemplate != null)
            {
                // A template already loaded in the shell is switched to without asking for the
                // password again. The password is asked only when an open child module is not
                // loaded in the shell.
                if (!(Shell.IsLoadedModule(openTemplate) ||
                    CheckAccessToMacroDoc(openTemplate.Document)))
                {
                    return;
                }
                Shell.ActiveModule(openTemplate);
                return;
            }
            Document macroTemplate = module.Document.MacroTemplDocuments.Find(
                delegate (Document x) { return x.Chain.MacroTagType == macroType; });
            if (macroTemplate != null)
            {
                if (!CheckAccessToMacroDoc(macroTemplate))
                {
                    return;
                }
                // The template's FullName is set to the macro type label. GetDocumTille shows it
                // as "<main title>\<label>", and DoMacroTypeLabelUpdate rewrites it when the label
                // changes.
                macroTemplate.FullName = macroType.Label;
                macroTemplate.RestoreOnLoad();
                // The template module shares the main module's storage object and gets MainModule
                // set. This makes IsMain false, and FileSave then writes the whole main document
                // instead of the template alone.
                Module macroModule = new(module.Storage, macroTemplate, null) { MainModule = module };
                modules.Add(macroModule);
                macroModule.Activate();
                Shell.LoadModule(macroModule);
                module.ChildModules.Add(macroModule);
                //обновление режима редактирования макрошаблонов
                if (DocDebuger != null)
                {
                    macroModule.StartDebuging(DocDebuger.Type, DocDebuger.Mode);
                }
            }
        }

        /// <summary>
        /// Производит открытие макрошаблона для выбранного объекта документа
        /// </summary>
        public void OpenDocMacroTemplate()
        {
            IxmeDex.DbAccess.TemplMacroTagType unitType = this.SelectedDocMacroType();
            if (unitType == null)
            {
                return;
            }
            OpenMacroTemplate(unitType);

        }

        /// <summary>
        /// Производит открытие макрошаблона из выбранного типа макроса
        /// </summary>
        public void OpenModMacroTemplate()
        {
            if (this.macroTypeViewModel.SelectedMacroType != null)
            {
                OpenMacroTemplate(this.macroTypeViewModel.SelectedMacroType.MacroType);
            }
        }

        /// <summary>
        /// Производит удаление макрошаблона из выбранного типа макроса
        /// </summary>
        public void DeleteMacroTemplate()
        {
            if (this.macroTypeViewModel.SelectedMacroType != null)
            {
                editor.DeleteMacroDocument(this, this.macroTypeViewModel.SelectedMacroType.MacroType);
            }
        }

        /// <summary>
        /// Предоставляет информацию для выбранного макрошаблона
        /// </summary>
        public void InfoMacroTemplate()
        {
            MacroTypeInfoViewModel macroInfo = new(this, this.macroTypeViewModel.SelectedMacroType.MacroType);
            MacroTypeInfoView macroInfoView = new()
            {
                Owner = Application.Current.MainWindow,
                DataContext = macroInfo
            };
            macroInfoView.ShowDialog();
        }

        /// <summary>
        /// Производит обновление списка типов объектов и макросов
        /// </summary>
        public void UpdateMacroTypeLists()
        {
            unitViewModel.UpdateUnitTypeList();
            macroTypeViewModel.UpdateMacroTypesList();
        }

        /// <summary>
        /// Производит обработку события измнрения (добавления) типов объектов
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Аргументы события</param>
        private void DoMacroDocumentAdd(object sender, MacroDocumentEventArgs e)
        {
            // A template created by the editor is registered both globally and as a child of this
            // module, so closing and debugging reach it.
            if (e.MacroModule != null)
            {
                modules.Add(e.MacroModule);
                ChildModules.Add(e.MacroModule);
            }
            unitViewModel.UpdateUnitTypeList();
            macroTypeViewModel.UpdateMacroTypesList();
            macroTypeViewModel.ShowMacroType(e.MacroType);
        }

        /// <summary>
        /// Производит обработку события измнрения (удаления) типов объектов
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Аргументы события</param>
        private void DoMacroDocumentDel(object sender, MacroDocumentEventArgs e)
        {
            // The removed type's template module is unregistered first, then its view is told to
            // close.
            Module module = ChildModules.Find(delegate (Module child) { return child.Document.Chain.MacroTagType.Equals(e.MacroType); });
            if (module != null)
            {
                RemoveChildModule(module);
                module.OnInternalClosed?.Invoke(this, new EventArgs());
            }
            unitViewModel.UpdateUnitTypeList();
            macroTypeViewModel.UpdateMacroTypesList();
        }

        /// <summary>
        /// Определяет существует ли тип макроса используемый в творимом документе
        /// </summary>
        /// <param name="macroTagType">Тип макроса, который проверяется</param>
        /// <returns>Возвращает true если тип макроса уже используется и false если не используется</returns>
        public bool IsMacroTypeUsed(TemplMacroTagType macroTagType)
        {
            //библиотеки, офомленные в виде еденных объектов
            foreach (Book book in Document.Library.books)
            {
                // Library stencils count as usage too, because they carry packed tags with the
                // macro label.
                foreach (Stencil stencil in book.stencils)
                {
                    foreach (Shape shape in stencil.Page.Shapes)
                    {
                        if (shape.Data is PackedTag && (shape.Data as PackedTag).Label.Equals(macroTagType.Label))
                        {
                            return true;
                        }
                    }
                }
            }
            return editor.IsMacroTypeUsed(macroTagType);
        }

        /// <summary>
        /// Производит смену метки для типа макроса
        /// </summary>
        /// <param name="macroTagType">Ссылка на тип меняющий имя (метку)</param>
        /// <param name="newLabel">Новое имя (метка) для типа макроса</param>
        public void RenameMacroTemplateLabel(TemplMacroTagType macroTagType, string newLabel)
        {
            // проверка на совпадение именований
            if (document.Data.Template.TemplTagTypes.Find(delegate (TemplTagType x)
            {
                return x.Label.Equals(newLabel, StringComparison.OrdinalIgnoreCase);
            }) != null)
            {
                LogService.Error(this, string.Format(Culture.Strings.LabelTypeExists, newLabel));
                return;
            }

            // проверка на допустимый синтаксис
            if (!CommonEntity.IsAllowOnRuleLabel(newLabel))
            {
                LogService.Error(this, string.Format(Culture.Strings.LabelTypeNotValid, newLabel));
                return;
            }

            // The rename goes through an editor command, so it can be undone, and the callback
            // refreshes the views.
            ChangeLabelMacroTemplCommand command = MacroTemplCmdCreator.ChangeLabelMacroType(this, macroTagType, newLabel,
                string.Format(Culture.Strings.CmdChangeMacroTypeLabel, macroTagType.Label, newLabel),
                DoMacroTypeLabelUpdate);
            editor.PushCommand(command);
        }

        /// <summary>
        /// Производит смену имени для типа макроса
        /// </summary>
        /// <param name="macroTagType">Ссылка на тип меняющий имя</param>
        /// <param name="newName">Имя для типа макроса</param>
        public void RenameMacroTemplateName(TemplMacroTagType macroTagType, string newName)
        {
            // проверка на совпадение именований
            if (document.Data.Template.TemplTagTypes.Find(delegate (TemplTagType x)
            {
                return x.Name.Equals(newName, StringComparison.OrdinalIgnoreCase);
            }) != null)
            {
                LogService.Error(this, string.Format(Culture.Strings.NameTypeExistsError, newName));
                return;
            }

            ChangeNameMacroTemplCommand command = MacroTemplCmdCreator.ChangeNameMacroType(this, macroTagType, newName,
                string.Format(Culture.Strings.CmdChangeMacroTypeName, macroTagType.Name, newName),
                DoMacroTypeNameUpdate);
            editor.PushCommand(command);
        }

        /// <summary>
        /// Метод обновляет состояние модуля при изменении типа объекта для шаблонного объекта
        /// </summary>
        /// <param name="sender">Ссылка источника события</param>
        /// <param name="e">Аргументы события</param>
        private void DoMacroTypeLabelUpdate(object sender, MacroTypeLabelEventArgs e)
        {
            macroTypeViewModel.UpdateMacroType(e.MacroType);
            unitViewModel.UpdateTagTypeAttributes(e.MacroType);
            // At most one open template belongs to a macro type, so the search stops at the first
            // match.
            foreach (Module module in ChildModules)
            {
                if (module.document.Chain.MacroTagType.Equals(e.MacroType))
                {
                    module.document.FullName = e.MacroType.Label;
                    Module.Shell.UpdateTitleModule(module);
                    break;
                }
            }

            // Library stencils store the label in their packed tags, so those copies are renamed
            // to follow the type.
            foreach (Book book in Document.Library.books)
            {
                foreach (Stencil stencil in book.stencils)
                {
                    foreach (Shape shape in stencil.Page.Shapes)
                    {
                        if (shape.Data is PackedTag && (shape.Data as PackedTag).UnitType.Equals(e.MacroType))
                        {
                            (shape.Data as PackedTag).Label = e.MacroType.Label;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Производит обработку события об изменении имени для типа макрошаблона верхнего уровня
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Аргументы события</param>
        private void DoMacroTypeNameUpdate(object sender, MacroTypeNameEventArgs e)
        {
            unitViewModel.UpdateUnitTypeList();
            macroTypeViewModel.UpdateMacroType(e.MacroType);
            unitViewModel.UpdateTagTypeAttributes(e.MacroType);
        }

        /// <summary>
        /// Метод вызывается при активации страницы
        /// </summary>
        public void Activated()
        {
            docView.Activated();
        }

        /// <summary>
        /// Метод вызывается при деактивации страницы
        /// </summary>
        public void Deactivated()
        {
            docView.Deactivated();
        }
    }
}
