using System;
using System.Collections;

namespace Devart.Shell
{
	/// <summary>
	/// The open documents as a list: the window service adds a document before it builds its
	/// window and removes it again when that fails.
	/// </summary>
	public abstract partial class AbstractDocumentService : IList
	{
		/// <summary>
		/// Goes through AddDocument. The returned index is -1 when the document did not end up in
		/// the list.
		/// </summary>
		int IList.Add(object value)
		{
			AddDocument((IDocument)value);
			return documents.IndexOf((IDocument)value);
		}

		bool IList.Contains(object value)
		{
			return value is IDocument && documents.Contains((IDocument)value);
		}

		int IList.IndexOf(object value)
		{
			return value is IDocument ? documents.IndexOf((IDocument)value) : -1;
		}

		/// <summary>
		/// Bypasses AddDocument and ignores a document already present. A value that is not an
		/// IDocument throws on the cast.
		/// </summary>
		void IList.Insert(int index, object value)
		{
			if (!documents.Contains((IDocument)value))
				documents.Insert(index, (IDocument)value);
		}

		void IList.Remove(object value)
		{
			if (value is IDocument)
				RemoveDocument((IDocument)value);
		}

		void IList.RemoveAt(int index)
		{
			RemoveDocument(documents[index]);
		}

		/// <summary>
		/// Works on a copy because RemoveDocument changes the list during the loop.
		/// </summary>
		void IList.Clear()
		{
			foreach (IDocument document in documents.ToArray())
				RemoveDocument(document);
		}

		object IList.this[int index]
		{
			get { return documents[index]; }
			set { throw new NotSupportedException(); }
		}

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)documents).CopyTo(array, index);
		}

		object ICollection.SyncRoot
		{
			get { return ((ICollection)documents).SyncRoot; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}
	}
}
