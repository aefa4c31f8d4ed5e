using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Devart.Shell;
using Devart.Shell.Vs;
using Microsoft.VisualStudio.Debugger.Interop;
using Xunit;

namespace Program.Tests.Vs
{
	/// <summary>
	/// The pending breakpoints find their document through ServiceManager.Documents, so these tests
	/// run with the shell collection.
	/// </summary>
	[Collection("Shell")]
	public class DebugEngineTests : IDisposable
	{
		/// <summary>
		/// Callback fills these three lists together, so entry i of each belongs to the same event.
		/// </summary>
		private readonly List<Guid> events = new List<Guid>();
		private readonly List<IDebugProgram2> programs = new List<IDebugProgram2>();
		private readonly List<uint> attributes = new List<uint>();
		private readonly List<BreakpointRequest> requests = new List<BreakpointRequest>();
		/// <summary>
		/// TestEngine returns this one object for every request, so tests read its Enabled, Status
		/// and Deleted after driving the pending breakpoint.
		/// </summary>
		private readonly TestBreakpoint breakpoint = new TestBreakpoint();
		private readonly Guid factory = Guid.NewGuid();
		/// <summary>
		/// Empty until a test replaces the array; TestEngine hands out whatever array is current
		/// when StackFrames is read.
		/// </summary>
		private IStackFrame[] frames = new IStackFrame[0];

		public void Dispose()
		{
			ServiceManager.RemoveAllServices();
		}

		private sealed class Callback : IDebugEventCallback2
		{
			private readonly DebugEngineTests test;

			public Callback(DebugEngineTests test)
			{
				this.test = test;
			}

			public int Event(IDebugEngine2 pEngine, IDebugProcess2 pProcess, IDebugProgram2 pProgram, IDebugThread2 pThread, IDebugEvent2 pEvent, ref Guid riidEvent, uint dwAttrib)
			{
				test.events.Add(riidEvent);
				test.programs.Add(pProgram);
				test.attributes.Add(dwAttrib);
				// Every event is accepted with S_OK.
				return VsDebugConstants.S_OK;
			}
		}

		private sealed class TestBreakpoint : IBreakpoint
		{
			public BreakpointStatus Status { get; set; }
			public bool Enabled { get; set; }
			/// <summary>
			/// Counts Delete calls, so the test can check that deleting the pending breakpoint
			/// reached this object once.
			/// </summary>
			public int Deleted;

			public void Bind()
			{
				// Only Bind changes Status; Enabled is set from outside through its setter.
				Status = BreakpointStatus.Bound;
			}

			public void Delete()
			{
				Deleted++;
			}
		}

		private sealed class TestEngine : IDebugEngine
		{
			private readonly DebugEngineTests test;

			public TestEngine(DebugEngineTests test)
			{
				this.test = test;
			}

			public IBreakpoint CreateBreakpoint(BreakpointRequest request)
			{
				test.requests.Add(request);
				return test.breakpoint;
			}

			public IStackFrame[] StackFrames
			{
				get { return test.frames; }
			}
		}

		private sealed class Frame : IStackFrame, IDocumentContext
		{
			public Frame(string name, IDocument document, int line)
			{
				Name = name;
				Document = document;
				// The same rectangle serves as source and statement range: column 4 as X, the
				// given line as Y, width 6, height 0.
				SourceRange = StatementRange = new System.Drawing.Rectangle(4, line, 6, 0);
			}

			public string Name { get; private set; }
			public IDocumentContext DocumentContext { get { return this; } }
			public IDocument Document { get; private set; }
			public System.Drawing.Rectangle SourceRange { get; private set; }
			public System.Drawing.Rectangle StatementRange { get; private set; }
		}

		private sealed class TestDocument : Document
		{
			public TestDocument(string moniker, Guid factory)
				: base(null, null, null)
			{
				FileName = moniker;
				EditorFactoryId = factory;
			}
		}

		/// <summary>
		/// A position in a file, as the request's location hands it over.
		/// </summary>
		private sealed class Position : IDebugDocumentPosition2
		{
			public int GetFileName(out string pbstrFileName)
			{
				pbstrFileName = "script.sql";
				return VsDebugConstants.S_OK;
			}

