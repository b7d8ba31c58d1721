using IxmeDex.Culture;
using IxmeDex.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;

namespace IxmeDex
{
    /// <summary>
    /// Главное окно программы
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();

            viewModel = new MainWindowViewModel(typeof(MainWindow), CommandBindings, new DialogService(this, AppStrings.ApplicationName))
            {
                ApplicationVersion = typeof(MainWindow).Assembly.GetName().Version.ToString()
            };
            viewModel.RequestClose += (s, e) => Close();
            DataContext = viewModel;

            // The module builds the home pages and adds its panels to this window.
            Module.Initialize(viewModel, homeView);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Each open project may ask to be saved; a cancel there keeps the window open.
            if (!viewModel.CanCloseAll())
            {
                e.Cancel = true;
                return;
            }
            viewModel.SaveSettings();
            base.OnClosing(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            viewModel.Activated();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            viewModel.Deactivated();
        }
    }
}
