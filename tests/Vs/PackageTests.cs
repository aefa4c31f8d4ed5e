/*
 * Tests the Entity Developer Visual Studio package inside the example VisualStudio host: a tool
 * window pane, the Entity Framework add-item wizard, and two single-file generators run on model
 * files. PackageFixture loads the package once for the class and creates a project in a temporary
 * folder. Every test shares that fixture, so items and references a test adds stay in the project.
 * Generate and RunEfWizard drive the generator and the wizard through their Visual Studio
 * interfaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Devart.EntityDeveloper.Vs;
using Devart.Shell;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using VisualStudioExample;
using Xunit;

namespace Program.Tests.Vs
{
	/// <summary>
	/// One Visual Studio (the example's) loads the package for all of these: the package framework
	/// keeps the first site it is given for the process.
	/// </summary>
	public sealed class PackageFixture : IDisposable
	{
		/// <summary>
		/// The folder and the registry root both carry a fresh GUID, so each fixture works in its
		/// own places.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "ProgramTestsVs_" + Guid.NewGuid().ToString("N"));
		public readonly VisualStudio Host = new VisualStudio(@"Software\ProgramTestsVs_" + Guid.NewGuid().ToString("N"));
		public readonly EntityDeveloperPackage Package;
		public readonly ProjectObject Project;

		public PackageFixture()
		{
			Directory.CreateDirectory(Folder);
			Package = Host.LoadPackage();
			Project = new ProjectObject("App", Folder);
			// With this starting value the wizard writes EntityFrameworkVersion Version41 and
			// TargetFramework Net40.
			Project.Properties["TargetFramework"] = 262152;
			Host.Dte.ActiveProject = Project.Object;
		}

		public void Dispose()
		{
			Host.Dispose();
			// All ServiceManager services are removed so that later shell tests do not see them.
			ServiceManager.RemoveAllServices();
			Directory.Delete(Folder, true);
		}
	}

	[Collection("Shell")]
	public class PackageTests : IClassFixture<PackageFixture>
	{
		private readonly PackageFixture fixture;

		public PackageTests(PackageFixture fixture)
		{
			this.fixture = fixture;
		}

		private sealed class ItemSite : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
		{
			private readonly ProjectItem item;

			public ItemSite(ProjectItem item)
			{
				this.item = item;
			}

			public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
			{
				// Answers only a request for the ProjectItem service, with the item's IUnknown;
				// any other service gets IntPtr.Zero and a failing HRESULT.
				ppvObject = guidService == typeof(ProjectItem).GUID ? Marshal.GetIUnknownForObject(item) : IntPtr.Zero;
				return ppvObject != IntPtr.Zero ? 0 : unchecked((int)0x80004002);
			}
		}

		/// <summary>
		/// Runs the custom tool on a model file as Visual Studio does; returns the code and the
		/// references it added.
		/// </summary>
		private string Generate(string tool, string fileName, string contents, out List<string> added)
		{
			ProjectItem item = fixture.Project.AddItem(fileName);
			File.WriteAllText(item.get_FileNames(1), contents);
			// The generator type is found by name in the package assembly; GetType with true
			// throws if no such type exists.
			IVsSingleFileGenerator generator = (IVsSingleFileGenerator)Activator.CreateInstance(typeof(EntityDeveloperPackage).Assembly.GetType("Devart.EntityDeveloper.Vs." + tool, true));
			((IObjectWithSite)generator).SetSite(new ItemSite(item));
			// References already present are counted first, so added holds only those the
			// generator appended.
			int before = fixture.Project.References.Names.Count;
			IntPtr[] output = new IntPtr[1];
			uint size;
			Assert.Equal(0, generator.Generate(item.get_FileNames(1), contents, "App", output, out size, null));
			byte[] bytes = new byte[size];
			// The output buffer is COM task memory; it is copied out and then freed here.
			Marshal.Copy(output[0], bytes, 0, bytes.Length);
			Marshal.FreeCoTaskMem(output[0]);
			added = fixture.Project.References.Names.GetRange(before, fixture.Project.References.Names.Count - before);
			return Encoding.UTF8.GetString(bytes);
		}

		[Fact]
		public void AToolWindowPaneShowsTheControlTheWindowServiceHoldsForIt()
		{
			Guid id = typeof(DatabaseExplorerToolWindow).GUID;

			// The frame CreateToolWindow makes is then found in the host's UI shell under the same
			// GUID.
			Assert.Equal(0, ((IVsToolWindowFactory)fixture.Package).CreateToolWindow(ref id, 0));

			Frame frame = fixture.Host.UIShell.Frames[id];
			frame.Show();
			Assert.Equal(DatabaseExplorerToolWindow.ToolWindowCaption, frame.Caption);
			Assert.NotNull(frame.Control);
			Assert.Same(ServiceManager.Windows.FindToolWindow(id).HostedControl, frame.Control);
			Assert.Equal(1361, frame.Toolbar.ID);
		}

		/// <summary>
		/// Runs the Entity Framework add-item wizard as Visual Studio does; returns the model file.
		/// </summary>
		private string RunEfWizard(string fileName)
		{
			IWizard wizard = (IWizard)Activator.CreateInstance(typeof(EntityDeveloperPackage).Assembly.GetType("Devart.EntityDeveloper.Vs.EfAddItemWizard", true));
			Dictionary<string, string> replacements = new Dictionary<string, string>();
			replacements["$rootname$"] = fileName;

			// The wizard gets the DTE object and a $rootname$ replacement before the item exists.
			// The item's file is created empty and read back as the model only after
			// ProjectItemFinishedGenerating and RunFinished.
			wizard.RunStarted(fixture.Host.Dte.Object, replacements, WizardRunKind.AsNewItem, new object[0]);
			ProjectItem item = fixture.Project.AddItem(fileName);
			File.WriteAllText(item.get_FileNames(1), string.Empty);
			wizard.ProjectItemFinishedGenerating(item);
			wizard.RunFinished();
			return File.ReadAllText(item.get_FileNames(1));
		}

		[Fact]
		public void TheEntityFrameworkWizardWritesTheModelAndInstallsItsPackage()
		{
			string model = RunEfWizard("Model.edml");
			Assert.Contains("EntityFrameworkVersion=\"Version41\"", model);
			Assert.Contains("TargetFramework=\"Net40\"", model);
			VisualStudioExample.OutputPane pane = fixture.Host.Output.Panes[NuGetConsole.OutputConsole.PackageManagerPane];
			// The package install is checked through the text written to the host's Package
			// Manager output pane.
			Assert.Contains("Installed package 'EntityFramework' 5.0.0 into project 'App'.", pane.Text.ToString());

			// A .NET 4.0 project (0x40000) gets Entity Framework 4, not 4.1, and targets .NET 4.0.
			fixture.Project.Properties["TargetFramework"] = 262144;
			// The finally block restores the starting value, so later tests sharing the fixture
			// see the original framework.
			try
			{
				model = RunEfWizard("Model40.edml");
			}
			finally
			{
				fixture.Project.Properties["TargetFramework"] = 262152;
			}
			Assert.Contains("EntityFrameworkVersion=\"Version4\"", model);
			Assert.Contains("TargetFramework=\"Net40\"", model);
		}

		[Fact]
		public void TheLinqToolGeneratesTheContextAndAddsTheProviderReferences()
		{
			List<string> added;
			string code = Generate("LinqToSqlGenerator", "Orders.lqml", "<Model><Connection ProviderName=\"Devart.Data.Oracle\" ConnectionString=\"Server=ora\" /><Settings TargetFramework=\"Net40\" /></Model>", out added);

			Assert.Contains("public partial class Orders", code);
			Assert.Contains("DefaultConnectionString = \"Server=ora\"", code);
			// The names come in the order they were added to the project, after the references
			// present before the run.
			Assert.Equal(new[] { "Devart.Data", "Devart.Data.Linq", "Devart.Data.Oracle", "Devart.Data.Oracle.Linq", "System.Configuration" }, added.ToArray());
		}

		[Fact]
		public void TheEntityFrameworkToolWritesTheEntityConnectionString()
		{
			List<string> added;
			string code = Generate("EntityFrameworkGenerator", "Sales.edml", "<Model><Connection ProviderName=\"Devart.Data.Oracle\" ConnectionString=\"Server=ora\" /></Model>", out added);

			Assert.Contains("\"metadata=res://*/Sales.csdl|res://*/Sales.ssdl|res://*/Sales.msl;provider=Devart.", code);
			// The provider connection string sits inside a C# string literal, so its quotes appear
			// escaped in the code.
			Assert.Contains("provider connection string=\\\"Server=ora\\\"", code);
		}
	}
}
