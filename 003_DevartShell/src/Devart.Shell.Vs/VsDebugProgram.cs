/*
 * Presents the engine's single program to Visual Studio, and the same object also acts as that
 * program's only thread. Events and stack requests therefore reach one object: GetProgram returns
 * this object, and the thread id is fixed. Most program operations either forward to the owning
 * VsDebugEngine (Terminate, CauseBreak, engine info) or change its event callback (Attach,
 * Detach). Stack frames are read fresh from the shell engine each time they are enumerated.
 * VsDebugFrameInfoEnumerator then hands them out in order.
 */
using System;
using Microsoft.VisualStudio.Debugger.Interop;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// The one program of a VsDebugEngine. It also serves as its only thread, so events and
	/// breakpoint resolutions hand it out as both.
	/// </summary>
	public class VsDebugProgram : IDebugProgram2, IDebugThread2
	{
		private VsDebugEngine debugEngine;
		private string name;
		/// <summary>
		/// Generated once per instance and never changed, so GetProgramId always reports the same
		/// id.
		/// </summary>
		private Guid programId = Guid.NewGuid();

		public VsDebugProgram(VsDebugEngine engine, string name)
		{
			this.debugEngine = engine;
			this.name = name;
		}

		/// <summary>
		/// This single public method serves GetName for both IDebugProgram2 and IDebugThread2, so
		/// the program and the thread share the name that SetThreadName changes.
		/// </summary>
		public int GetName(out string pbstrName)
		{
			pbstrName = name;
			return VsDebugConstants.S_OK;
		}

		#region IDebugProgram2 Members

		int IDebugProgram2.EnumThreads(out IEnumDebugThreads2 ppEnum)
		{
			ppEnum = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.GetProcess(out IDebugProcess2 ppProcess)
		{
			ppProcess = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.Terminate()
		{
			// Ends up in the engine's DestroyProgram, which sends ProgramDestroy and returns its
			// result.
			return debugEngine.DestroyProgram(this);
		}

		int IDebugProgram2.Attach(IDebugEventCallback2 pCallback)
		{
			// Attaching here only swaps the engine's callback; no creation events are sent, unlike
			// VsDebugEngine.Attach.
			debugEngine.DebugEventCallback = pCallback;
			return VsDebugConstants.S_OK;
		}

		int IDebugProgram2.CanDetach()
		{
			return VsDebugConstants.S_OK;
		}

		int IDebugProgram2.Detach()
		{
			// Once the callback is null, later events are sent with no callback set.
			debugEngine.DebugEventCallback = null;
			return VsDebugConstants.S_OK;
		}

		int IDebugProgram2.GetProgramId(out Guid pguidProgramId)
		{
			pguidProgramId = programId;
			return VsDebugConstants.S_OK;
		}

		int IDebugProgram2.GetDebugProperty(out IDebugProperty2 ppProperty)
		{
			ppProperty = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.Execute()
		{
			return VsDebugConstants.S_OK;
		}

		int IDebugProgram2.Continue(IDebugThread2 pThread)
		{
			return VsDebugConstants.S_OK;
		}

		int IDebugProgram2.Step(IDebugThread2 pThread, enum_STEPKIND sk, enum_STEPUNIT Step)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.CauseBreak()
		{
			return debugEngine.CauseBreak();
		}

		int IDebugProgram2.GetEngineInfo(out string pbstrEngine, out Guid pguidEngine)
		{
			// The name is the short type name of the shell engine, and the GUID comes from
			// GetEngineId, so both describe the same engine.
			pbstrEngine = debugEngine.DebugEngine.GetType().Name;
			return debugEngine.GetEngineId(out pguidEngine);
		}

		int IDebugProgram2.EnumCodeContexts(IDebugDocumentPosition2 pDocPos, out IEnumDebugCodeContexts2 ppEnum)
		{
			ppEnum = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.GetMemoryBytes(out IDebugMemoryBytes2 ppMemoryBytes)
		{
			ppMemoryBytes = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.GetDisassemblyStream(enum_DISASSEMBLY_STREAM_SCOPE dwScope, IDebugCodeContext2 pCodeContext, out IDebugDisassemblyStream2 ppDisassemblyStream)
		{
			ppDisassemblyStream = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.EnumModules(out IEnumDebugModules2 ppEnum)
		{
			ppEnum = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.GetENCUpdate(out object ppUpdate)
		{
			ppUpdate = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.EnumCodePaths(string pszHint, IDebugCodeContext2 pStart, IDebugStackFrame2 pFrame, int fSource, out IEnumCodePaths2 ppEnum, out IDebugCodeContext2 ppSafety)
		{
			ppEnum = null;
			ppSafety = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugProgram2.WriteDump(enum_DUMPTYPE DUMPTYPE, string pszDumpUrl)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		#endregion

		#region IDebugThread2 Members

		/// <summary>
		/// One frame info for each of the shell engine's current frames, with its name and a
		/// VsDebugStackFrame over it.
		/// </summary>
		int IDebugThread2.EnumFrameInfo(enum_FRAMEINFO_FLAGS dwFieldSpec, uint nRadix, out IEnumDebugFrameInfo2 ppEnum)
		{
			// A null StackFrames becomes an empty array, so the enumerator simply holds no infos.
			IStackFrame[] frames = debugEngine.DebugEngine.StackFrames ?? new IStackFrame[0];
			FRAMEINFO[] infos = new FRAMEINFO[frames.Length];
			for (int i = 0; i < frames.Length; i++)
			{
				infos[i].m_bstrFuncName = frames[i].Name;
				// A new VsDebugStackFrame is built on every call, and only the name and frame
				// fields are marked valid.
				infos[i].m_pFrame = new VsDebugStackFrame(frames[i], debugEngine);
				infos[i].m_dwValidFields = enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_FRAME;
			}
			ppEnum = new VsDebugFrameInfoEnumerator(infos);
			return VsDebugConstants.S_OK;
		}

		int IDebugThread2.SetThreadName(string pszName)
		{
			name = pszName;
			// SendEvent's result is ignored, so renaming always reports S_OK.
			debugEngine.SendEvent(DebugEvent.ThreadNameChanged);
			return VsDebugConstants.S_OK;
		}

		int IDebugThread2.GetProgram(out IDebugProgram2 ppProgram)
		{
			ppProgram = this;
			return VsDebugConstants.S_OK;
		}

		int IDebugThread2.CanSetNextStatement(IDebugStackFrame2 pStackFrame, IDebugCodeContext2 pCodeContext)
		{
			return VsDebugConstants.S_FALSE;
		}

		int IDebugThread2.SetNextStatement(IDebugStackFrame2 pStackFrame, IDebugCodeContext2 pCodeContext)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugThread2.GetThreadId(out uint pdwThreadId)
		{
			// Fixed at 1 because this object is the program's only thread.
			pdwThreadId = 1;
			return VsDebugConstants.S_OK;
		}

		int IDebugThread2.Suspend(out uint pdwSuspendCount)
		{
			pdwSuspendCount = 0;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugThread2.Resume(out uint pdwSuspendCount)
		{
			pdwSuspendCount = 0;
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugThread2.GetThreadProperties(enum_THREADPROPERTY_FIELDS dwFields, THREADPROPERTIES[] ptp)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		int IDebugThread2.GetLogicalThread(IDebugStackFrame2 pStackFrame, out IDebugLogicalThread2 ppLogicalThread)
		{
			ppLogicalThread = null;
			return VsDebugConstants.E_NOTIMPL;
		}

		#endregion
	}

	/// <summary>
	/// The frame infos of a thread, handed out in order.
	/// </summary>
	public class VsDebugFrameInfoEnumerator : IEnumDebugFrameInfo2
	{
		private FRAMEINFO[] infos;
		/// <summary>
		/// Index of the next info to hand out; it starts at 0.
		/// </summary>
		private uint current;

		public VsDebugFrameInfoEnumerator(FRAMEINFO[] infos)
		{
			this.infos = infos;
		}

		#region IEnumDebugFrameInfo2 Members

		/// <summary>
		/// S_FALSE when fewer than celt infos were left.
		/// </summary>
		public int Next(uint celt, FRAMEINFO[] rgelt, ref uint pceltFetched)
		{
			pceltFetched = 0;
			// rgelt must have room for celt entries. With 3 infos, Next(2) copies two and returns
			// S_OK; a second Next(2) copies one, sets pceltFetched to 1 and returns S_FALSE.
			while (pceltFetched < celt && current < infos.Length)
				rgelt[pceltFetched++] = infos[current++];
			return pceltFetched == celt ? VsDebugConstants.S_OK : VsDebugConstants.S_FALSE;
		}

		public int Skip(uint celt)
		{
			// The position is clamped to the end. With 3 infos at position 1, Skip(5) moves to 3
			// and returns S_FALSE.
			current = Math.Min(current + celt, (uint)infos.Length);
			return current < infos.Length ? VsDebugConstants.S_OK : VsDebugConstants.S_FALSE;
		}

		public int Reset()
		{
			current = 0;
			return VsDebugConstants.S_OK;
		}

		public int Clone(out IEnumDebugFrameInfo2 ppEnum)
		{
			// The clone shares the same array but has its own position, starting at the first
			// info.
			ppEnum = new VsDebugFrameInfoEnumerator(infos);
			return VsDebugConstants.S_OK;
		}

		public int GetCount(out uint pcelt)
		{
			// Reports the total number of infos, whatever the current position.
			pcelt = (uint)infos.Length;
			return VsDebugConstants.S_OK;
		}

		#endregion
	}
}
