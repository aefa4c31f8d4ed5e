// Stand-in for the DevExpress.XtraBars enums, event args and delegates (outside library not available): plain values the bars keep.
using System;
using System.ComponentModel;

namespace DevExpress.XtraBars
{
	public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }

	[Flags]
	public enum BarCanDockStyle { Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, Standalone = 32, All = 63 }

	public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }

	public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }

	public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

	public enum BarStaticItemSize { None, Content, Spring }

	public enum AnimationType { Default, System, None, Unfold, Slide, Fade, Random }

	public enum BarMenuCloseType { None, All, AllExceptMiniToolbars }

	public class ItemClickEventArgs : EventArgs
	{
		private readonly BarItem item;
		private readonly BarItemLink link;

		public ItemClickEventArgs(BarItem item, BarItemLink link)
		{
			this.item = item;
			this.link = link;
		}

		public BarItem Item
		{
			get { return item; }
		}

		public BarItemLink Link
		{
			get { return link; }
		}
	}

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class ShortcutItemClickEventArgs : CancelEventArgs
	{
		private readonly BarItem item;

		public ShortcutItemClickEventArgs(BarItem item)
		{
			this.item = item;
		}

		public BarItem Item
		{
			get { return item; }
		}
	}

	public delegate void ShortcutItemClickEventHandler(object sender, ShortcutItemClickEventArgs e);

	public class CreateCustomizationFormEventArgs : EventArgs
	{
		private System.Windows.Forms.Form customizationForm;

		/// <summary>A handler sets the form to show; null shows the default form.</summary>
		public System.Windows.Forms.Form CustomizationForm
		{
			get { return customizationForm; }
			set { customizationForm = value; }
		}
	}

	public delegate void CreateCustomizationFormEventHandler(object sender, CreateCustomizationFormEventArgs e);

	public class CreateToolbarEventArgs : EventArgs
	{
		private readonly Bar bar;

		public CreateToolbarEventArgs(Bar bar)
		{
			this.bar = bar;
		}

		public Bar Bar
		{
			get { return bar; }
		}
	}

	public delegate void CreateToolbarEventHandler(object sender, CreateToolbarEventArgs e);

	/// <summary>Compares objects by their ToString text (bars by caption, categories by name).</summary>
	public class ObjectToStringComparer : System.Collections.IComparer
	{
		public int Compare(object x, object y)
		{
			return string.Compare(x == null ? null : x.ToString(), y == null ? null : y.ToString(), StringComparison.CurrentCulture);
		}
	}
}
