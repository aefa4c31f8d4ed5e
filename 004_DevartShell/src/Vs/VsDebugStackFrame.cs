/*
 * Exposes an engine IStackFrame to the debugger as a stack frame. The constructor builds a
 * VsDebugDocumentContext from the frame's document context and a VsDebugExpressionContext from the
 * frame and engine. GetDocumentContext and GetExpressionContext hand out those same instances, and
 * GetName passes the frame's name through. The other queries return E_NOTIMPL, with outputs set to
 * null or empty where they are written. Dispose disposes both contexts, so objects handed out
 * earlier end with the frame.
 */
using System;

using Microsoft.VisualStudio.Debugger.Interop;

namespace Devart.Shell.Vs
{
	public class VsDebugStackFrame: IDebugStackFrame2, IDisposable
    {
		private VsDebugEngine debugEngine;
		private IStackFrame stackFrame;
		private VsDebugDocumentContext documentContext;
		private VsDebugExpressionContext expressionContext;

		public VsDebugStackFrame(IStackFrame frame, VsDebugEngine engine)
		{
			this.stackFrame = frame;
			this.debugEngine = engine;
			documentContext = new VsDebugDocumentContext(stackFrame.DocumentContext);
			expressionContext = new VsDebugExpressionContext(this.stackFrame, this.debugEngine);
		}

		/// <summary>
		/// Gives holders of this wrapper the underlying engine frame; it is null after Dispose.
		/// </summary>
		public IStackFrame StackFrame
		{
			get { return stackFrame; }
		}

		#region IDebugStackFrame2 Members

		public int EnumProperties(enum_DEBUGPROP_INFO_FLAGS dwFields, uint nRadix, ref Guid guidFilter, uint dwTimeout, out uint pcelt, out IEnumDebugPropertyInfo2 ppEnum)
		{
			pcelt = 0;
			ppEnum = null;
            return VsDebugConstants.E_NOTIMPL;
		}

		public int GetDocumentContext(out IDebugDocumentContext2 ppCxt)
		{
			ppCxt = this.documentContext;
			return VsDebugConstants.S_OK;
		}

		public int GetExpressionContext(out IDebugExpressionContext2 ppExprCxt)
		{
			ppExprCxt = this.expressionContext;
            return VsDebugConstants.S_OK;
        }

		public int GetCodeContext(out IDebugCodeContext2 ppCodeCxt)
		{
			ppCodeCxt = null;
            return VsDebugConstants.E_NOTIMPL;
        }

		public int GetDebugProperty(out IDebugProperty2 ppProperty)
		{
			ppProperty = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		/// <summary>
		/// Leaves pFrameInfo untouched.
		/// </summary>
		public int GetInfo(enum_FRAMEINFO_FLAGS dwFieldSpec, uint nRadix, FRAMEINFO[] pFrameInfo)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		public int GetLanguageInfo(ref string pbstrLanguage, ref Guid pguidLanguage)
		{
			pbstrLanguage = string.Empty;
			pguidLanguage = Guid.Empty;
			return VsDebugConstants.E_NOTIMPL;
		}

		public int GetName(out string pbstrName)
		{
			pbstrName = this.stackFrame.Name;
			return VsDebugConstants.S_OK;
		}

		public int GetPhysicalStackRange(out ulong paddrMin, out ulong paddrMax)
		{
            ulong max, min;
            max = min = 0;
			paddrMin = min;
			paddrMax = max;
			return VsDebugConstants.E_NOTIMPL;
		}

		public int GetThread(out IDebugThread2 ppThread)
		{
			ppThread = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Each owned context is disposed and then nulled, so calling Dispose again does nothing
		/// more.
		/// </summary>
		public void Dispose()
		{
			this.debugEngine = null;
			this.stackFrame = null;
			if (this.documentContext != null)
			{
				this.documentContext.Dispose();
				this.documentContext = null;
			}
			if (this.expressionContext != null)
			{
				this.expressionContext.Dispose();
				this.expressionContext = null;
			}
		}

		#endregion
	}
}
