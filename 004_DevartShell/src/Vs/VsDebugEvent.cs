using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Interop;
using Devart.Shell.Utils;

namespace Devart.Shell.Vs
{
	#region DebugEvents

	/// <summary>
	/// Port of the Debug Event object for the Project System Abstraction Layer
	/// Event service to all events that an IDE (and simple debugger) will want to implement.
	/// The event info will be optionally contained in the events stored in this Event arguments
	/// The objects are stored rather than AddRefed since the object will usually come in and have to 
	/// be queried, AddRefing them is wasted
	/// </summary>
	public class VsDebugEvent : 
		IDisposable,
		IDebugEvent2, 
		IDebugActivateDocumentEvent2,
		IDebugBreakEvent2,
		IDebugBreakpointBoundEvent2,
		IDebugBreakpointErrorEvent2,
		IDebugBreakpointUnboundEvent2,
		IDebugBreakpointEvent2,
		IDebugCanStopEvent2,
		IDebugDocumentTextEvents2,
		IDebugEngineCreateEvent2,
		IDebugEntryPointEvent2,
		IDebugErrorEvent2,
		IDebugExceptionEvent2,
		IDebugExpressionEvaluationCompleteEvent2,
		IDebugInterceptExceptionCompleteEvent2,
		IDebugLoadCompleteEvent2,
		IDebugMessageEvent2,
		IDebugModuleLoadEvent2,
		IDebugOutputStringEvent2,
		IDebugProgramCreateEvent2,
		IDebugProgramDestroyEvent2,
		IDebugPropertyCreateEvent2,
		IDebugPropertyDestroyEvent2,
		IDebugReturnValueEvent2,
		IDebugStopCompleteEvent2,
		IDebugStepCompleteEvent2,
		IDebugSymbolSearchEvent2,
		IDebugThreadCreateEvent2,
		IDebugThreadDestroyEvent2,
		IDebugThreadNameChangedEvent2,
		IDebugProcessCreateEvent2,
		IDebugProcessDestroyEvent2
	{
		#region Event Info definition
		/// <summary>
		/// Per-event metadata: the interface GUID handed to the callback plus four flags. Send only
		/// tests each flag for nonzero, so the values 1 and 2 in the table behave alike there.
		/// </summary>
		struct EventInfo
		{
			/// <summary>
			/// Passed by ref to the callback so the receiver knows which event interface to query
			/// this object for.
			/// </summary>
			public Guid InterfaceID;
			public int ProgramRequired;
			public int ThreadRequired;
			public int Stopping;
			public int Synchronous;
			public EventInfo(Guid iid, int progreq, int threadreq, int stop, int sync)
			{
				InterfaceID = iid;
				ProgramRequired = progreq;
				ThreadRequired = threadreq;
				Stopping = stop;
				Synchronous = sync;
			}
		};
		#endregion
		
		#region Private members
		/// <summary>
		/// Filled once by the static constructor and only read afterwards. It is shared by all
		/// instances and keyed by the boxed DebugEvent value.
		/// </summary>
		private static Hashtable eventInfos = null;
		private DebugEvent debugEvent;
		/// <summary>
		/// Set only by Send. Before Send runs, GetAttributes reports 0.
		/// </summary>
		private DebugEventType eventType;
		private VsDebugEngine debugEngine;
		/// <summary>
		/// Event payload in positional order. Each getter below reads a fixed index, so the
		/// arguments given to the constructor must follow that getter's layout. This stays null
		/// when no arguments were given.
		/// </summary>
		private object [] objects;
		#endregion
		
		#region Static constructor
		/// <summary>
		/// Every DebugEvent that is ever sent needs an entry here. Hashtable.Add throws on a
		/// duplicate key, which would fail type initialization and make the whole class unusable.
		/// </summary>
		static VsDebugEvent()
		{
			eventInfos = new Hashtable();
			// Arguments are interface GUID, program required, thread required, stopping,
			// synchronous. For example, Break (1,1,1,1) goes out as STOPPING|SYNCHRONOUS with a
			// program, while Exception (1,1,1,0) goes out as STOPPING only.
			eventInfos.Add(DebugEvent.ActivateDocument, new EventInfo(typeof(IDebugActivateDocumentEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.Break, new EventInfo(typeof(IDebugBreakEvent2).GUID, 1, 1, 1, 1));
			eventInfos.Add(DebugEvent.BreakpointBound, new EventInfo(typeof(IDebugBreakpointBoundEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.BreakpointError, new EventInfo(typeof(IDebugBreakpointErrorEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.BreakpointUnbound, new EventInfo(typeof(IDebugBreakpointUnboundEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.Breakpoint, new EventInfo(typeof(IDebugBreakpointEvent2).GUID, 1, 1, 1, 1));
			eventInfos.Add(DebugEvent.CanStop, new EventInfo(typeof(IDebugCanStopEvent2).GUID, 1, 1, 0, 0));
			eventInfos.Add(DebugEvent.DocumentText, new EventInfo(typeof(IDebugDocumentTextEvents2).GUID, 0, 0, 0, 0));
			eventInfos.Add(DebugEvent.EngineCreate, new EventInfo(typeof(IDebugEngineCreateEvent2).GUID, 0, 0, 0, 0));
			eventInfos.Add(DebugEvent.EntryPoint, new EventInfo(typeof(IDebugEntryPointEvent2).GUID, 1, 1, 1, 1));
			eventInfos.Add(DebugEvent.Error, new EventInfo(typeof(IDebugErrorEvent2).GUID, 2, 2, 2, 0));
			eventInfos.Add(DebugEvent.Exception, new EventInfo(typeof(IDebugExceptionEvent2).GUID, 1, 1, 1, 0));
			eventInfos.Add(DebugEvent.ExpressionEvaluationComplete, new EventInfo(typeof(IDebugExpressionEvaluationCompleteEvent2).GUID, 2, 2, 2, 0));
			eventInfos.Add(DebugEvent.InterceptExceptionComplete, new EventInfo(typeof(IDebugInterceptExceptionCompleteEvent2).GUID, 1, 1, 1, 0));
			eventInfos.Add(DebugEvent.LoadComplete, new EventInfo(typeof(IDebugLoadCompleteEvent2).GUID, 1, 1, 1, 1));
			eventInfos.Add(DebugEvent.Message, new EventInfo(typeof(IDebugMessageEvent2).GUID, 2, 2, 2, 0));
			eventInfos.Add(DebugEvent.ModuleLoad, new EventInfo(typeof(IDebugModuleLoadEvent2).GUID, 1, 2, 0, 0));
			eventInfos.Add(DebugEvent.OutputString, new EventInfo(typeof(IDebugOutputStringEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.ProgramCreate, new EventInfo(typeof(IDebugProgramCreateEvent2).GUID, 1, 2, 0, 0));
			eventInfos.Add(DebugEvent.ProgramDestroy, new EventInfo(typeof(IDebugProgramDestroyEvent2).GUID, 1, 2, 0, 0));
			eventInfos.Add(DebugEvent.PropertyCreate, new EventInfo(typeof(IDebugPropertyCreateEvent2).GUID, 1, 2, 0, 0));
			eventInfos.Add(DebugEvent.PropertyDestroy, new EventInfo(typeof(IDebugPropertyDestroyEvent2).GUID, 1, 2, 0, 0));
			eventInfos.Add(DebugEvent.ReturnValue, new EventInfo(typeof(IDebugReturnValueEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.StopComplete, new EventInfo(typeof(IDebugStopCompleteEvent2).GUID, 1, 1, 1, 0));
			eventInfos.Add(DebugEvent.StepComplete, new EventInfo(typeof(IDebugStepCompleteEvent2).GUID, 1, 1, 1, 0));
			eventInfos.Add(DebugEvent.SymbolSearch, new EventInfo(typeof(IDebugSymbolSearchEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.ThreadCreate, new EventInfo(typeof(IDebugThreadCreateEvent2).GUID, 1, 1, 0, 0));
			eventInfos.Add(DebugEvent.ThreadDestroy, new EventInfo(typeof(IDebugThreadDestroyEvent2).GUID, 1, 1, 0, 0));
			eventInfos.Add(DebugEvent.ThreadNameChanged, new EventInfo(typeof(IDebugThreadNameChangedEvent2).GUID, 2, 2, 0, 0));
			eventInfos.Add(DebugEvent.ProcessCreate, new EventInfo(typeof(IDebugProcessCreateEvent2).GUID, 0, 0, 0, 0));
			eventInfos.Add(DebugEvent.ProcessDestroy, new EventInfo(typeof(IDebugProcessDestroyEvent2).GUID, 0, 0, 0, 0));
		}
		#endregion
		
		#region Constructor and Destructor
		/// <summary>
		/// The argument array is copied slot by slot, so later changes to the caller's array do not
		/// reach the event. The objects it refers to are shared, not cloned. With zero arguments
		/// objects stays null and every getter returns its default. An explicit null array throws
		/// on args.Length.
		/// </summary>
		public VsDebugEvent(VsDebugEngine engine, DebugEvent ev, params object[] args)
		{
			debugEngine = engine;
			debugEvent = ev;
			if ((args.Length > 0))
			{
				objects = new object[args.Length];
				for (int i = 0; (i < args.Length); i++) {
					objects[i] = args[i];
				}
			}
		}
		/// <summary>
		/// Only drops references to the payload. Afterwards every getter sees null objects and
		/// returns its default. Calling it again is harmless because of the null check.
		/// </summary>
		public void Dispose()
		{
			if ((objects != null))
			{
				for (int i = 0; (i < objects.Length); i++) {
					objects[i] = null;
				}
			}
			objects = null;
		}
		/// <summary>
		/// Runs the same reference clearing when the object is collected without Dispose.
		/// </summary>
		~VsDebugEvent()
		{
			Dispose();
		}
		#endregion
		
		#region Static methods
		// This guy is used to turn on or off debug output for this code module
		public static void Out(string str)
		{
		}
		#endregion
		
		#region Public methods

		/// <summary>
		/// Send the event to the Event Service callback object.
		/// 
		/// </summary>
		/// <returns>An HRESULT is returned.</returns>
		public int Send()
		{			
			// Only do work if there's an event
			int hr = unchecked((int)0x80004003); 
			// With no callback nothing is sent and the initial error HRESULT is returned
			// unchanged.
			if (debugEngine.DebugEventCallback != null)
			{
				try 
				{
					// A DebugEvent with no table entry yields null here and the unboxing cast
					// throws. The catch below traces it and Send returns the initial error
					// HRESULT.
					EventInfo info = (EventInfo)eventInfos[debugEvent];
					IDebugProgram2 debugProgram = null;
					Microsoft.VisualStudio.Debugger.Interop.IDebugThread2 debugThread = null;
					// Maps the two flags onto DebugEventType: both set gives STOPPING|SYNCHRONOUS,
					// only synchronous gives SYNCHRONOUS, only stopping gives STOPPING, and
					// neither gives 0. The result is kept on the instance so GetAttributes later
					// reports the same flags the callback received.
					if ((info.Synchronous != 0))
					{
						// Synchronous event
						if ((info.Stopping != 0))
						{
							// Synchronous stopping event
							this.eventType = DebugEventType.STOPPING | DebugEventType.SYNCHRONOUS;
						}
						else
						{						
							// Synchronous, non-stopping event
							this.eventType = DebugEventType.SYNCHRONOUS;
						}
					}					
					else
					{
						// Asynchronous event
						if ((info.Stopping != 0))
						{
							this.eventType = DebugEventType.STOPPING;
						}
						else
						{							
							// Zero means asynchronous and non-stopping; no flag bit is set.
							this.eventType = (DebugEventType)0;
						}
					}					
					if ((info.ProgramRequired != 0))
					{
						// Program is required
						debugProgram = this.debugEngine.DebugProgram;
					}
					if ((info.ThreadRequired != 0))
					{
						// Thread is required
						debugThread = this.debugEngine.DebugProgram;
					}
					// Send the callback
					hr = this.debugEngine.DebugEventCallback.Event(
						this.debugEngine as IDebugEngine2,
						this.debugEngine.DebugProgram as Microsoft.VisualStudio.Debugger.Interop.IDebugProcess2,
						debugProgram,
						debugThread,
						this,
						ref info.InterfaceID,
						(uint)eventType);
					// Out has an empty body, so this string is formatted on every send and then
					// discarded.
					Out(System.String.Format("SendEvent ({0})  Event={1}, Type={2}", hr, this.debugEvent, this.eventType));
				}
				catch (System.Exception ex) 
				{
					// Failures from the lookup or from the callback are traced and swallowed. The
					// caller learns of them only through the returned HRESULT.
					Tracer.WriteException(ex);
				}
			}			
			// Returns the callback's own result, or the initial error when nothing was sent or an
			// exception was thrown.
			return hr;
		}
		#endregion		
		
		#region Interface implementations
		/// <summary>
		/// GetAttributes method gets the event attributes.
		/// </summary>
		/// <param name="pdwAttrib">Pointer to a 32-bit unsigned integer that receives a set of flags that describe the event.
		/// Currently, the only flags are DE_ASYNC_MESSAGE and DE_SYNC_MESSAGE.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		public int GetAttributes(out uint pdwAttrib)
		{
			Out(System.String.Format("IDebugEvent2.GetAttributes  pdwAttrib={0}", this.eventType));
			// Returns 0 if Send has not run yet.
			pdwAttrib = (uint)this.eventType;
			return VsDebugConstants.S_OK;
		}
		
		#region Implementation of IDebugActivateDocumentEvent2

		/// <summary>
		/// GetDocument method gets the IDebugDocument2 object to be activated.
		/// </summary>
		/// <param name="ppDoc">A pointer to the IDebugDocument2 interface.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugActivateDocumentEvent2.GetDocument(out IDebugDocument2 ppDoc)
		{
			Out("IDebugActivateDocumentEvent2.GetDocument");
			// GetDocument and GetDocumentContext both read slot 0 through "as". Whichever of the
			// two interfaces the slot 0 object implements is returned; the other getter yields
			// null.
			ppDoc = (this.objects != null && this.objects.Length > 0 ? (this.objects[0] as IDebugDocument2) : null);
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// GetDocumentContext method gets the document context for the document to be activated.
		/// </summary>
		/// <param name="ppDocContext">A pointer to the IDebugDocumentContext2 interface.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugActivateDocumentEvent2.GetDocumentContext(out IDebugDocumentContext2 ppDocContext)
		{
			Out("IDebugActivateDocumentEvent2.GetDocumentContext");
			ppDocContext = (this.objects != null && this.objects.Length > 0 ? (this.objects[0] as IDebugDocumentContext2) : null);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugBreakpointBoundEvent2

		/// <summary>
		/// This method returns the enumeration of bound breakpoints that were hit.
		/// </summary>
		/// <param name="ppEnum">[out] Pointer to the IEnumDebugBoundBreakpoints2 interface that enumerates
		///  the breakpoints that were hit. Breakpoints are only returned if they were bound breakpoints created with
		///  the IDebugPendingBreakpoint2::Bind method.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugBreakpointBoundEvent2.EnumBoundBreakpoints(out IEnumDebugBoundBreakpoints2 ppEnum)
		{
			Out("IDebugBreakpointBoundEvent2.EnumBoundBreakpoints");
			// Layout for this event: slot 0 holds the bound-breakpoint enumerator and slot 1 the
			// pending breakpoint.
			ppEnum = (this.objects != null && this.objects.Length > 0 ? (this.objects[0] as IEnumDebugBoundBreakpoints2) : null);
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method returns the pending breakpoint that is being bound.
		/// </summary>
		/// <param name="ppPendingBP">[out] Pointer to the IDebugPendingBreakpoint2 interface of the pending breakpoint.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugBreakpointBoundEvent2.GetPendingBreakpoint(out IDebugPendingBreakpoint2 ppPendingBP)
		{
			Out("IDebugBreakpointBoundEvent2.GetPendingBreakpoint");
			ppPendingBP = (this.objects != null && this.objects.Length > 1 ? (this.objects[1] as IDebugPendingBreakpoint2) : null);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugBreakpointErrorEvent2

		/// <summary>
		/// GetErrorBreakpoint method gets the error breakpoint that raised this event.
		/// </summary>
		/// <param name="ppErrorBP">A pointer to the error breakpoint.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugBreakpointErrorEvent2.GetErrorBreakpoint(out IDebugErrorBreakpoint2 ppErrorBP)
		{
			Out("IDebugBreakpointErrorEvent2.GetErrorBreakpoint");
			ppErrorBP = (objects != null && objects.Length > 0 ? (this.objects[0] as IDebugErrorBreakpoint2) : null);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugBreakpointUnboundEvent2

		/// <summary>
		/// This method returns the breakpoint that caused this event.
		/// </summary>
		/// <param name="ppBP">[out] Pointer to the IDebugBoundBreakpoint2 interface that represents the breakpoint
		///  was unbound.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugBreakpointUnboundEvent2.GetBreakpoint(out IDebugBoundBreakpoint2 ppBP)
		{
			Out("IDebugBreakpointUnboundEvent2.GetBreakpoint");
			ppBP = (objects != null && objects.Length > 0 ? (this.objects[0] as IDebugBoundBreakpoint2) : null);
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method returns the reason that the breakpoint was unbound.
		/// </summary>
		/// <param name="pdwUnboundReason">[out] A value indicating the reason that the breakpoint was unbound. 
		/// This can be a value from the BP_UNBOUND_REASON enumeration.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugBreakpointUnboundEvent2.GetReason(enum_BP_UNBOUND_REASON[] pdwUnboundReason)
		{
			Out("IDebugBreakpointUnboundEvent2.GetReason");
			// Slot 1 must hold a boxed uint. Unboxing a boxed int or any other type throws
			// InvalidCastException, and nothing here catches it. A missing slot gives 0.
			pdwUnboundReason[0] = (enum_BP_UNBOUND_REASON)(this.objects != null && this.objects.Length > 1 ? (uint)this.objects[1] : 0);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugBreakpointEvent2

		/// <summary>
		/// This method returns the list of breakpoints that were hit.
		/// </summary>
		/// <param name="ppEnum">[out] Pointer to the IEnumDebugBoundBreakpoints2 interface that represents
		/// the breakpoints that were hit.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugBreakpointEvent2.EnumBreakpoints(out IEnumDebugBoundBreakpoints2 ppEnum)
		{
			Out("IDebugBreakpointEvent2.EnumBreakpoints");
			ppEnum = (this.objects != null && this.objects.Length > 0 ? (this.objects[0] as IEnumDebugBoundBreakpoints2) : null);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugCanStopEvent2

		/// <summary>
		/// This method returns whether or not the process can be terminated.
		/// </summary>
		/// <param name="fCanStop">[in, out] Pointer to a BOOL that indicates if the process can be terminated.
		/// </param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugCanStopEvent2.CanStop(int fCanStop)
		{
			Out("IDebugCanStopEvent2.CanStop");
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method returns the code context.
		/// </summary>
		/// <param name="ppCodeContext">[out] Pointer to a pointer to the IDebugCodeContext2 interface of the code context.
		/// </param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugCanStopEvent2.GetCodeContext(out IDebugCodeContext2 ppCodeContext)
		{
			Out("IDebugCanStopEvent2.GetCodeContext");
			ppCodeContext = null;
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method returns the document context.
		/// </summary>
		/// <param name="ppDocCxt">[out] Pointer to a pointer to the IDebugDocumentContext2 interface reported 
		/// by this event.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugCanStopEvent2.GetDocumentContext(out IDebugDocumentContext2 ppDocCxt)
		{
			Out("IDebugCanStopEvent2.GetDocumentContext");
			ppDocCxt = null;
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method returns the DE_SH_* flags that describe where the stepping operation stopped.
		/// </summary>
		/// <param name="pcr">[out] Pointer to a 32-bit unsigned integer that receives a set of flags
		/// that describe where the stepping operation stopped. May be zero.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugCanStopEvent2.GetReason(enum_CANSTOP_REASON[] pcr)
		{
			Out("IDebugCanStopEvent2.GetReason");
			pcr[0] = 0;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugDocumentTextEvents2

		/// <summary>
		/// This method is called when a document is destroyed by a text stream that wrote to it.
		/// </summary>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugDocumentTextEvents2.onDestroy()
		{
			Out("IDebugDocumentTextEvents2.onDestroy");
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method notifies the sink of a text insertion operation and can accompany calls to IDebugDocumentText2::InsertLines,
		///  IDebugDocumentText2::InsertText, IDebugDocumentDataEvents2::onDataAvail, or IDebugDocumentTextStream2::StreamSeek.
		/// </summary>
		/// <param name="pos">[in] Initial position of the inserted text.</param>
		/// <param name="dwNumToInsert">[in] Number of characters or lines to insert.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugDocumentTextEvents2.onInsertText(TEXT_POSITION pos, uint dwNumToInsert)
		{
			Out("IDebugDocumentTextEvents2.onInsertText");
			return VsDebugConstants.S_OK;
		}
		
		/// <summary>
		/// This method notifies the sink of a text removal operation which can accompany calls to IDebugDocumentText2::RemoveLines,
		///  IDebugDocumentText2::RemoveText, or IDebugDocumentTextStream2::StreamSeek.
		/// </summary>
		/// <param name="pos">[in] Initial position of the deleted text.</param>
		/// <param name="dwNumToRemove">[in] Number of characters or lines to remove.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugDocumentTextEvents2.onRemoveText(TEXT_POSITION pos, uint dwNumToRemove)
		{
			Out("IDebugDocumentTextEvents2.onRemoveText");
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method notifies the sink of a line replace operation followed by a call to IDebugDocumentText2::ReplaceLines.
		/// </summary>
		/// <param name="pos">[out] Initial line position of the replaced text.</param>
		/// <param name="dwNumToReplace">[out] Number of lines replaced.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugDocumentTextEvents2.onReplaceText(TEXT_POSITION pos, uint dwNumToReplace)
		{
			Out("IDebugDocumentTextEvents2.onReplaceText");
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method notifies the sink that the document attribute changed.
		/// </summary>
		/// <param name="textdocattr">[in] One of the TEXT_DOC_ATTR values.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugDocumentTextEvents2.onUpdateDocumentAttributes(uint textdocattr)
		{ 
			Out("IDebugDocumentTextEvents2.onUpdateDocumentAttributes");
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// This method notifies the sink that one or more characters changed.
		/// </summary>
		/// <param name="pos">Position of the first changed character.</param>
		/// <param name="dwNumToUpdate">Number of characters changed.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugDocumentTextEvents2.onUpdateTextAttributes(TEXT_POSITION pos, uint dwNumToUpdate)
		{
			Out("IDebugDocumentTextEvents2.onUpdateTextAttributes");
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugEngineCreateEvent2

		/// <summary>
		/// GetEngine method retrieves the newly-created engine.
		/// </summary>
		/// <param name="pEngine">A pointer to the newly-created engine.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugEngineCreateEvent2.GetEngine(out IDebugEngine2 pEngine)
		{
			Out("IDebugEngineCreateEvent2.GetEngine");
			// Reports the owning engine, not anything from the payload.
			pEngine = this.debugEngine;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugErrorEvent2

		/// <summary>
		/// GetErrorMessage method gets the message to be displayed.
		/// </summary>
		/// <param name="pMessageType">Options that specify how to display the message. 
		/// These options are defined in winuser.h and have the format name MB_*.</param>
		/// <param name="pbstrErrorFormat">An error message.</param>
		/// <param name="phrErrorReason">A reason code.</param>
		/// <param name="pdwType">Additional information on where the error occurred.</param>
		/// <param name="pbstrHelpFileName">An Help file.</param>
		/// <param name="pdwHelpId">A Help file ID.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugErrorEvent2.GetErrorMessage(enum_MESSAGETYPE[] pMessageType, out string pbstrErrorFormat, 
			out int phrErrorReason, out uint pdwType, out string pbstrHelpFileName, out uint pdwHelpId)
		{
			Out("IDebugErrorEvent2.GetErrorMessage");
			pMessageType[0] = (enum_MESSAGETYPE)(this.objects != null && this.objects.Length > 0 ? (uint)this.objects[0] : 0);
			// Layout for this event: 0 message type (uint), 1 format (string), 2 reason (int), 3
			// type (uint), 4 help file (string), 5 help id (uint). A missing string slot gives an
			// empty string, but a present non-string slot gives null. The numeric slots must hold
			// exactly the boxed type shown, or the unboxing throws out of this method.
			pbstrErrorFormat = this.objects != null && this.objects.Length > 1 ? this.objects[1] as string : string.Empty;
			phrErrorReason = this.objects != null && this.objects.Length > 2 ? (int)this.objects[2] : 0;
			pdwType = (uint)(this.objects != null && this.objects.Length > 3 ? (uint)this.objects[3] : 0);
			pbstrHelpFileName = this.objects != null && this.objects.Length > 4 ? this.objects[4] as string : string.Empty;
			pdwHelpId = (uint)(this.objects != null && this.objects.Length > 5 ? (uint)this.objects[5] : 0);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugExceptionEvent2

		/// <summary>
		/// CanPassToDebugee method determines whether the exception information can be passed to the debuggee.
		/// </summary>
		/// <returns>S_OK if the exception information can be passed to the debuggee, 
		/// S_FALSE if the exception information cannot be passed to the debuggee, 
		/// or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugExceptionEvent2.CanPassToDebuggee()
		{
			Out("IDebugExceptionEvent2.CanPassToDebuggee");
			// With no payload this returns 0. Otherwise slot 0 must be a boxed int, and it is
			// returned as the HRESULT answer itself.
			if (this.objects == null || this.objects.Length == 0)
				return VsDebugConstants.S_OK;
			return (int)this.objects[0];
		}

		/// <summary>
		/// GetException method gets the exception information in the described format.
		/// </summary>
		/// <param name="pExceptionInfo">A pointer to the EXCEPTION_INFO structure allocated and filled
		///  by the caller.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>Service Pack 1 or later: This method may be called at any time.
		/// Service Pack 0: This method may be called while the program is running.</remarks>
		int IDebugExceptionEvent2.GetException(EXCEPTION_INFO[] pExceptionInfo)
		{
			Out("IDebugExceptionEvent2.GetException");
			// Needs at least two slots, and slot 1 must be a boxed EXCEPTION_INFO. It is copied
			// into the caller's first element, so pExceptionInfo must have at least one element.
			// With fewer slots a failure HRESULT is returned and the array is left untouched.
			if (this.objects == null || this.objects.Length < 2)
				return unchecked((int)0x80004001);
			pExceptionInfo[0] = (EXCEPTION_INFO)this.objects[1];
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// GetExceptionDescription method gets the exception description.
		/// </summary>
		/// <param name="pbstrDescription">A pointer to a BSTR containing the exception description.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugExceptionEvent2.GetExceptionDescription(out string pbstrDescription)
		{
			Out("IDebugExceptionEvent2.GetExceptionDescription");
			// Slot 2 holds the description. A missing slot gives an empty string and a non-string
			// gives null.
			pbstrDescription = this.objects != null && this.objects.Length > 2 ? this.objects[2] as string : string.Empty;
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// PassToDebuggee method specifies whether to send the exception to the debuggee.
		/// </summary>
		/// <param name="fPass">Pass TRUE to pass the exception to the debuggee, FALSE otherwise.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugExceptionEvent2.PassToDebuggee(int fPass)
		{
			Out("IDebugExceptionEvent2.PassToDebuggee");
			// Slot 3 must hold an EventHandler, which is invoked with this event as sender and
			// null arguments. A missing slot, a wrong type or an exception from the handler is
			// traced and reported as a failure HRESULT.
			try 
			{
				((EventHandler)this.objects[3]).Invoke(this, null);
			}
			catch (System.Exception ex)
			{
				Tracer.WriteException(ex);
				return -2147467259;
			}
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugExpressionEvaluationCompleteEvent2

		/// <summary>
		/// GetExpression method gets the expression evaluated in the specified thread context.
		/// </summary>
		/// <param name="ppExpr">Pointer to a IDebugExpression2 interface object.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugExpressionEvaluationCompleteEvent2.GetExpression(out IDebugExpression2 ppExpr)
		{
			Out("IDebugExpressionEvaluationCompleteEvent2.GetExpression");
			// Layout for this event: slot 0 holds the expression and slot 1 (read by GetResult)
			// the result property.
			ppExpr = this.objects != null && this.objects.Length > 0 ? this.objects[0] as IDebugExpression2 : null;
			return VsDebugConstants.S_OK;
		}

		/// <summary>
		/// GetResult method gets the result of the expression evaluated in the specified thread context.
		/// </summary>
		/// <param name="ppResult">Pointer to an IDebugProperty2 interface object pointer.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugExpressionEvaluationCompleteEvent2.GetResult(out IDebugProperty2 ppResult)
		{
			Out("IDebugExpressionEvaluationCompleteEvent2.GetResult");
			ppResult = this.objects != null && this.objects.Length > 1 ? this.objects[1] as IDebugProperty2 : null;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugInterceptExceptionCompleteEvent2

		/// <summary>
		/// GetInterceptCookie method gets the cookie of the intercepted exception.
		/// </summary>
		/// <param name="pqwCookie">A 64-bit unsigned integer that is the cookie of the intercepted exception.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>Interceptions are allowed while your debugger program is stopped. 
		/// The debug engine (DE) is free to synchronously report any class of runtime exception as being intercepted, 
		/// as long as the debuggee program has enough information to restart the exception.</remarks>
		int IDebugInterceptExceptionCompleteEvent2.GetInterceptCookie(out ulong pqwCookie)
		{
			Out("IDebugInterceptExceptionCompleteEvent2.GetInterceptCookie");
			// Slot 0 must be a boxed uint, not a ulong, since unboxing any other type throws. The
			// value is widened, so the cookie never exceeds 32 bits.
			pqwCookie = (uint)(this.objects != null && this.objects.Length > 0 ? (uint)this.objects[0] : 0);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugMessageEvent2

		/// <summary>
		/// GetMessage method gets the message to be displayed.
		/// </summary>
		/// <param name="pMessageType">Options that specify how to display the message. 
		/// These options are defined in winuser.h and have the format name MB_*.</param>
		/// <param name="pbstrMessage">An error message.</param>
		/// <param name="pdwType">Additional information on where the error occurred.</param>
		/// <param name="pbstrHelpFileName">An Help file.</param>
		/// <param name="pdwHelpId">A Help file ID.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugMessageEvent2.GetMessage(enum_MESSAGETYPE[] pMessageType, out string pbstrMessage, 
			out uint pdwType, out string pbstrHelpFileName, out uint pdwHelpId)
		{
			Out("IDebugMessageEvent2.GetMessage");
			// Layout for this event: 0 message type, 1 message, 2 type, 3 help file, 4 help id.
			// From slot 2 on, the indexes are one lower than in GetErrorMessage, because there is
			// no reason code. Numeric slots must be boxed uint.
			pMessageType[0] = (enum_MESSAGETYPE)(this.objects != null && this.objects.Length > 0 ? (uint)this.objects[0] : 0);
			pbstrMessage = this.objects != null && this.objects.Length > 1 ? this.objects[1] as string : string.Empty;
			pdwType = (uint)(this.objects != null && this.objects.Length > 2 ? (uint)this.objects[2] : 0);
			pbstrHelpFileName = this.objects != null && this.objects.Length > 3 ? this.objects[3] as string : string.Empty;
			pdwHelpId = (uint)(this.objects != null && this.objects.Length > 4 ? (uint)this.objects[4] : 0);
			return VsDebugConstants.S_OK;
		
		}

		/// <summary>
		/// SetResponse method sets the response.
		/// </summary>
		/// <param name="dwResponse">The IDOK, IDCANCEL, IDABORT, IDRETRY, IDIGNORE, IDYES, or IDNO response to the message.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugMessageEvent2.SetResponse(uint dwResponse)
		{
			Out("IDebugMessageEvent2.SetResponse");
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugModuleLoadEvent2

		/// <summary>
		/// GetModule method gets module and debugging information about it.
		/// </summary>
		/// <param name="pModule">Pointer to an IDebugModule2 object.</param>
		/// <param name="pbstrDebugMessage">[in, out] Pointer to a string containing a message that should be displayed in the Output window. pbstrDebugMessage can be null.</param>
		/// <param name="pbLoad">[in, out] Pointer to a value that indicates whether to display the message in the Output window.
		///  If nonzero, the message is displayed. The message is always displayed in #if defined(_DEBUG) builds, or if the Native debugger is attached.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugModuleLoadEvent2.GetModule(out IDebugModule2 pModule,
			ref string pbstrDebugMessage, ref int pbLoad)
		{
			Out("IDebugModuleLoadEvent2.GetModule");
			// Ignores the payload. It always reports no module and overwrites the caller's message
			// and load flag with empty and 0.
			pModule = null;
			pbstrDebugMessage = "";
			pbLoad = 0;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugOutputStringEvent2

		/// <summary>
		/// GetString method gets the output string.
		/// </summary>
		/// <param name="pbstrString">A pointer to the output string.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugOutputStringEvent2.GetString(out string pbstrString)
		{
			Out("IDebugOutputStringEvent2.GetString");
			// Slot 0 holds the string. A missing slot gives an empty string and a non-string gives
			// null.
			pbstrString = this.objects != null && this.objects.Length > 0 ? this.objects[0] as string : string.Empty;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugProgramDestroyEvent2

		/// <summary>
		/// The GetExitCode method gets the exit code of the debuggee.
		/// </summary>
		/// <param name="pdwExit">Pointer to a 32-bit unsigned integer that receives the exit code. 
		/// This may be E_ABORT in non-recovery mode.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugProgramDestroyEvent2.GetExitCode(out uint pdwExit)
		{
			Out("IDebugProgramDestroyEvent2.GetExitCode");
			// Slot 0 must be a boxed uint exit code, or the unboxing throws. A missing slot gives
			// 0.
			pdwExit = (uint)(this.objects != null && this.objects.Length > 0 ? (uint)this.objects[0] : 0);
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugPropertyCreateEvent2

		/// <summary>
		/// GetDebugProperty method gets the Debug property object that was created by the RDE.
		/// </summary>
		/// <param name="ppProperty">IDebugProperty2 interface pointer.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugPropertyCreateEvent2.GetDebugProperty(out IDebugProperty2 ppProperty)
		{
			Out("IDebugPropertyCreateEvent2.GetDebugProperty");
			// Slot 0 holds the created property. A non-IDebugProperty2 object gives null.
			ppProperty = this.objects != null && this.objects.Length > 0 ? this.objects[0] as IDebugProperty2 : null;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugPropertyDestroyEvent2

		/// <summary>
		/// GetDebugProperty method gets the Debug property object that was deleted by the RDE.
		/// </summary>
		/// <param name="ppProperty">IDebugProperty2 interface pointer.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugPropertyDestroyEvent2.GetDebugProperty(out IDebugProperty2 ppProperty)
		{
			Out("IDebugPropertyDestroyEvent2.GetDebugProperty");
			// Slot 0 holds the destroyed property. A non-IDebugProperty2 object gives null.
			ppProperty = this.objects != null && this.objects.Length > 0 ? this.objects[0] as IDebugProperty2 : null;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugReturnValueEvent2

		/// <summary>
		/// GetReturnValue method gets the return value of the step out operation.
		/// </summary>
		/// <param name="ppReturnValue">IDebugProperty2 interface object pointer.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugReturnValueEvent2.GetReturnValue(out IDebugProperty2 ppReturnValue)
		{
			Out("IDebugReturnValueEvent2.GetReturnValue");
			// Slot 0 holds the step-out return value as an IDebugProperty2, otherwise null.
			ppReturnValue = this.objects != null && this.objects.Length > 0 ? this.objects[0] as IDebugProperty2 : null;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugSymbolSearchEvent2

		/// <summary>
		/// GetSymbolSearchInfo method retrieves information about the symbol search that was just attempted.
		/// </summary>
		/// <param name="pModule">[out] Pointer to an IDebugModule3 interface.</param>
		/// <param name="pbstrDebugMessage">Should the included message be displayed in the UI?</param>
		/// <param name="pdwModuleInfoFlags">[out] Pointer to a member of the MODULE_INFO_FLAGS.. enumeration type.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugSymbolSearchEvent2.GetSymbolSearchInfo(out IDebugModule3 pModule, ref string pbstrDebugMessage, enum_MODULE_INFO_FLAGS[] pdwModuleInfoFlags)
		{
			// Ignores the payload and overwrites the caller's message with an empty string. Flags
			// are always 0.
			pModule = null;
			Out("IDebugSymbolSearchEvent2.GetSymbolSearchInfo");
			pbstrDebugMessage = "";
			pdwModuleInfoFlags[0] = 0;
			return VsDebugConstants.S_OK;
		}
		#endregion

		#region Implementation for IDebugThreadDestroyEvent2

		/// <summary>
		/// The GetExitCode method returns the exit code for the thread which was destroyed.
		/// </summary>
		/// <param name="pdwExit">[out] Pointer to a 32-bit unsigned integer, that receives the exit code. 
		/// This may be E_ABORT in non-recovery mode.</param>
		/// <returns>S_OK if successful, or an error code otherwise.</returns>
		/// <remarks>This method may be called at any time.</remarks>
		int IDebugThreadDestroyEvent2.GetExitCode(out uint pdwExit)
		{
			Out("IDebugThreadDestroyEvent2.GetExitCode");
			// Slot 0 must be a boxed uint thread exit code, or the unboxing throws. A missing slot
			// gives 0.
			pdwExit = (uint)(this.objects != null && this.objects.Length > 0 ? (uint)this.objects[0] : 0);
			return VsDebugConstants.S_OK;
		}
		#endregion
		
		#endregion
	}
	#endregion

	#region VsDebugTarget
	/// <summary>
	/// DebugTarget implements IDebugTarget for callers to use when calling Debug.
	/// After creation the caller should set the DebugEngine Guid and target data as needed.
	/// It is the caller's responsibility to ensure that the DebugEngine Guid refers to a
	/// valid installed and enabled debug engine for the specified project type.
	/// </summary>
	internal class DebugTarget : IDebugTarget
	{
		private StepKind inititialStep;
		private DebugTargetType targetType;
		private object targetData;
		/// <summary>
		/// This initializer is always replaced by the constructor argument.
		/// </summary>
		private Guid debugEngine = Guid.Empty;
		/// <summary>
		/// Stays Point.Empty unless a caller sets StartPoint. Nothing in this class reads it.
		/// </summary>
		private System.Drawing.Point startPoint = System.Drawing.Point.Empty;

		/// <summary>
		/// No argument is checked. The engine GUID, target type and data are stored exactly as
		/// given.
		/// </summary>
		public DebugTarget(Guid debugEngine, StepKind inititialStep, DebugTargetType targetType, object targetData)
		{
			this.debugEngine = debugEngine;
			this.inititialStep = inititialStep;
			this.targetType = targetType;
			this.targetData = targetData;
		}

		public Guid DebugEngine
		{
			get { return debugEngine; }
			set { debugEngine = value; }
		}
		
		public DebugTargetType TargetType 
		{
			get { return targetType;}
			set { targetType = value;}
		}
		
		public object TargetData
		{
			get { return targetData; }
			set { targetData = value; }
		}
		
		public StepKind InitialStep
		{
			get { return inititialStep; }
			set { inititialStep = value; }
		}

		public System.Drawing.Point StartPoint 
		{
			get { return startPoint; }
			set { startPoint = value;}
		}
	};
	#endregion
}
