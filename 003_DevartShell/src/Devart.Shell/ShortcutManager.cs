using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Devart.Common;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// Maps key combinations to commands. The defaults come from HKLM\&lt;RegistryRoot&gt;Shortcuts,
	/// the user's own mapping from HKCU\&lt;RegistryRoot&gt;Shortcuts; each value is named
	/// "Group.Command" and holds the keys as text (for example "Ctrl+Shift+F"). While installed as
	/// a message filter the manager sees every key of the application: it raises KeyDown and KeyUp
	/// and invokes the command mapped to the keys.
	/// </summary>
	public class ShortcutManager : IShortcutManager, IMessageFilter, IDisposable
	{
		private const string ShortcutsKey = "Shortcuts";
		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;
		private const int WM_SYSKEYDOWN = 0x104;
		private const int WM_SYSKEYUP = 0x105;

		private static readonly KeysConverter keysConverter = new KeysConverter();

		private Dictionary<string, Keys> defaults = new Dictionary<string, Keys>(StringComparer.Ordinal);
		private Dictionary<string, Keys> shortcuts = new Dictionary<string, Keys>(StringComparer.Ordinal);
		private bool inCommandShortcutProcessing;
		private bool filterInstalled;

		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;

		public ShortcutManager()
		{
			Read(Registry.LocalMachine, defaults);
			foreach (KeyValuePair<string, Keys> entry in defaults)
				shortcuts[entry.Key] = entry.Value;
			Read(Registry.CurrentUser, shortcuts);
			Application.AddMessageFilter(this);
			filterInstalled = true;
		}

		/// <summary>
		/// True while a command runs because its shortcut was pressed.
		/// </summary>
		public bool InCommandShortcutProcessing
		{
			get { return inCommandShortcutProcessing; }
		}

		private static string RegistryPath
		{
			get { return ServiceManager.Shell.RegistryRoot + ShortcutsKey; }
		}

		private static string Key(string commandName, string group)
		{
			return group + "." + commandName;
		}

		#region Mapping
		/// <summary>
		/// Keys.None removes the shortcut. A key combination can belong to one command only, so it
		/// is taken from any other command first.
		/// </summary>
		public void SetShortcut(string commandName, string group, Keys keys)
		{
			if (keys != Keys.None)
				foreach (string name in new List<string>(shortcuts.Keys))
					if (shortcuts[name] == keys)
						shortcuts[name] = Keys.None;
			shortcuts[Key(commandName, group)] = keys;
		}

		public Keys GetShortcut(string commandName, string group)
		{
			Keys keys;
			shortcuts.TryGetValue(Key(commandName, group), out keys);
			return keys;
		}

		/// <summary>
		/// The command mapped to the keys, or null.
		/// </summary>
		public ICommand FindCommand(Keys keys)
		{
			if (keys == Keys.None)
				return null;
			foreach (KeyValuePair<string, Keys> entry in shortcuts)
			{
				if (entry.Value != keys)
					continue;
				int dot = entry.Key.LastIndexOf('.');
				ICommandService commands = ServiceManager.Commands;
				if (commands != null && dot > 0)
					return commands.FindCommand(entry.Key.Substring(dot + 1), entry.Key.Substring(0, dot));
			}
			return null;
		}

		public static string KeysToString(Keys keys)
		{
			return keys == Keys.None ? string.Empty : keysConverter.ConvertToInvariantString(keys);
		}

		public static Keys StringToKeys(string text)
		{
			if (string.IsNullOrEmpty(text))
				return Keys.None;
			return (Keys)keysConverter.ConvertFromInvariantString(text);
		}
		#endregion

		#region Keys
		/// <summary>
		/// Invokes the command mapped to the keys; true when a command took them. While a modal
		/// dialog disables the main window the keys are the dialog's own.
		/// </summary>
		public bool ProcessShortcut(Keys keys)
		{
			ICommand command = FindCommand(keys);
			IWin32Window main = ServiceManager.MainWindow;
			if (command == null || (main != null && main.Handle != IntPtr.Zero && !UnsafeNativeMethods.IsWindowEnabled(main.Handle)))
				return false;
			CommandService commandService = ServiceManager.Commands as CommandService;
			inCommandShortcutProcessing = true;
			try
			{
				CommandStatus status = commandService != null
					? commandService.InvokeCommand(command, null)
					: ServiceManager.Commands.InvokeCommand(command.Name, command.Group, null);
				return status != CommandStatus.NotSupported && status != CommandStatus.Disabled && status != CommandStatus.Invisible;
			}
			finally
			{
				inCommandShortcutProcessing = false;
			}
		}

		/// <summary>
		/// Raises KeyDown; unless a handler marks the key handled, runs the mapped command.
		/// </summary>
		public bool OnKeyDown(Keys keyData)
		{
			KeyEventArgs e = new KeyEventArgs(keyData);
			if (KeyDown != null)
				KeyDown(this, e);
			if (e.Handled)
				return true;
			return ProcessShortcut(keyData);
		}

		public bool OnKeyUp(Keys keyData)
		{
			KeyEventArgs e = new KeyEventArgs(keyData);
			if (KeyUp != null)
				KeyUp(this, e);
			return e.Handled;
		}

		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			try
			{
				Keys keyData = (Keys)(int)m.WParam.ToInt64() | Control.ModifierKeys;
				switch (m.Msg)
				{
					case WM_KEYDOWN:
					case WM_SYSKEYDOWN:
						return OnKeyDown(keyData);
					case WM_KEYUP:
					case WM_SYSKEYUP:
						return OnKeyUp(keyData);
				}
			}
			catch (Exception ex)
			{
				ServiceManager.HandleException(this, ex);
			}
			return false;
		}
		#endregion

		#region Persistence
		private static void Read(RegistryKey root, Dictionary<string, Keys> target)
		{
			RegistryKey key = null;
			try
			{
				key = root.OpenSubKey(RegistryPath, false);
				if (key == null)
					return;
				foreach (string name in key.GetValueNames())
				{
					try
					{
						target[name] = StringToKeys(key.GetValue(name) as string);
					}
					catch (Exception ex)
					{
						Tracer.WriteException(ex);
					}
				}
			}
			finally
			{
				if (key != null)
					key.Close();
			}
		}

		/// <summary>
		/// Writes the mapping to HKCU, replacing what was there.
		/// </summary>
		public void Save()
		{
			try
			{
				Registry.CurrentUser.DeleteSubKeyTree(RegistryPath);
			}
			catch (ArgumentException)
			{
			}
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath);
			if (key == null)
				return;
			try
			{
				foreach (KeyValuePair<string, Keys> entry in shortcuts)
					key.SetValue(entry.Key, KeysToString(entry.Value));
			}
			finally
			{
				key.Close();
			}
		}

		/// <summary>
		/// One Shortcut element per mapped command, inside the element the caller has opened.
		/// </summary>
		public void SaveToXml(XmlTextWriter writer)
		{
			foreach (KeyValuePair<string, Keys> entry in shortcuts)
			{
				writer.WriteStartElement("Shortcut");
				writer.WriteAttributeString("Command", entry.Key);
				writer.WriteAttributeString("Keys", KeysToString(entry.Value));
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads the Shortcut elements from the reader's position up to the end tag of the
		/// enclosing element, replacing the current mapping.
		/// </summary>
		public void LoadFromXml(XmlTextReader reader)
		{
			Dictionary<string, Keys> loaded = new Dictionary<string, Keys>(StringComparer.Ordinal);
			while (reader.NodeType == XmlNodeType.Element && reader.Name == "Shortcut")
			{
				string command = reader.GetAttribute("Command");
				if (!string.IsNullOrEmpty(command))
					loaded[command] = StringToKeys(reader.GetAttribute("Keys"));
				reader.Skip();
			}
			shortcuts = loaded;
		}

		/// <summary>
		/// Returns to the default mapping and saves it.
		/// </summary>
		public void ResetSettings(string category)
		{
			shortcuts = new Dictionary<string, Keys>(defaults, StringComparer.Ordinal);
			Save();
		}
		#endregion

		public void Dispose()
		{
			if (filterInstalled)
			{
				Application.RemoveMessageFilter(this);
				filterInstalled = false;
			}
		}
	}
}
