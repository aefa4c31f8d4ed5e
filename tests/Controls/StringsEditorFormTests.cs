using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	[Collection("Controls.Services")]
	public class StringsEditorFormTests
	{
		public StringsEditorFormTests()
		{
			ControlsHost.Register();
		}

		[Fact]
		public void OkHandsBackTheEditedListWithoutDuplicates()
		{
			List<string> strings = new List<string> { "one", "two", "three" };
			using (Editor form = new Editor(strings, true))
			{
				form.Show();

				// A text already listed can't be added again.
				form.Value.Text = "two";
				Assert.False(form.AddButton.Enabled);

				form.Value.Text = "four";
				form.AddButton.PerformClick();
				Assert.Equal("four", form.Values.SelectedItem);

				// Deleting the last entry selects the one before it.
				form.DeleteButton.PerformClick();
				Assert.Equal("three", form.Values.SelectedItem);

				form.Values.SelectedIndex = 0;
				form.Value.Text = "uno";
				form.ReplaceButton.PerformClick();

				// Nothing reaches the caller's list before OK.
				Assert.Equal(new[] { "one", "two", "three" }, strings);
				form.OkButton.PerformClick();
				Assert.Equal(new[] { "uno", "two", "three" }, strings);
			}
		}

		/// <summary>
		/// Reaches the dialog's buttons and list the way its own code does.
		/// </summary>
		private class Editor : StringsEditorForm
		{
			public Editor(List<string> strings, bool checkUnique)
				: base(strings, checkUnique)
			{
			}

			public Button AddButton { get { return btAdd; } }
			public Button ReplaceButton { get { return btReplace; } }
			public Button DeleteButton { get { return btDelete; } }
			public Button OkButton { get { return btOK; } }
			public DevExpress.XtraEditors.ListBoxControl Values { get { return lbxValues; } }

			public TextBox Value
			{
				get { return (TextBox)Controls.Find("edValue", true)[0]; }
			}
		}
	}
}
