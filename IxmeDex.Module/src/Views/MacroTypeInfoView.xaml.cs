/*
 * Keeps InfoListView's columns between 30 and 300 units wide while the user drags a header edge.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxmeDex.Views
{
	/// <summary>
	/// Логика взаимодействия для MacroTypeInfoView.xaml
	/// </summary>
	public partial class MacroTypeInfoView
	{
                private const uint MIN_WIDTH = 30;

                private const uint MAX_WIDTH = 300;

		public MacroTypeInfoView()
		{
			this.InitializeComponent();

			// Passing true for handledEventsToo lets header drags that were already handled still
			// reach the clamp.
			this.InfoListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.Thumb_DragDelta), true);
		}

		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Проверяем что событие вызвано для колонки
			var header = (
					e.OriginalSource as Thumb)?.TemplatedParent as GridViewColumnHeader;

			if (header?.Column == null)
				return;

			// Width is reset after the drag moves a column outside the range.
			if (header.Column.ActualWidth < MIN_WIDTH)
				header.Column.Width = MIN_WIDTH;

			if (header.Column.ActualWidth > MAX_WIDTH)
				header.Column.Width = MAX_WIDTH;
		}
	}
}
