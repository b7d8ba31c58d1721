namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Вкладка панели модуля в области главного окна
    /// </summary>
    public class PanelViewModel : ViewModel
    {
        private readonly IView view;
        private bool tabVisible = true;

        /// <summary>
        /// Создает вкладку панели
        /// </summary>
        /// <param name="view">Панель модуля</param>
        public PanelViewModel(IView view)
        {
            this.view = view;
        }

        /// <summary>
        /// Признак видимости вкладки
        /// </summary>
        public bool TabVisible
        {
            get { return tabVisible; }
            set
            {
                tabVisible = value;
                OnPropertyChanged("TabVisible");
            }
        }

        /// <summary>
        /// Заголовок вкладки
        /// </summary>
        public string Title
        {
            get { return view.Title; }
        }

        /// <summary>
        /// Содержимое вкладки
        /// </summary>
        public object Body
        {
            get { return view.Body; }
        }
    }
}
