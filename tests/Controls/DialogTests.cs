/*
 * Tests the about box and the save prompt by opening each as a modal dialog through
 * ControlsHost.RunModal. RunModal's second delegate receives the shown form, so the test can read
 * its texts or click its buttons before it closes. The about box is built from
 * AboutFormInitParameters, which come from a stub product with a fixed version, build type and
 * strings. The save prompt is filled with AddItem calls, and its result and remaining selection
 * are checked after it returns. Two helpers find a button by name and gather the visible,
 * non-empty control texts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	/// <summary>
	/// Shares the Controls.Services collection, so xUnit never runs these tests in parallel with
	/// the other members of that collection.
	/// </summary>
	[Collection("Controls.Services")]
	public class DialogTests
	{
		public DialogTests()
		{
			// xUnit builds a new instance for each test, so the services are registered before
			// every test method.
			ControlsHost.Register();
		}

		[Fact]
		public void AboutBoxShowsTheProductsNameVersionAndStatus()
		{
			AboutFormInitParameters parameters = AboutFormInitParameters.FromProductInfo(new Product(new Version(3, 1, 4, 0), BuildType.Beta));
			string caption = null;
			List<string> texts = new List<string>();

			// No form is passed here. The first delegate opens the about box and returns None, and
			// the second receives the form that appears.
			ControlsHost.RunModal(null, delegate
			{
				AboutForm.Show(ref parameters);
				return DialogResult.None;
			}, delegate(Form form)
			{
				Assert.IsType<AboutForm>(form);
				caption = form.Text;
				// Texts are captured while the form is still open, because the assertions run only
				// after RunModal returns.
				CollectVisibleTexts(form, texts);
			});

			// The caption is the resource format string filled with the product's Title string.
			Assert.Equal(string.Format(ControlsRes.AboutForm_this_Text, "Test Studio"), caption);
			Assert.Contains("Test Studio", texts);
			Assert.Contains(string.Format(ControlsRes.AboutForm_lbVersion_Text, "3.1.4"), texts);
			// A Beta build adds the localized Beta status text to the form.
			Assert.Contains(GlossaryRes.Beta, texts);
			Assert.Contains("(c) Test", texts);
		}

		[Fact]
		public void AboutParametersFollowTheBuildTypeAndShowARevisionOnlyWhenSet()
		{
			AboutFormInitParameters release = AboutFormInitParameters.FromProductInfo(new Product(new Version(2, 0, 7, 12), BuildType.Professional));
			Assert.Equal(string.Empty, release.Status);
			Assert.Equal(0, release.Reserved1);
			Assert.Null(release.AdditionalInfo);
			Assert.Equal("Test Studio", release.ProductFullName);

			List<string> texts = new List<string>();
			ControlsHost.RunModal(null, delegate
			{
				AboutForm.Show(ref release);
				return DialogResult.None;
			}, delegate(Form form) { CollectVisibleTexts(form, texts); });

			Assert.Contains(string.Format(ControlsRes.AboutForm_lbVersion_Text, "2.0.7.12"), texts);
			Assert.DoesNotContain(GlossaryRes.Beta, texts);
		}

		[Fact]
		public void SavePromptReturnsTheChoiceAndTheItemsLeftSelected()
		{
			// GetSelectedItems is read after RunModal returns but before the using block disposes
			// the form.
			using (SavePromptForm form = new SavePromptForm())
			{
				// The expected selection shows what the two flags do. A true third argument leaves
				// the item selected, and a true second argument indents its text by two spaces:
				// Form2.cs becomes "  Form2.cs", while Project is left unindented.
				form.AddItem("Project", false, true);
				form.AddItem("Form1.cs", true, false);
				form.AddItem("Form2.cs", true, true);

				DialogResult result = ControlsHost.RunModal(form, form.ShowDialog, delegate(Form shown)
				{
					Assert.Equal("Controls Tests", shown.Text);
					// Clicking No closes the dialog with DialogResult.No, which RunModal returns.
					FindButton(shown, "btNo").PerformClick();
				});

				Assert.Equal(DialogResult.No, result);
				List<string> selected = new List<string>();
				foreach (SaveItem item in form.GetSelectedItems())
					selected.Add(item.ToString());
				Assert.Equal(new[] { "Project", "  Form2.cs" }, selected);
			}
		}

		[Fact]
		public void SavePromptWithoutCancelCannotBeCancelled()
		{
			using (SavePromptForm form = new SavePromptForm())
			{
				form.AddItem("Project", false, true);
				// With the cancel button hidden, the test expects a click on it to leave the form
				// open; only Yes then closes the form.
				form.ShowCancelButton = false;

				DialogResult result = ControlsHost.RunModal(form, form.ShowDialog, delegate(Form shown)
				{
					FindButton(shown, "btCancel").PerformClick();
					Assert.True(shown.Visible);
					FindButton(shown, "btYes").PerformClick();
				});

				Assert.Equal(DialogResult.Yes, result);
			}
		}

		/// <summary>
		/// Searches the whole control tree by name, fails the test unless exactly one control
		/// matches, then casts that control to Button.
		/// </summary>
		private static Button FindButton(Form form, string name)
		{
			Control[] found = form.Controls.Find(name, true);
			Assert.Single(found);
			return (Button)found[0];
		}

		/// <summary>
		/// Walks the controls depth first and adds each visible control's non-empty text. It
		/// recurses into every child, so texts nested inside panels are collected too.
		/// </summary>
		private static void CollectVisibleTexts(Control parent, List<string> texts)
		{
			foreach (Control control in parent.Controls)
			{
				if (control.Visible && !string.IsNullOrEmpty(control.Text))
					texts.Add(control.Text);
				CollectVisibleTexts(control, texts);
			}
		}

		/// <summary>
		/// Stub product with a fixed version and build type, no icon, and a fixed string for each
		/// ProductInfoString id it knows.
		/// </summary>
		private class Product : IProductInfo
		{
			private readonly Version version;
			private readonly BuildType buildType;

			public Product(Version version, BuildType buildType)
			{
				this.version = version;
				this.buildType = buildType;
			}

			public Version Version { get { return version; } }
			public BuildType BuildType { get { return buildType; } }
			public Icon Icon { get { return null; } }

			/// <summary>
			/// Any id not listed returns null.
			/// </summary>
			public string GetString(ProductInfoString id)
			{
				switch (id)
				{
					case ProductInfoString.Title: return "Test Studio";
					case ProductInfoString.Copyright: return "(c) Test";
					case ProductInfoString.ShowWebPageName: return "Web page";
					case ProductInfoString.ShowWebPageUrl: return "http://localhost/";
					case ProductInfoString.ShowSupportPageName: return "Support";
					case ProductInfoString.ShowSupportPageUrl: return "http://localhost/support";
					default: return null;
				}
			}
		}
	}
}
