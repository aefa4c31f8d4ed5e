// Stand-in for DevExpress.XtraEditors.Controls.EditorButton (outside library not available): an editor's button with its kind, caption and state, kept in a collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.XtraEditors.Controls
{
	public class EditorButton
	{
		private bool enabled = true;
		private bool visible = true;

		public EditorButton(ButtonPredefines kind)
		{
			Kind = kind;
			Caption = string.Empty;
		}

		public ButtonPredefines Kind { get; set; }
		public string Caption { get; set; }
		public Image Image { get; set; }
		public int Width { get; set; }
		public ImageLocation ImageLocation { get; set; }

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public override string ToString()
		{
			return Caption.Length > 0 ? Caption : Kind.ToString();
		}
	}

	public class EditorButtonCollection : IEnumerable<EditorButton>
	{
		private readonly List<EditorButton> buttons = new List<EditorButton>();

		public event EventHandler CollectionChanged;

		public int Count
		{
			get { return buttons.Count; }
		}

		public EditorButton this[int index]
		{
			get { return buttons[index]; }
		}

		public int Add(EditorButton button)
		{
			buttons.Add(button);
			OnChanged();
			return buttons.Count - 1;
		}

		public void AddRange(EditorButton[] range)
		{
			buttons.AddRange(range);
			OnChanged();
		}

		public void Assign(EditorButtonCollection source)
		{
			buttons.Clear();
			buttons.AddRange(source.buttons);
			OnChanged();
		}

		private void OnChanged()
		{
			if (CollectionChanged != null)
				CollectionChanged(this, EventArgs.Empty);
		}

		public IEnumerator<EditorButton> GetEnumerator()
		{
			return buttons.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return buttons.GetEnumerator();
		}
	}
}
