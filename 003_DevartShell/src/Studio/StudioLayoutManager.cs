/*
 * Saves and restores the main window's layout: the toolbar setup and two docking setups, one for
 * the default layout and one for the debug layout. The layout is written as XML to Layout.xml in
 * the shell's config folder, and can also be loaded from a resource in an assembly. The docking
 * state of each layout is held as XML in one of two static memory streams. Switching layouts saves
 * the live docking state into the stream of the layout being left, then loads the stream of the
 * other layout. SaveLayout writes a Config root holding the toolbars first and then both docking
 * blocks. LoadLayout reads them back in the same order and applies the default block. While any
 * load runs, loadingCount stays above zero, and IsLoading reports this.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Helpers;
using DevExpress.XtraBars.Helpers.Docking;
using DevExpress.Utils;
using Crownwood.DotNetMagic.Docking;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Controls;
using Devart.Shell.Utils;
using Devart.Shell.Wizard;
using Devart.Shell.CommonRes;
using Devart.Shell.Controls;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// Holds only static state, so all callers share one pair of layout streams and one current
	/// layout for the whole process.
	/// </summary>
	public class StudioLayoutManager
	{
		#region Private fields

		/// <summary>
		/// Written as the FormatVersion attribute of the Config root. LoadLayoutFromStream rejects
		/// a file whose version compares either lower or higher than this value.
		/// </summary>
		private static string formatVersion;
		/// <summary>
		/// Holds one DefaultDockingConfig element as UTF-8 XML. It stays null until a save or a
		/// load fills it; GetDefaultStream does not create it.
		/// </summary>
		private static Stream defaultLayout;
		/// <summary>
		/// Holds one DebugDockingConfig element as UTF-8 XML. GetDebugStream creates it on first
		/// use.
		/// </summary>
		private static Stream debugLayout;
		/// <summary>
		/// Starts at the enum's default value and changes only through the Layout setter.
		/// </summary>
		private static WindowsLayout currentLayout;

		/// <summary>
		/// A counter rather than a flag, because LoadLayoutFromStream raises it and then calls
		/// LoadDockingConfigFromXml, which raises it again. A flag would be cleared by the inner
		/// call while the outer load is still running.
		/// </summary>
		private static int loadingCount;

		/// <summary>
		/// Filled on first use of LoadLayoutFilePath, so ServiceManager.Shell must be available by
		/// then.
		/// </summary>
		private static string layoutFilePath;
		#endregion

		#region Static constructor

		static StudioLayoutManager()
		{
			formatVersion = "2.6";
			// These element names are used both to name the docking blocks on save and to find and
			// check them on load. Static field initializers run before this constructor body, so
			// NodeNames already exists here.
			NodeNames.Add(WindowsLayout.Default, "DefaultDockingConfig");
			NodeNames.Add(WindowsLayout.Debug, "DebugDockingConfig");
		}
		#endregion

		#region Public properties

		public static bool IsLoading
		{
			// True while any load is in progress, including a load nested inside another.
			get { return loadingCount != 0; }
		}

		public static WindowsLayout Layout
		{
			get
			{
				return currentLayout;
			}
			set
			{
				// Setting the same layout again does nothing, so the live state is not saved and
				// reloaded needlessly. SetWindowLayout runs before currentLayout changes, and it
				// decides which stream to fill from the target layout alone.
				if (value == currentLayout) 
					return;
				SetWindowLayout(value);
				currentLayout = value;
			}
		}
		#endregion

		#region Private properties

		private static string LayoutFilePath
		{
			get
			{
				if (layoutFilePath == null)
					layoutFilePath = Path.Combine(ServiceManager.Shell.ConfigFolder, "Layout.xml");
				return layoutFilePath;
			}
		}

		private static TypeConverter windowVisibilityTypeConverter = null;

		private static TypeConverter WindowVisibilityTypeConverter
		{
			get
			{
				// The converter is looked up once and cached. It turns WindowVisibility values
				// into invariant strings and back for the Visibility attribute.
				if (windowVisibilityTypeConverter == null)
					windowVisibilityTypeConverter = TypeDescriptor.GetConverter(typeof(WindowVisibility));
				return windowVisibilityTypeConverter;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Swaps the docking state. The live windows are saved into the stream of the layout being
		/// left, then the target layout's stream is loaded. Example: for layout Default, the debug
		/// stream is truncated, the current docking state is written into it as DebugDockingConfig,
		/// and the default stream is loaded. BeginLayout and EndLayout bracket the whole swap, and
		/// EndLayout runs even if the load throws.
		/// </summary>
		public static void SetWindowLayout(WindowsLayout layout) 
		{
			IStudioWindowService windowService = ServiceManager.Windows as IStudioWindowService;
			DockingManager dockingManager = (DockingManager)windowService.DockingManager;
			windowService.BeginLayout();
			Stream debStream = GetDebugStream();
			Stream defStream = GetDefaultStream();
			try
			{
				if (layout == WindowsLayout.Default)
				{
					// Truncating first matters because SaveDockingConfigToStream writes from the
					// current position. Without it, a shorter new document would leave bytes of
					// the old one after its end.
					debStream.SetLength(0);
					SaveDockingConfigToStream(dockingManager, debStream, NodeNames[WindowsLayout.Debug].ToString());
					LoadDockingConfigFromStream(dockingManager, defStream, false);
				}
				else
				{
					defStream.SetLength(0);
					SaveDockingConfigToStream(dockingManager, defStream,  NodeNames[WindowsLayout.Default].ToString());
					LoadDockingConfigFromStream(dockingManager, debStream, false);
				}
			}
			finally
			{
				windowService.EndLayout();
			}
		}

		/// <summary>
		/// Only the stream of the current layout is refreshed from the live docking manager. The
		/// other stream already holds that layout's state from the last switch or load. Both
		/// streams are then copied raw into xmlOut, default first and debug second.
		/// LoadLayoutFromStream expects this order. An empty debug stream writes nothing, and the
		/// loader then sees the Config end and keeps its own debug stream.
		/// </summary>
		public static void SaveWindowLayoutsToXml(IToolWindow activeToolWindow, XmlWriter xmlOut)
		{
			DockingManager dockingManager = (DockingManager)(ServiceManager.GetService(typeof(IWindowService)) as IStudioWindowService).DockingManager;
			if (defaultLayout == null) defaultLayout = new MemoryStream();
			if (debugLayout == null)   debugLayout = new MemoryStream();
			if (Layout == WindowsLayout.Default)
			{
				defaultLayout.SetLength(0); 
				SaveDockingConfigToStream(dockingManager, defaultLayout, NodeNames[WindowsLayout.Default].ToString(), activeToolWindow); 
			}
			else
			{
				debugLayout.SetLength(0); 
				SaveDockingConfigToStream(dockingManager, debugLayout,   NodeNames[WindowsLayout.Debug].ToString(),   activeToolWindow); 
			}
			// The readers are not disposed. Disposing a StreamReader closes its stream, and these
			// memory streams are reused by later switches and saves.
			StreamReader sr = null;

			// Rewinding is needed because an earlier read or write may have left the stream
			// positioned elsewhere.
			defaultLayout.Position = 0;
			sr = new StreamReader(defaultLayout);
			xmlOut.WriteRaw(sr.ReadToEnd());
			xmlOut.WriteRaw(Environment.NewLine);

			debugLayout.Position = 0;
			sr = new StreamReader(debugLayout);
			xmlOut.WriteRaw(sr.ReadToEnd());
		}

		/// <summary>
		/// Reads one docking block from a reader that is already positioned on it, and activates
		/// the saved active window.
		/// </summary>
		internal static void LoadWindowLayoutsFromXml(XmlTextReader xmlIn)
		{
			LoadDockingConfigFromXml((DockingManager)(ServiceManager.GetService(typeof(IWindowService)) as IStudioWindowService).DockingManager, xmlIn, true);
		}

		/// <summary>
		/// Writes the whole layout file. PrepareToSave runs first, and a read-only flag on an
		/// existing file is cleared so that the file can be overwritten. Any exception is traced
		/// and swallowed, so the caller gets no sign of failure. The writer is closed in finally in
		/// every case.
		/// </summary>
		public static void SaveLayout(int appCode, IToolWindow activeToolWindow)
		{
			(ServiceManager.GetService(typeof(IWindowService)) as IStudioWindowService).PrepareToSave();
			XmlTextWriter xmlOut = null;
			try
			{
				if (File.Exists(LayoutFilePath))
				{
					try
					{
						if ((File.GetAttributes(LayoutFilePath) & FileAttributes.ReadOnly) != 0)
							File.SetAttributes(LayoutFilePath, FileAttributes.Normal);
					}
					catch(Exception e)
					{
						Tracer.WriteException(e);
					}
				}
				xmlOut = new XmlTextWriter(LayoutFilePath, Encoding.UTF8);
				xmlOut.Formatting = Formatting.Indented;
				xmlOut.WriteStartDocument();
				xmlOut.WriteComment(" Devart (www.devart.example), the User Interface Config File ");
				xmlOut.WriteComment(" Modifying this generated file will probably render it invalid ");
				xmlOut.WriteStartElement("Config");
				xmlOut.WriteAttributeString("FormatVersion", formatVersion);
				// -1 means no application code. The attribute is then omitted, and
				// LoadLayoutFromStream skips the application check.
				if (appCode != -1)
					xmlOut.WriteAttributeString("AppCode", appCode.ToString());
				// Written only for information; the loader does not read SavedAt.
				xmlOut.WriteAttributeString("SavedAt", DateTime.Now.ToString());
				SaveToolBarsToXml(xmlOut);
				SaveWindowLayoutsToXml(activeToolWindow, xmlOut);
				xmlOut.WriteEndElement();
				xmlOut.WriteEndDocument();
			}
			catch(Exception e)
			{
				Tracer.WriteException(e);
			}
			finally
			{
				if (xmlOut != null)
					xmlOut.Close();
			}
		}

		/// <summary>
		/// Writes an Options element for the bar manager, then one Toolbar element per bar. Bars
		/// docked at the top come first, row by row and left to right within a row. The remaining
		/// non-status bars follow in collection order. The top-docked bars are remembered in a list
		/// so that the second pass does not write them twice.
		/// </summary>
		internal static void SaveToolBarsToXml(XmlTextWriter xmlOut)
		{
			BarManager barManager = (BarManager)((IMainForm)ServiceManager.GetService(typeof(IMainForm))).BarManager;
			xmlOut.WriteStartElement("ToolbarConfig");

			xmlOut.WriteStartElement("Options");
			xmlOut.WriteAttributeString("MenuAnimationType", barManager.MenuAnimationType.ToString());
			xmlOut.WriteAttributeString("ShowFullMenus", barManager.ShowFullMenus.ToString());
			xmlOut.WriteAttributeString("ShowFullMenusAfterDelay", barManager.ShowFullMenusAfterDelay.ToString());
			xmlOut.WriteAttributeString("LargeIcons", barManager.LargeIcons.ToString());
			xmlOut.WriteAttributeString("ShowScreenTipsInToolbars", barManager.ShowScreenTipsInToolbars.ToString());
			xmlOut.WriteAttributeString("ShowShortcutInScreenTips", barManager.ShowShortcutInScreenTips.ToString());
			xmlOut.WriteEndElement();

			Bar bar;
			ArrayList nonMainMenuDockedBars = new ArrayList();
			BarDockControl topDockControl = barManager.DockControls[BarDockStyle.Top];
			DockRow row;
			for (int i = 0; i < topDockControl.Rows.Count; i++)
			{
				row = topDockControl.Rows[i];
				for (int j = 0; j < row.Count; j++)
				{
					bar = row[j].Dockable as Bar;
					if (bar != null)
					{
						SaveToolBarToXml(bar, xmlOut);
						nonMainMenuDockedBars.Add(bar);
					}
				}
			}

			// Status bars are never written, so the loader leaves them as they are.
			for (int i = 0; i < barManager.Bars.Count; i++)
			{
				bar = barManager.Bars[i];
				if (!bar.IsStatusBar && !nonMainMenuDockedBars.Contains(bar))
					SaveToolBarToXml(bar, xmlOut);
			}
			xmlOut.WriteEndElement();
		}

		internal static void LoadToolBarsFromXml(XmlTextReader xmlIn)
		{
			// Passes false, so toolbars named in the XML that do not already exist are skipped
			// rather than created.
			LoadToolBarsFromXml((BarManager)((IMainForm)ServiceManager.GetService(typeof(IMainForm))).BarManager, xmlIn, false);
		}
		#endregion

		#region Private methods
		private static void SaveDockingConfigToStream(Crownwood.DotNetMagic.Docking.DockingManager dockingManager, Stream stream, string nodeName)
		{
			// Saves with no active window, so ActiveContent is written as an empty string.
			SaveDockingConfigToStream(dockingManager, stream, nodeName, null);
		}

		/// <summary>
		/// Writes one docking block into stream, flushes the writer and the stream, then seeks back
		/// to the start so the stream is ready for reading. The writer is not closed, because
		/// closing an XmlTextWriter closes its stream, and the caller keeps using the stream.
		/// </summary>
		private static void SaveDockingConfigToStream(Crownwood.DotNetMagic.Docking.DockingManager dockingManager, Stream stream, string nodeName, IToolWindow activeWindow)
		{
			XmlTextWriter xmlOut = new XmlTextWriter(stream, Encoding.UTF8);
			xmlOut.Formatting = Formatting.Indented;
			SaveDockingConfigToXml(dockingManager, xmlOut, nodeName, activeWindow);
			xmlOut.Flush();
			stream.Flush();
			stream.Seek(0, SeekOrigin.Begin);
		}

		/// <summary>
		/// Records, per content, a visibility other than Visible or a forced-tab flag.
		/// SaveContentToXml uses it to override what the docking manager reports. Only windows that
		/// need an override get an entry.
		/// </summary>
		private class ContentAttributes
		{
			private WindowVisibility visibility;
			private bool forceTabbed;

			public ContentAttributes(WindowVisibility visibility, bool forceTabbed)
			{
				this.visibility = visibility;
				this.forceTabbed = forceTabbed;
			}

			public WindowVisibility Visibility
			{
				get { return visibility; }
			}

			public bool ForceTabbed
			{
				get { return forceTabbed; }
			}
		}

		/// <summary>
		/// Writes one docking block named nodeName. The ActiveContent attribute holds the active
		/// window's unique name. A table of overrides, keyed by content unique name, is built from
		/// the StudioToolWindow instances. Each content is then saved from a copy of the
		/// collection. RecordRestore runs just before each save so the restore chain reflects the
		/// current position. Visible events are suppressed and layout is suspended for the pass,
		/// and both are undone in the reverse order.
		/// </summary>
		private static void SaveDockingConfigToXml(Crownwood.DotNetMagic.Docking.DockingManager dockingManager, XmlTextWriter xmlOut, string nodeName, IToolWindow activeWindow)
		{
			xmlOut.WriteRaw(String.Empty);
			xmlOut.WriteStartElement(nodeName);
			string activeName = "";
			if (activeWindow != null)
			{
				activeName = ((IStudioToolWindow)activeWindow).UniqueName;
			}
			Hashtable attributes = new Hashtable();
			foreach(object obj in ServiceManager.Windows)
			{
				StudioToolWindow window = obj as StudioToolWindow;
				if (window != null)
				{
					// Windows that are Visible and not forced to tabs need no override, so they
					// are left out and SaveContentToXml uses the content's own state.
					if (window.Visibility != 
						WindowVisibility.Visible || 
						window.ForceTabbedOnLoad)
					{
						attributes[window.Content.UniqueName] = new ContentAttributes(window.Visibility, window.ForceTabbedOnLoad);
					}
				}
			}
			xmlOut.WriteAttributeString("ActiveContent", activeName);
			dockingManager.Container.SuspendLayout();
			Crownwood.DotNetMagic.Docking.ContentCollection contentsToSave = null;

			contentsToSave = new Crownwood.DotNetMagic.Docking.ContentCollection();
			contentsToSave = dockingManager.Contents.Copy();

			dockingManager.SurpressVisibleEvents++;
			
			// Contents are written last to first. LoadDockingConfigFromXml inserts each parsed
			// content at index 0, which restores the original order. Example: A, B, C are saved as
			// C, B, A; loading gives [C], then [B, C], then [A, B, C].
			for(int i = contentsToSave.Count - 1; i>=0; i--) 
			{
				Content item =  contentsToSave[i];
				xmlOut.Flush();
				item.RecordRestore();
				SaveContentToXml(item, xmlOut, attributes[item.UniqueName] as StudioLayoutManager.ContentAttributes);
			}
			dockingManager.SurpressVisibleEvents--;
			dockingManager.Container.ResumeLayout();
			xmlOut.WriteEndElement();
		}

		/// <summary>
		/// Writes one Content element with its attributes and then four restore elements. If an
		/// override says the window is not Visible, Visible and TabbedVisible are both written as
		/// true only for ForceMinimize and false otherwise. Example: a Disable override writes
		/// Visible="False" even if the content is showing. Tabbed is written true if either the
		/// override forces tabs or the content is tabbed.
		/// </summary>
		private static void SaveContentToXml(Content content, XmlTextWriter xmlOut, 
			StudioLayoutManager.ContentAttributes attributes)
		{
			xmlOut.WriteStartElement("Content");
			xmlOut.WriteAttributeString("Name", content.Title);
			bool visible = content.Visible;
			bool tabbedVisible = content.TabbedVisible;
			if (attributes != null && attributes.Visibility != WindowVisibility.Visible)
			{
				visible = attributes.Visibility == WindowVisibility.ForceMinimize;
				tabbedVisible = visible;
			}

			xmlOut.WriteAttributeString("Visibility", WindowVisibilityTypeConverter.ConvertToInvariantString(content.Visibility));
			xmlOut.WriteAttributeString("Visible", visible.ToString());
			xmlOut.WriteAttributeString("Docked", content.Docked.ToString());
			xmlOut.WriteAttributeString("AutoHidden", content.AutoHidden.ToString());
			xmlOut.WriteAttributeString("CaptionBar", content.CaptionBar.ToString());
			xmlOut.WriteAttributeString("CloseButton", content.CloseButton.ToString());
			xmlOut.WriteAttributeString("DisplaySize", ConversionHelper.SizeToString(content.DisplaySize));
			xmlOut.WriteAttributeString("DisplayLocation", ConversionHelper.PointToString(content.DisplayLocation));
			xmlOut.WriteAttributeString("AutoHideSize", ConversionHelper.SizeToString(content.AutoHideSize));
			xmlOut.WriteAttributeString("FloatingSize", ConversionHelper.SizeToString(content.FloatingSize));
			xmlOut.WriteAttributeString("FullTitle", content.FullTitle);
			xmlOut.WriteAttributeString("Office2003BackColor", content.Office2003BackColor.ToString());
			xmlOut.WriteAttributeString("UniqueName", content.UniqueName);
			xmlOut.WriteAttributeString("Tabbed", ((attributes != null && attributes.ForceTabbed) || content.Tabbed).ToString());
			xmlOut.WriteAttributeString("TabbedVisible", tabbedVisible.ToString());

			// The four restore elements come in a fixed order. LoadContentFromXml reads them back
			// by position, not by name, so this order must not change.
			xmlOut.Flush();

			// Write restore elements
			xmlOut.WriteStartElement("DefaultRestore");
			SaveRestoreToXml(content.DefaultRestore, xmlOut);
			xmlOut.WriteEndElement();

			xmlOut.WriteStartElement("AutoHideRestore");
			SaveRestoreToXml(content.AutoHideRestore, xmlOut);
			xmlOut.WriteEndElement();

			xmlOut.WriteStartElement("DockingRestore");
			SaveRestoreToXml(content.DockingRestore, xmlOut);
			xmlOut.WriteEndElement();

			xmlOut.WriteStartElement("FloatingRestore");
			SaveRestoreToXml(content.FloatingRestore, xmlOut);
			xmlOut.WriteEndElement();

			xmlOut.WriteEndElement();
		}

		/// <summary>
		/// Writes a restore and its chain of children recursively. Each level nests a Child
		/// element, and the chain ends with a Child whose Type is "null". Example: a restore with
		/// one child gives a Child element holding the child's data, which in turn holds an empty
		/// Child with Type "null".
		/// </summary>
		private static void SaveRestoreToXml(Restore restore, XmlTextWriter xmlOut)
		{
			// Write the restore type specificaton
			xmlOut.WriteAttributeString("Type", GetRestoreName(restore));

			// Let the Restore class export to XML
			restore.SaveInternalToXml(xmlOut);

			// Deal with autonesting
			xmlOut.WriteStartElement("Child");

			// Is there any more restore objects to store
			if(restore.Child == null)
			{
				// This "null" marker is what LoadRestoreFromXml checks to stop recursing.
				xmlOut.WriteAttributeString("Type", "null");
			}
			else
			{
				// Inform child to export itself
				SaveRestoreToXml(restore.Child, xmlOut);
			}

			// Close child element
			xmlOut.WriteEndElement();
		}

		/// <summary>
		/// Maps a restore object to the type name stored in its Type attribute. The tests run in
		/// order and the first match wins, so a type that would also pass a later test gets the
		/// earlier name. Any restore that passes none of them is named "Restore".
		/// </summary>
		private static string GetRestoreName(Restore restore)
		{
			string name = "Restore";

			if(restore is RestoreAutoHideAffinity)
				name = "RestoreAutoHideAffinity";
			else if(restore is RestoreAutoHideState)
				name = "RestoreAutoHideState";
			else if(restore is RestoreContentDockingAffinity)
				name = "RestoreContentDockingAffinity";
			else if(restore is RestoreContentFloatingAffinity)
				name = "RestoreContentFloatingAffinity";
			else if(restore is RestoreZoneAffinity)
				name = "RestoreZoneAffinity";
			else if(restore is RestoreWindowContent)
				name = "RestoreWindowContent";
			else if(restore is RestoreContentState)
				name = "RestoreContentState";
			else if(restore is RestoreContent)
				name = "RestoreContent";

			return name;
		}
		
		/// <summary>
		/// Writes one Toolbar element. Custom carries AllowDelete. Visibility is written as an
		/// integer from the command bar registry, but only for bars that cannot be deleted and are
		/// not the main menu; the loader reads it under the same test. Dock, FloatProperties and
		/// Indent always follow in that order. Commands follows only for a bar other than the main
		/// menu that the user has customized.
		/// </summary>
		private static void SaveToolBarToXml(Bar toolBar, XmlTextWriter xmlOut)
		{
			xmlOut.WriteStartElement("Toolbar");

			xmlOut.WriteAttributeString("Name",       toolBar.BarName);
			xmlOut.WriteAttributeString("Custom",     toolBar.OptionsBar.AllowDelete.ToString());
			if (!toolBar.OptionsBar.AllowDelete && !toolBar.IsMainMenu)
				xmlOut.WriteAttributeString("Visibility", ((int)ServiceManager.CommandBars[toolBar.BarName].Visibility).ToString(CultureInfo.InvariantCulture));
			xmlOut.WriteAttributeString("Visible",    toolBar.Visible.ToString());

			xmlOut.WriteStartElement("Dock");
			xmlOut.WriteAttributeString("CanDockStyle", toolBar.CanDockStyle.ToString());
			xmlOut.WriteAttributeString("Col",          toolBar.DockCol.ToString());
			xmlOut.WriteAttributeString("Row",          toolBar.DockRow.ToString());
			xmlOut.WriteAttributeString("Offset",       toolBar.Offset.ToString());
			xmlOut.WriteAttributeString("DockStyle",    toolBar.DockStyle.ToString());
			xmlOut.WriteEndElement();

			xmlOut.WriteStartElement("FloatProperties");
			xmlOut.WriteAttributeString("IsFloating", toolBar.IsFloating.ToString());
			xmlOut.WriteStartElement("FloatLocation");
			xmlOut.WriteAttributeString("X", toolBar.FloatLocation.X.ToString());
			xmlOut.WriteAttributeString("Y", toolBar.FloatLocation.Y.ToString());
			xmlOut.WriteEndElement();
			xmlOut.WriteStartElement("FloatSize");
			xmlOut.WriteAttributeString("Width",  toolBar.FloatSize.Width.ToString());
			xmlOut.WriteAttributeString("Height", toolBar.FloatSize.Height.ToString());
			xmlOut.WriteEndElement();
			xmlOut.WriteEndElement();

			xmlOut.WriteStartElement("Indent");
			xmlOut.WriteAttributeString("HorzIndent", toolBar.BarItemHorzIndent.ToString());
			xmlOut.WriteAttributeString("VertIndent", toolBar.BarItemVertIndent.ToString());
			xmlOut.WriteEndElement();

			if (!toolBar.IsMainMenu && toolBar.IsCustomizedByUser)
			{
				xmlOut.WriteStartElement("Commands");
				// The loader reads Count and returns at once when it is 0. With no links this
				// element is written empty, as a single tag.
				xmlOut.WriteAttributeString("Count",  toolBar.LinksPersistInfo.Count.ToString());
				foreach (LinkPersistInfo link in toolBar.LinksPersistInfo)
				{
					xmlOut.WriteStartElement("Command");
					xmlOut.WriteAttributeString("Name", link.Item.Name);
					xmlOut.WriteAttributeString("BeginGroup", link.Link.BeginGroup.ToString());
					xmlOut.WriteAttributeString("Width", link.Link.UserWidth.ToString());
					xmlOut.WriteAttributeString("UserCaption", link.Link.UserCaption);
					xmlOut.WriteAttributeString("UserPaintStyle", link.Link.UserPaintStyle.ToString());
					xmlOut.WriteAttributeString("Visible", link.Link.Visible.ToString());
					xmlOut.WriteEndElement();
				}
				xmlOut.WriteEndElement();
			}
			xmlOut.WriteEndElement();
		}

		/// <summary>
		/// Loads a layout from a resource in an assembly. It returns false for a null assembly, an
		/// empty name or a missing resource. Otherwise it returns true even when parsing failed,
		/// because LoadLayoutFromStream traces its errors and its result is ignored here. Toolbars
		/// are skipped because no bar manager is passed, and -1 disables the application check.
		/// Tabbed windows are removed before the load. EndLayout runs in finally, even on the early
		/// return.
		/// </summary>
		public static bool LoadLayout(Assembly resourceAssembly, string resourceName)
		{
			if (resourceAssembly == null || string.IsNullOrEmpty(resourceName))
				return false;

			IStudioWindowService windowService = ServiceManager.Windows as IStudioWindowService;
			windowService.BeginLayout();
			try
			{
				Stream stream = resourceAssembly.GetManifestResourceStream(resourceName);
				if (stream == null)
					return false;

				windowService.RemoveTabbedWindows();
				LoadLayoutFromStream((DockingManager)windowService.DockingManager, null, stream, false, -1);
				stream.Close();

				// LoadLayoutFromStream always applies the default block. If Debug is current,
				// SetWindowLayout then saves that just-loaded state into the default stream and
				// loads the debug stream.
				if (currentLayout == WindowsLayout.Debug) 
					SetWindowLayout(currentLayout);
			}
			finally
			{
				windowService.EndLayout();
			}

			return true;
		}

		/// <summary>
		/// Loads Layout.xml with its toolbars, checking the application code. With a bar manager
		/// passed and a version that matched, a full pass adds one stage for the root, one for
		/// toolbars, one each for the two docking blocks and one for applying the default block,
		/// ending at 5. A result of 5 or more therefore means every stage finished. Only then are
		/// tabbed windows restored and true returned. An open failure is traced and returns false.
		/// </summary>
		public static bool LoadLayout(int appCode)
		{
			if (!File.Exists(LayoutFilePath))
				return false;

			IStudioWindowService windowService = ServiceManager.GetService(typeof(IWindowService)) as IStudioWindowService;
			DockingManager dockingManager = (DockingManager)windowService.DockingManager;
			BarManager barManager = (BarManager)((IMainForm)ServiceManager.GetService(typeof(IMainForm))).BarManager;
			int failResult = -1;
			FileStream fin = null;
			try
			{
				fin = new FileStream(LayoutFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				failResult = LoadLayoutFromStream(dockingManager, barManager, fin, true, appCode);
			}
			catch (Exception e)
			{
				ServiceManager.TraceException(null, e);
			}
			finally
			{
				if (fin != null)
					fin.Close();
			}

			if (failResult >= 5)
			{
				windowService.RestoreTabbedWindows();
				return true;
			}
			else 
			{
				return false;
			}
		}

		/// <summary>
		/// Returns how many stages completed before an error; exceptions are traced and not
		/// rethrown. The root must be Config with a FormatVersion equal to formatVersion. When
		/// appCode is not -1, a non-empty AppCode in the file must match it. Example: a caller code
		/// of 3 against a file value "5" throws, while a file without the attribute passes. The
		/// docking blocks that are present replace the static streams, and the default one is then
		/// applied to the docking manager.
		/// </summary>
		private static int LoadLayoutFromStream(DockingManager dockingManager, BarManager barManager, Stream stream, bool setActiveWindow, int appCode)
		{
			int failResult = 0;
			loadingCount++;
			try
			{
				XmlTextReader xmlIn = new XmlTextReader(stream);
				// With no resolver, the reader resolves no external resources referenced by the
				// document.
				xmlIn.XmlResolver = null;
				xmlIn.WhitespaceHandling = WhitespaceHandling.None;
				xmlIn.MoveToContent();
				if (xmlIn.Name != "Config")
					throw new ArgumentException("First Root element must be 'Config'");

				string currentFormatVersion = xmlIn.GetAttribute("FormatVersion");
				int compareResult = String.Compare(currentFormatVersion, formatVersion);
				if (compareResult < 0)
					throw new Exception("Layout was saved in the old format. Default configuration was loaded now.");
				else if (compareResult > 0)
					throw new Exception("Layout was saved in the new format. Default configuration was loaded now.");

				if (appCode != -1)
				{
					string appCodeString = xmlIn.GetAttribute("AppCode");
					if (!String.IsNullOrEmpty(appCodeString) && appCodeString != appCode.ToString())
						throw new Exception("The layout stream was saved for another application.");
				}

				// Moves from the Config start tag to its first child, which should be
				// ToolbarConfig.
				xmlIn.Read();
				failResult++;
				if (barManager != null && currentFormatVersion == formatVersion)
				{
					LoadToolBarsFromXml(barManager, xmlIn, true);
					failResult++;
				}
				else
				{
					// Without a bar manager, the toolbar block is stepped over, and so is a
					// Contexts block if one follows. Each skip counts as a stage.
					if (xmlIn.Name == "ToolbarConfig")
						xmlIn.Skip();
					failResult++;
					if (xmlIn.Name == "Contexts")
						xmlIn.Skip();
					failResult++;
				}

				xmlIn.WhitespaceHandling = WhitespaceHandling.All;
				// Each docking block is optional. If the reader is already on the Config end tag,
				// the existing stream is kept. The old stream is closed before being replaced.
				if (! (xmlIn.Name == "Config" && xmlIn.NodeType == XmlNodeType.EndElement))
				{
					if (defaultLayout != null)
						defaultLayout.Close();
					defaultLayout = GetDefaultStream(xmlIn, stream);
					// After ReadOuterXml, this Read steps over the node between the two blocks. In
					// a file written by SaveWindowLayoutsToXml, that node is the line break placed
					// between them.
					xmlIn.Read();
				}
				failResult++;
				if (! (xmlIn.Name == "Config" && xmlIn.NodeType == XmlNodeType.EndElement))
				{
					if (debugLayout != null)
						debugLayout.Close();
					debugLayout = GetDebugStream(xmlIn, stream);
				}
				failResult++;
				xmlIn.Close();

				// Always applies the default block, whatever Layout is set to. Callers that need
				// the debug layout switch afterwards.
				LoadDockingConfigFromStream(dockingManager, defaultLayout, setActiveWindow);
				failResult++;
			}
			catch (Exception e)
			{
				ServiceManager.TraceException(null, e);
			}
			finally
			{
				// Lowered in finally, so IsLoading cannot stay true after a failed load.
				loadingCount--;
			}
			return failResult;
		}

		private static void LoadDockingConfigFromStream(DockingManager dockingManager, Stream stream, bool setActiveWindow)
		{		
			// Flushing and rewinding means parsing starts at the first byte wherever the last
			// writer left the stream. The reader is left open, because closing it would close this
			// shared stream.
			stream.Flush();
			stream.Position = 0;
			XmlTextReader xmlIn = new XmlTextReader(stream);
			xmlIn.WhitespaceHandling = WhitespaceHandling.None;
			LoadDockingConfigFromXml(dockingManager, xmlIn, setActiveWindow);
		}

		/// <summary>
		/// Copies the current element's outer XML into a new memory stream as UTF-8 and leaves that
		/// stream positioned at its end. Readers rewind it before use. It throws if the reader is
		/// not on elementName, and ReadOuterXml moves the reader past the element.
		/// </summary>
		private static Stream GetAnyStream(XmlReader xmlIn, Stream stream, string elementName) 
		{
			if (xmlIn.Name != elementName)
				throw new ArgumentException("The node must be " + elementName);
			Stream res = new MemoryStream();
			string result = xmlIn.ReadOuterXml();
			StreamWriter sw = new StreamWriter(res, Encoding.UTF8);
			sw.Write(result);
			sw.Flush();

			return res;
		}

		private static Stream GetDefaultStream(XmlReader xmlIn, Stream stream)
		{
			return GetAnyStream(xmlIn, stream, NodeNames[WindowsLayout.Default].ToString());
		}
		private static Stream GetDebugStream(XmlReader xmlIn, Stream stream)
		{
			return GetAnyStream(xmlIn, stream, NodeNames[WindowsLayout.Debug].ToString());
		}
		private static Stream GetDefaultStream()
		{
			return defaultLayout;
		}
		private static Stream GetDebugStream()
		{
			// Created on first use, so a switch can save into it before any load has filled it.
			if (debugLayout == null) debugLayout = new MemoryStream();
			return debugLayout;
		}
		/// <summary>
		/// Keys are WindowsLayout values and values are element names, filled by the static
		/// constructor.
		/// </summary>
		internal static Hashtable NodeNames = new Hashtable();

		/// <summary>
		/// Works in two phases. First every Content element is parsed into a detached Content
		/// object. Then each one is applied to the existing content with the same unique name, or
		/// with the same title when it has no unique name. Parsed contents with no match are
		/// ignored. All contents are hidden first, so those absent from the block stay hidden. An
		/// empty block returns before anything is hidden. Finally, the window named by
		/// ActiveContent is activated when setActiveWindow is true.
		/// </summary>
		private static void LoadDockingConfigFromXml(DockingManager dockingManager, XmlTextReader xmlIn, bool setActiveWindow)
		{
			loadingCount++;
			try
			{
				xmlIn.MoveToContent();
				if (xmlIn.IsEmptyElement)
					return;
				if (xmlIn.Name != NodeNames[WindowsLayout.Default].ToString() && xmlIn.Name != NodeNames[WindowsLayout.Debug].ToString())
					throw new ArgumentException("'DockingConfig' expected. Got " + xmlIn.Name);

				string activeName = xmlIn.GetAttribute("ActiveContent");
				Crownwood.DotNetMagic.Docking.ContentCollection contentsToLoad = new Crownwood.DotNetMagic.Docking.ContentCollection();
				if (!xmlIn.IsEmptyElement)
				{
					if (!xmlIn.Read())
						throw new ArgumentException("An element was expected but could not be read in");
					do
					{
						if (xmlIn.NodeType == XmlNodeType.EndElement && xmlIn.Name == "DockingConfig")
							break;
						// The loop stops at the first node that is not a Content element.
						if (xmlIn.Name != "Content")
							break;
						Content newContent = new Content(dockingManager);
						LoadContentFromXml(newContent, xmlIn);
						// When the manager does not allow floating, a content saved as floating is
						// loaded docked instead.
						if (!dockingManager.AllowFloating && !newContent.Docked) 
							newContent.Docked = true;
						// Inserting at the front reverses the file order, which undoes the
						// reversed order written by SaveDockingConfigToXml.
						contentsToLoad.Insert(0, newContent);
					}
					while (!xmlIn.EOF);
				}
				if (!xmlIn.EOF)
					xmlIn.ReadEndElement();

				dockingManager.Container.SuspendLayout();
				dockingManager.SurpressVisibleEvents++;
				// Everything is hidden before the saved state is applied; only contents saved with
				// Visible true are shown again below.
				dockingManager.HideAllContents();
				foreach (Content newContent in contentsToLoad)
				{
					Content currentContent = null;
					if (newContent.UniqueName != null && newContent.UniqueName.Length > 0)
					{
						currentContent = dockingManager.Contents.FindUniqueName(newContent.UniqueName);
					}
					else
					{
						currentContent = dockingManager.Contents[newContent.Title];
					}

					if (currentContent != null)
					{
						currentContent.Docked = newContent.Docked;
						currentContent.AutoHidden = newContent.AutoHidden;
						currentContent.CaptionBar = newContent.CaptionBar;
						currentContent.CloseButton = newContent.CloseButton;
						currentContent.DisplaySize = newContent.DisplaySize;
						currentContent.DisplayLocation = newContent.DisplayLocation;
						currentContent.AutoHideSize = newContent.AutoHideSize;
						currentContent.FloatingSize = newContent.FloatingSize;
						currentContent.DefaultRestore = newContent.DefaultRestore;
						currentContent.AutoHideRestore = newContent.AutoHideRestore;
						currentContent.DockingRestore = newContent.DockingRestore;
						currentContent.FloatingRestore = newContent.FloatingRestore;
						currentContent.Tabbed = newContent.Tabbed;
						currentContent.Visibility = newContent.Visibility;
						// The Tag must be an IToolWindow, or this cast throws. A window marked
						// Disable is kept out of its tab group and is never shown, even if it was
						// saved visible.
						if (((IToolWindow)currentContent.Tag).Visibility == WindowVisibility.Disable)
						{
							currentContent.TabbedVisible = false;
						}
						else
						{
							currentContent.TabbedVisible = newContent.TabbedVisible;
						}
						// Called only after all four restore objects have been assigned to the
						// existing content.
						currentContent.ReconnectRestore();
						if (newContent.Visible)
						{
							if (((IToolWindow)currentContent.Tag).Visibility != WindowVisibility.Disable)
								dockingManager.ShowContent(currentContent);
						}
					}
				}

				dockingManager.Container.ResumeLayout();
				dockingManager.SurpressVisibleEvents--;

				// Make sure the all AutoHide panels are correctly drawn
				dockingManager.AutoHidePanelForState(State.DockLeft).Invalidate();
				dockingManager.AutoHidePanelForState(State.DockRight).Invalidate();
				dockingManager.AutoHidePanelForState(State.DockTop).Invalidate();
				dockingManager.AutoHidePanelForState(State.DockBottom).Invalidate();

				IStudioWindowService windowService = (IStudioWindowService)ServiceManager.Windows;
				bool bActiveWindow = false;
				if (setActiveWindow)
				{
					if (activeName != null && activeName != "")
					{
						// Searches the window service by unique name. If the window is the
						// property browser, its selection is cleared first. A window that
						// auto-hides is not activated: the loop breaks with bActiveWindow still
						// false, so the no-active-window branch runs.
						for (int i = 0; i < windowService.Count; i++)
						{
							IStudioToolWindow toolWindow = windowService[i] as IStudioToolWindow;
							if (toolWindow != null && toolWindow.UniqueName==activeName)
							{
								if (((IToolWindow)toolWindow).Id == ToolWindows.PropertyBrowser)
								{
									IPropertyBrowserService pbWindow = ServiceManager.TryGetService<IPropertyBrowserService>();
									if (pbWindow != null)
										pbWindow.ClearSelectedObject();
								}
								if (((IToolWindow) toolWindow).AutoHides)
									break;
								((IWindow)toolWindow).Activate();
								bActiveWindow = true;
								break;
							}
						}
					}

					// With no window activated, the active window is cleared and the property
					// browser is told to refresh its selection.
					if (!bActiveWindow)
					{
						windowService.ActiveWindow = null;
						IPropertyBrowserService pbWindow = ServiceManager.TryGetService<IPropertyBrowserService>();
						if (pbWindow != null)
							pbWindow.UpdateSelectedObject(false);
					}
				}
			}
			finally
			{
				loadingCount--;
			}
		}

		/// <summary>
		/// Fills a detached Content from the attributes of a Content element, then reads the four
		/// restore elements by position. Convert.ToBoolean returns false for a missing attribute.
		/// Enum.Parse throws on a missing Office2003BackColor, so every saved block must carry it.
		/// Visibility is applied only when the attribute is present and not empty.
		/// </summary>
		private static void LoadContentFromXml(Crownwood.DotNetMagic.Docking.Content content, XmlTextReader xmlIn)
		{
			string title = xmlIn.GetAttribute("Name");
			string visibility = xmlIn.GetAttribute("Visibility");
			string visible = xmlIn.GetAttribute("Visible");
			string docked = xmlIn.GetAttribute("Docked");
			string autoHide = xmlIn.GetAttribute("AutoHidden");
			string captionBar = xmlIn.GetAttribute("CaptionBar");
			string closeButton = xmlIn.GetAttribute("CloseButton");
			string displaySize = xmlIn.GetAttribute("DisplaySize");
			string displayLocation = xmlIn.GetAttribute("DisplayLocation");
			string autoHideSize = xmlIn.GetAttribute("AutoHideSize");
			string floatingSize = xmlIn.GetAttribute("FloatingSize");
			string fullTitle = title;
			string officeBackColor = "Disable";
			string uniqueName = "";
			string tabbed = xmlIn.GetAttribute("Tabbed");
			string tabbedVisible = xmlIn.GetAttribute("TabbedVisible");

			#region Backward compatibility
			fullTitle = xmlIn.GetAttribute("FullTitle");
			officeBackColor = xmlIn.GetAttribute("Office2003BackColor");
			uniqueName = xmlIn.GetAttribute("UniqueName");
			#endregion

			content.Title = title;
			content.CaptionBar = Convert.ToBoolean(captionBar, CultureInfo.InvariantCulture);
			content.CloseButton = Convert.ToBoolean(closeButton, CultureInfo.InvariantCulture);
			content.DisplaySize = ConversionHelper.StringToSize(displaySize);
			content.DisplayLocation = ConversionHelper.StringToPoint(displayLocation);
			content.AutoHideSize = ConversionHelper.StringToSize(autoHideSize);
			content.FloatingSize = ConversionHelper.StringToSize(floatingSize);
			#region Backward compatibility
			content.FullTitle = fullTitle;
			content.Office2003BackColor = (OfficeColor)Enum.Parse(typeof(OfficeColor), officeBackColor);
			content.UniqueName = uniqueName;
			#endregion
			content.Tabbed = Convert.ToBoolean(tabbed, CultureInfo.InvariantCulture);
			content.TabbedVisible = Convert.ToBoolean(tabbedVisible, CultureInfo.InvariantCulture);
			content.Docked = Convert.ToBoolean(docked, CultureInfo.InvariantCulture);
			content.AutoHidden = Convert.ToBoolean(autoHide, CultureInfo.InvariantCulture);
			if (!string.IsNullOrEmpty(visibility))
				content.Visibility = (WindowVisibility)WindowVisibilityTypeConverter.ConvertFromInvariantString(visibility);
			content.Visible = Convert.ToBoolean(visible, CultureInfo.InvariantCulture);

			// Load the restore information
			content.DefaultRestore  = LoadRestoreFromXml(xmlIn, true); 
			// Each LoadRestoreFromXml call leaves the reader on the closing tag of the element it
			// read, so the next call's Read lands on the next restore element.
			content.AutoHideRestore = LoadRestoreFromXml(xmlIn, true);
			content.DockingRestore  = LoadRestoreFromXml(xmlIn, true);
			content.FloatingRestore = LoadRestoreFromXml(xmlIn, true);

			// Move to EndElement
			if (!xmlIn.Read())
				throw new ArgumentException("Could not read in next expected node");
			// After the FloatingRestore end tag, the next node must be the Content end tag.
			// ReadEndElement then moves to the next Content or to the end of the block.
			if (xmlIn.NodeType != System.Xml.XmlNodeType.EndElement)
				throw new ArgumentException("EndElement expected but not found");

			// Move to outer EndElement
			xmlIn.ReadEndElement();
		}

		/// <summary>
		/// readIn is true for the four top-level restore elements, which the reader must advance
		/// onto. It is false for a Child element, where the reader is already positioned. An
		/// unknown Type makes GetRestoreByName return null, so the following call throws and the
		/// whole load stops at this point. The method returns with the reader on the closing tag of
		/// the element it started on.
		/// </summary>
		private static Restore LoadRestoreFromXml(XmlTextReader xmlIn, bool readIn)
		{
			if (readIn  && !xmlIn.Read())
				throw new ArgumentException("Could not read in next expected node");

			Restore restore = GetRestoreByName(xmlIn.GetAttribute("Type"));
			restore.LoadInternalFromXml(xmlIn, 8);

			// Move to 'Child' element 
			if (!xmlIn.Read())
				throw new ArgumentException("Could not read in next expected node");

			// If attibutes from restore.LoadInternalFromXml() was able to use NextElement() it may have 
			// skipped the 'CurrentContent' element so need to read that and only then move onto 'Child'
			if (xmlIn.Name == "CurrentContent")
				if (!xmlIn.Read())
					throw new ArgumentException("Could not read in next expected node");

			// Every restore element must hold a Child element, even when the chain ends there.
			if (xmlIn.Name != "Child")
				throw new ArgumentException("Node 'Child' expected but not found");

			// If it is not the 'Child' element with type attribute that has
			// a value of 'null' then it must be a valid content element
			if (xmlIn.GetAttribute("Type") != "null")
				restore.Child = LoadRestoreFromXml(xmlIn, false);

			// Move to child EndElement
			if (!xmlIn.Read())
				throw new ArgumentException("Could not read in next expected node");

			if (xmlIn.NodeType != System.Xml.XmlNodeType.EndElement)
				throw new ArgumentException("EndElement expected but not found");

			return restore;
		}

		/// <summary>
		/// The reverse of GetRestoreName. Names with no case here, "Restore" among them, return
		/// null.
		/// </summary>
		private static Restore GetRestoreByName(string restoreName)
		{
			Restore restore = null;
			switch(restoreName)
			{
				case "RestoreAutoHideAffinity":
					restore = new RestoreAutoHideAffinity();
					break;
				case "RestoreAutoHideState":
					restore = new RestoreAutoHideState();
					break;
				case "RestoreContentDockingAffinity":
					restore = new RestoreContentDockingAffinity();
					break;
				case "RestoreContentFloatingAffinity":
					restore = new RestoreContentFloatingAffinity();
					break;
				case "RestoreZoneAffinity":
					restore = new RestoreZoneAffinity();
					break;
				case "RestoreWindowContent":
					restore = new RestoreWindowContent();
					break;
				case "RestoreContentState":
					restore = new RestoreContentState();
					break;
				case "RestoreContent":
					restore = new RestoreContent();
					break;
			}
			return restore;
		}

		/// <summary>
		/// Reads a ToolbarConfig block. An Options element, when present, sets the bar manager's
		/// menu and tip options. Each Toolbar element is then matched to a bar by name. Unknown
		/// bars are created and made deletable when createToolBars is true; otherwise they are
		/// skipped. The bars are sorted by name in finally when any loaded bar is deletable, even
		/// if reading failed partway.
		/// </summary>
		private static void LoadToolBarsFromXml(BarManager barManager, XmlTextReader xmlIn, bool createToolBars)
		{
			if (xmlIn.Name != "ToolbarConfig")
				throw new ArgumentException("Second subitem of the Root must be 'ToolbarConfig'");
			if (xmlIn.IsEmptyElement)
				return;
			bool optionsRead = false;
			if (!xmlIn.Read())
				throw new ArgumentException("Could not read in next expected node");
			if (xmlIn.Name == "Options")
			{
				optionsRead = true;
				barManager.MenuAnimationType = (AnimationType)Enum.Parse(typeof(AnimationType), xmlIn.GetAttribute("MenuAnimationType"));
				barManager.ShowFullMenus     = Convert.ToBoolean(xmlIn.GetAttribute("ShowFullMenus"));
				barManager.ShowFullMenusAfterDelay = Convert.ToBoolean(xmlIn.GetAttribute("ShowFullMenusAfterDelay"));
				barManager.LargeIcons        = Convert.ToBoolean(xmlIn.GetAttribute("LargeIcons"));
				barManager.ShowScreenTipsInToolbars = Convert.ToBoolean(xmlIn.GetAttribute("ShowScreenTipsInToolbars"));
				barManager.ShowShortcutInScreenTips = Convert.ToBoolean(xmlIn.GetAttribute("ShowShortcutInScreenTips"));
			}
			bool shouldSort = false;
			bool skipRead = false;
			try
			{
				do
				{
					if (optionsRead && !skipRead && !xmlIn.Read())
						throw new ArgumentException("An element was expected but could not be read in");
					skipRead = false;
					if (xmlIn.NodeType == XmlNodeType.EndElement && xmlIn.Name == "ToolbarConfig")
						break;
					if (xmlIn.Name != "Toolbar")
						break;
					string name = xmlIn.GetAttribute("Name");
					Bar toolBar = barManager.Bars[name];
					if (toolBar == null)
					{
						if (createToolBars)
						{
							toolBar = barManager.Bars[barManager.Bars.Add(new Bar(barManager, name))];
							toolBar.OptionsBar.AllowDelete = true;
						}
						else
						{
							// Skip already leaves the reader on the next node, so skipRead stops
							// the next pass from reading past it.
							xmlIn.Skip();
							skipRead = true;
							continue;
						}
					}
					else
					{
						toolBar.OptionsBar.AllowDelete = Convert.ToBoolean(xmlIn.GetAttribute("Custom"));
					}
					shouldSort |= toolBar.OptionsBar.AllowDelete;

					// Only deletable bars may be renamed.
					toolBar.OptionsBar.AllowRename = toolBar.OptionsBar.AllowDelete;
					if (!toolBar.OptionsBar.AllowDelete && !toolBar.IsMainMenu)
						ServiceManager.CommandBars[toolBar.BarName].Visibility = (Visibility)Convert.ToInt32(xmlIn.GetAttribute("Visibility"), CultureInfo.InvariantCulture);
					// Read before moving on, because this attribute belongs to the Toolbar element
					// the reader is leaving.
					bool visible = Convert.ToBoolean(xmlIn.GetAttribute("Visible"));
					if (!xmlIn.Read())
						throw new ArgumentException("Could not read in next expected node");

					toolBar.CanDockStyle = (BarCanDockStyle)Enum.Parse(typeof(BarCanDockStyle), xmlIn.GetAttribute("CanDockStyle"));
					toolBar.DockCol      = Convert.ToInt32(xmlIn.GetAttribute("Col"), CultureInfo.InvariantCulture);
					toolBar.DockRow      = Convert.ToInt32(xmlIn.GetAttribute("Row"), CultureInfo.InvariantCulture);
					toolBar.Offset       = Convert.ToInt32(xmlIn.GetAttribute("Offset"), CultureInfo.InvariantCulture);
					toolBar.DockStyle    = (BarDockStyle)Enum.Parse(typeof(BarDockStyle), xmlIn.GetAttribute("DockStyle"));
					// If visibility changes, the Visible setter runs. Otherwise ApplyDockRowCol is
					// called explicitly with the row and column just set.
					if (toolBar.Visible != visible)
						toolBar.Visible = visible;
					else
						toolBar.ApplyDockRowCol();

					// This Read steps from the empty Dock element to FloatProperties, and the next
					// one reaches FloatLocation. IsFloating is not read back.
					if (!xmlIn.Read())
						throw new ArgumentException("Could not read in next expected node");
					if (!xmlIn.Read())
						throw new ArgumentException("Could not read in next expected node");
					toolBar.FloatLocation = new Point(Convert.ToInt32(xmlIn.GetAttribute("X"), CultureInfo.InvariantCulture),
						Convert.ToInt32(xmlIn.GetAttribute("Y"), CultureInfo.InvariantCulture));
					if (!xmlIn.Read())
						throw new ArgumentException("Could not read in next expected node");
					toolBar.FloatSize = new Size(Convert.ToInt32(xmlIn.GetAttribute("Width"), CultureInfo.InvariantCulture),
						Convert.ToInt32(xmlIn.GetAttribute("Height"), CultureInfo.InvariantCulture));
					// Moves from FloatSize to the FloatProperties end tag. The two Reads below
					// then pass the empty Indent element, whose values are not applied, and land
					// on Commands or on the Toolbar end tag.
					xmlIn.Read();

					if (!xmlIn.Read())
						throw new ArgumentException("Could not read in next expected node");
					if (!xmlIn.Read())
						throw new ArgumentException("Could not read in next expected node");

					if (!toolBar.IsMainMenu && xmlIn.Name == "Commands")
					{
						LoadToolBarCommandFromXml(toolBar, xmlIn);
						if (!xmlIn.Read())
							throw new ArgumentException("Could not read in next expected node");
					}
					// Each Toolbar element must end here. A Commands block leaves the reader on
					// its end tag, and the Read above then reaches the Toolbar end tag.
					if (xmlIn.NodeType != System.Xml.XmlNodeType.EndElement)
						throw new ArgumentException("EndElement expected but not found");
				} 
				while (!xmlIn.EOF);
				// Consumes the ToolbarConfig end tag, which leaves the reader on the first docking
				// block.
				xmlIn.ReadEndElement();
			}
			finally
			{
				if (shouldSort)
					barManager.Bars.Sort(new ObjectToStringComparer());
			}
		}

		/// <summary>
		/// Rebuilds a toolbar's item links from its Commands element. A Count of 0 returns at once
		/// and keeps the current links. Links are first collected into a temporary collection, so a
		/// read error leaves the toolbar's links unchanged. Commands whose names are not found in
		/// the manager's items are dropped.
		/// </summary>
		private static void LoadToolBarCommandFromXml(Bar toolBar, XmlTextReader xmlIn)
		{	
			if (Convert.ToInt32(xmlIn.GetAttribute("Count")) == 0)
				return;

			BarItemLinkCollection links = new BarItemLinkCollection();
			do
			{
				if (!xmlIn.Read())
					throw new ArgumentException("An element was expected but could not be read in");
				if (xmlIn.NodeType == XmlNodeType.EndElement && xmlIn.Name == "Commands")
					break;
				if (xmlIn.Name == "Command")
				{
					BarItem item = toolBar.Manager.Items[xmlIn.GetAttribute("Name")];
					if (item != null)
					{
						bool beginGroup = Convert.ToBoolean(xmlIn.GetAttribute("BeginGroup"));
						int width = Convert.ToInt32(xmlIn.GetAttribute("Width"));
						string userCaption = xmlIn.GetAttribute("UserCaption");
						BarItemPaintStyle userPaintStyle = (BarItemPaintStyle)Enum.Parse(typeof(BarItemPaintStyle), xmlIn.GetAttribute("UserPaintStyle"));
						bool visible = Convert.ToBoolean(xmlIn.GetAttribute("Visible"));
						BarItemLink tmp = links.Add(item);
						tmp.BeginGroup = beginGroup;
						tmp.UserWidth = width;
						tmp.UserCaption = userCaption;
						tmp.UserPaintStyle = userPaintStyle;
						tmp.Visible = visible;
					}
				}
			}
			while (!xmlIn.EOF);
			// Replaces the toolbar's links only after the whole block has been read, copying each
			// collected link's settings onto a new link.
			toolBar.ItemLinks.Clear();
			for (int i = 0; i < links.Count; i++)
			{
				BarItemLink link = links[i];
				BarItemLink tmp = toolBar.ItemLinks.Add(link.Item);
				tmp.BeginGroup = link.BeginGroup;
				tmp.UserWidth = link.UserWidth;
				tmp.UserCaption = link.UserCaption;
				tmp.UserPaintStyle = link.UserPaintStyle;
				tmp.Visible = link.Visible;
			}
			links.Clear();
		}
		#endregion
}	}
