using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Devart.EntityDeveloper.Vs;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using Microsoft.Win32;
using VSLangProj;
using OLE = Microsoft.VisualStudio.OLE.Interop;

namespace VisualStudioExample
{
	/// <summary>
	/// What Visual Studio hands the package: its services (the site), its automation object (DTE),
	/// tool window frames and the Output window, and its registry root under HKLM.
	/// </summary>
	public sealed class VisualStudio : OLE.IServiceProvider, IDisposable
	{
		private readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();
		public readonly Dte Dte;
		public readonly UIShell UIShell = new UIShell();
		public readonly OutputWindow Output = new OutputWindow();

		public VisualStudio(string registryRoot)
		{
			Dte = new Dte(this, registryRoot);
			services[typeof(SVsActivityLog).GUID] = new ActivityLog();
			services[typeof(SVsTaskSchedulerService).GUID] = HostObject.Of<IVsTaskSchedulerService>(new TaskSchedulerService());
			services[typeof(SVsUIShell).GUID] = HostObject.Of<IVsUIShell>(UIShell);
			services[typeof(SVsOutputWindow).GUID] = HostObject.Of<IVsOutputWindow>(Output);
			services[typeof(DTE).GUID] = Dte.Object;
			// The Output window is Visual Studio's own tool window.
			UIShell.Frames[VSConstants.StandardToolWindows.Output] = new Frame("Output", null);
		}

		/// <summary>
		/// What the package's installation writes (Visual Studio's NuGet console among the installed
		/// products; the shell's registration under the package's key: its tool windows and the
		/// module making their controls), then the load: Visual Studio sites the package.
		/// </summary>
		public EntityDeveloperPackage LoadPackage()
		{
			string root = Dte.RegistryRoot;
			Registry.LocalMachine.CreateSubKey(root + @"\InstalledProducts\NuGetPackage").Close();
			string shellRoot = root + @"\Packages\" + typeof(EntityDeveloperPackage).GUID.ToString("B") + @"\";
			Registry.LocalMachine.CreateSubKey(shellRoot + "Services").Close();
			Guid module = typeof(ExplorerModule).GUID;
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(shellRoot + @"Modules\" + module.ToString("B")))
			{
				key.SetValue("Assembly", typeof(ExplorerModule).Assembly.Location);
				key.SetValue("Class", typeof(ExplorerModule).FullName);
			}
			foreach (Type pane in ToolWindowPanes)
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(shellRoot + @"ToolWindows\" + pane.GUID.ToString("B")))
				{
					key.SetValue("Module", module.ToString("B"));
					key.SetValue("Caption", (string) pane.GetField("ToolWindowCaption").GetValue(null));
				}

			EntityDeveloperPackage package = new EntityDeveloperPackage();
			ErrorHandler.ThrowOnFailure(((IVsPackage) package).SetSite(this));
			return package;
		}

		public static readonly Type[] ToolWindowPanes = { typeof(ModelExplorerToolWindow), typeof(DatabaseExplorerToolWindow), typeof(DiagramOverviewToolWindow) };

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			object service;
			ppvObject = services.TryGetValue(guidService, out service) ? Marshal.GetIUnknownForObject(service) : IntPtr.Zero;
			return ppvObject != IntPtr.Zero ? VSConstants.S_OK : VSConstants.E_NOINTERFACE;
		}

		public void Dispose()
		{
			foreach (Frame frame in UIShell.Frames.Values)
				frame.Hide();
			Registry.LocalMachine.DeleteSubKeyTree(Dte.RegistryRoot, false);
		}
	}

	/// <summary>
	/// The activity log the package framework writes to.
	/// </summary>
	public sealed class ActivityLog : IVsActivityLog
	{
		public readonly List<string> Entries = new List<string>();

		public int LogEntry(uint actType, string pszSource, string pszDescription)
		{
			Entries.Add(pszSource + ": " + pszDescription);
			return VSConstants.S_OK;
		}

