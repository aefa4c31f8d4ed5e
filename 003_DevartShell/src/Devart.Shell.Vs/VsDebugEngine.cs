/*
 * Bridges Visual Studio's debugger interfaces to the shell's own IDebugEngine by wrapping it
 * together with a single VsDebugProgram. Visual Studio's event callback is held in one field;
 * Attach sets it, and the program's Attach and Detach change it later. Attach sends EngineCreate
 * and then ProgramCreate. Every event goes out through SendEvent. Pending breakpoints are built
 * from Visual Studio's requests, and most exception and enumeration calls return E_NOTIMPL.
 */
using System;
using Microsoft.VisualStudio.Debugger.Interop;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// The Visual Studio debug engine over the shell's own engine: it keeps the event callback
	/// Visual Studio attaches, one program, and makes pending breakpoints from requests.
	/// </summary>
	public class VsDebugEngine : IDebugEngine2
	{
		private IDebugEngine debugEngine;
		private VsDebugProgram debugProgram;
		/// <summary>
		/// Replaced by Attach here and by VsDebugProgram's Attach, and set to null by its Detach.
		/// </summary>
		private IDebugEventCallback2 debugEventCallback;

		public VsDebugEngine(IDebugEngine engine, string programName)
		{
			this.debugEngine = engine;
			this.debugProgram = new VsDebugProgram(this, programName);
		}

		public IDebugEngine DebugEngine
		{
			get { return debugEngine; }
		}

		public VsDebugProgram DebugProgram
		{
			get { return debugProgram; }
		}

		public IDebugEventCallback2 DebugEventCallback
		{
			get { return debugEventCallback; }
			set { debugEventCallback = value; }
		}

		public int SendEvent(DebugEvent ev, params object[] args)
		{
			// The event object is disposed as soon as Send returns, and Send's result is passed
			// back to the caller.
			using (VsDebugEvent debugEvent = new VsDebugEvent(this, ev, args))
				return debugEvent.Send();
		}

		#region IDebugEngine2 Members

		public int EnumPrograms(out IEnumDebugPrograms2 ppEnum)
		{
			ppEnum = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		public int Attach(IDebugProgram2[] rgpPrograms, IDebugProgramNode2[] rgpProgramNodes, uint celtPrograms, IDebugEventCallback2 pCallback, enum_ATTACH_REASON dwReason)
		{
			// The callback is stored before the two events are sent, and EngineCreate goes before
			// ProgramCreate.
			debugEventCallback = pCallback;
			SendEvent(DebugEvent.EngineCreate);
			SendEvent(DebugEvent.ProgramCreate);
			return VsDebugConstants.S_OK;
		}

		public int CreatePendingBreakpoint(IDebugBreakpointRequest2 pBPRequest, out IDebugPendingBreakpoint2 ppPendingBP)
		{
			ppPendingBP = null;
			try
			{
				// If the constructor throws, the exception is traced, ppPendingBP stays null and
				// E_FAIL is returned.
				ppPendingBP = new VsDebugPendingBreakpoint(this, pBPRequest);
			}
			catch (Exception ex)
			{
				Devart.Shell.Utils.Tracer.WriteException(ex);
				return VsDebugConstants.E_FAIL;
			}
			return VsDebugConstants.S_OK;
		}

		public int SetException(EXCEPTION_INFO[] pException)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		public int RemoveSetException(EXCEPTION_INFO[] pException)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		public int RemoveAllSetExceptions(ref Guid guidType)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		public int GetEngineId(out Guid pguidEngine)
		{
			// This is the GUID of the shell engine's runtime type; VsDebugProgram.GetEngineInfo
			// reports the same value through this method.
			pguidEngine = debugEngine.GetType().GUID;
			return VsDebugConstants.S_OK;
		}

		public int DestroyProgram(IDebugProgram2 pProgram)
		{
			// The program passed in is not examined because the engine has only one; the event's
			// single argument is an unsigned zero.
			return SendEvent(DebugEvent.ProgramDestroy, (uint)0);
		}

		public int ContinueFromSynchronousEvent(IDebugEvent2 pEvent)
		{
			return VsDebugConstants.S_OK;
		}

		public int SetLocale(ushort wLangID)
		{
			return VsDebugConstants.S_OK;
		}

		public int SetRegistryRoot(string pszRegistryRoot)
		{
			return VsDebugConstants.S_OK;
		}

		public int SetMetric(string pszMetric, object varValue)
		{
			return VsDebugConstants.S_OK;
		}

		public int CauseBreak()
		{
			// VsDebugProgram's CauseBreak also comes here, so both paths send the same Break
			// event.
			return SendEvent(DebugEvent.Break);
		}

		#endregion
	}
}
