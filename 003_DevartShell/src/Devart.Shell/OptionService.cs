/*
 * Manages option groups and the options dialog. GetOptionGroup creates a group through the
 * provider that FindProvider locates, loads its per-user values and caches it. Edits are nested
 * per group, with a depth count and one snapshot, so that FinishEditGroup can either save the
 * group and raise OptionsChanged, or restore the snapshot. ExportSettings, ImportSettings and
 * ResetSettings go through these same calls. GetPages and CreatePage feed OptionsForm, which
 * creates each page the first time it is selected and applies or discards all of them together
 * when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// Holds the option groups. A group is created on first use by the module registered for it
	/// under HKLM\&lt;RegistryRoot&gt;Options\Groups\&lt;id&gt; ("Module"), or by the shell, and its
	/// values are kept per user under HKCU\&lt;RegistryRoot&gt;Options\&lt;id&gt;. Editing runs between
	/// StartEditGroup and FinishEditGroup: applying saves the group and raises OptionsChanged,
	/// discarding restores the values it had when editing started.
	/// </summary>
	public class OptionService : IOptionService, IUserSettings, IService
	{
		private const string OptionsKey = "Options";

		/// <summary>
		/// Keyed case-insensitively; a created group stays here until Unload, so its provider is
		/// asked only once per id.
		/// </summary>
		private Dictionary<string, IOptionGroup> groups = new Dictionary<string, IOptionGroup>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Values taken at the outermost StartEditGroup and replaced on each apply; a discard
		/// restores them.
		/// </summary>
		private Dictionary<string, Dictionary<string, object>> snapshots = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Nesting depth of StartEditGroup per group; an id with no entry counts as zero.
		/// </summary>
		private Dictionary<string, int> editCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		public event OptionsChangedEventHandler OptionsChanged;

		private static string RegistryRoot
		{
			get { return ServiceManager.Shell.RegistryRoot; }
		}

		#region Groups
		/// <summary>
		/// Returns null for a group no provider knows.
		/// </summary>
		public IOptionGroup GetOptionGroup(string groupId)
		{
			IOptionGroup group;
			if (groups.TryGetValue(groupId, out group))
				return group;
			// FindProvider falls back to the shell itself, so the check on the next lines keeps
			// the shell from being asked twice for the same id.
			IOptionProvider provider = FindProvider("Groups", groupId);
			group = provider != null ? provider.CreateOptionGroup(groupId) : null;
			IOptionProvider shell = ServiceManager.Shell as IOptionProvider;
			if (group == null && shell != null && shell != provider)
				group = shell.CreateOptionGroup(groupId);
			if (group == null)
				return null;
			// Stored per-user values overwrite the defaults the provider gave, once, before the
			// group is cached.
			LoadGroup(groupId, group);
			groups[groupId] = group;
			return group;
		}

		public object GetValue(string groupId, string optionName)
		{
			IOptionGroup group = GetOptionGroup(groupId);
			if (group == null)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Unknown option group \"{0}\".", groupId), "groupId");
			return group.GetValue(optionName);
		}

		public IOptionGroup StartEditGroup(string groupId)
		{
			IOptionGroup group = GetOptionGroup(groupId);
			if (group == null)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Unknown option group \"{0}\".", groupId), "groupId");
			int count;
			editCounts.TryGetValue(groupId, out count);
			// Only the outermost start takes a snapshot: two starts move the count 0 to 1, taking
			// the snapshot, then 1 to 2 without one.
			if (count == 0)
				snapshots[groupId] = TakeValues(group);
			editCounts[groupId] = count + 1;
			return group;
		}

		/// <summary>
		/// With apply the group is saved and OptionsChanged raised; without it the values return
		/// to those of the last apply or of the start of editing.
		/// </summary>
		public void FinishEditGroup(string groupId, bool apply)
		{
			IOptionGroup group;
			// A group never fetched has nothing to finish, so the call returns without raising
			// anything.
			if (!groups.TryGetValue(groupId, out group))
				return;
			Dictionary<string, object> snapshot;
			snapshots.TryGetValue(groupId, out snapshot);
			if (apply)
			{
				SaveGroup(groupId, group);
				// Refreshing the snapshot means a later discard by an enclosing edit returns to
				// these applied values, not to those from before the edit.
				snapshots[groupId] = TakeValues(group);
			}
			else if (snapshot != null)
				RestoreValues(group, snapshot);

			int count;
			editCounts.TryGetValue(groupId, out count);
			// A finish with no matching start reads a count of 0 and no snapshot, so a discard
			// changes nothing and the entries are simply removed.
			if (count <= 1)
			{
				editCounts.Remove(groupId);
				snapshots.Remove(groupId);
			}
			else
				editCounts[groupId] = count - 1;

			// Raised last, after saving and after the count is updated.
			if (apply)
				OnOptionsChanged(groupId);
		}

		protected virtual void OnOptionsChanged(string groupId)
		{
			if (OptionsChanged != null)
				OptionsChanged(groupId);
		}

		/// <summary>
		/// The option names of a group: a SimpleOptionGroup lists them, any other group exposes
		/// them as public read-write properties.
		/// </summary>
		internal static IList<string> GetOptionNames(IOptionGroup group)
		{
			SimpleOptionGroup simple = group as SimpleOptionGroup;
			if (simple != null)
				return simple.OptionNames;
			List<string> names = new List<string>();
			// Indexers need arguments and are skipped; a property counts as an option only if it
			// can be both read and restored.
			foreach (PropertyInfo property in group.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
					names.Add(property.Name);
			return names;
		}

		private static Dictionary<string, object> TakeValues(IOptionGroup group)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			foreach (string name in GetOptionNames(group))
				values[name] = group.GetValue(name);
			return values;
		}

		private static void RestoreValues(IOptionGroup group, Dictionary<string, object> values)
		{
			foreach (KeyValuePair<string, object> value in values)
				group.SetValue(value.Key, value.Value);
		}
		#endregion

		#region Persistence
		private static string GroupKeyPath(string groupId)
		{
			return RegistryRoot + OptionsKey + @"\" + groupId;
		}

		/// <summary>
		/// A missing key or a read error leaves the values the provider set; errors are traced, not
		/// thrown.
		/// </summary>
		private void LoadGroup(string groupId, IOptionGroup group)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.CurrentUser.OpenSubKey(GroupKeyPath(groupId), false);
				if (key == null)
					return;
				SimpleOptionGroup simple = group as SimpleOptionGroup;
				if (simple != null)
				{
					simple.Load(key);
					return;
				}
				foreach (string name in GetOptionNames(group))
				{
					// Names with no stored value keep their current value.
					object stored = key.GetValue(name);
					if (stored != null)
						group.SetValue(name, SimpleOptionGroup.ConvertValue(stored, group.GetValue(name)));
				}
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
			finally
			{
				if (key != null)
					key.Close();
			}
		}

		private void SaveGroup(string groupId, IOptionGroup group)
		{
			// Unlike LoadGroup, this method catches nothing, so a registry error reaches the
			// caller of FinishEditGroup before the snapshot and edit count are updated.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(GroupKeyPath(groupId));
			if (key == null)
				return;
			try
			{
				SimpleOptionGroup simple = group as SimpleOptionGroup;
				if (simple != null)
				{
					simple.Save(key);
					return;
				}
				foreach (string name in GetOptionNames(group))
				{
					object value = group.GetValue(name);
					// A null value deletes the stored value, so the next load keeps the provider's
					// default. Booleans are stored as DWORD 1 or 0 and enums by their integer
					// value, so a member equal to 2 is stored as 2. Anything else is stored as an
					// invariant string.
					if (value == null)
						key.DeleteValue(name, false);
					else if (value is bool)
						key.SetValue(name, (bool)value ? 1 : 0, RegistryValueKind.DWord);
					else if (value is int || value is Enum)
						key.SetValue(name, Convert.ToInt32(value, CultureInfo.InvariantCulture), RegistryValueKind.DWord);
					else
						key.SetValue(name, SimpleOptionGroup.ToInvariantString(value));
				}
			}
			finally
			{
				key.Close();
			}
		}
		#endregion

		#region Providers
		/// <summary>
		/// The module registered for the group or page id, or the shell when none is registered.
		/// </summary>
		private static IOptionProvider FindProvider(string kind, string id)
		{
			RegistryKey key = null;
			try
			{
				// The path is HKLM\<RegistryRoot>Options\Groups\<id> or ...\Pages\<id>, depending
				// on kind.
				key = Registry.LocalMachine.OpenSubKey(RegistryRoot + OptionsKey + @"\" + kind + @"\" + id, false);
				string module = key != null ? key.GetValue("Module") as string : null;
				if (!string.IsNullOrEmpty(module))
				{
					// A Module value that is not a GUID throws; the error is traced and the shell
					// is returned. A module that is not an IOptionProvider also falls back to the
					// shell.
					IOptionProvider provider = ServiceManager.Modules.LoadModule(new Guid(module)) as IOptionProvider;
					if (provider != null)
						return provider;
				}
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
			finally
			{
				if (key != null)
					key.Close();
			}
			return ServiceManager.Shell as IOptionProvider;
		}

		/// <summary>
		/// The pages listed under HKLM\&lt;RegistryRoot&gt;Options\Pages (values "Caption", "Category",
		/// "Module"); the shell's keyboard page is offered whenever there is a shortcut manager.
		/// </summary>
		internal static List<OptionPageInfo> GetPages()
		{
			List<OptionPageInfo> pages = new List<OptionPageInfo>();
			RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryRoot + OptionsKey + @"\Pages", false);
			if (key != null)
			{
				try
				{
					foreach (string id in key.GetSubKeyNames())
					{
						RegistryKey pageKey = key.OpenSubKey(id, false);
						if (pageKey == null)
							continue;
						try
						{
							pages.Add(new OptionPageInfo(id, pageKey.GetValue("Caption", id) as string, pageKey.GetValue("Category", string.Empty) as string));
						}
						finally
						{
							pageKey.Close();
						}
					}
				}
				finally
				{
					key.Close();
				}
			}
			// The keyboard page is added after the registered pages, and only when no page has
			// that id, compared case-insensitively.
			if (ServiceManager.IsServiceRegistered(typeof(IShortcutManager)) &&
				!pages.Exists(delegate(OptionPageInfo page) { return string.Compare(page.Id, "EnvKeyboard", StringComparison.OrdinalIgnoreCase) == 0; }))
				pages.Add(new OptionPageInfo("EnvKeyboard", ShellSR.OptionsForm_Keyboard, ShellSR.OptionsForm_Environment));
			return pages;
		}

		internal static IOptionPage CreatePage(string id)
		{
			IOptionProvider provider = FindProvider("Pages", id);
			return provider != null ? provider.CreateOptionPage(id) : null;
		}
		#endregion

		#region EditOptions
		/// <summary>
		/// Shows the options dialog with the page pageId selected (the first page when null).
		/// </summary>
		public void EditOptions(string pageId)
		{
			// Pages are read from the registry again each time the dialog opens.
			using (OptionsForm form = new OptionsForm(GetPages(), pageId))
			{
				IWin32Window owner = ServiceManager.MainWindow;
				form.ShowDialog(owner);
			}
		}
		#endregion

		#region IUserSettings
		/// <summary>
		/// The category is the group id; each option is written as an Option element.
		/// </summary>
		public void ExportSettings(string category, XmlTextWriter writer)
		{
			IOptionGroup group = GetOptionGroup(category);
			if (group == null)
				return;
			foreach (string name in GetOptionNames(group))
			{
				object value = group.GetValue(name);
				writer.WriteStartElement("Option");
				writer.WriteAttributeString("Name", name);
				if (value != null)
					writer.WriteAttributeString("Value", SimpleOptionGroup.ToInvariantString(value));
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads the Option elements up to the end tag of the category's element and applies them.
		/// </summary>
		public void ImportSettings(string category, XmlTextReader reader)
		{
			// Runs as an edit: if reading throws, applied stays false and the finally block
			// discards every value set so far.
			IOptionGroup group = StartEditGroup(category);
			bool applied = false;
			try
			{
				IList<string> names = GetOptionNames(group);
				// Stops at the first node that is not an Option element. Skip moves past the whole
				// element. Names the group lacks, and elements without a Value attribute, are
				// ignored.
				while (reader.NodeType == XmlNodeType.Element && reader.Name == "Option")
				{
					string name = reader.GetAttribute("Name");
					string value = reader.GetAttribute("Value");
					if (name != null && value != null && names.Contains(name))
						group.SetValue(name, SimpleOptionGroup.ConvertValue(value, group.GetValue(name)));
					reader.Skip();
				}
				applied = true;
			}
			finally
			{
				FinishEditGroup(category, applied);
			}
		}

		public void ResetSettings(string category)
		{
			IOptionGroup group = GetOptionGroup(category);
			if (group == null)
				return;
			// Resetting is done as an edit, so it ends in a save and OptionsChanged.
			StartEditGroup(category);
			IOptionGroup fresh = null;
			// A fresh group from the provider carries the defaults. If no fresh group is created,
			// nothing changes, but the group is still saved and the event is still raised.
			IOptionProvider provider = FindProvider("Groups", category);
			if (provider != null)
				fresh = provider.CreateOptionGroup(category);
			if (fresh != null)
				foreach (string name in GetOptionNames(fresh))
					group.SetValue(name, fresh.GetValue(name));
			FinishEditGroup(category, true);
		}
		#endregion

		/// <summary>
		/// Drops the cached groups, so the next GetOptionGroup creates them again and reloads them
		/// from the registry.
		/// </summary>
		public void Unload()
		{
			groups.Clear();
			snapshots.Clear();
			editCounts.Clear();
		}
	}

	#region OptionPageInfo
	internal class OptionPageInfo
	{
		public readonly string Id;
		public readonly string Caption;
		public readonly string Category;

		public OptionPageInfo(string id, string caption, string category)
		{
			Id = id;
			// An empty caption falls back to the id, and a null category becomes empty, which puts
			// the page at the root of the tree.
			Caption = string.IsNullOrEmpty(caption) ? id : caption;
			Category = category ?? string.Empty;
		}
	}
	#endregion

	#region OptionsForm
	/// <summary>
	/// The options dialog: a tree of pages by category and the selected page beside it. Pages are
	/// created when first shown; OK validates and applies every created page, Cancel discards.
	/// </summary>
	internal class OptionsForm : Form
	{
		private TreeView tree = new TreeView();
		private Panel pagePanel = new Panel();
		private Button okButton = new Button();
		private Button cancelButton = new Button();
		private Dictionary<string, IOptionPage> createdPages = new Dictionary<string, IOptionPage>();

		public OptionsForm(List<OptionPageInfo> pages, string selectedPageId)
		{
			// Reuses the menu command's text, so "&Options..." becomes "Options".
			Text = ShellSR.ViewOptionsCmdText.Replace("&", string.Empty).TrimEnd('.');
			ClientSize = new Size(640, 440);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;

			tree.Dock = DockStyle.Left;
			tree.Width = 180;
			tree.HideSelection = false;
			pagePanel.Dock = DockStyle.Fill;
			Panel buttons = new Panel();
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 40;
			buttons.Width = ClientSize.Width;
			okButton.Text = GlossaryRes.OkButton;
			okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			okButton.Location = new Point(ClientSize.Width - 170, 8);
			cancelButton.Text = GlossaryRes.CancelButton;
			cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			cancelButton.Location = new Point(ClientSize.Width - 85, 8);
			cancelButton.DialogResult = DialogResult.Cancel;
			buttons.Controls.Add(okButton);
			buttons.Controls.Add(cancelButton);
			// Docked controls are laid out from the last one added: the buttons take the full
			// bottom strip, the tree goes to the left above them, and the panel fills the rest.
			Controls.Add(pagePanel);
			Controls.Add(tree);
			Controls.Add(buttons);
			AcceptButton = okButton;
			CancelButton = cancelButton;

			TreeNode selected = null, first = null;
			foreach (OptionPageInfo page in pages)
			{
				TreeNodeCollection nodes = tree.Nodes;
				if (page.Category.Length > 0)
				{
					TreeNode category = null;
					// A category node is found by its text, so pages with the same category share
					// one node.
					foreach (TreeNode node in tree.Nodes)
						if (node.Text == page.Category)
							category = node;
					if (category == null)
						category = tree.Nodes.Add(page.Category);
					nodes = category.Nodes;
				}
				TreeNode pageNode = nodes.Add(page.Caption);
				pageNode.Tag = page.Id;
				if (first == null)
					first = pageNode;
				// Ids are compared case-insensitively; a null selectedPageId matches nothing, and
				// the first page is shown instead.
				if (string.Compare(page.Id, selectedPageId, StringComparison.OrdinalIgnoreCase) == 0)
					selected = pageNode;
			}
			tree.ExpandAll();
			// Attached before SelectedNode is set, so setting it creates and shows the initial
			// page.
			tree.AfterSelect += new TreeViewEventHandler(tree_AfterSelect);
			okButton.Click += new EventHandler(okButton_Click);
			tree.SelectedNode = selected ?? first;
		}

		private void tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			string id = e.Node.Tag as string;
			if (id == null)
				return;
			IOptionPage page;
			// The entry is stored even when the page is null, so creating it is not tried again.
			// LoadToControls runs only on first show, so moving between pages keeps unsaved edits.
			if (!createdPages.TryGetValue(id, out page))
			{
				page = OptionService.CreatePage(id);
				createdPages[id] = page;
				if (page != null)
					page.LoadToControls();
			}
			// Removing the old page from the panel does not dispose it; it stays in createdPages
			// for OK or close.
			pagePanel.Controls.Clear();
			Control control = page as Control;
			if (control != null)
			{
				control.Dock = DockStyle.Fill;
				pagePanel.Controls.Add(control);
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Every page is validated before any page applies. An exception stops the OK, is
				// passed to HandleException, and leaves the dialog open.
				foreach (IOptionPage page in createdPages.Values)
					if (page != null)
						page.ValidateControls();
				foreach (IOptionPage page in createdPages.Values)
					if (page != null)
						page.ApplyChanges();
				// Cleared before closing, so OnFormClosed finds no applied pages to discard.
				createdPages.Clear();
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				ServiceManager.HandleException(this, ex);
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// After Cancel or any other close, every page created and not applied discards its
			// edits.
			foreach (IOptionPage page in createdPages.Values)
				if (page != null)
					page.DiscardChanges();
			createdPages.Clear();
			base.OnFormClosed(e);
		}
	}
	#endregion
}
