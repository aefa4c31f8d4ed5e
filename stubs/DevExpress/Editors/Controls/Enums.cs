// Stand-in for DevExpress.XtraEditors.Controls enums (outside library not available): border, text-edit, check and button styles.
namespace DevExpress.XtraEditors.Controls
{
	public enum BorderStyles { NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003, Default }

	public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

	public enum CheckStyles { Standard, Radio }

	public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, OK, Plus, Minus, Redo, Undo, Combo, SpinUp, SpinDown, SpinRight, SpinLeft, Ellipsis, Delete, DropDown }

	public enum PopupCloseMode { Normal, Cancel, Immediate, ButtonClick, CloseUpKey }

	public enum BlobCloseButtonStyle { None, Glyph, Caption }
}
