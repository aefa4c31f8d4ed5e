using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Ole.UndoManager;

namespace Devart.Shell
{
	#region DocumentView
	/// <summary>
	/// A view of a document: its name, caption, UI and shortcut contexts, image and control.
	/// </summary>
	public class DocumentView : IDocumentView
	{
		private string name;
		private string caption;
		private string uiContext;
		private string shortcutContext;
		private int imageIndex;
		private IDocumentViewControl control;
		private bool visible;

		public DocumentView(string name, string caption, string uiContext, string shortcutContext, int imageIndex)
		{
			this.name = name;
			this.caption = caption;
			this.uiContext = uiContext;
			this.shortcutContext = shortcutContext;
			this.imageIndex = imageIndex;
		}

		public string Name { get { return name; } }
		public string Caption { get { return caption; } }
		public string UIContext { get { return uiContext; } }
		public string ShortcutContext { get { return shortcutContext; } }
		public int ImageIndex { get { return imageIndex; } }

		public IDocumentViewControl Control
		{
			get { return control; }
			set { control = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}
	}
	#endregion

	#region DocumentViewCollection
	public class DocumentViewCollection : IDocumentViewCollection, IEnumerable
	{
		private List<IDocumentView> items = new List<IDocumentView>();

		public int Count { get { return items.Count; } }

		public IDocumentView this[int index] { get { return items[index]; } }

		/// <summary>
		/// The view with the name (case ignored), or null.
		/// </summary>
		public IDocumentView this[string name]
		{
			get
			{
				foreach (IDocumentView view in items)
					if (string.Compare(view.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
						return view;
				return null;
			}
		}

		public void Add(IDocumentView view)
		{
			items.Add(view);
		}

		public void Remove(IDocumentView view)
		{
			items.Remove(view);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
	#endregion

	#region Document
	/// <summary>
	/// The base of the shell's documents: moniker, name, views, window, modified and read-only
	/// state. Undo goes through the document's OLE undo manager when it has one.
	/// </summary>
	public abstract class Document : IDocument, IDisposable
	{
		protected DocumentViewCollection views = new DocumentViewCollection();
		protected string name;
		protected bool isNew = true;
		private string fileName;
		private Guid editorFactoryId;
		private IHierarchy hierarchy;
		private INode item;
		private string initialView;
		private IDocumentWindow window;
		private bool modified;
		private bool readOnly;
		private bool disposed;

		protected Document(IHierarchy hierarchy, INode item, string initialView)
		{
			this.hierarchy = hierarchy;
			this.item = item;
			this.initialView = initialView;
		}

		#region Properties
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public virtual string Moniker
		{
			get { return fileName; }
		}

		public Guid EditorFactoryId
		{
			get { return editorFactoryId; }
			set { editorFactoryId = value; }
		}

		public IDocumentWindow Window
		{
			get { return window; }
			set { window = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public bool IsNew
		{
			get { return isNew; }
			set { isNew = value; }
		}

		public virtual bool Modified
		{
			get { return modified; }
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set
			{
				if (readOnly == value)
					return;
				readOnly = value;
				if (window != null)
					window.OnDocumentStateChanged();
			}
		}

		public IDocumentViewCollection Views
		{
			get { return views; }
		}

		public string InitialView
		{
			get { return initialView; }
		}

		public INode Item
		{
			get { return item; }
		}

		public IHierarchy Hierarchy
		{
			get { return hierarchy; }
		}

		public virtual int ImageId
		{
			get { return -1; }
		}

		public virtual Control OutlineControl
		{
			get { return null; }
		}

		public virtual object UndoManager
		{
			get { return null; }
		}

		public virtual bool CanUndo
		{
			get { return HasUnits(true); }
		}

		public virtual bool CanRedo
		{
			get { return HasUnits(false); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// The view name for the logical view: the view of that name, else empty.
		/// </summary>
		public virtual string MapLogicalView(string logicalViewName)
		{
			IDocumentView view = string.IsNullOrEmpty(logicalViewName) ? null : views[logicalViewName];
			return view != null ? view.Name : string.Empty;
		}

		public virtual void SetModified(bool modified)
		{
			// Notified also when the flag stays: a derived document may keep its own (an editor's).
			this.modified = modified;
			if (window != null)
				window.OnDocumentStateChanged();
		}

		public virtual void OpenView(IDocumentView view)
		{
			view.Visible = true;
		}

		/// <summary>
		/// The document service closes the document; its window goes with it.
		/// </summary>
		public virtual void OnClose()
		{
			if (window != null)
				window.OnDocumentClosed();
		}

		/// <summary>
		/// Creates the control of the view; the base has none to create.
		/// </summary>
		protected virtual void CreateViewControl(IDocumentView view)
		{
		}

		/// <summary>
		/// Whether text read from a file may be opened; every text may in the base.
		/// </summary>
		protected virtual bool CanOpenText(string text)
		{
			return true;
		}

		public virtual void Load(string fileName)
		{
			throw new NotSupportedException();
		}

		public virtual void Save(string fileName, int formatIndex, bool saveCopy)
		{
			throw new NotSupportedException();
		}

		public virtual void GetFormatList(IList formatList, ref int currentFormatIndex)
		{
		}

		public virtual void Undo()
		{
			IOleUndoManager manager = UndoManager as IOleUndoManager;
			if (manager != null)
				manager.UndoTo(null);
		}

		public virtual void Redo()
		{
			IOleUndoManager manager = UndoManager as IOleUndoManager;
			if (manager != null)
				manager.RedoTo(null);
		}

		private bool HasUnits(bool undo)
		{
			IOleUndoManager manager = UndoManager as IOleUndoManager;
			if (manager == null)
				return false;
			IEnumOleUndoUnits units;
			if ((undo ? manager.EnumUndoable(out units) : manager.EnumRedoable(out units)) != 0 || units == null)
				return false;
			IOleUndoUnit[] unit = new IOleUndoUnit[1];
			int fetched;
			return units.Next(1, unit, out fetched) == 0 && fetched == 1;
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the views' controls.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;
			disposed = true;
			if (disposing)
				foreach (IDocumentView view in views)
				{
					IDisposable control = view.Control as IDisposable;
					if (control != null)
						control.Dispose();
				}
		}
		#endregion
	}
	#endregion
}
