using IxmeDex.Culture;
using System;
using System.Windows;

namespace IxmeDex
{
    /// <summary>
    /// Приложение: загружает настройки, создает главное окно и модуль
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The file's settings replace the defaults only when they read back as the module's
            // settings type; otherwise the module keeps the defaults it was given first.
            object settings = Module.CreateDefaultSettings();
            object loaded = Settings.Read(settings.GetType());
            if (loaded != null && Module.TrySetSettings(loaded))
            {
                settings = loaded;
            }
            Settings.Current = settings;

            // The window initializes the module; a missing catalogue the user does not pick
            // ends the start.
            MainWindow window;
            try
            {
                window = new MainWindow();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AppStrings.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
            MainWindow = window;
            window.Show();
        }
    }
}
