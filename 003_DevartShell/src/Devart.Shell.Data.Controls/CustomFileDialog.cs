/*
 * Holds the settings for an open or save dialog. ShowDialog builds a fresh common file dialog of
 * the chosen type, copies the settings into it, shows it and disposes it afterwards. Only an OK
 * result copies FileName, FileNames and FilterIndex back, so a cancelled dialog leaves the
 * previous values in place. Encoding is only stored here, and ShowDialog neither reads nor sets
 * it.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace Devart.Shell.Data.Controls
{
	public enum FileDialogType
	{
		OpenDialog,
		SaveDialog
	}

	/// <summary>
	/// The shell's open and save file dialog: the common file dialog of the chosen type, plus the
	/// encoding to read or write the files with (null: detect when opening, keep when saving).
	/// </summary>
	public class CustomFileDialog : Component
	{
		private FileDialogType fileDialogType = FileDialogType.OpenDialog;
		private string filter = string.Empty;
		/// <summary>
		/// This index is one-based, as the common file dialog counts filters, so 1 selects the
		/// first description and pattern pair in Filter.
		/// </summary>
		private int filterIndex = 1;
		private bool multiselect;
		private bool restoreDirectory;
		private string initialDirectory = string.Empty;
		private string title = string.Empty;
		private string fileName = string.Empty;
		/// <summary>
		/// This stays an empty array, never null, until the first OK result.
		/// </summary>
		private string[] fileNames = new string[0];
		private Encoding encoding;

		public FileDialogType FileDialogType { get { return fileDialogType; } set { fileDialogType = value; } }
		/// <summary>
		/// A null assigned to these string setters is stored as the empty string, so the dialog
		/// never receives null.
		/// </summary>
		public string Filter { get { return filter; } set { filter = value ?? string.Empty; } }
		public int FilterIndex { get { return filterIndex; } set { filterIndex = value; } }
		public bool Multiselect { get { return multiselect; } set { multiselect = value; } }
		public bool RestoreDirectory { get { return restoreDirectory; } set { restoreDirectory = value; } }
		public string InitialDirectory { get { return initialDirectory; } set { initialDirectory = value ?? string.Empty; } }
		public string Title { get { return title; } set { title = value ?? string.Empty; } }
		public string FileName { get { return fileName; } set { fileName = value ?? string.Empty; } }
		public string[] FileNames { get { return fileNames; } }
		public Encoding Encoding { get { return encoding; } set { encoding = value; } }

		public DialogResult ShowDialog(IWin32Window owner)
		{
			FileDialog dialog;
			if (fileDialogType == FileDialogType.OpenDialog)
			{
				OpenFileDialog open = new OpenFileDialog();
				// Only the open dialog gets Multiselect, so a save dialog ignores that setting.
				open.Multiselect = multiselect;
				dialog = open;
			}
			else
				dialog = new SaveFileDialog();
			using (dialog)
			{
				dialog.Filter = filter;
				dialog.FilterIndex = filterIndex;
				dialog.RestoreDirectory = restoreDirectory;
				dialog.InitialDirectory = initialDirectory;
				dialog.Title = title;
				dialog.FileName = fileName;
				DialogResult result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
				if (result == DialogResult.OK)
				{
					fileName = dialog.FileName;
					fileNames = dialog.FileNames;
					// Keeping the filter the user picked last makes the next ShowDialog start on
					// it.
					filterIndex = dialog.FilterIndex;
				}
				return result;
			}
		}
	}
}
