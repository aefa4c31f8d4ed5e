using System;
using System.Collections;

namespace Devart.Shell
{
	/// <summary>
	/// A document that is read from and written to a file.
	/// </summary>
	public interface IPersistFileFormat
	{
		string FileName { get; }
		void Load(string fileName);
		/// <summary>
		/// Writes the document in the format of GetFormatList at formatIndex; with saveCopy the
		/// document keeps its own file name.
		/// </summary>
		void Save(string fileName, int formatIndex, bool saveCopy);
		/// <summary>
		/// Fills the list with file dialog filters of the formats the document can be saved in.
		/// </summary>
		void GetFormatList(IList formatList, ref int currentFormatIndex);
	}

	/// <summary>
	/// An item of a project.
	/// </summary>
	public interface IProjectItem
	{
	}

	/// <summary>
	/// The project service's part that opens and closes projects in the workspace.
	/// </summary>
	public interface IProjectWorkspace
	{
		/// <summary>
		/// Opens the file as a project; false when it is none.
		/// </summary>
		bool OpenProject(string fileName);
		bool IsProjectOpened(IProject project);
		bool AddProject(IProject project);
		/// <summary>
		/// Removes the project, or all projects for null; false when the user cancels.
		/// </summary>
		bool RemoveProject(IProject project);
	}

	#region FilterUsages
	/// <summary>
	/// What a file dialog filter is built for.
	/// </summary>
	[Flags]
	public enum FilterUsages
	{
		Read = 0x1,
		Write = 0x2,
		ProjectItem = 0x4,
		SearchIn = 0x8
	}
	#endregion

	#region ItemSaveInfo
	/// <summary>
	/// A document or project to save, how, and under which name (null keeps its own).
	/// </summary>
	public class ItemSaveInfo
	{
		private object item;
		private SaveOptions saveOptions;
		private string newMoniker;

		public ItemSaveInfo(object item, SaveOptions saveOptions, string newMoniker)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			this.item = item;
			this.saveOptions = saveOptions;
			this.newMoniker = newMoniker;
		}

		public object Item { get { return item; } }
		public SaveOptions SaveOptions { get { return saveOptions; } }
		public string NewMoniker { get { return newMoniker; } }
	}
	#endregion
}
