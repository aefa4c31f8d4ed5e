// Stand-in for DevExpress.Utils.Drawing painting types (outside library not available): object states, a graphics holder, info args and painters drawing with ControlPaint.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Paint;

namespace DevExpress.Utils.Drawing
{
	[Flags]
	public enum ObjectState { Normal = 0, Hot = 1, Pressed = 2, Disabled = 4, Selected = 8 }

	public class GraphicsCache : IDisposable
	{
		private Graphics graphics;
		private XPaint paint;

		public GraphicsCache(Graphics graphics)
		{
			this.graphics = graphics;
		}

		public GraphicsCache(PaintEventArgs e)
			: this(e.Graphics)
		{
		}

		public GraphicsCache(DXPaintEventArgs e)
			: this(e.Graphics)
		{
		}

		public Graphics Graphics
		{
			get { return graphics; }
		}

		public XPaint Paint
		{
			get { return paint ?? (paint = new XPaint()); }
			set { paint = value; }
		}

		/// <summary>
		/// Only drops the Graphics reference; the DevExpress GraphicsCache also frees the pens,
		/// brushes and other GDI objects it has cached.
		/// </summary>
		public void Dispose()
		{
			graphics = null;
		}
	}

	public class DXPaintEventArgs : EventArgs
	{
		private readonly PaintEventArgs paintArgs;

		public DXPaintEventArgs(PaintEventArgs e)
		{
			paintArgs = e;
		}

		public Graphics Graphics
		{
			get { return paintArgs.Graphics; }
		}
	}

	public class ObjectInfoArgs
	{
		public Rectangle Bounds { get; set; }
		public ObjectState State { get; set; }
		public GraphicsCache Cache { get; set; }

		public Graphics Graphics
		{
			get { return Cache == null ? null : Cache.Graphics; }
		}
	}

	public class StyleObjectInfoArgs : ObjectInfoArgs
	{
		private AppearanceObject appearance;

		public StyleObjectInfoArgs()
			: this(null)
		{
		}

		public StyleObjectInfoArgs(AppearanceObject appearance)
		{
			this.appearance = appearance ?? new AppearanceObject();
		}

		public AppearanceObject Appearance
		{
			get { return appearance; }
			set { appearance = value; }
		}
	}

	public class ObjectPainter
	{
		public virtual void DrawObject(ObjectInfoArgs e)
		{
		}

		public virtual Rectangle CalcObjectBounds(ObjectInfoArgs e)
		{
			return e.Bounds;
		}

		public static void DrawObject(GraphicsCache cache, ObjectPainter painter, ObjectInfoArgs e)
		{
			GraphicsCache old = e.Cache;
			e.Cache = cache;
			try
			{
				painter.DrawObject(e);
			}
			finally
			{
				e.Cache = old;
			}
		}

		public static Rectangle CalcObjectBounds(Graphics graphics, ObjectPainter painter, ObjectInfoArgs e)
		{
			GraphicsCache old = e.Cache;
			e.Cache = new GraphicsCache(graphics);
			try
			{
				e.Bounds = painter.CalcObjectBounds(e);
				return e.Bounds;
			}
			finally
			{
				e.Cache = old;
			}
		}
	}

	public class CheckObjectInfoArgs : StyleObjectInfoArgs
	{
		public CheckObjectInfoArgs(AppearanceObject appearance)
			: base(appearance)
		{
		}

		public CheckState CheckState { get; set; }
	}

	public class CheckObjectPainter : ObjectPainter
	{
		public override void DrawObject(ObjectInfoArgs e)
		{
			CheckObjectInfoArgs args = e as CheckObjectInfoArgs;
			if (args == null || e.Graphics == null)
				return;
			ButtonState state = ButtonState.Normal;
			if (args.CheckState != CheckState.Unchecked)
				state |= ButtonState.Checked;
			if ((e.State & ObjectState.Disabled) != 0)
				state |= ButtonState.Inactive;
			if ((e.State & ObjectState.Pressed) != 0)
				state |= ButtonState.Pushed;
			// The box (13 px, less in a smaller rectangle) sits at the rectangle's left edge,
			// centred in its height: a group row hands in the row from the check column's left.
			int size = Math.Min(13, Math.Min(e.Bounds.Width, e.Bounds.Height));
			Rectangle box = new Rectangle(e.Bounds.X, e.Bounds.Y + (e.Bounds.Height - size) / 2, size, size);
			if (args.CheckState == CheckState.Indeterminate)
				ControlPaint.DrawMixedCheckBox(e.Graphics, box, state);
			else
				ControlPaint.DrawCheckBox(e.Graphics, box, state);
		}
	}

	public static class CheckPainterHelper
	{
		private static readonly CheckObjectPainter painter = new CheckObjectPainter();

		/// <summary>
		/// The look-and-feel argument is ignored and one shared classic painter is returned;
		/// DevExpress picks a painter that matches the given style or skin.
		/// </summary>
		public static CheckObjectPainter GetPainter(UserLookAndFeel lookAndFeel)
		{
			return painter;
		}
	}
}
