/*
 * Event-argument classes that carry the state of page and shape operations to event handlers. Most
 * are immutable after construction and hold an Executed flag with the affected page, fragment or
 * shapes. Lists and dictionaries are kept by reference, not copied, so handlers see any later
 * change made to them. The pen, fill and font classes instead use settable properties, filled by
 * object initializers, and pair one new value with a per-shape dictionary of previous values.
 */
using System;
using System.Collections.Generic;

namespace Drawio
{
	public class JackEventArgs : EventArgs
	{
		/// <summary>
		/// Takes a JackShape but exposes it only as Shape.
		/// </summary>
		public JackEventArgs(Shapes.JackShape jack, bool executed)
		{
			Jack = jack;
			Executed = executed;
		}
		public bool Executed { get; }
		public Shape Jack { get; }
	}
	public class ModifiedEventArgs : EventArgs
	{
		public ModifiedEventArgs(bool isModified)
		{
			IsModified = isModified;
		}
		public bool IsModified { get; }
	}
	public class PageChangeEventArgs : EventArgs
	{
		public PageChangeEventArgs(Page curr)
		{
			CurrPage = curr;
		}
		public Page CurrPage { get; }
	}
	public class PageEventArgs : EventArgs
	{
		public PageEventArgs(Page page, Page prevPage, bool executed)
		{
			Page = page;
			PrevPage = prevPage;
			Executed = executed;
		}
		public bool Executed { get; }
		public Page PrevPage { get; }
		public Page Page { get; }
	}
	public class PasteEventArgs : EventArgs
	{
		public PasteEventArgs(PageFragment frag, List<Shape> prevSelected, bool executed)
		{
			Fragment = frag;
			PrevSelected = prevSelected;
			Executed = executed;
		}
		public bool Executed { get; }
		public PageFragment Fragment { get; }
		public List<Shape> PrevSelected { get; }
	}
	public class ShapeEventArgs : EventArgs
	{
		public ShapeEventArgs(Shape shape, List<Shape> prevSelected, bool executed)
		{
			Shape = shape;
			PrevSelected = prevSelected;
			Executed = executed;
		}
		public bool Executed { get; }
		public List<Shape> PrevSelected { get; }
		public Shape Shape { get; }
	}
	/// <summary>
	/// Unlike most classes here, every property is settable and left default until assigned.
	/// </summary>
	public class ShapesEventArgs : EventArgs
	{
		public List<Shape> Shapes { get; set; }
		public List<Shape> Deeps { get; set; }
		public bool ByOne { get; set; }
	}
	public class SelectEventArgs : EventArgs
	{
		public SelectEventArgs(List<Shape> list)
		{
			Selected = list;
		}
		public List<Shape> Selected { get; set; }
		public bool ByOne { get; set; }
	}
	public class PenEventArgs : EventArgs
	{
		public bool Executed { get; set; }
		public Media.Pen NewPen { get; set; }
		public Dictionary<Shape, Media.Pen> OldPens { get; set; }
	}
	public class FillEventArgs : EventArgs
	{
		public bool Executed { get; set; }
		public Media.Fill NewFill { get; set; }
		public Dictionary<Shape, Media.Fill> OldFills { get; set; }
	}
	public class FontEventArgs : EventArgs
	{
		public bool Executed { get; set; }
		public Media.Font NewFont { get; set; }
		public Dictionary<Shape, Media.Font> OldFonts { get; set; }
	}
	public class ShapesDeletedEventArgs : EventArgs
	{
		public ShapesDeletedEventArgs(List<Shape> selList, List<Shape> delList, bool executed)
		{
			SelList = selList;
			DelList = delList;
			Executed = executed;
		}
		public List<Shape> DelList { get; }
		public bool Executed { get; }
		public List<Shape> SelList { get; }
	}
	public class ShapesMoveEventArgs : EventArgs
	{
		public ShapesMoveEventArgs(List<Shape> selList, List<Shape> deepList, double dx, double dy, bool executed)
		{
			SelList = selList;
			DeepList = deepList;
			Dx = dx;
			Dy = dy;
			Executed = executed;
		}
		public List<Shape> DeepList { get; }
		public double Dx { get; }
		public double Dy { get; }
		public bool Executed { get; }
		public List<Shape> SelList { get; }
	}
	public class ShapesAngleEventArgs : EventArgs
	{
		public ShapesAngleEventArgs(List<Shape> selList, List<Shape> deepList, double angle, bool executed)
		{
			SelList = selList;
			DeepList = deepList;
			Angle = angle;
			Executed = executed;
		}
		public List<Shape> DeepList { get; }
		public bool Executed { get; }
		public List<Shape> SelList { get; }
		/// <summary>
		/// Angle stays settable after construction, unlike the other properties here.
		/// </summary>
		public double Angle { get; set; }
	}
	public class ShapesSizeEventArgs : EventArgs
	{
		/// <summary>
		/// Id is passed through unchanged and is not interpreted in this class.
		/// </summary>
		public ShapesSizeEventArgs(List<Shape> selList, List<Shape> deepList, int id, double dx, double dy, bool executed)
		{
			SelList = selList;
			DeepList = deepList;
			Id = id;
			Dx = dx;
			Dy = dy;
			Executed = executed;
		}
		public List<Shape> DeepList { get; }
		public double Dx { get; }
		public double Dy { get; }
		public bool Executed { get; }
		public int Id { get; }
		public List<Shape> SelList { get; }
	}
	public class TextEventArgs : EventArgs
	{
		public TextEventArgs(Shape shape)
		{
			Shape = shape;
		}
		public Shape Shape { get; }
	}
	public class ChangeShapeEventArgs : EventArgs
	{
		/// <summary>
		/// Pairs the shape being replaced and the shapes removed with it with a fragment holding
		/// the new shape, plus the selection before the change.
		/// </summary>
		public ChangeShapeEventArgs(Shape oldShape, List<Shape> oldRemoveList, PageFragment newShapeFragment, List<Shape> prevSelected, bool executed)
		{
			OldShape = oldShape;
			OldRemoveList = oldRemoveList;
			NewShapeFragment = newShapeFragment;
			PrevSelected = prevSelected;
			Executed = executed;
		}
		public Shape OldShape { get; }
		public List<Shape> OldRemoveList { get; }
		public PageFragment NewShapeFragment { get; }
		public bool Executed { get; }
		public List<Shape> PrevSelected { get; }
	}
}
