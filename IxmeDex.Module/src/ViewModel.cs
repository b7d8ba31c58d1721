namespace IxmeDex
{
    /// <summary>
    /// Базовый класс моделей представления программы: уведомление привязок берется из Drawio.ViewModel.
    /// </summary>
    public abstract class ViewModel : Drawio.ViewModel
    {
    }
}
