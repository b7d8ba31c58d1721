using IxmeDex.ViewModels;
using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для HomeOpenView.xaml
    /// </summary>
    public partial class HomeOpenView : UserControl
    {
        public HomeOpenView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Передает модели представления все выбранные файлы (для открытия нескольких проектов)
        /// </summary>
        private void Files_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as HomeOpenViewModel)?.SelectedFiles(((ListView)sender).SelectedItems);
        }
    }
}
