/*
 * Implements the debugger breakpoint objects for a source file-line breakpoint.
 * VsDebugPendingBreakpoint reads the location from the request, finds the document by its moniker
 * and asks the engine to create an IBreakpoint at the begin position. Bind then wraps that
 * breakpoint as a bound or error breakpoint and reports it through engine events. The resolution
 * classes copy program, thread and location from the original request, falling back to the stored
 * program. VsDebugBreakpointEnumerator walks an ArrayList shared with the pending breakpoint using
 * a single cursor.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Debugger.Interop;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// Pending breakpoint for one file-line request; it owns the engine IBreakpoint and the bound
	/// and error wrappers that Bind creates.
	/// </summary>
	public class VsDebugPendingBreakpoint : IDebugPendingBreakpoint2, IDisposable
    {
		private VsDebugEngine debugEngine;
		private IDebugBreakpointRequest2 request;
		/// <summary>
		/// Starts as the default struct value. Enable and Delete set state.state and Virtualize
		/// sets Flags, while nine of the eleven interface methods first compare state.state with
		/// PBPS_DELETED.
		/// </summary>
		private PENDING_BP_STATE_INFO state;
		/// <summary>
		/// The single engine breakpoint that Bind, Enable and every bound wrapper act on.
		/// </summary>
		private IBreakpoint breakpoint;
		/// <summary>
		/// These lists are passed to enumerators by reference, not copied, so later additions show
		/// up in enumerators already handed out. Dispose clears them, which also empties those
		/// enumerators.
		/// </summary>
		private ArrayList boundBP;
		private ArrayList errorBP;
		/// <summary>
		/// Checks the request step by step and throws on the first failure. It must be a code
		/// file-line location, the request info must carry the location with a matching type, and
		/// the moniker must resolve to a document. The engine must also return a breakpoint. The
		/// lists are created only once every check has passed.
		/// </summary>
		public VsDebugPendingBreakpoint(VsDebugEngine engine, IDebugBreakpointRequest2 bpRequest)
		{
			debugEngine = engine;
			request = bpRequest;

			enum_BP_LOCATION_TYPE[] locationType = new enum_BP_LOCATION_TYPE[1];
			if (request.GetLocationType(locationType) != VsDebugConstants.S_OK
				|| locationType[0] != enum_BP_LOCATION_TYPE.BPLT_CODE_FILE_LINE)
				throw new Exception("PBP: Invalid breakpoint type or location type!");
			BP_REQUEST_INFO[] res = new BP_REQUEST_INFO[1];
			if (request.GetRequestInfo(enum_BPREQI_FIELDS.BPREQI_BPLOCATION, res) != VsDebugConstants.S_OK)
				throw new Exception("PBP: Couldn't retrieve BP request info!");
			// GetRequestInfo can return S_OK without filling the location, so the returned field
			// mask is checked as well.
			if ((res[0].dwFields & enum_BPREQI_FIELDS.BPREQI_BPLOCATION) == 0)
				throw new Exception("PBP: There is no 'Location' field in the request!");
			if (res[0].bpLocation.bpLocationType != (uint)locationType[0])
				throw new Exception("PBP: Invalid breakpoint type or location type!");
			Marshal.PtrToStringUni(res[0].bpLocation.unionmember1);
			// For a file-line location, the second union member is a COM pointer to the document
			// position; it is wrapped as an object and the raw reference released.
			IDebugDocumentPosition2 bpDocMarker = Marshal.GetObjectForIUnknown(res[0].bpLocation.unionmember2) as IDebugDocumentPosition2;
			Marshal.Release(res[0].bpLocation.unionmember2);
			string moniker = string.Empty;
			if (bpDocMarker.GetFileName(out moniker) != VsDebugConstants.S_OK)
				throw new Exception("PBP: Couldn't retrieve document moniker!");
			// The cast requires ServiceManager.Documents to be a VsDocumentService; a moniker it
			// does not know causes a throw.
			IDocument document = ((VsDocumentService)ServiceManager.Documents).FindDocument(moniker);
			if (document == null)
				throw new Exception("PBP: Document was not found!");

			TEXT_POSITION[] begin = new TEXT_POSITION[1], end = new TEXT_POSITION[1];
			if (bpDocMarker.GetRange(begin, end) != VsDebugConstants.S_OK)
				throw new Exception("PBP: Couldn't retrieve source range!");

			BreakpointRequest bpr = new BreakpointRequest(debugEngine.DebugEngine.GetType().GUID,
				moniker,
				document.EditorFactoryId,
				new Point((int)begin[0].dwColumn, (int)begin[0].dwLine));
			breakpoint = debugEngine.DebugEngine.CreateBreakpoint(bpr);
			if (breakpoint == null)
				throw new Exception("PBP: Breakpoint couldn't be created!");

			boundBP = new ArrayList();
			errorBP = new ArrayList();
		}

		#region IDebugPendingBreakpoint2 Members

		/// <summary>
		/// Binds the engine breakpoint if it is still unbound, then records a wrapper according to
		/// the resulting status. Bound adds a VsDebugBoundBreakpoint, Error adds a
		/// VsDebugErrorBreakpoint, and any other status returns E_FAIL with no event. Events follow
		/// the accumulated list counts. A second Bind on a bound breakpoint therefore adds another
		/// wrapper and resends BreakpointBound, and an error recorded earlier resends
		/// BreakpointError.
		/// </summary>
		public int Bind()
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
			{
				if (breakpoint.Status == BreakpointStatus.Unbound)
					breakpoint.Bind();
				// The bound wrapper starts with the pending state's numeric value cast to a
				// bound-breakpoint state.
				if (breakpoint.Status == BreakpointStatus.Bound)
					boundBP.Add(new VsDebugBoundBreakpoint(debugEngine.DebugProgram, this, breakpoint, request, debugEngine, (uint)state.state));
				else if (breakpoint.Status == BreakpointStatus.Error)
					errorBP.Add(new VsDebugErrorBreakpoint(debugEngine.DebugProgram, this, request));
				else
					return VsDebugConstants.E_FAIL;
				// The event carries a new error wrapper, not the one stored in errorBP.
				if (errorBP.Count > 0)
					debugEngine.SendEvent(DebugEvent.BreakpointError,
						new VsDebugErrorBreakpoint(debugEngine.DebugProgram, this, request));
				// Passes an enumerator over the live bound list together with this pending
				// breakpoint.
				if (boundBP.Count > 0)
					debugEngine.SendEvent(DebugEvent.BreakpointBound,
						new VsDebugBreakpointEnumerator(boundBP), this);
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Gives E_NOTIMPL while live and E_BP_DELETED after Delete; ppErrorEnum stays null in both
		/// cases.
		/// </summary>
		public int CanBind(out IEnumDebugErrorBreakpoints2 ppErrorEnum)
		{
			ppErrorEnum = null;
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
				result = VsDebugConstants.E_NOTIMPL;
			return result;
		}

		/// <summary>
		/// Each bound wrapper deletes the engine breakpoint it holds, then Dispose drops the lists
		/// and references. The state is set last, so a repeated call returns E_BP_DELETED instead
		/// of touching the nulled lists.
		/// </summary>
		public int Delete()
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
			{
				for (int i = 0; i < boundBP.Count; i++)
					(boundBP[i] as IDebugBoundBreakpoint2).Delete();
				Dispose();

				state.state = enum_PENDING_BP_STATE.PBPS_DELETED;
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Returns a new enumerator positioned at the first bound wrapper.
		/// </summary>
		public int EnumBoundBreakpoints(out IEnumDebugBoundBreakpoints2 ppEnum)
		{
			ppEnum = null;
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
			{
				ppEnum = new VsDebugBreakpointEnumerator(boundBP);
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Every recorded error wrapper is enumerated, whatever bpErrorType is.
		/// </summary>
		public int EnumErrorBreakpoints(enum_BP_ERROR_TYPE bpErrorType, out IEnumDebugErrorBreakpoints2 ppEnum)
		{
			ppEnum = null;
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
			{
				ppEnum = new VsDebugBreakpointEnumerator(errorBP);
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Has no deleted check; after Delete it returns S_OK with the request that Dispose set to
		/// null.
		/// </summary>
		public int GetBreakpointRequest(out IDebugBreakpointRequest2 ppBPRequest)
		{
			ppBPRequest = request;
            return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// Copies the whole struct, including the Flags set by Virtualize, and still works after
		/// Delete.
		/// </summary>
		public int GetState(PENDING_BP_STATE_INFO[] pState)
		{
			pState[0] = state;
            return VsDebugConstants.S_OK;
        }

		public int SetCondition(BP_CONDITION bpCondition)
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
				result = VsDebugConstants.E_NOTIMPL;
			return result;
		}

		public int SetPassCount(BP_PASSCOUNT bpPassCount)
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
				result = VsDebugConstants.E_NOTIMPL;
			return result;
		}

		/// <summary>
		/// Any nonzero fEnable counts as true. The engine breakpoint's Enabled is written only when
		/// it differs, and then each bound wrapper is enabled or disabled in turn.
		/// </summary>
		public int Enable(int fEnable)
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
			{
				if (fEnable != 0)
					state.state = enum_PENDING_BP_STATE.PBPS_ENABLED;
				else
					state.state = enum_PENDING_BP_STATE.PBPS_DISABLED;

				bool bitFlag = (fEnable != 0) ? true : false;
				if (bitFlag != breakpoint.Enabled)
					breakpoint.Enabled = bitFlag;

				for (int i = 0; i < boundBP.Count; i++)
					(boundBP[i] as IDebugBoundBreakpoint2).Enable(fEnable);
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Sets or clears only the PBPSF_VIRTUALIZED bit, which can be read through GetState; any
		/// nonzero argument sets it.
		/// </summary>
		public int Virtualize(int fVirtualize)
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state.state != enum_PENDING_BP_STATE.PBPS_DELETED)
			{
				if (fVirtualize != 0)
					state.Flags |= enum_PENDING_BP_STATE_FLAGS.PBPSF_VIRTUALIZED;
				else
					state.Flags &= ~enum_PENDING_BP_STATE_FLAGS.PBPSF_VIRTUALIZED;
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose alone does not mark the breakpoint deleted; only Delete sets the state, so later
		/// calls after a bare Dispose still pass the deleted checks.
		/// </summary>
		public void Dispose()
		{
			if (boundBP != null)
			{
				boundBP.Clear();
				boundBP = null;
			}

			if (errorBP != null)
			{
				errorBP.Clear();
				errorBP = null;
			}

			this.breakpoint = null;
			this.debugEngine = null;
			this.request = null;
		}

		#endregion
	}

	/// <summary>
	/// Wraps the shared engine breakpoint for one successful Bind. Of the constructor arguments, it
	/// keeps only the pending breakpoint, the breakpoint, the program and the state.
	/// </summary>
	public class VsDebugBoundBreakpoint: IDebugBoundBreakpoint2, IDisposable
	{
		private IDebugPendingBreakpoint2 pendingBP;
		private IBreakpoint breakpoint;
		private VsDebugProgram program;
		/// <summary>
		/// Holds BP_STATE values; Enable and Delete overwrite the initial value given by the
		/// caller.
		/// </summary>
		private uint state;

		public VsDebugBoundBreakpoint(VsDebugProgram program, IDebugPendingBreakpoint2 pendingBP,
			IBreakpoint bp, IDebugBreakpointRequest2 requst, VsDebugEngine debugEngine, uint state)
		{
			this.pendingBP = pendingBP;
			this.breakpoint = bp;
			this.program = program;
			this.state = state;
		}

		#region IDebugBoundBreakpoint2 Members

		/// <summary>
		/// The state is set to deleted after Dispose, so a second call returns E_BP_DELETED rather
		/// than calling Delete on the nulled breakpoint.
		/// </summary>
		public int Delete()
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state != (uint)enum_BP_STATE.BPS_DELETED)
			{
				breakpoint.Delete();
				Dispose();
				state = (uint)enum_BP_STATE.BPS_DELETED;
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Pending and bound wrappers share one engine breakpoint, so enabling through any of them
		/// changes it for all; the stored state then becomes BPS_ENABLED or BPS_DISABLED.
		/// </summary>
		public int Enable(int fEnable)
		{
			int result = VsDebugConstants.E_BP_DELETED;
			if (state != (uint)enum_BP_STATE.BPS_DELETED)
			{
				bool bitFlag = (fEnable == 0) ? false : true;
				if (bitFlag != breakpoint.Enabled)
					breakpoint.Enabled = bitFlag;

				state = (fEnable != 0) ? (uint)enum_BP_STATE.BPS_ENABLED : (uint)enum_BP_STATE.BPS_DISABLED;
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Builds a new resolution on each call, from the pending breakpoint's request and this
		/// program.
		/// </summary>
		public int GetBreakpointResolution(out IDebugBreakpointResolution2 ppBPResolution)
		{
			ppBPResolution = null;
			int result = VsDebugConstants.E_BP_DELETED;
			if (state != (uint)enum_BP_STATE.BPS_DELETED)
			{
				IDebugBreakpointRequest2 bpRequest;
				pendingBP.GetBreakpointRequest(out bpRequest);
				ppBPResolution = new VsDebugBreakpointResolution(program, bpRequest);
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Returns the pending breakpoint that created this wrapper, until Delete.
		/// </summary>
		public int GetPendingBreakpoint(out IDebugPendingBreakpoint2 ppPendingBreakpoint)
		{
			ppPendingBreakpoint = null;
			int result = VsDebugConstants.E_BP_DELETED;
			if (state != (uint)enum_BP_STATE.BPS_DELETED)
			{
				ppPendingBreakpoint = pendingBP;
				result = VsDebugConstants.S_OK;
			}
			return result;
		}

		/// <summary>
		/// Returns the stored value even after deletion.
		/// </summary>
		public int GetState(enum_BP_STATE[] pState)
		{
			pState[0] = (enum_BP_STATE)state;
            return VsDebugConstants.S_OK;
        }

		/// <summary>
		/// Condition, hit count and pass count calls return E_NOTIMPL whatever the state is.
		/// </summary>
		public int SetCondition(BP_CONDITION bpCondition)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		public int GetHitCount(out uint pdwHitCount)
		{
			pdwHitCount = 0;
			return VsDebugConstants.E_NOTIMPL;
		}

		public int SetHitCount(uint dwHitCount)
		{
			return VsDebugConstants.E_NOTIMPL;
		}

		public int SetPassCount(BP_PASSCOUNT bpPassCount)
		{
			return VsDebugConstants.E_NOTIMPL;
		}
		 
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			pendingBP = null;
			breakpoint = null;
			program = null;
		}

		#endregion
	}


	/// <summary>
	/// Answers resolution queries for a bound breakpoint from the original request, with the stored
	/// program as the fallback.
	/// </summary>
	public class VsDebugBreakpointResolution : IDebugBreakpointResolution2, IDisposable
    {
		private IDebugBreakpointRequest2 request;
		private VsDebugProgram program;

		public VsDebugBreakpointResolution(VsDebugProgram program, IDebugBreakpointRequest2 request)
		{
			this.request = request;
			this.program = program;
		}

		#region IDebugBreakpointResolution2 Members

		/// <summary>
		/// Masks the request's location type with BPLT_TYPE_MASK and passes the request's HRESULT
		/// through.
		/// </summary>
		public int GetBreakpointType(enum_BP_TYPE[] pBPType)
		{
			enum_BP_LOCATION_TYPE[] type = new enum_BP_LOCATION_TYPE[1];
			int result = request.GetLocationType(type);
			pBPType[0] = (enum_BP_TYPE)(type[0] & enum_BP_LOCATION_TYPE.BPLT_TYPE_MASK);
			return result;
		}

		/// <summary>
		/// Maps each requested resolution field to a request-info field, fetches them in one call,
		/// and sets each output bit only when its value is filled. The program and thread fall back
		/// to the stored program; the thread fallback is program as IDebugThread2, which is null
		/// unless the program also implements that interface. If GetRequestInfo fails, S_OK is
		/// still returned with dwFields 0.
		/// </summary>
		public int GetResolutionInfo(enum_BPRESI_FIELDS dwFields, BP_RESOLUTION_INFO[] pBPResolutionInfo)
		{
			enum_BPREQI_FIELDS requestInfo = 0;
			pBPResolutionInfo[0].dwFields = 0;
			if ((dwFields & enum_BPRESI_FIELDS.BPRESI_BPRESLOCATION) != 0)
				requestInfo |= enum_BPREQI_FIELDS.BPREQI_BPLOCATION;
			if ((dwFields & enum_BPRESI_FIELDS.BPRESI_PROGRAM) != 0)
				requestInfo |= enum_BPREQI_FIELDS.BPREQI_PROGRAM;
			if ((dwFields & enum_BPRESI_FIELDS.BPRESI_THREAD) != 0)
				requestInfo |= enum_BPREQI_FIELDS.BPREQI_THREAD;
			BP_REQUEST_INFO[] res = new BP_REQUEST_INFO[1];
			if (request.GetRequestInfo(requestInfo, res) == VsDebugConstants.S_OK)
			{
				if ((res[0].dwFields & enum_BPREQI_FIELDS.BPREQI_PROGRAM) != 0)
				{
					pBPResolutionInfo[0].pProgram = res[0].pProgram;
					pBPResolutionInfo[0].dwFields |= enum_BPRESI_FIELDS.BPRESI_PROGRAM;
				}
				else
				{
					if (program != null)
					{
						pBPResolutionInfo[0].pProgram = program;
						pBPResolutionInfo[0].dwFields |= enum_BPRESI_FIELDS.BPRESI_PROGRAM;
					}
				}
				if ((res[0].dwFields & enum_BPREQI_FIELDS.BPREQI_THREAD) != 0)
				{
					pBPResolutionInfo[0].pThread = res[0].pThread;
					pBPResolutionInfo[0].dwFields |= enum_BPRESI_FIELDS.BPRESI_THREAD;
				}
				else
				{
					if (program != null)
					{
						pBPResolutionInfo[0].pThread = program as IDebugThread2;
						pBPResolutionInfo[0].dwFields |= enum_BPRESI_FIELDS.BPRESI_THREAD;
					}
				}
				if ((res[0].dwFields & enum_BPREQI_FIELDS.BPREQI_BPLOCATION) != 0)
				{
					// The location type is masked to its BP_TYPE bits and the four union members
					// are copied as they are, the fourth narrowed through int to uint.
					pBPResolutionInfo[0].bpResLocation.bpType = res[0].bpLocation.bpLocationType & (uint)enum_BP_LOCATION_TYPE.BPLT_TYPE_MASK;
					pBPResolutionInfo[0].bpResLocation.unionmember1 = res[0].bpLocation.unionmember1;
					pBPResolutionInfo[0].bpResLocation.unionmember2 = res[0].bpLocation.unionmember2;
					pBPResolutionInfo[0].bpResLocation.unionmember3 = res[0].bpLocation.unionmember3;
					pBPResolutionInfo[0].bpResLocation.unionmember4 = (uint)(int)res[0].bpLocation.unionmember4;
					pBPResolutionInfo[0].dwFields |= enum_BPRESI_FIELDS.BPRESI_BPRESLOCATION;
				}
			}
			return VsDebugConstants.S_OK;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			request = null;
			program = null;
		}

		#endregion

	}

	/// <summary>
	/// Error wrapper tied to a pending breakpoint and its request; it is not cleared by the pending
	/// breakpoint's Delete.
	/// </summary>
	public class VsDebugErrorBreakpoint : IDebugErrorBreakpoint2, IDisposable
	{
		private IDebugPendingBreakpoint2 pendingBP;
		private IDebugBreakpointRequest2 request;
		private VsDebugProgram program;

		public VsDebugErrorBreakpoint(VsDebugProgram program, IDebugPendingBreakpoint2 pendingBP, IDebugBreakpointRequest2 request)
		{
			this.pendingBP = pendingBP;
			this.request = request;
			this.program = program;
		}

		#region IDebugErrorBreakpoint2 Members

		/// <summary>
		/// Builds a new error resolution on each call, from the stored program and request.
		/// </summary>
		public int GetBreakpointResolution(out IDebugErrorBreakpointResolution2 ppErrorResolution)
		{
			ppErrorResolution = new VSDebugErrorBreakpointResolution(program, request);
			return VsDebugConstants.S_OK;
		}

		public int GetPendingBreakpoint(out IDebugPendingBreakpoint2 ppPendingBreakpoint)
		{
			ppPendingBreakpoint = pendingBP;
			return VsDebugConstants.S_OK;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			pendingBP = null;
			request = null;
			program = null;
		}

		#endregion
	}

	public class VSDebugErrorBreakpointResolution : IDebugErrorBreakpointResolution2, IDisposable
	{
		private IDebugBreakpointRequest2 request;
		private VsDebugProgram program;

		public VSDebugErrorBreakpointResolution(VsDebugProgram program, IDebugBreakpointRequest2 request)
		{
			this.request = request;
			this.program = program;
		}

		#region IDebugErrorBreakpointResolution2 Members

		/// <summary>
		/// Derived in the same way as in the bound resolution, with the request's HRESULT returned.
		/// </summary>
		public int GetBreakpointType(enum_BP_TYPE[] pBPType)
		{
			enum_BP_LOCATION_TYPE[] type = new enum_BP_LOCATION_TYPE[1];
			int result = request.GetLocationType(type);
			pBPType[0] = (enum_BP_TYPE)(type[0] & enum_BP_LOCATION_TYPE.BPLT_TYPE_MASK);
            return result;
		}

		/// <summary>
		/// Copies program, thread and location just as
		/// VsDebugBreakpointResolution.GetResolutionInfo does. The type and message are fixed
		/// values, filled whenever they are asked for, even if GetRequestInfo fails.
		/// </summary>
		public int GetResolutionInfo(enum_BPERESI_FIELDS dwFields, BP_ERROR_RESOLUTION_INFO[] pErrorResolutionInfo)
		{
			enum_BPREQI_FIELDS requestInfo = 0;
			pErrorResolutionInfo[0].dwFields = 0;
			if ((dwFields & enum_BPERESI_FIELDS.BPERESI_BPRESLOCATION) != 0)
				requestInfo |= enum_BPREQI_FIELDS.BPREQI_BPLOCATION;
			if ((dwFields & enum_BPERESI_FIELDS.BPERESI_PROGRAM) != 0)
				requestInfo |= enum_BPREQI_FIELDS.BPREQI_PROGRAM;
			if ((dwFields & enum_BPERESI_FIELDS.BPERESI_THREAD) != 0)
				requestInfo |= enum_BPREQI_FIELDS.BPREQI_THREAD;
			BP_REQUEST_INFO[] res = new BP_REQUEST_INFO[1];
			if (request.GetRequestInfo(requestInfo, res) == VsDebugConstants.S_OK)
			{
				if ((res[0].dwFields & enum_BPREQI_FIELDS.BPREQI_PROGRAM) != 0)
				{
					pErrorResolutionInfo[0].pProgram = res[0].pProgram;
					pErrorResolutionInfo[0].dwFields |= enum_BPERESI_FIELDS.BPERESI_PROGRAM;
				}
				else
				{
					if (program != null)
					{
						pErrorResolutionInfo[0].pProgram = program;
						pErrorResolutionInfo[0].dwFields |= enum_BPERESI_FIELDS.BPERESI_PROGRAM;
					}
				}
				if ((res[0].dwFields & enum_BPREQI_FIELDS.BPREQI_THREAD) != 0)
				{
					pErrorResolutionInfo[0].pThread = res[0].pThread;
					pErrorResolutionInfo[0].dwFields |= enum_BPERESI_FIELDS.BPERESI_THREAD;
				}
				else
				{
					if (program != null)
					{
						pErrorResolutionInfo[0].pThread = program as IDebugThread2;
						pErrorResolutionInfo[0].dwFields |= enum_BPERESI_FIELDS.BPERESI_THREAD;
					}
				}
				if ((res[0].dwFields & enum_BPREQI_FIELDS.BPREQI_BPLOCATION) != 0)
				{
					pErrorResolutionInfo[0].bpResLocation.bpType = res[0].bpLocation.bpLocationType & (uint)enum_BP_LOCATION_TYPE.BPLT_TYPE_MASK;
					pErrorResolutionInfo[0].bpResLocation.unionmember1 = res[0].bpLocation.unionmember1;
					pErrorResolutionInfo[0].bpResLocation.unionmember2 = res[0].bpLocation.unionmember2;
					pErrorResolutionInfo[0].bpResLocation.unionmember3 = res[0].bpLocation.unionmember3;
					pErrorResolutionInfo[0].bpResLocation.unionmember4 = (uint)(int)res[0].bpLocation.unionmember4;
					pErrorResolutionInfo[0].dwFields |= enum_BPERESI_FIELDS.BPERESI_BPRESLOCATION;
				}
			}
			if ((dwFields & enum_BPERESI_FIELDS.BPERESI_TYPE) != 0)
			{
				// Combines a general severity with the warning type.
				pErrorResolutionInfo[0].dwType = (enum_BP_ERROR_TYPE.BPET_SEV_GENERAL | enum_BP_ERROR_TYPE.BPET_TYPE_WARNING);
				pErrorResolutionInfo[0].dwFields |= enum_BPERESI_FIELDS.BPERESI_TYPE;
			}
			if ((dwFields & enum_BPERESI_FIELDS.BPERESI_MESSAGE) != 0)
			{
				pErrorResolutionInfo[0].bstrMessage = "The breakpoint couldn't be set in current location.";
				pErrorResolutionInfo[0].dwFields |= enum_BPERESI_FIELDS.BPERESI_MESSAGE;
			}
			return VsDebugConstants.S_OK;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			request = null;
			program = null;
		}

		#endregion
	}

	/// <summary>
	/// Serves both bound and error enumerations over one ArrayList that it shares with its creator.
	/// </summary>
	public class VsDebugBreakpointEnumerator : IEnumDebugBoundBreakpoints2, IEnumDebugErrorBreakpoints2, IDisposable
	{
		private ArrayList breakpoints;
		/// <summary>
		/// A single cursor serves both interface views, so mixing bound and error Next calls on one
		/// enumerator advances the same position.
		/// </summary>
		private uint current;
		public VsDebugBreakpointEnumerator(ArrayList breakpoints)
		{
			this.breakpoints = breakpoints;
		}

		#region IEnumDebugBoundBreakpoints2 Members

		/// <summary>
		/// The clone shares the list but starts at position 0, not at this enumerator's cursor.
		/// </summary>
		int IEnumDebugBoundBreakpoints2.Clone(out IEnumDebugBoundBreakpoints2 ppEnum)
		{
			ppEnum = new VsDebugBreakpointEnumerator(breakpoints);
            return VsDebugConstants.S_OK;
        }

		int IEnumDebugErrorBreakpoints2.Clone(out IEnumDebugErrorBreakpoints2 ppEnum)
		{
			ppEnum = new VsDebugBreakpointEnumerator(breakpoints);
            return VsDebugConstants.S_OK;
        }

		/// <summary>
		/// Copies up to celt items from the cursor and advances it. It returns E_FAIL if already at
		/// the end, S_FALSE when fewer than celt were fetched, and S_OK otherwise. With 3 items,
		/// cursor 1 and celt 5, two items are copied, pceltFetched is 2 and the cursor ends at 3.
		/// </summary>
		int IEnumDebugBoundBreakpoints2.Next(uint celt, IDebugBoundBreakpoint2[] rgelt, ref uint pceltFetched)
		{
			pceltFetched = 0;
			if (current >= breakpoints.Count)
				return VsDebugConstants.E_FAIL;
			uint i = 0;
			while (i < celt && current < breakpoints.Count)
			{
				rgelt[i] = breakpoints[(int)current] as IDebugBoundBreakpoint2;
				pceltFetched++;
				i++;
				current++;
			}
			if(pceltFetched != celt)
				return VsDebugConstants.S_FALSE;
            return VsDebugConstants.S_OK;
        }

		/// <summary>
		/// Same walk as the bound variant; entries that do not implement IDebugErrorBreakpoint2
		/// come out null because of the as cast.
		/// </summary>
		int IEnumDebugErrorBreakpoints2.Next(uint celt, IDebugErrorBreakpoint2[] rgelt, ref uint pceltFetched)
		{
			pceltFetched = 0;
			if (current >= breakpoints.Count)
				return VsDebugConstants.E_FAIL;
			uint i = 0;
			while (i < celt && current < breakpoints.Count)
			{
				rgelt[i] = breakpoints[(int)current] as IDebugErrorBreakpoint2;
				pceltFetched++;
				i++;
				current++;
			}
			if (pceltFetched != celt)
				return VsDebugConstants.S_FALSE;
            return VsDebugConstants.S_OK;
        }

		/// <summary>
		/// Counts all entries, regardless of the cursor.
		/// </summary>
		public int GetCount(out uint pcelt)
		{
			pcelt = (uint)breakpoints.Count;
            return VsDebugConstants.S_OK;
        }

		public int Reset()
		{
			current = 0;
            return VsDebugConstants.S_OK;
        }

		/// <summary>
		/// Clamps at the end: with 3 items and cursor 1, Skip(5) leaves the cursor at 3 and returns
		/// S_FALSE, and a further Skip returns E_FAIL.
		/// </summary>
		public int Skip(uint celt)
		{
			if (current >= breakpoints.Count)
				return VsDebugConstants.E_FAIL;
			current += celt;
			if (current >= breakpoints.Count)
			{
				current = (uint)breakpoints.Count;
				return VsDebugConstants.S_FALSE;
			}
            return VsDebugConstants.S_OK;
        }

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Drops only this reference, without clearing the list, so the list owner's entries are
		/// untouched.
		/// </summary>
		public void Dispose()
		{
			breakpoints = null;
		}

		#endregion
	}
}