		public int LogEntryGuid(uint actType, string pszSource, string pszDescription, Guid guid) { return LogEntry(actType, pszSource, pszDescription); }
		public int LogEntryHr(uint actType, string pszSource, string pszDescription, int hr) { return LogEntry(actType, pszSource, pszDescription); }
		public int LogEntryGuidHr(uint actType, string pszSource, string pszDescription, Guid guid, int hr) { return LogEntry(actType, pszSource, pszDescription); }
		public int LogEntryPath(uint actType, string pszSource, string pszDescription, string pszPath) { return LogEntry(actType, pszSource, pszDescription); }
		public int LogEntryGuidPath(uint actType, string pszSource, string pszDescription, Guid guid, string pszPath) { return LogEntry(actType, pszSource, pszDescription); }
		public int LogEntryHrPath(uint actType, string pszSource, string pszDescription, int hr, string pszPath) { return LogEntry(actType, pszSource, pszDescription); }
		public int LogEntryGuidHrPath(uint actType, string pszSource, string pszDescription, Guid guid, int hr, string pszPath) { return LogEntry(actType, pszSource, pszDescription); }
	}

	/// <summary>
	/// The task scheduler service: it holds the joinable task context of Visual Studio's main
	/// thread, the thread the example runs on.
	/// </summary>
	public sealed class TaskSchedulerService : IVsTaskSchedulerService2
	{
		// Visual Studio makes this context; packages take it through ThreadHelper.
#pragma warning disable VSSDK005
		private readonly JoinableTaskContext context = new JoinableTaskContext();
#pragma warning restore VSSDK005

		public object GetAsyncTaskContext()
		{
			return context;
		}

		public object GetTaskScheduler(uint context)
		{
			return System.Threading.Tasks.TaskScheduler.Default;
		}
	}

	/// <summary>
	/// Visual Studio's window manager (IVsUIShell): it makes a frame for a package's tool window
	/// pane and finds frames by tool window id.
	/// </summary>
	public sealed class UIShell
	{
		public readonly Dictionary<Guid, Frame> Frames = new Dictionary<Guid, Frame>();

		public int CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref Guid rclsidTool, ref Guid rguidPersistenceSlot, ref Guid rguidAutoActivate, OLE.IServiceProvider psp, string pszCaption, int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame)
		{
			Frame frame = new Frame(pszCaption, (IVsWindowPane) punkTool);
			Frames[rguidPersistenceSlot] = frame;
			ppWindowFrame = HostObject.Of<IVsWindowFrame>(frame, typeof(IVsWindowFrame2));
			return VSConstants.S_OK;
		}

		public int FindToolWindow(uint grfFTW, ref Guid rguidPersistenceSlot, out IVsWindowFrame ppWindowFrame)
		{
			Frame frame;
			ppWindowFrame = Frames.TryGetValue(rguidPersistenceSlot, out frame) ? HostObject.Of<IVsWindowFrame>(frame, typeof(IVsWindowFrame2)) : null;
			return frame != null ? VSConstants.S_OK : VSConstants.E_FAIL;
		}
	}

	/// <summary>
	/// A tool window frame: a form showing the control of its pane (a WinForms pane's Window).
	/// </summary>
	public sealed class Frame
	{
		private readonly Dictionary<int, object> properties = new Dictionary<int, object>();
		private readonly IVsWindowPane pane;
		private readonly List<IVsWindowFrameNotify> listeners = new List<IVsWindowFrameNotify>();
		private Form form;

		public Frame(string caption, IVsWindowPane pane)
		{
			this.pane = pane;
			properties[(int) __VSFPROPID.VSFPROPID_Caption] = caption;
			properties[(int) __VSFPROPID.VSFPROPID_ToolbarHost] = HostObject.Of<IVsToolWindowToolbarHost3>(this);
		}

		/// <summary>
		/// The command bar shown as the window's toolbar (the frame is its own toolbar host).
		/// </summary>
		public System.ComponentModel.Design.CommandID Toolbar;

		public int AddToolbar3(VSTWT_LOCATION dwLoc, ref Guid pguid, uint dwId, OLE.IDropTarget pDropTarget, OLE.IOleCommandTarget pCommandTarget)
		{
			Toolbar = new System.ComponentModel.Design.CommandID(pguid, (int) dwId);
			return VSConstants.S_OK;
		}

