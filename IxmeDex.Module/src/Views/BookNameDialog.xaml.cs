using System;
using System.Windows;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для BookNameDialog.xaml
    /// </summary>
    public partial class BookNameDialog : Window
    {
        public BookNameDialog()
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
