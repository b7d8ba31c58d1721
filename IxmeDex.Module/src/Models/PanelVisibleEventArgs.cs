namespace IxmeDex.Models
{
    using System;

    using Drawio;

    /// <summary>
    /// Данные аргументов события изменения видимости флаг-панели.
    /// </summary>
    public class PanelVisibleEventArgs : EventArgs
    {
        /// <summary>
        /// Конструктор аргументов события изменения видимости флаг-панели.
        /// </summary>
        /// <param name="tabPanel">Видимая/невидимая флаг-панель</param>
        /// <param name="visible">Признак видимости</param>
        /// <param name="side">Сторона области</param>
        public PanelVisibleEventArgs(object tabPanel, bool visible, RegionSide side)
        {
            // Values are fixed at construction and exposed read-only, so handlers cannot change
            // what was raised. TabPanel is typed as object, so receivers must cast it themselves.
            TabPanel = tabPanel;
            Visible = visible;
            Side = side;
        }

        /// <summary>Видимая/невидимая флаг-панель</summary>
        public object TabPanel { get; }

        /// <summary>Признак видимости</summary>
        public bool Visible { get; }

        /// <summary>Сторона области</summary>
        public RegionSide Side { get; }
    }
}
