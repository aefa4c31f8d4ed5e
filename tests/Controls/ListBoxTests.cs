/*
 * Tests list box behavior by driving the controls directly instead of through real input. Rows
 * feeds OnMouseDown and WM_KEYDOWN messages to the custom list box, and Editable feeds OnKeyDown
 * to the editable image list box. The tests cover click selection, the arrow and Enter keys, F2
 * renaming in place with its end-edit event, and a combo box whose active item raises its own
 * event instead of becoming the value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	[Collection("Controls.Services")]
	public class ListBoxTests
	{
		public ListBoxTests()
		{
			ControlsHost.Register();
		}

		[Fact]
		public void AClickSelectsARowAndTheKeysMoveAndChooseIt()
		{
			using (Form form = new Form())
			{
				Rows list = new Rows();
				list.DataSource = new List<IListBoxItem> { new ListBoxItem("one", 0), new ListBoxItem("two", 0), new ListBoxItem("three", 0) };
				list.Dock = DockStyle.Fill;
				form.Controls.Add(list);
				// Showing the form gives the list a handle and real item rectangles to aim at.
				form.Show();
				IListBoxItem chosen = null;
				list.ItemSelected += delegate(object sender, ListBoxEventArgs e) { chosen = e.SelectedItem; };

				Rectangle row = list.GetItemRectangle(1);
				// Presses the vertical middle of row 1, five pixels in from its left edge.
				list.Press(new MouseEventArgs(MouseButtons.Left, 1, row.X + 5, row.Y + row.Height / 2, 0));
				Assert.Equal(1, list.SelectedIndex);
				Assert.True(list.IsItemsActive);

				// Two Down presses from row 1 stop at the last row, index 2, and raise no
				// ItemSelected; only Enter raises it.
				list.Key(Keys.Down);
				list.Key(Keys.Down);
				Assert.Equal(2, list.SelectedIndex);
				Assert.Null(chosen);
				list.Key(Keys.Enter);
				Assert.Equal("three", chosen.Text);
			}
		}

		[Fact]
		public void F2RenamesTheSelectedItemInPlace()
		{
			using (Form form = new Form())
			{
				Editable box = new Editable();
				box.AddItem("Orders", 0, "orders");
				box.AddItem("Reports", 0, "reports");
				form.Controls.Add(box);
				form.Show();
				List<EndEditItemEventArgs> ends = new List<EndEditItemEventArgs>();
				box.EndEditItem += delegate(object sender, EndEditItemEventArgs e) { ends.Add(e); };
				box.SelectedIndex = 1;

				box.Key(Keys.F2);
				Assert.True(box.IsEditing);
				// While editing, the in-place editor is the box's first child control.
				InplaceEdit editor = (InplaceEdit)box.Controls[0];
				Assert.Equal("Reports", editor.Text);
				editor.Text = "Invoices";
				// Moving focus back to the box ends the edit. The test pumps messages until the
				// end-edit event has been raised.
				box.Focus();
				Assert.True(ShellHostPump(() => ends.Count > 0));

				Assert.False(box.IsEditing);
				Assert.False(ends[0].Canceled);
				Assert.Equal("Invoices", ends[0].NewText);
				Assert.Equal(1, ends[0].Index);
			}
		}

		[Fact]
		public void TheActiveItemRaisesItsEventAndNeverBecomesTheValue()
		{
			using (ComboBoxWithActiveItem combo = new ComboBoxWithActiveItem("<New...>"))
			{
				combo.Clear();
				combo.Properties.Items.Add("Monthly");
				combo.Initialized = true;
				combo.SetValue("Monthly");
				object pressedOver = null;
				combo.ActiveItemPressed += delegate(object sender, ActiveItemPressedEventArgs e) { pressedOver = e.OldValue; };

				// The test expects index 0 to be the active item. Selecting it reports the
				// previous value Monthly, resets the selection to -1 and clears Initialized.
				combo.SelectedIndex = 0;

				Assert.Equal("Monthly", pressedOver);
				Assert.Equal(-1, combo.SelectedIndex);
				Assert.False(combo.Initialized);
			}
		}

		private static bool ShellHostPump(System.Func<bool> until)
		{
			return Program.Tests.Shell.ShellHost.Pump(until);
		}

		/// <summary>
		/// Hands the list box mouse presses and key messages as its window would.
		/// </summary>
		private class Rows : Devart.Shell.Controls.ListBox
		{
			public void Press(MouseEventArgs e)
			{
				OnMouseDown(e);
			}

			public void Key(Keys key)
			{
				// Builds a WM_KEYDOWN message on the list's own handle, with the key code as
				// wParam, and passes it straight to WndProc.
				Message m = Message.Create(Handle, Devart.Common.NativeMethods.WM_KEYDOWN, (System.IntPtr)(int)key, System.IntPtr.Zero);
				WndProc(ref m);
			}
		}

		private class Editable : EditableImageListBox
		{
			public void Key(Keys key)
			{
				OnKeyDown(new KeyEventArgs(key));
			}
		}
	}
}
