using System;
using System.Windows;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для StencilNameDialog.xaml
    /// </summary>
    public partial class StencilNameDialog : Window
    {
        public StencilNameDialog()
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
