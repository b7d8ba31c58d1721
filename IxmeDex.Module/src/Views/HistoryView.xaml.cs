/*
 * Code-behind of the history panel. It presents itself as an IView with a localized title, and
 * turns each undo or redo list selection into a step count on the HistoryViewModel in DataContext.
 */
using IxmeDex.Culture;
using IxmeDex.ViewModels;
using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для HistoryView.xaml
    /// </summary>
    public partial class HistoryView : UserControl, IView
    {
        public HistoryView()
        {
            InitializeComponent();
        }

        public string Title => Strings.JournalTitleWindow;

        public object Body => this;

        public bool Visible { get; set; } = true;

        /// <summary>
        /// Списки начинаются с ближайшей команды, поэтому выбранная строка i означает i + 1 шагов
        /// </summary>
        private void Undo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without a HistoryViewModel as DataContext, the selection is ignored. A cleared list
            // has SelectedIndex -1, which gives a count of 0.
            if (DataContext is HistoryViewModel viewModel)
                viewModel.SelectedUndoCount = ((ListBox)sender).SelectedIndex + 1;
        }

        private void Redo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is HistoryViewModel viewModel)
                viewModel.SelectedRedoCount = ((ListBox)sender).SelectedIndex + 1;
        }
    }
}
