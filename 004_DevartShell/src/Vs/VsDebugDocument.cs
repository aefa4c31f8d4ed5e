/*
 * Wraps a document context as a debugger document. Its name is whatever
 * VsDebuggerService.SaveLastMoniker returns for the context's document, and the class id is
 * reported as E_NOTIMPL.
 */
using System;

using Microsoft.VisualStudio.Debugger.Interop;

namespace Devart.Shell.Vs
{
	public class VsDebugDocument : IDebugDocument2, IDisposable
    {
		IDocumentContext context;

		public VsDebugDocument(IDocumentContext context)
		{
			this.context = context;
		}

		#region IDebugDocument2 Members

		public int GetDocumentClassId(out Guid pclsid)
		{
			pclsid = Guid.Empty;
			return VsDebugConstants.E_NOTIMPL;
		}

		public int GetName(enum_GETNAME_TYPE gnType, out string pbstrFileName)
		{
			pbstrFileName = VsDebuggerService.SaveLastMoniker(context.Document);
            return VsDebugConstants.S_OK;
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// After this, GetName throws, because it reads context.Document.
			context = null;
		}

		#endregion
	}
}
