using System;
using Microsoft.VisualStudio.Debugger.Interop;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// The expression context of one stack frame: it is named after the frame; the shell's engine
	/// evaluates no expressions.
	/// </summary>
	public class VsDebugExpressionContext : IDebugExpressionContext2, IDisposable
	{
		private IStackFrame stackFrame;
		private VsDebugEngine debugEngine;

		public VsDebugExpressionContext(IStackFrame frame, VsDebugEngine engine)
		{
			this.stackFrame = frame;
			this.debugEngine = engine;
		}

		#region IDebugExpressionContext2 Members

		public int GetName(out string pbstrName)
		{
			pbstrName = stackFrame != null ? stackFrame.Name : null;
			return VsDebugConstants.S_OK;
		}

		public int ParseText(string pszCode, enum_PARSEFLAGS dwFlags, uint nRadix, out IDebugExpression2 ppExpr, out string pbstrError, out uint pichError)
		{
			ppExpr = null;
			pbstrError = null;
			pichError = 0;
			return VsDebugConstants.E_NOTIMPL;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			stackFrame = null;
			debugEngine = null;
		}

		#endregion
	}
}
