/*
 * Tests the New Item feature on a started shell. RegisterTemplates writes an SQL group and an
 * extra MiscFiles item under the shell's registry root. NewItemInfoCollector.GatherInfo merges
 * these with the built-in MiscFiles group. NewItemForm then proposes a file name from a pattern.
 * The nested stubs supply just enough shell for this: a window service that creates no windows, a
 * document that carries only a file name, and a project that holds one item. With them the form
 * can check candidate names against the open documents and the project.
 */
using System;
using System.Drawing;
using Devart.Shell;
using Microsoft.Win32;
using Program.Tests.Shell;
using Xunit;

namespace Program.Tests.Features
{
	[Collection("Shell")]
	public class NewItemTests
	{
		/// <summary>
		/// Every override returns null or does nothing, so registering it as the window service
		/// opens no windows.
		/// </summary>
		private sealed class TestWindowService : WindowService
		{
			protected override IToolWindow CreateToolWindow(Guid windowId, Guid moduleId, string caption, Image icon)
			{
				return null;
			}

			public override IToolWindow CreateToolWindow(Guid windowId)
			{
				return null;
			}

			public override IDocumentWindow CreateDocumentWindow(IDocument document)
			{
				return null;
			}

			internal override void SetFloatingSize(IToolWindow toolWindow, Size size)
			{
			}
		}

		private sealed class TestDocument : Document
		{
			public TestDocument(string moniker)
				: base(null, null, null)
			{
				// The moniker becomes the document's file name, which is what an open document is
				// matched by.
				FileName = moniker;
			}
		}

		/// <summary>
		/// A project that holds the one item named.
		/// </summary>
		private sealed class TestProject : IProject
		{
			private readonly string item;

			public TestProject(string item)
			{
				this.item = item;
			}

			public string Name { get { return "P"; } }
			public bool IsNew { get { return false; } }
			public bool Modified { get { return false; } }

			public void AddFileItem(INode folder, string moniker, bool copyFile, bool isNew)
			{
			}

			public object GetItemByMoniker(string moniker, bool recursive)
			{
				// Ordinal, case-insensitive comparison, so "SCRIPT1.sql" also matches
				// "Script1.sql"; the project itself stands for the found item.
				return string.Equals(moniker, item, StringComparison.OrdinalIgnoreCase) ? this : null;
			}
		}

		private static void RegisterTemplates(ShellHost host)
		{
			// The SQL group gets a display name and one complete Script item, whose Template is a
			// two-string multi-string value.
			using (RegistryKey sql = Registry.LocalMachine.CreateSubKey(host.Root + @"NewItems\SQL"))
			{
				sql.SetValue("DisplayName", "SQL Files");
				using (RegistryKey item = sql.CreateSubKey("Script"))
				{
					item.SetValue("DisplayName", "SQL Script");
					item.SetValue("Pattern", "Script.sql");
					// Stored as the string "5" and read back as ImageId 5.
					item.SetValue("Image", "5");
					item.SetValue("Template", new[] { "select 1", "from dual" });
				}
				// An item key with no values, which the collector leaves out of sql.Items.
				sql.CreateSubKey("Broken").Close();
			}
			// Only a Pattern is set, under the built-in MiscFiles group.
			using (RegistryKey misc = Registry.LocalMachine.CreateSubKey(host.Root + @"NewItems\MiscFiles\Readme"))
				misc.SetValue("Pattern", "Readme{0}.md");
		}

		[Fact]
		public void RegisteredGroupsJoinTheBuiltInOne()
		{
			using (ShellHost host = ShellHost.Start())
			{
				RegisterTemplates(host);

				NewItemInfoCollector.GatherInfo();

				// Group keys come back in lower case, with miscfiles ahead of sql.
				Assert.Equal(new[] { "miscfiles", "sql" }, NewItemInfoCollector.Groups.ConvertAll(g => g.Key).ToArray());
				GroupInfo misc = (GroupInfo)NewItemInfoCollector.GroupTable["miscfiles"];
				// The registered Readme pattern follows the two built-in patterns.
				Assert.Equal(new[] { "TextFile{0}.txt", "XmlFile{0}.xml", "Readme{0}.md" }, misc.Items.ConvertAll(i => i.Pattern).ToArray());
				GroupInfo sql = (GroupInfo)NewItemInfoCollector.GroupTable["sql"];
				Assert.Equal("SQL Files", sql.DisplayName);
				FileItemInfo script = Assert.Single(sql.Items);
				// The placeholder {0} is inserted before the extension, so "Script.sql" becomes
				// "Script{0}.sql".
				Assert.Equal("Script{0}.sql", script.Pattern);
				Assert.Equal("SQL Script", script.DisplayName);
				Assert.Equal(5, script.ImageId);
				// The multi-string lines are joined with Environment.NewLine.
				Assert.Equal("select 1" + Environment.NewLine + "from dual", script.CodeTemplate);
			}
		}

		[Fact]
		public void TheDialogProposesTheFirstNameNeitherOpenNorInTheProject()
		{
			using (ShellHost host = ShellHost.Start())
			{
				RegisterTemplates(host);
				DocumentService documents = new DocumentService();
				documents.AddDocument(new TestDocument("Script2.sql"));
				ServiceManager.AddService(typeof(IDocumentService).GUID, documents);
				ServiceManager.AddService(typeof(IWindowService).GUID, new TestWindowService());
				NewItemInfoCollector.GatherInfo();

				NewItemFormInitParams parameters = new NewItemFormInitParams();
				parameters.Groups = new[] { "SQL" };
				// "SCRIPT1.sql" counts as Script1 because TestProject compares names without case.
				parameters.Project = new TestProject("SCRIPT1.sql");
				string name = null;
				using (NewItemForm form = new NewItemForm(ref parameters))
					SettingsWizardTests.RunModal(delegate { form.ShowDialog(); }, delegate(System.Windows.Forms.Form f) { return f == form; },
						delegate { name = form.NewItemMoniker; });
				// Script1 is in the project and Script2 is open, so the first free number is 3;
				// the name is read while the modal dialog is shown.
				Assert.Equal("Script3.sql", name);
			}
		}
	}
}
