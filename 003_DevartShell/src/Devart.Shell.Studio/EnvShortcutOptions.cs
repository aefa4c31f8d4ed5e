/*
 * Lists the commands that can take a key mapping, lets the user record a key combination in a
 * read-only box, and keeps each change in a per-command pending map. Assign and Remove edit only
 * that map and the list text. ApplyChanges writes the pending keys to the ShortcutManager and
 * saves them, DiscardChanges drops them, and Reset resets the manager's settings straight away and
 * reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// The Keyboard page of the options dialog: lists the commands with their shortcuts and lets
	/// the user press a new key combination for the selected command. Changes reach the shortcut
	/// manager only on ApplyChanges.
	/// </summary>
	public class EnvShortcutOptions : UserControl, IOptionPage
	{
		private ListView lvCommands = new ListView();
		private TextBox edShortcut = new TextBox();
		private Label lbHint = new Label();
		private Button btAssign = new Button();
		private Button btRemove = new Button();
		private Button btReset = new Button();
		/// <summary>
		/// Keys chosen since the last load, per command; Keys.None means the shortcut is removed,
		/// and a command changed twice keeps the last value.
		/// </summary>
		private Dictionary<ICommand, Keys> pending = new Dictionary<ICommand, Keys>();
		/// <summary>
		/// The last accepted combination, or Keys.None when nothing valid is pressed yet; a new
		/// selection in the list clears it.
		/// </summary>
		private Keys pressedKeys = Keys.None;

		public EnvShortcutOptions()
		{
			lvCommands.View = View.Details;
			lvCommands.FullRowSelect = true;
			lvCommands.HideSelection = false;
			lvCommands.MultiSelect = false;
			lvCommands.Columns.Add("Command", 260);
			lvCommands.Columns.Add("Shortcut", 140);
			lvCommands.Dock = DockStyle.Fill;
			lvCommands.SelectedIndexChanged += new EventHandler(lvCommands_SelectedIndexChanged);

			Panel bottom = new Panel();
			bottom.Dock = DockStyle.Bottom;
			bottom.Height = 64;
			lbHint.SetBounds(0, 6, 400, 16);
			lbHint.Text = "Press shortcut keys:";
			edShortcut.SetBounds(0, 26, 200, 20);
			edShortcut.ReadOnly = true;
			edShortcut.ShortcutsEnabled = false;
			edShortcut.KeyDown += new KeyEventHandler(edShortcut_KeyDown);
			btAssign.SetBounds(210, 24, 75, 23);
			btAssign.Text = "Assign";
			btAssign.Click += new EventHandler(btAssign_Click);
			btRemove.SetBounds(290, 24, 75, 23);
			btRemove.Text = "Remove";
			btRemove.Click += new EventHandler(btRemove_Click);
			btReset.SetBounds(370, 24, 75, 23);
			btReset.Text = "Reset";
			btReset.Click += new EventHandler(btReset_Click);
			bottom.Controls.AddRange(new Control[] { lbHint, edShortcut, btAssign, btRemove, btReset });

			Controls.Add(lvCommands);
			Controls.Add(bottom);
			Size = new Size(460, 360);
		}

		/// <summary>
		/// Null when the shortcut service is not a ShortcutManager; the list then stays empty and
		/// ApplyChanges does nothing.
		/// </summary>
		private static ShortcutManager Manager
		{
			get { return ServiceManager.Shortcuts as ShortcutManager; }
		}

		public string HelpKeyword
		{
			get { return null; }
		}

		/// <summary>
		/// Lists every command that may get a shortcut, with its current keys.
		/// </summary>
		public void LoadToControls()
		{
			// Reloading, including after Reset, drops choices that were not applied.
			pending.Clear();
			lvCommands.BeginUpdate();
			try
			{
				lvCommands.Items.Clear();
				ICommandService commands = ServiceManager.Commands;
				ShortcutManager manager = Manager;
				// The return still runs EndUpdate in the finally block and leaves the list empty.
				if (commands == null || manager == null)
					return;
				foreach (ICommand command in commands.Commands)
				{
					Command cmd = command as Command;
					if (string.IsNullOrEmpty(command.Text) || (cmd != null && (cmd.Behaviour & CommandBehaviour.NoKeyMappingAssign) != 0))
						continue;
					// A command "&Open" in category "File" is listed as "File.Open".
					string text = command.Text.Replace("&", string.Empty);
					if (cmd != null && !string.IsNullOrEmpty(cmd.Category))
						text = cmd.Category + "." + text;
					ListViewItem item = new ListViewItem(new string[] { text, ShortcutManager.KeysToString(manager.GetShortcut(command.Name, command.Group)) });
					item.Tag = command;
					lvCommands.Items.Add(item);
				}
			}
			finally
			{
				lvCommands.EndUpdate();
			}
		}

		public void ValidateControls()
		{
		}

		public void ApplyChanges()
		{
			ShortcutManager manager = Manager;
			// With nothing pending, nothing is written and Save is not called.
			if (manager == null || pending.Count == 0)
				return;
			foreach (KeyValuePair<ICommand, Keys> change in pending)
				manager.SetShortcut(change.Key.Name, change.Key.Group, change.Value);
			manager.Save();
			// Cleared so a second ApplyChanges does not write the same keys again.
			pending.Clear();
		}

		public void DiscardChanges()
		{
			pending.Clear();
		}

		private ListViewItem SelectedItem
		{
			get { return lvCommands.SelectedItems.Count > 0 ? lvCommands.SelectedItems[0] : null; }
		}

		/// <summary>
		/// Conflicts are found by comparing the text in the Shortcut column, so only commands
		/// listed on this page are checked; each command that loses the combination is stored as
		/// Keys.None.
		/// </summary>
		private void SetPending(ListViewItem item, Keys keys)
		{
			// A combination belongs to one command only, so any other command holding it loses it.
			if (keys != Keys.None)
				foreach (ListViewItem other in lvCommands.Items)
					if (other != item && other.SubItems[1].Text == ShortcutManager.KeysToString(keys))
					{
						other.SubItems[1].Text = string.Empty;
						pending[(ICommand)other.Tag] = Keys.None;
					}
			item.SubItems[1].Text = ShortcutManager.KeysToString(keys);
			pending[(ICommand)item.Tag] = keys;
		}

		private void lvCommands_SelectedIndexChanged(object sender, EventArgs e)
		{
			pressedKeys = Keys.None;
			edShortcut.Text = string.Empty;
			lbHint.Text = "Press shortcut keys:";
		}

		private void edShortcut_KeyDown(object sender, KeyEventArgs e)
		{
			// Keeps the keystroke from reaching the text box as typed input; the box shows only
			// the formatted combination.
			e.SuppressKeyPress = true;
			Keys key = e.KeyCode;
			// A modifier pressed alone leaves the previous combination in place; Keys.Menu is the
			// Alt key.
			if (key == Keys.ControlKey || key == Keys.ShiftKey || key == Keys.Menu)
				return;
			// A plain letter or digit would take the key from typing; it needs Ctrl or Alt.
			bool plain = (e.Modifiers & (Keys.Control | Keys.Alt)) == 0 && key >= Keys.D0 && key <= Keys.Z;
			// Shift+A is rejected because Shift alone is not enough, while Ctrl+A and F5 are
			// accepted (F5 lies outside D0..Z).
			if (plain)
			{
				pressedKeys = Keys.None;
				edShortcut.Text = string.Empty;
				lbHint.Text = ShellSR.ShortcutInvalidKeyCombination;
				return;
			}
			// KeyData carries the modifiers too, so Ctrl+Shift+S is kept as one value.
			pressedKeys = e.KeyData;
			edShortcut.Text = ShortcutManager.KeysToString(pressedKeys);
			lbHint.Text = "Press shortcut keys:";
		}

		private void btAssign_Click(object sender, EventArgs e)
		{
			ListViewItem item = SelectedItem;
			// Needs both a selected row and an accepted combination.
			if (item != null && pressedKeys != Keys.None)
				SetPending(item, pressedKeys);
		}

		private void btRemove_Click(object sender, EventArgs e)
		{
			ListViewItem item = SelectedItem;
			if (item != null)
				SetPending(item, Keys.None);
		}

		/// <summary>
		/// Returns every shortcut to its default at once, after the user agrees.
		/// </summary>
		private void btReset_Click(object sender, EventArgs e)
		{
			ShortcutManager manager = Manager;
			// The question is asked only when a ShortcutManager exists.
			if (manager == null || !ServiceManager.Messages.AskQuestion(this, ShellSR.ShortcutResetQuestion))
				return;
			// Takes effect at once, not through ApplyChanges; the reload that follows rebuilds the
			// list and clears pending changes.
			manager.ResetSettings("Shortcuts");
			LoadToControls();
		}
	}
}
