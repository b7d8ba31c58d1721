using System.Windows;

namespace IxmeDex.Hardware
{

    /// <summary>
    /// Класс, реализующий виртуальные методы для модели представления дочернего окна устройства
    /// </summary>
    class ChildDeviceVM
    {
        /// <summary>
        /// All members forward to this object; a null source throws on first access.
        /// </summary>
        private readonly IDeviceViewModel source;     // исходный класс для объявления методов

        /// <summary>
        /// Конструктор
        /// </summary>
        public ChildDeviceVM(IDeviceViewModel source)
        {
            this.source = source;
        }

        /// <summary>
        /// Заголовок вкладки
        /// </summary>
        public string Title => source.Title;

        /// <summary>
        /// Режим отображения окна устройства
        /// </summary>
        public DeviceViewMode Mode => source.Mode;

        /// <summary>
        /// Отображение вкладки устройства
        /// </summary>
        public bool Visible
        {
            get => source.Visible;
            set => source.Visible = value;
        }

    }
}
