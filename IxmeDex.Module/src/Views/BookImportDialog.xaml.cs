using System;
using System.Windows;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для BookImportDialog.xaml
    /// </summary>
    public partial class BookImportDialog : Window
    {
        public BookImportDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Модель представления подтвердила ввод: диалог закрывается с результатом true
        /// </summary>
        public void OnCloseWindow(object sender, EventArgs e)
        {
            DialogResult = true;
        }
    }
}