			/// <summary>
			/// Only the file name and range are supplied; the other document queries return
			/// E_NOTIMPL.
			/// </summary>
			public int GetDocument(out IDebugDocument2 ppDoc)
			{
				ppDoc = null;
				return VsDebugConstants.E_NOTIMPL;
			}

			public int IsPositionInDocument(IDebugDocument2 pDoc)
			{
				return VsDebugConstants.E_NOTIMPL;
			}

			public int GetRange(TEXT_POSITION[] pBegPosition, TEXT_POSITION[] pEndPosition)
			{
				pBegPosition[0].dwLine = 7;
				pBegPosition[0].dwColumn = 2;
				pEndPosition[0] = pBegPosition[0];
				return VsDebugConstants.S_OK;
			}
		}

		private sealed class Request : IDebugBreakpointRequest2
		{
			private readonly enum_BP_LOCATION_TYPE type;

			public Request(enum_BP_LOCATION_TYPE type)
			{
				this.type = type;
			}

			public int GetLocationType(enum_BP_LOCATION_TYPE[] pBPLocationType)
			{
				pBPLocationType[0] = type;
				return VsDebugConstants.S_OK;
			}

			public int GetRequestInfo(enum_BPREQI_FIELDS dwFields, BP_REQUEST_INFO[] pBPRequestInfo)
			{
				// Only the location field is marked as filled, and the location type is echoed
				// from the constructor.
				pBPRequestInfo[0].dwFields = enum_BPREQI_FIELDS.BPREQI_BPLOCATION;
				pBPRequestInfo[0].bpLocation.bpLocationType = (uint)type;
				// The position goes into the location union as an IUnknown pointer from
				// Marshal.GetIUnknownForObject.
				pBPRequestInfo[0].bpLocation.unionmember2 = Marshal.GetIUnknownForObject(new Position());
				return VsDebugConstants.S_OK;
			}
		}

		private VsDebugEngine Start()
		{
			VsDocumentService documents = new VsDocumentService();
			// The moniker matches Position's file name, so a file-line request can find this
			// document, and with it the editor factory GUID.
			documents.AddDocument(new TestDocument("script.sql", factory));
			ServiceManager.AddService(typeof(IDocumentService).GUID, documents);
			VsDebugEngine engine = new VsDebugEngine(new TestEngine(this), "Script");
			// The first three arguments are null, null and 0; only the callback and the launch
			// reason are supplied.
			Assert.Equal(VsDebugConstants.S_OK, engine.Attach(null, null, 0, new Callback(this), enum_ATTACH_REASON.ATTACH_REASON_LAUNCH));
			return engine;
		}

		[Fact]
		public void AttachingSendsEngineCreateThenProgramCreate()
		{
			VsDebugEngine engine = Start();

			Assert.Equal(new[] { typeof(IDebugEngineCreateEvent2).GUID, typeof(IDebugProgramCreateEvent2).GUID }, events.ToArray());
			// The engine-create event carries no program, the program-create event carries the
			// engine's DebugProgram, and both have attribute 0.
			Assert.Null(programs[0]);
			Assert.Same(engine.DebugProgram, programs[1]);
			Assert.Equal(new uint[] { 0, 0 }, attributes.ToArray());

			Assert.Equal(VsDebugConstants.S_OK, engine.CauseBreak());
			Assert.Equal(typeof(IDebugBreakEvent2).GUID, events[2]);
			// The break event is sent with the stopping and synchronous attributes combined.
			Assert.Equal((uint)(DebugEventType.STOPPING | DebugEventType.SYNCHRONOUS), attributes[2]);
		}

