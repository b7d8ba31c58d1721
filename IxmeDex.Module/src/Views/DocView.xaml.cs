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

        private DrawingEditor editor;

        /// <summary>
        /// Модуль документа: отдает редактор полю рисования и палитрам и создает модель представления
        /// </summary>
        public Module Module
        {
            set
            {
                editor = value.Editor;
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

        /// <summary>
        /// Кнопка шрифта: диалог шрифта с цветом; каждое измененное свойство передается редактору
        /// (выделенному тексту командой с отменой, иначе активному шрифту)
        /// </summary>
        private void FontButton_Click(object sender, RoutedEventArgs e)
        {
            var font = editor.GetActualFont();
            var fg = font.Foreground;
            using (var dialog = new System.Windows.Forms.FontDialog
            {
                ShowColor = true,
                Font = new System.Drawing.Font(font.Face, (float)font.Size, (System.Drawing.FontStyle)font.Style),
                Color = System.Drawing.Color.FromArgb(fg.A, fg.R, fg.G, fg.B)
            })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                if (dialog.Font.Name != font.Face)
                    editor.ChangeFontFamily(dialog.Font.Name);
                if (dialog.Font.Size != (float)font.Size)
                    editor.ChangeFontSize(dialog.Font.Size);
                // Значения FontStyle и Drawio.Media.FontStyles совпадают (Bold 1, Italic 2, Underline 4, Strike 8)
                var style = (Drawio.Media.FontStyles)dialog.Font.Style;
                foreach (var flag in new[] { Drawio.Media.FontStyles.Bold, Drawio.Media.FontStyles.Italic,
                                             Drawio.Media.FontStyles.Underline, Drawio.Media.FontStyles.Strike })
                {
                    if ((style & flag) != (font.Style & flag))
                        editor.ChangeFontStyle(flag, (style & flag) != 0);
                }
                var color = new Drawio.Media.Color(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                if (color != fg)
                    editor.ChangeFontForeground(color);
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            drawbox.ContextMenu_Opened(sender, e);
        }
    }
}
