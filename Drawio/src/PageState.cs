/*
 * Keeps one list of selected shapes, which Store refills in place.
 */
using Drawio.Shapes;
using System.Collections.Generic;

namespace Drawio
{
	class PageState
	{
		public void Store(IEnumerable<Shape> sel)
		{
			selected.Clear();
			foreach (var s in sel)
				selected.Add(s);
		}
		public List<Shape> selected = new List<Shape>();
	}
}