		[Fact]
		public void APendingBreakpointBindsEnablesAndDeletes()
		{
			VsDebugEngine engine = Start();
			IDebugPendingBreakpoint2 pending;
			Assert.Equal(VsDebugConstants.S_OK, engine.CreatePendingBreakpoint(new Request(enum_BP_LOCATION_TYPE.BPLT_CODE_FILE_LINE), out pending));
			BreakpointRequest request = Assert.Single(requests);
			Assert.Equal("script.sql", request.Moniker);
			Assert.Equal(factory, request.EditorFactoryId);
			Assert.Equal(new System.Drawing.Point(2, 7), request.Position);

			// Enable is called before Bind; the bound event is the last one recorded, and the
			// engine's breakpoint ends up enabled.
			Assert.Equal(VsDebugConstants.S_OK, pending.Enable(1));
			Assert.Equal(VsDebugConstants.S_OK, pending.Bind());
			Assert.Equal(typeof(IDebugBreakpointBoundEvent2).GUID, events[events.Count - 1]);
			Assert.True(breakpoint.Enabled);
			PENDING_BP_STATE_INFO[] state = new PENDING_BP_STATE_INFO[1];
			pending.GetState(state);
			Assert.Equal(enum_PENDING_BP_STATE.PBPS_ENABLED, state[0].state);

			IEnumDebugBoundBreakpoints2 bound;
			pending.EnumBoundBreakpoints(out bound);
			IDebugBoundBreakpoint2[] first = new IDebugBoundBreakpoint2[1];
			uint fetched = 0;
			Assert.Equal(VsDebugConstants.S_OK, bound.Next(1, first, ref fetched));
			Assert.Equal(VsDebugConstants.S_OK, pending.Enable(0));
			Assert.False(breakpoint.Enabled);
			enum_BP_STATE[] boundState = new enum_BP_STATE[1];
			first[0].GetState(boundState);
			// Disabling the pending breakpoint disables both the engine's breakpoint and the bound
			// breakpoint enumerated from it.
			Assert.Equal(enum_BP_STATE.BPS_DISABLED, boundState[0]);

			Assert.Equal(VsDebugConstants.S_OK, pending.Delete());
			Assert.Equal(1, breakpoint.Deleted);
			first[0].GetState(boundState);
			Assert.Equal(enum_BP_STATE.BPS_DELETED, boundState[0]);
			// After Delete, the pending breakpoint refuses both Bind and a second Delete with
			// E_BP_DELETED.
			Assert.Equal(VsDebugConstants.E_BP_DELETED, pending.Bind());
			Assert.Equal(VsDebugConstants.E_BP_DELETED, pending.Delete());
		}

		[Fact]
		public void TheThreadListsTheEnginesFramesWithTheirNamesAndPositions()
		{
			VsDebugEngine engine = Start();
			IDocument document = ServiceManager.Documents.FindDocument("script.sql");
			// The frames are set after Start; both point at the document Start registered, found
			// by its moniker.
			frames = new IStackFrame[] { new Frame("Load", document, 7), new Frame("Main", document, 2) };
			IEnumDebugFrameInfo2 infos;

			Assert.Equal(VsDebugConstants.S_OK, ((IDebugThread2)engine.DebugProgram).EnumFrameInfo(enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_FRAME, 10, out infos));

			FRAMEINFO[] info = new FRAMEINFO[3];
			uint fetched = 0;
			// Asking for 3 entries when only 2 frames exist returns S_FALSE with fetched set to 2.
			Assert.Equal(VsDebugConstants.S_FALSE, infos.Next(3, info, ref fetched));
			Assert.Equal(2u, fetched);
			Assert.Equal("Load", info[0].m_bstrFuncName);
			string name, file;
			IDebugDocumentContext2 context;
			TEXT_POSITION[] begin = new TEXT_POSITION[1], end = new TEXT_POSITION[1];
			info[1].m_pFrame.GetName(out name);
			info[1].m_pFrame.GetDocumentContext(out context);
			context.GetName(enum_GETNAME_TYPE.GN_FILENAME, out file);
			context.GetSourceRange(begin, end);
			Assert.Equal("Main", name);
			Assert.Equal("script.sql", file);
			Assert.Equal(new uint[] { 2, 4, 2, 10 }, new[] { begin[0].dwLine, begin[0].dwColumn, end[0].dwLine, end[0].dwColumn });
		}

		[Fact]
		public void ARequestThatIsNotAFileLineGivesNoBreakpoint()
		{
			VsDebugEngine engine = Start();
			IDebugPendingBreakpoint2 pending;

			// A function-offset location is refused with E_FAIL and never reaches TestEngine, so
			// requests stays empty.
			Assert.Equal(VsDebugConstants.E_FAIL, engine.CreatePendingBreakpoint(new Request(enum_BP_LOCATION_TYPE.BPLT_CODE_FUNC_OFFSET), out pending));

			Assert.Null(pending);
			Assert.Empty(requests);
		}
	}
}
