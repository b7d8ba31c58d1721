using Drawio.Shapes;
using IxmeDex.Culture;
using IxmeDex.Jumps;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для JumpsView.xaml
    /// </summary>
    public partial class JumpsView : UserControl, IView
    {
        /// <summary>
        /// Точка нажатия мыши, от которой отсчитывается начало перетаскивания передатчика
        /// </summary>
        private Point dragStart;

        public JumpsView()
        {
            InitializeComponent();
        }

        public string Title => Strings.JumpsTitleWindow;

        public object Body => this;

        public bool Visible { get; set; } = true;

        /// <summary>
        /// Привязывает дерево переходов к модели представления модуля (ItemNodes - поле, а не свойство)
        /// </summary>
        public void Init(JumpsViewModel viewModel)
        {
            DataContext = viewModel;
            tree.ItemsSource = viewModel.ItemNodes;
        }

        private void Tree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(null);
        }

        /// <summary>
        /// Передатчик, перетянутый из дерева на страницу, Drawbox превращает в приемник перехода
        /// </summary>
        private void Tree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector move = e.GetPosition(null) - dragStart;
            if (System.Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            if ((e.OriginalSource as FrameworkElement)?.DataContext is Node node && node.Source is JumpSrcShape src)
            {
                DragDrop.DoDragDrop(tree, new DataObject(typeof(JumpSrcShape), src), DragDropEffects.Copy);
            }
        }
    }
}
