using Drawio;
using Drawio.Stencils;
using IxmeDex.Debug;
using IxmeDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для DocView.xaml
    /// </summary>
    public partial class DocView : UserControl
    {
        public DocView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Модель представления документа, создается при установке модуля
        /// </summary>
        public DocViewModel ViewModel { get; private set; }

        /// <summary>
        /// Модуль документа: отдает редактор полю рисования и палитрам и создает модель представления
        /// </summary>
        public Module Module
        {
            set
            {
                drawbox.Editor = value.Editor;
                fillPicker.Editor = value.Editor;
                penPicker.Editor = value.Editor;
                penSizePicker.Editor = value.Editor;
                penStylePicker.Editor = value.Editor;
                penThiknessPicker.Editor = value.Editor;
                drawbox.OnStencilFromDragData += OnStencilFromDragData;
                ViewModel = new DocViewModel(value, value.Editor, value.CommDevice, drawbox.Driver,
                    IxmeDex.Module.Shell.MoveToLib, IxmeDex.Module.Commander);
                DataContext = ViewModel;
            }
        }

        /// <summary>
        /// Подключает (или при null отключает) отладчик к полю рисования и модели представления
        /// </summary>
        public void SetDebuger(Debuger debuger, DebugerHint hint, HintOptions options)
        {
            drawbox.SetDebuger(debuger, hint, options);
            ViewModel.Debuger = debuger;
        }

        public void Activated()
        {
            drawbox.Activated();
        }

        public void Deactivated()
        {
            drawbox.Deactivated();
        }

        /// <summary>
        /// Шаблон, перетаскиваемый из библиотеки (LibView передает StencilData)
        /// </summary>
        private Stencil OnStencilFromDragData(IDataObject dataObject)
        {
            return (dataObject.GetData(typeof(StencilData)) as StencilData)?.Stencil;
        }

        /// <summary>
        /// Enter переименовывает активную страницу
        /// </summary>
        private void PageText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
                ViewModel.RenamePage();
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            drawbox.ContextMenu_Opened(sender, e);
        }
    }
}
