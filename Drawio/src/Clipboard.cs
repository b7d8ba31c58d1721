namespace Drawio
{
    /// <summary>
    /// Содержит копируемые объекты.  
    /// Пустой буфер = null
    /// Иначе буффер не пустой и содержит хотя бы одну фигуру
    /// </summary>
    public class Clipboard
    {
        PageFragment frag;
        int pasteOffset;

        /// <summary>
        /// Object receiving second and subsequent pastes is adding ofset
        /// to each pastes. This ofset is grid area, so it is GridStep.
        /// </summary>
        public PageFragment Fragment => frag;
        public int Offset => pasteOffset;

        public void Push(PageFragment frag)
        {
            this.frag = frag;
            pasteOffset = 0;
        }

        public PageFragment Pull(int gridStep)
        {
            // Each pull grows the offset by one grid step, so the first paste is shifted by
            // gridStep, the second by 2*gridStep, and so on. Push resets it to zero.
            pasteOffset += gridStep;
            // An empty buffer returns null here, yet the offset still grows.
            return frag?.Pull();
        }

        public void Replace(PageFragment exist, PageFragment newbe)
        {
            // The first argument is never compared, so the stored fragment is always replaced.
            frag = newbe;
        }
    }
}
