namespace IxmeDex.Core
{
    /// <summary>
    /// Проверка имени файла, выбранного в диалоге
    /// </summary>
    public delegate bool FileIsValid(string fileName);

    /// <summary>
    /// Кнопки окна сообщения (номера как у MessageBoxButton)
    /// </summary>
    public enum ShowBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    /// <summary>
    /// Значок окна сообщения (номера как у MessageBoxImage)
    /// </summary>
    public enum ShowBoxImage
    {
        None = 0,
        Error = 16,
        Stop = 16,
        Question = 32,
        Warning = 48,
        Information = 64
    }

    /// <summary>
    /// Ответ окна сообщения (номера как у MessageBoxResult)
    /// </summary>
    public enum ShowMessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Диалоги программы
    /// </summary>
    public interface IDialogService
    {
        object Owner { get; }
        string GetFile(string defaultFileName, string filter, string caption = "");
        string GetFolder(bool showNewFolderButton, string selectedPath, string caption = "");
        string SaveFile(ref string path, string defaultFileName, string filter, FileIsValid validate, string caption = "");
        ShowMessageResult ShowMessage(string message, ShowBoxButton button, ShowBoxImage icon);
    }
}
