/*
 * Adapts an IDocumentContext to the debugger's document-context interface. It owns one
 * VsDebugDocument built over the same context and names the document through
 * VsDebuggerService.SaveLastMoniker. It also copies the context's source and statement rectangles
 * into begin and end text positions. Comparison, code-context enumeration, language info and
 * seeking all return E_NOTIMPL.
 */
using System;
using Microsoft.VisualStudio.Debugger.Interop;

namespace Devart.Shell.Vs
{
	public class VsDebugDocumentContext : IDebugDocumentContext2, IDisposable
    {
		IDocumentContext documentContext;
		/// <summary>
		/// Created once in the constructor and returned by every GetDocument call, so Dispose here
		/// also disposes the instance callers already hold.
		/// </summary>
		VsDebugDocument debugDocument;

		public VsDebugDocumentContext(IDocumentContext cxt)
		{
			this.documentContext = cxt;
			this.debugDocument = new VsDebugDocument(documentContext);
		}

		#region IDebugDocumentContext2 Members

		public int GetDocument(out IDebugDocument2 ppDocument)
		{
			ppDocument = this.debugDocument;
			return VsDebugConstants.S_OK;
		}

		public int GetName(enum_GETNAME_TYPE gnType, out string pbstrFileName)
		{
			pbstrFileName = VsDebuggerService.SaveLastMoniker(documentContext.Document);
			return VsDebugConstants.S_OK;
		}

		public int GetSourceRange(TEXT_POSITION[] pBegPosition, TEXT_POSITION[] pEndPosition)
		{
			pBegPosition[0].dwLine = (uint)documentContext.SourceRange.Top;
			pBegPosition[0].dwColumn = (uint)documentContext.SourceRange.Left;
			pEndPosition[0].dwLine = (uint)documentContext.SourceRange.Bottom;
			pEndPosition[0].dwColumn = (uint)documentContext.SourceRange.Right;
			return VsDebugConstants.S_OK;
		}

		public int GetStatementRange(TEXT_POSITION[] pBegPosition, TEXT_POSITION[] pEndPosition)
		{
			// Same mapping as GetSourceRange, but from StatementRange.
			pBegPosition[0].dwLine = (uint)documentContext.StatementRange.Top;
			pBegPosition[0].dwColumn = (uint)documentContext.StatementRange.Left;
			pEndPosition[0].dwLine = (uint)documentContext.StatementRange.Bottom;
			pEndPosition[0].dwColumn = (uint)documentContext.StatementRange.Right;
			return VsDebugConstants.S_OK;
		}

		public int Compare(enum_DOCCONTEXT_COMPARE Compare, IDebugDocumentContext2[] rgpDocContextSet, uint dwDocContextSetLen, out uint pdwDocContext)
		{
			pdwDocContext = 0;
			return VsDebugConstants.E_NOTIMPL;
		}

		public int EnumCodeContexts(out IEnumDebugCodeContexts2 ppEnumCodeCxts)
		{
			ppEnumCodeCxts = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		public int GetLanguageInfo(ref string pbstrLanguage, ref Guid pguidLanguage)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		public int Seek(int nCount, out IDebugDocumentContext2 ppDocContext)
		{
			ppDocContext = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			this.documentContext = null;
			if (this.debugDocument != null)
			{
				this.debugDocument.Dispose();
				debugDocument = null;
			}
		}

		#endregion
	}
}
