/*
 * Drives the package through the calls Visual Studio makes and prints what comes back to the
 * console. Main makes a temporary folder and a VisualStudio host, then loads the package, which
 * sites it. It then runs the numbered sections in order: the debugger bridge over a ScriptEngine,
 * the tool windows, the add-item wizards and the custom tools. The wizards and custom tools work
 * on a ProjectObject that Main first sets as the DTE's active project. The folder is deleted in a
 * finally block, and disposing the host hides its frames and removes its registry root, even when
 * a section throws. Result turns each HRESULT into readable text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using Devart.EntityDeveloper.Vs;
using Devart.Shell;
using Devart.Shell.Vs;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.Win32;

namespace VisualStudioExample
{
	/// <summary>
	/// Does with the package parts what Visual Studio does with them and prints what comes back:
	/// it loads the package, drives the debugger bridge, creates the package's tool windows, runs
	/// the add-item wizards and the custom tools on a project.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Wizard and generator types are looked up by name in this assembly.
		/// </summary>
		private static readonly Assembly PackageAssembly = typeof(EntityDeveloperPackage).Assembly;

		/// <summary>
		/// WinForms forms shown by the frames need a single-threaded apartment.
		/// </summary>
		[STAThread]
		private static int Main()
		{
			// A GUID-named folder per run keeps runs from sharing files.
			string folder = Path.Combine(Path.GetTempPath(), "VisualStudioExample-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			using (VisualStudio vs = new VisualStudio(@"Software\VisualStudioExample"))
			{
				try
				{
					// Loading comes first: ToolWindows casts this package, and the later sections
					// use the ServiceManager services that LoadPackage reports.
					EntityDeveloperPackage package = LoadPackage(vs);
					Debugging(folder);
					ToolWindows(vs, package);
					ProjectObject project = new ProjectObject("App", folder);
					// The wizards and generators read these through Properties.Item, which throws
					// for a name the project lacks, so they must be set before either runs.
					project.Properties["TargetFramework"] = 262152;
					project.Properties["TargetFrameworkMoniker"] = ".NETFramework,Version=v4.8";
					project.Properties["DefaultNamespace"] = "App";
					project.Properties["AssemblyName"] = "App";
					// get_ActiveSolutionProjects returns an empty array until this is set.
					vs.Dte.ActiveProject = project.Object;
					Wizards(vs, project);
					CustomTools(vs, project);
				}
				finally
				{
					// The recursive delete removes the script, the model files and anything
					// written beside them.
					Directory.Delete(folder, true);
				}
			}
			return 0;
		}

		private static EntityDeveloperPackage LoadPackage(VisualStudio vs)
		{
			// LoadPackage throws on a failing SetSite HRESULT, so the printed S_OK holds whenever
			// it returns.
			EntityDeveloperPackage package = vs.LoadPackage();
			Console.WriteLine("Package loaded: SetSite S_OK");
			Console.WriteLine("  shell services: documents " + ServiceManager.Documents.GetType().Name + ", windows " + ServiceManager.Windows.GetType().Name + ", output " + ServiceManager.Output.GetType().Name);
			return package;
		}

		#region 1. Debugger bridge

		/// <summary>
		/// Prints one line per debug event; breakpoint error events add their message and bound
		/// events add their count of bound breakpoints.
		/// </summary>
		private sealed class Callback : IDebugEventCallback2
		{
			public int Event(IDebugEngine2 pEngine, IDebugProcess2 pProcess, IDebugProgram2 pProgram, IDebugThread2 pThread, IDebugEvent2 pEvent, ref Guid riidEvent, uint dwAttrib)
			{
				string name = EventName(riidEvent);
				IDebugBreakpointErrorEvent2 error = pEvent as IDebugBreakpointErrorEvent2;
				IDebugBreakpointBoundEvent2 bound = pEvent as IDebugBreakpointBoundEvent2;
				// Both the IID and the cast are checked, so the calls below only run on an object
				// that implements the interface the IID names.
				if (riidEvent == typeof(IDebugBreakpointErrorEvent2).GUID && error != null)
				{
					IDebugErrorBreakpoint2 breakpoint;
					IDebugErrorBreakpointResolution2 resolution;
					// The callee fills the struct at index 0 of this one-element array.
					BP_ERROR_RESOLUTION_INFO[] info = new BP_ERROR_RESOLUTION_INFO[1];
					error.GetErrorBreakpoint(out breakpoint);
					breakpoint.GetBreakpointResolution(out resolution);
					resolution.GetResolutionInfo(enum_BPERESI_FIELDS.BPERESI_MESSAGE, info);
					name += ": " + info[0].bstrMessage;
				}
				else if (riidEvent == typeof(IDebugBreakpointBoundEvent2).GUID && bound != null)
				{
					IEnumDebugBoundBreakpoints2 breakpoints;
					uint count;
					bound.EnumBoundBreakpoints(out breakpoints);
					breakpoints.GetCount(out count);
					name += ": " + count + " bound breakpoint(s)";
				}
				Console.WriteLine("  event " + name + (pThread != null ? " (thread)" : string.Empty));
				return VSConstants.S_OK;
			}

			/// <summary>
			/// Trims the name of the matching exported interface; for example,
			/// IDebugBreakpointBoundEvent2 becomes BreakpointBound. An IID with no match prints as
			/// the GUID.
			/// </summary>
			private static string EventName(Guid iid)
			{
				foreach (Type type in typeof(IDebugEvent2).Assembly.GetExportedTypes())
					if (type.IsInterface && type.GUID == iid)
						return type.Name.Substring("IDebug".Length).Replace("Event2", string.Empty);
				return iid.ToString();
			}
		}

		/// <summary>
		/// A breakpoint request at a line of a file, as the editor makes it.
		/// </summary>
		private sealed class Request : IDebugBreakpointRequest2, IDebugDocumentPosition2
		{
			private readonly string fileName;
			private readonly uint line;

			public Request(string fileName, uint line)
			{
				this.fileName = fileName;
				this.line = line;
			}

			public int GetLocationType(enum_BP_LOCATION_TYPE[] pBPLocationType)
			{
				pBPLocationType[0] = enum_BP_LOCATION_TYPE.BPLT_CODE_FILE_LINE;
				return VSConstants.S_OK;
			}

			public int GetRequestInfo(enum_BPREQI_FIELDS dwFields, BP_REQUEST_INFO[] pBPRequestInfo)
			{
				// Only the location is filled, whatever dwFields asks for; unionmember2 carries
				// this object as the document position, which answers GetFileName and GetRange.
				pBPRequestInfo[0].dwFields = enum_BPREQI_FIELDS.BPREQI_BPLOCATION;
				pBPRequestInfo[0].bpLocation.bpLocationType = (uint) enum_BP_LOCATION_TYPE.BPLT_CODE_FILE_LINE;
				pBPRequestInfo[0].bpLocation.unionmember2 = Marshal.GetIUnknownForObject(this);
				return VSConstants.S_OK;
			}

			public int GetFileName(out string pbstrFileName)
			{
				pbstrFileName = fileName;
				return VSConstants.S_OK;
			}

			public int GetRange(TEXT_POSITION[] pBegPosition, TEXT_POSITION[] pEndPosition)
			{
				// Begin and end share the line; the columns stay zero.
				pBegPosition[0].dwLine = pEndPosition[0].dwLine = line;
				return VSConstants.S_OK;
			}

			public int GetDocument(out IDebugDocument2 ppDoc)
			{
				ppDoc = null;
				return VSConstants.E_NOTIMPL;
			}

			public int IsPositionInDocument(IDebugDocument2 pDoc)
			{
				return VSConstants.E_NOTIMPL;
			}
		}

		/// <summary>
		/// Writes a seven-line script to the folder and registers it as an open document. It wraps
		/// a ScriptEngine over it in VsDebugEngine, then attaches, binds two breakpoints, toggles
		/// one, breaks and lists frames, and deletes the breakpoint.
		/// </summary>
		private static void Debugging(string folder)
		{
			Console.WriteLine();
			Console.WriteLine("1. Debugger bridge");
			// The lines ending in ':' head procedures, and the others are statements; "call Load"
			// inside Main makes Main the caller of Load.
			string[] lines = { "Main:", "open cursor", "call Load", "close cursor", "Load:", "fetch", "print row" };
			string script = Path.Combine(folder, "script.sql");
			File.WriteAllLines(script, lines);
			((DocumentService) ServiceManager.Documents).AddDocument(new ScriptDocument(script, Guid.NewGuid()));
			// The engine's frames point into the document just added.
			ScriptEngine engine = new ScriptEngine(ServiceManager.Documents.FindDocument(script), lines);
			VsDebugEngine vsEngine = new VsDebugEngine(engine, "script.sql");
			IDebugEngine2 debugEngine = vsEngine;
			IDebugProgram2 program = vsEngine.DebugProgram;

			Console.WriteLine("Attach:");
			debugEngine.Attach(new IDebugProgram2[] { program }, null, 1, new Callback(), enum_ATTACH_REASON.ATTACH_REASON_LAUNCH);

			IDebugPendingBreakpoint2 pending, refused;
			// Index 5 ("fetch") is a statement, so IsStatement makes the engine breakpoint's
			// status Bound.
			Console.WriteLine("Breakpoint at line 6 (\"" + lines[5] + "\"): create " + Result(debugEngine.CreatePendingBreakpoint(new Request(script, 5), out pending)) + ", enable " + Result(pending.Enable(1)) + ", bind:");
			pending.Bind();
			// Index 4 ("Load:") is a header, so IsStatement is false and that engine breakpoint's
			// status becomes Error.
			Console.WriteLine("Breakpoint at line 5 (\"" + lines[4] + "\"): create " + Result(debugEngine.CreatePendingBreakpoint(new Request(script, 4), out refused)) + ", bind:");
			refused.Bind();
			// This is the engine's first created breakpoint; its Enabled and Deleted flags are
			// printed beside the pending breakpoint's results.
			ScriptEngine.Breakpoint first = engine.Breakpoints[0];
			Console.WriteLine("Disable: " + Result(pending.Enable(0)) + ", " + State(pending) + ", engine breakpoint enabled " + first.Enabled);
			Console.WriteLine("Enable: " + Result(pending.Enable(1)) + ", " + State(pending) + ", engine breakpoint enabled " + first.Enabled);

			Console.WriteLine("Break at the breakpoint:");
			engine.StopAt(first.Line);
			program.CauseBreak();
			// The bridge's program object also serves as its thread.
			IDebugThread2 thread = (IDebugThread2) program;
			IEnumDebugFrameInfo2 frames;
			uint count;
			// 10 is the radix for numeric values.
			Console.WriteLine("  EnumFrameInfo " + Result(thread.EnumFrameInfo(enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_FRAME, 10, out frames)));
			frames.GetCount(out count);
			// The array is sized from GetCount, so one Next call fetches every frame.
			FRAMEINFO[] infos = new FRAMEINFO[count];
			uint fetched = 0;
			frames.Next(count, infos, ref fetched);
			foreach (FRAMEINFO info in infos)
			{
				string name, file;
				IDebugDocumentContext2 context;
				TEXT_POSITION[] begin = new TEXT_POSITION[1], end = new TEXT_POSITION[1];
				info.m_pFrame.GetName(out name);
				info.m_pFrame.GetDocumentContext(out context);
				context.GetName(enum_GETNAME_TYPE.GN_FILENAME, out file);
				context.GetSourceRange(begin, end);
				// dwLine is zero-based, so adding 1 prints the line as numbered above; the
				// engine's context spans column 0 to the line's length.
				Console.WriteLine("  frame " + info.m_bstrFuncName + " (" + name + ") at " + Path.GetFileName(file) + " line " + (begin[0].dwLine + 1) + ", columns " + begin[0].dwColumn + "-" + end[0].dwColumn);
			}

			// The bind after Delete prints what the bridge returns for a deleted breakpoint.
			Console.WriteLine("Delete: " + Result(pending.Delete()) + ", engine breakpoint deleted " + first.Deleted + ", bind again " + Result(pending.Bind()));
		}

		private static string State(IDebugPendingBreakpoint2 pending)
		{
			// GetState fills index 0 of this array.
			PENDING_BP_STATE_INFO[] state = new PENDING_BP_STATE_INFO[1];
			pending.GetState(state);
			return state[0].state.ToString();
		}

		#endregion

		#region 2. Tool windows

		/// <summary>
		/// Visual Studio asks the package's tool window factory for each window it shows, then shows
		/// the frame.
		/// </summary>
		private static void ToolWindows(VisualStudio vs, EntityDeveloperPackage package)
		{
			Console.WriteLine();
			Console.WriteLine("2. Tool windows");
			// The factory is asked by each pane type's GUID.
			foreach (Type pane in VisualStudio.ToolWindowPanes)
			{
				Guid id = pane.GUID;
				int result = ((IVsToolWindowFactory) package).CreateToolWindow(ref id, 0);
				// Frames is keyed by the persistence slot passed to UIShell.CreateToolWindow;
				// indexing throws when no frame was made under this id.
				Frame frame = vs.UIShell.Frames[id];
				frame.Show();
				// This is null when the frame's control is not an ExplorerControl; Items[0] is the
				// caption the Window setter added.
				ExplorerControl control = frame.Control as ExplorerControl;
				Console.WriteLine("{0}: CreateToolWindow {1}, shown {2}, toolbar {3}, hosting {4} '{5}' (the window service's control for {6}: {7})",
					frame.Caption, Result(result), frame.IsVisible() == VSConstants.S_OK, frame.Toolbar != null ? frame.Toolbar.ID.ToString() : "none",
					control != null ? control.GetType().Name : "nothing", control != null ? control.Items[0] : null, pane.Name,
					control != null && control == ServiceManager.Windows.FindToolWindow(id).HostedControl);
			}
		}

		#endregion

		#region 3. Add-item wizards

		/// <summary>
		/// Visual Studio runs the item template's wizard (named in the template, created by type
		/// name): it starts it with its automation object and the replacements, writes the template's
		/// file, tells the wizard about the new item and finishes it.
		/// </summary>
		private static void Wizards(VisualStudio vs, ProjectObject project)
		{
			Console.WriteLine();
			Console.WriteLine("3. Add-item wizards");
			// Each pair is a wizard type name and the file it writes.
			foreach (string[] template in new string[][] { new string[] { "EfAddItemWizard", "Model.edml" }, new string[] { "HibernateAddItemWizard", "Model.hbml" } })
			{
				// With throwOnError true, a missing type throws instead of yielding null.
				IWizard wizard = (IWizard) Activator.CreateInstance(PackageAssembly.GetType("Devart.EntityDeveloper.Vs." + template[0], true));
				Dictionary<string, string> replacements = new Dictionary<string, string>();
				replacements["$rootname$"] = template[1];
				wizard.RunStarted(vs.Dte.Object, replacements, WizardRunKind.AsNewItem, new object[0]);
				ProjectItem item = project.AddItem(template[1]);
				// The empty file exists before ProjectItemFinishedGenerating, and whatever the
				// wizard writes into it is printed below.
				File.WriteAllText(item.get_FileNames(1), string.Empty);
				wizard.ProjectItemFinishedGenerating(item);
				wizard.RunFinished();
				Console.WriteLine(template[0] + ": " + template[1] + " written:");
				Console.WriteLine("  " + File.ReadAllText(item.get_FileNames(1)).Replace(Environment.NewLine, Environment.NewLine + "  "));
				// Pane text accumulates unless something calls Clear, so the second wizard's pass
				// may reprint the first's lines.
				foreach (OutputPane pane in vs.Output.Panes.Values)
					Console.WriteLine("  Output window, " + pane.Name + " pane:" + Environment.NewLine + "    " + pane.Text.ToString().Trim().Replace(Environment.NewLine, Environment.NewLine + "    "));
			}
		}

		#endregion

		#region 4, 5. Custom tools

		/// <summary>
		/// Visual Studio runs a model item's custom tool: it sites it with a provider of the item and
		/// calls Generate with the file; the generated file gets the returned code.
		/// </summary>
		private static void CustomTools(VisualStudio vs, ProjectObject project)
		{
			// Each entry holds a section title, a generator type name, a model file name and the
			// model XML.
			string[][] models =
			{
				new string[] { "4. LINQ custom tool", "LinqToSqlGenerator", "Orders.lqml", "<Model><Connection ProviderName=\"Devart.Data.Oracle\" ConnectionString=\"User Id=scott;Server=ora\" /><Settings TargetFramework=\"Net40\" /></Model>" },
				new string[] { "5. Entity Framework custom tool", "EntityFrameworkGenerator", "Sales.edml", "<Model><Connection ProviderName=\"Devart.Data.Oracle\" ConnectionString=\"User Id=scott;Password=&quot;a b&quot;;Server=ora\" /><Settings TargetFramework=\"Net40\" EntityFrameworkVersion=\"Version6\" /></Model>" },
			};
			foreach (string[] model in models)
			{
				Console.WriteLine();
				Console.WriteLine(model[0]);
				ProjectItem item = project.AddItem(model[2]);
				string fileName = item.get_FileNames(1);
				File.WriteAllText(fileName, model[3]);
				IVsSingleFileGenerator generator = (IVsSingleFileGenerator) Activator.CreateInstance(PackageAssembly.GetType("Devart.EntityDeveloper.Vs." + model[1], true));
				((IObjectWithSite) generator).SetSite(new ItemSite(item));
				// The count taken before Generate marks where the references it adds begin.
				int before = project.References.Names.Count;
				// Generate returns a CoTaskMem buffer of size bytes here; it is copied, then
				// freed.
				IntPtr[] output = new IntPtr[1];
				uint size;
				string extension;
				generator.DefaultExtension(out extension);
				int result = generator.Generate(fileName, File.ReadAllText(fileName), (string) project.Properties["DefaultNamespace"], output, out size, null);
				byte[] bytes = new byte[size];
				Marshal.Copy(output[0], bytes, 0, bytes.Length);
				Marshal.FreeCoTaskMem(output[0]);
				Console.WriteLine(model[1] + ".Generate(" + model[2] + ") " + Result(result) + ", " + Path.GetFileNameWithoutExtension(model[2]) + extension + ":");
				// The code is decoded as UTF-8 with the byte order mark stripped, and blank and
				// comment lines are skipped.
				foreach (string line in Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF').Split('\n'))
					if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("//"))
						Console.WriteLine("  " + line.TrimEnd());
				List<string> added = project.References.Names.GetRange(before, project.References.Names.Count - before);
				Console.WriteLine("References added: " + (added.Count > 0 ? string.Join(", ", added.ToArray()) : "none"));
			}
		}

		/// <summary>
		/// The site Visual Studio gives a custom tool: it provides the model's project item.
		/// </summary>
		private sealed class ItemSite : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
		{
			private readonly ProjectItem item;

			public ItemSite(ProjectItem item)
			{
				this.item = item;
			}

			public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
			{
				// Only the ProjectItem service is served; any other GUID gets a zero pointer and
				// E_NOINTERFACE.
				ppvObject = guidService == typeof(ProjectItem).GUID ? Marshal.GetIUnknownForObject(item) : IntPtr.Zero;
				return ppvObject != IntPtr.Zero ? VSConstants.S_OK : VSConstants.E_NOINTERFACE;
			}
		}

		#endregion

		private static string Result(int hr)
		{
			// Any other code prints as eight hex digits; E_NOTIMPL, for example, prints as
			// 0x80004001.
			return hr == VSConstants.S_OK ? "S_OK" : hr == VSConstants.S_FALSE ? "S_FALSE" : "0x" + hr.ToString("X8");
		}
	}
}
