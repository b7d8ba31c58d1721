namespace IxmeDex.Hardware
{
    /// <summary>
    /// Проверка конфигурации; модуль только создаёт её экземпляр.
    /// </summary>
    public class ConfigChecker
    {
    }
}
