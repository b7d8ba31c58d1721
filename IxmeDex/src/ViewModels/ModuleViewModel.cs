namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Вкладка открытого модуля в главном окне
    /// </summary>
    public class ModuleViewModel : ViewModel
    {
        /// <summary>
        /// Создает вкладку модуля
        /// </summary>
        /// <param name="module">Открытый модуль</param>
        /// <param name="shell">Главное окно</param>
        public ModuleViewModel(IModule module, MainWindowViewModel shell)
        {
            Module = module;
            // A template closed together with its project leaves the window's list as well.
            module.OnInternalClosed += (s, e) => shell.ModuleClosed(this);
            module.OnModified += (s, e) => UpdateTitle();
        }

        /// <summary>
        /// Модуль вкладки
        /// </summary>
        public IModule Module { get; }

        /// <summary>
        /// Левая панель, выбранная в окне, когда модуль был текущим
        /// </summary>
        public PanelViewModel CurrentLeftPanel { get; set; }

        /// <summary>
        /// Описание устройства проекта
        /// </summary>
        public string ProjectInfo
        {
            get { return Module.ProjectInfo; }
        }

        /// <summary>
        /// Заголовок вкладки: измененный документ помечается звездочкой
        /// </summary>
        public string Title
        {
            get { return Module.IsModified ? Module.Title + "*" : Module.Title; }
        }

        /// <summary>
        /// Представление документа
        /// </summary>
        public object Content
        {
            get { return Module.Content; }
        }

        /// <summary>
        /// Обновляет заголовок вкладки
        /// </summary>
        public void UpdateTitle()
        {
            OnPropertyChanged("Title");
        }
    }
}
