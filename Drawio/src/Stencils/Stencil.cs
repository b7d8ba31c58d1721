using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Drawio.Stencils
{
	// Выделенный фрагмент чертежа после операции Select
	[DataContract]
	public class Stencil
	{
		// возвращает выделенные элементы 
		List<Shape> selList = new List<Shape>();
		[DataMember] readonly Book _book;
		[DataMember] readonly Page _page;

		// рамка вокруг нарисованого контента 
		[DataMember] int margin;

		// размер идущий только под контент 
		[DataMember] public int ContentWidth, ContentHeight;

		[DataMember] public List<Shape> Selected { get { return selList; } }

		// рамка вокруг нарисованного контента
		public int Margin { get { return margin; } }

		// ширина стронца где хранится набор фигур, из которых состоит образец 
		public int Width { get { return _page.Width; } }

		// высота стронца где хранится набор фигур, из которых состоит образец 
		public int Height { get { return _page.Height; } }

		public string Title { get { return _page.Name; } }

		// Ссылка на страницу в которой хранится набор фигур, из которых состоит образец
		public Page Page { get { return _page; } }

		// Ссылка на книгу в которой в котоорой лежит страница где хранится набор фигур, из которых состоит образец
		public Book Book { get { return _book; } }

		public Stencil() { }

		public Stencil(Book book, string name, PageFragment fragment)
		{
			_book = book ?? throw new ArgumentNullException("book");
			if (fragment == null) throw new ArgumentNullException("fragment");
			// CalculateBound reads deepList[0] without a check, so an empty fragment has to be
			// rejected here.
			if (fragment.deepList.Count == 0) throw new ArgumentException("frag.deepList.Count == 0");

			_page = new Page(book.drawing, 1000, 1000, name);

			margin = book.drawing.GridStep;

			var bound = CalculateBound(fragment);
			// The content size is the combined bound plus one grid step on each side. For example,
			// a 200 by 80 bound with step 10 gives 220 by 100.
			ContentWidth = (int)bound.Width + margin * 2;
			ContentHeight = (int)bound.Height + margin * 2;

			fragment.selList.ForEach(s => {
				selList.Add(s);
				// Shifts each selected shape so the bound's top-left corner lands at (margin,
				// margin). For example, a bound at X 150 with margin 10 gives dx -140. Passing
				// deepList lets a connector move only when both its ends were copied too.
				s.Move(-bound.X + margin, -bound.Y + margin, fragment.deepList);
			});

			// Every copied shape, nested ones included, is put on the stencil page and re-owned
			// before ReplaceResource runs.
			fragment.deepList.ForEach(s => {
				_page.Shapes.Add(s);
				s.Owner = _page;
				s.ReplaceResource();
			});
		}

		private Rect CalculateBound(PageFragment frag)
		{
			var shapes = frag.deepList;
			Rect rc = shapes[0].Bound;

			for (int i = 1; i < shapes.Count; i++)
			{
				Rect r2 = shapes[i].Bound;
				rc = CombineRect(rc, r2);
			}

			return rc;
		}

		private Rect CombineRect(Rect r1, Rect r2)
		{
			Rect r = new Rect
			{
				X = Math.Min(r1.Left, r2.Left),
				Y = Math.Min(r1.Top, r2.Top)
			};
			r.Width = Math.Max(r1.Right, r2.Right) - r.X;
			r.Height = Math.Max(r1.Bottom, r2.Bottom) - r.Y;
			return r;
		}

		// контролируем чтобы части содержимого не вылезали за границы страницы
		// при вставке в определенном месте (vertex, topLeft - положение левого-верхнего угла контента)
		public void CheckBorder(_Point topLeft, Page page)
		{
			// topLeft is changed in place. Right and bottom are checked last, so content larger
			// than the page ends at a negative position.
			if (topLeft.x < 0) topLeft.x = 0;
			if (topLeft.x + ContentWidth > page.Width)
				topLeft.x = page.Width - ContentWidth;
			if (topLeft.y < 0) topLeft.y = 0;
			if (topLeft.y + ContentHeight > page.Height)
				topLeft.y = page.Height - ContentHeight;
		}

	}
}