		public string Caption
		{
			get { return (string) properties[(int) __VSFPROPID.VSFPROPID_Caption]; }
		}

		/// <summary>
		/// The control the frame shows: the pane's window.
		/// </summary>
		public Control Control
		{
			get { return form != null && form.Controls.Count > 0 ? form.Controls[0] : null; }
		}

		public int Show()
		{
			if (form == null)
			{
				form = new Form();
				form.Text = Caption;
				Microsoft.VisualStudio.Shell.WindowPane windowPane = pane as Microsoft.VisualStudio.Shell.WindowPane;
				Control control = windowPane != null ? windowPane.Window as Control : null;
				if (control != null)
				{
					control.Dock = DockStyle.Fill;
					form.Controls.Add(control);
				}
			}
			form.Show();
			Application.DoEvents();
			listeners.ForEach(l => l.OnShow((int) __FRAMESHOW.FRAMESHOW_WinShown));
			return VSConstants.S_OK;
		}

		public int ShowNoActivate()
		{
			return Show();
		}

		public int Hide()
		{
			if (form != null)
				form.Hide();
			listeners.ForEach(l => l.OnShow((int) __FRAMESHOW.FRAMESHOW_WinHidden));
			return VSConstants.S_OK;
		}

		/// <summary>
		/// IVsWindowFrame2.Advise: the listener hears the frame shown and hidden.
		/// </summary>
		public int Advise(IVsWindowFrameNotify pNotify, out uint pdwCookie)
		{
			listeners.Add(pNotify);
			pdwCookie = (uint) listeners.Count;
			return VSConstants.S_OK;
		}

		public int IsVisible()
		{
			return form != null && form.Visible ? VSConstants.S_OK : VSConstants.S_FALSE;
		}

		public int SetProperty(int propid, object var)
		{
			properties[propid] = var;
			return VSConstants.S_OK;
		}

		public int GetProperty(int propid, out object pvar)
		{
			return properties.TryGetValue(propid, out pvar) ? VSConstants.S_OK : VSConstants.E_FAIL;
		}

		public int SetGuidProperty(int propid, ref Guid rguid)
		{
			properties[propid] = rguid;
			return VSConstants.S_OK;
		}

		public int GetGuidProperty(int propid, out Guid pguid)
		{
			object value;
			pguid = properties.TryGetValue(propid, out value) ? (Guid) value : Guid.Empty;
			return value != null ? VSConstants.S_OK : VSConstants.E_FAIL;
		}
	}

	/// <summary>
	/// Visual Studio's Output window: its panes keep the text written to them.
	/// </summary>
	public sealed class OutputWindow
	{
		public readonly Dictionary<Guid, OutputPane> Panes = new Dictionary<Guid, OutputPane>();

		public int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution)
		{
			Panes[rguidPane] = new OutputPane(pszPaneName);
			return VSConstants.S_OK;
		}

