using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	#region FileItemInfo
	/// <summary>
	/// A template of the New Item dialog: the file it creates and the editor that opens it.
	/// </summary>
	internal sealed class FileItemInfo
	{
		private string displayName;
		private string description;
		private string pattern;
		private Guid factoryId;
		private string initialViewName;
		private string codeTemplate;
		private int imageId;

		/// <summary>
		/// A pattern without "{0}" gets it before the extension, so "Readme.txt" becomes
		/// "Readme{0}.txt" and numbered names can be made from it.
		/// </summary>
		public FileItemInfo(string displayName, string description, string pattern, Guid factoryId, string initialViewName, string codeTemplate, int imageId)
		{
			if (string.IsNullOrEmpty(pattern))
				throw new ArgumentNullException("pattern");
			if (pattern.IndexOf("{0}", StringComparison.Ordinal) < 0)
				pattern = Path.GetFileNameWithoutExtension(pattern) + "{0}" + Path.GetExtension(pattern);
			this.displayName = displayName;
			this.description = description;
			this.pattern = pattern;
			this.factoryId = factoryId;
			this.initialViewName = initialViewName;
			this.codeTemplate = codeTemplate;
			this.imageId = imageId;
		}

		public string DisplayName
		{
			get { return displayName; }
		}

		public string Description
		{
			get { return description; }
		}

		/// <summary>
		/// The file name format; {0} is the number of the new file, as in "Script{0}.sql".
		/// </summary>
		public string Pattern
		{
			get { return pattern; }
		}

		/// <summary>
		/// The editor factory of the new document; Guid.Empty chooses it by the file's extension.
		/// </summary>
		public Guid FactoryId
		{
			get { return factoryId; }
		}

		/// <summary>
		/// The logical view shown first, or null for the editor's default view.
		/// </summary>
		public string InitialViewName
		{
			get { return initialViewName; }
		}

		/// <summary>
		/// The code inserted into the new document's code view, or null.
		/// </summary>
		public string CodeTemplate
		{
			get { return codeTemplate; }
		}

		/// <summary>
		/// The id of the template's image in the image repository, or -1.
		/// </summary>
		public int ImageId
		{
			get { return imageId; }
		}

		public override string ToString()
		{
			return displayName;
		}
	}
	#endregion

	#region GroupInfo
	/// <summary>
	/// A group (category) of New Item templates.
	/// </summary>
	internal sealed class GroupInfo
	{
		private string key;
		private string displayName;
		private string description;
		private List<FileItemInfo> items = new List<FileItemInfo>();

		public GroupInfo(string key, string displayName, string description)
		{
			this.key = key;
			this.displayName = displayName;
			this.description = description;
		}

		/// <summary>
		/// The lower-case name by which callers ask for the group.
		/// </summary>
		public string Key
		{
			get { return key; }
		}

		public string DisplayName
		{
			get { return displayName; }
		}

		public string Description
		{
			get { return description; }
		}

		public List<FileItemInfo> Items
		{
			get { return items; }
		}

		public override string ToString()
		{
			return displayName;
		}
	}
	#endregion

	#region NewItemInfoCollector
	/// <summary>
	/// Gathers the New Item templates: the shell's own Miscellaneous Files group (text and XML
	/// files), then the groups registered under HKLM\&lt;RegistryRoot&gt;NewItems\&lt;group&gt;
	/// with the values "DisplayName" and "Description". Each subkey of a group is a template with
	/// "DisplayName", "Description", "Pattern" (required, such as "Script{0}.sql"), "Factory"
	/// (editor factory GUID), "View" (logical view), "Image" (image id) and "Template" (code to
	/// insert). A registered group with an existing key adds its templates to that group.
	/// </summary>
	internal static class NewItemInfoCollector
	{
		private const string NewItemsKey = "NewItems";
		private const string MiscFilesKey = "miscfiles";

		private static List<GroupInfo> groups = new List<GroupInfo>();
		private static Hashtable groupTable = new Hashtable();

		/// <summary>
		/// The groups in the order they were found.
		/// </summary>
		public static List<GroupInfo> Groups
		{
			get { return groups; }
		}

		/// <summary>
		/// The groups by their lower-case key.
		/// </summary>
		public static Hashtable GroupTable
		{
			get { return groupTable; }
		}

		/// <summary>
		/// Gathers the templates anew. A template or group that can't be read is traced and
		/// skipped.
		/// </summary>
		public static void GatherInfo()
		{
			groups = new List<GroupInfo>();
			groupTable = new Hashtable();

			GroupInfo misc = AddGroup(MiscFilesKey, ShellSR.MiscFilesDisplayName, ShellSR.MiscFilesDescription);
			misc.Items.Add(new FileItemInfo(ShellSR.TextFileDisplayName, ShellSR.TextFileDescription, "TextFile{0}.txt", Guid.Empty, null, null, -1));
			misc.Items.Add(new FileItemInfo(ShellSR.XmlFileDisplayName, ShellSR.XmlFileDescription, "XmlFile{0}.xml", Guid.Empty, null, null, -1));

			RegistryKey root = null;
			try
			{
				root = Registry.LocalMachine.OpenSubKey(ServiceManager.Shell.RegistryRoot + NewItemsKey, false);
				if (root == null)
					return;
				foreach (string groupName in root.GetSubKeyNames())
				{
					using (RegistryKey groupKey = root.OpenSubKey(groupName, false))
					{
						if (groupKey == null)
							continue;
						string key = groupName.ToLower(CultureInfo.InvariantCulture);
						GroupInfo group = groupTable[key] as GroupInfo;
						if (group == null)
							group = AddGroup(key, groupKey.GetValue("DisplayName", groupName) as string, groupKey.GetValue("Description") as string);
						foreach (string itemName in groupKey.GetSubKeyNames())
						{
							try
							{
								using (RegistryKey itemKey = groupKey.OpenSubKey(itemName, false))
									if (itemKey != null)
										group.Items.Add(ReadItem(itemName, itemKey));
							}
							catch (Exception ex)
							{
								Tracer.WriteException(ex);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
			finally
			{
				if (root != null)
					root.Close();
			}
		}

		private static GroupInfo AddGroup(string key, string displayName, string description)
		{
			GroupInfo group = new GroupInfo(key, displayName, description);
			groups.Add(group);
			groupTable[key] = group;
			return group;
		}

		private static FileItemInfo ReadItem(string name, RegistryKey key)
		{
			string factory = key.GetValue("Factory") as string;
			object template = key.GetValue("Template");
			if (template is string[])
				template = string.Join(Environment.NewLine, (string[])template);
			return new FileItemInfo(key.GetValue("DisplayName", name) as string, key.GetValue("Description") as string,
				key.GetValue("Pattern") as string, string.IsNullOrEmpty(factory) ? Guid.Empty : new Guid(factory),
				key.GetValue("View") as string, template as string, Convert.ToInt32(key.GetValue("Image", -1), CultureInfo.InvariantCulture));
		}
	}
	#endregion
}
