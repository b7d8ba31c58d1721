using Drawio;

namespace IxmeDex.Models
{
    /// <summary>
    /// Буфер обмена
    /// </summary>
    public class Clipboard
    {
        private PageFragment frag;
        private int pasteOffset;

        /// <summary>
        /// Фрагмент диаграммы в буфере обмена
        /// </summary>
        public PageFragment Fragment => frag;

        /// <summary>
        /// Текущий отступ от точки вставки
        /// </summary>
        public int Offset => pasteOffset;

        /// <summary>
        /// Вложить в буфер обмена
        /// </summary>
        /// <param name="frag">Фрагмент вложения</param>
        public void Push(PageFragment frag)
        {
            this.frag = frag;
            // A new fragment resets the offset, so the first paste after a push is shifted by
            // exactly one grid step.
            pasteOffset = 0;
        }

        /// <summary>
        /// Вытянуть из буфера обмена
        /// </summary>
        /// <param name="gridStep">Величина шага сети связи</param>
        /// <returns>Фрагмент вытягивания</returns>
        public PageFragment Pull(int gridStep)
        {
            // The offset grows on every pull, even when the buffer is empty. With gridStep 10,
            // three pulls leave Offset at 10, 20 and then 30.
            pasteOffset += gridStep;
            // With nothing pushed, this returns null, but the offset has still advanced.
            return frag?.Pull();
        }

        /// <summary>
        /// Заменить в буфере обмена фрагмент вложения
        /// </summary>
        /// <param name="exist">Заменяемый фрагмент</param>
        /// <param name="newbe">Новый фрагмент</param>
        public void Replace(PageFragment exist, PageFragment newbe)
        {
            // The exist argument is not consulted, and the offset is kept, so later pastes
            // continue the current shift.
            frag = newbe;
        }
    }
}