		public int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane)
		{
			OutputPane pane;
			ppPane = Panes.TryGetValue(rguidPane, out pane) ? HostObject.Of<IVsOutputWindowPane>(pane) : null;
			return pane != null ? VSConstants.S_OK : VSConstants.E_FAIL;
		}
	}

	public sealed class OutputPane
	{
		public readonly string Name;
		public readonly StringBuilder Text = new StringBuilder();

		public OutputPane(string name)
		{
			Name = name;
		}

		public int OutputString(string pszOutputString)
		{
			Text.Append(pszOutputString);
			return VSConstants.S_OK;
		}

		public int Clear()
		{
			Text.Length = 0;
			return VSConstants.S_OK;
		}

		public int Activate()
		{
			return VSConstants.S_OK;
		}
	}

	/// <summary>
	/// The automation object: its registry root and version, the active project, and the services
	/// (it is a service provider, as Visual Studio's DTE is).
	/// </summary>
	public sealed class Dte : OLE.IServiceProvider
	{
		private readonly OLE.IServiceProvider services;
		public readonly DTE Object;
		public readonly string RegistryRoot;
		public readonly string Version = "17.0";
		public Project ActiveProject;

		public Dte(OLE.IServiceProvider services, string registryRoot)
		{
			this.services = services;
			RegistryRoot = registryRoot;
			Object = HostObject.Of<DTE>(this);
		}

		public string get_RegistryRoot() { return RegistryRoot; }
		public string get_Version() { return Version; }

		public object get_ActiveSolutionProjects()
		{
			return ActiveProject != null ? new object[] { ActiveProject } : new object[0];
		}

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			return services.QueryService(ref guidService, ref riid, out ppvObject);
		}
	}

	/// <summary>
	/// A C# project: its name, folder, properties (as Visual Studio names them) and references.
	/// </summary>
	public sealed class ProjectObject
	{
		public readonly Project Object;
		public readonly string Name;
		public readonly string Folder;
		public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
		public readonly ReferencesObject References = new ReferencesObject();

		public ProjectObject(string name, string folder)
		{
			Name = name;
			Folder = folder;
			Object = HostObject.Of<Project>(this);
		}

		public string get_Name() { return Name; }
		public string get_FullName() { return System.IO.Path.Combine(Folder, Name + ".csproj"); }
		public EnvDTE.Properties get_Properties() { return HostObject.Of<EnvDTE.Properties>(this); }
		public object get_Object() { return HostObject.Of<VSProject>(this); }
		public CodeModel get_CodeModel() { return HostObject.Of<CodeModel>(this); }

		/// <summary>
		/// Properties.Item; a property the project lacks throws, as in Visual Studio.
		/// </summary>
		public EnvDTE.Property Item(object index)
		{
			return HostObject.Of<EnvDTE.Property>(new PropertyObject(Properties[(string) index]));
		}

		public VSLangProj.References get_References() { return HostObject.Of<VSLangProj.References>(References); }
		public string get_Language() { return CodeModelLanguageConstants.vsCMLanguageCSharp; }

		/// <summary>
		/// A file item of the project.
		/// </summary>
		public ProjectItem AddItem(string fileName)
		{
			return HostObject.Of<ProjectItem>(new ProjectItemObject(this, System.IO.Path.Combine(Folder, fileName)));
		}
	}

	public sealed class PropertyObject
	{
		private readonly object value;

		public PropertyObject(object value)
		{
			this.value = value;
		}

		public object get_Value() { return value; }
	}

	public sealed class ProjectItemObject
	{
		private readonly ProjectObject project;
		private readonly string fileName;

		public ProjectItemObject(ProjectObject project, string fileName)
		{
			this.project = project;
			this.fileName = fileName;
		}

		public string get_FileNames(short index) { return fileName; }
		public Project get_ContainingProject() { return project.Object; }
	}

	/// <summary>
	/// The project's assembly references (by name; a path stands for the assembly it names).
	/// </summary>
	public sealed class ReferencesObject
	{
		public readonly List<string> Names = new List<string>();

		public Reference Find(string bstrIdentity)
		{
			foreach (string name in Names)
				if (ReferenceObject.Identity(name) == bstrIdentity)
					return HostObject.Of<Reference>(new ReferenceObject(name));
			return null;
		}

		public Reference Add(string bstrPath)
		{
			Names.Add(bstrPath);
			return HostObject.Of<Reference>(new ReferenceObject(bstrPath));
		}

		public IEnumerator GetEnumerator()
		{
			foreach (string name in Names)
				yield return HostObject.Of<Reference>(new ReferenceObject(name));
		}
	}

	public sealed class ReferenceObject
	{
		private readonly string name;

		public ReferenceObject(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// The assembly's name: a path's file name without ".dll".
		/// </summary>
		public static string Identity(string nameOrPath)
		{
			return nameOrPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? System.IO.Path.GetFileNameWithoutExtension(nameOrPath) : nameOrPath;
		}

		public string get_Name() { return Identity(name); }
		public prjReferenceType get_Type() { return prjReferenceType.prjReferenceTypeAssembly; }
		public int get_MajorVersion() { return 0; }
		public int get_MinorVersion() { return 0; }
		public int get_BuildNumber() { return 0; }
		public int get_RevisionNumber() { return 0; }
	}
}
