using System;
using System.Drawing;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// HRESULT values the debugger bridge returns to Visual Studio.
	/// </summary>
	public static class VsDebugConstants
	{
		public const int S_OK = 0;
		public const int S_FALSE = 1;
		public const int E_NOTIMPL = unchecked((int)0x80004001);
		public const int E_FAIL = unchecked((int)0x80004005);
		public const int E_BP_DELETED = unchecked((int)0x80040060);
	}

	/// <summary>
	/// The events the engine sends through its callback (see VsDebugEvent's table).
	/// </summary>
	public enum DebugEvent
	{
		ActivateDocument,
		Break,
		BreakpointBound,
		BreakpointError,
		BreakpointUnbound,
		Breakpoint,
		CanStop,
		DocumentText,
		EngineCreate,
		EntryPoint,
		Error,
		Exception,
		ExpressionEvaluationComplete,
		InterceptExceptionComplete,
		LoadComplete,
		Message,
		ModuleLoad,
		OutputString,
		ProgramCreate,
		ProgramDestroy,
		PropertyCreate,
		PropertyDestroy,
		ReturnValue,
		StopComplete,
		StepComplete,
		SymbolSearch,
		ThreadCreate,
		ThreadDestroy,
		ThreadNameChanged,
		ProcessCreate,
		ProcessDestroy
	}

	/// <summary>
	/// Event attributes handed to the callback; the bits equal the debugger's EVENT_SYNCHRONOUS and EVENT_STOPPING.
	/// </summary>
	[Flags]
	public enum DebugEventType
	{
		SYNCHRONOUS = 0x1,
		STOPPING = 0x2
	}

	/// <summary>
	/// How a debug target starts running.
	/// </summary>
	public enum StepKind
	{
		Into,
		Over,
		Out
	}

	/// <summary>
	/// What a debug target's data names.
	/// </summary>
	public enum DebugTargetType
	{
		Launch,
		Attach
	}

	/// <summary>
	/// What is handed to the debugger when debugging starts.
	/// </summary>
	public interface IDebugTarget
	{
		Guid DebugEngine { get; set; }
		DebugTargetType TargetType { get; set; }
		object TargetData { get; set; }
		StepKind InitialStep { get; set; }
		Point StartPoint { get; set; }
	}

	/// <summary>
	/// A place in a document: the document, the source range and the statement range (lines and columns).
	/// </summary>
	public interface IDocumentContext
	{
		IDocument Document { get; }
		Rectangle SourceRange { get; }
		Rectangle StatementRange { get; }
	}

	/// <summary>
	/// One frame of the debuggee's call stack.
	/// </summary>
	public interface IStackFrame
	{
		string Name { get; }
		IDocumentContext DocumentContext { get; }
	}

	public enum BreakpointStatus
	{
		Unbound,
		Bound,
		Error
	}

	/// <summary>
	/// A breakpoint of the shell's own debug engine.
	/// </summary>
	public interface IBreakpoint
	{
		BreakpointStatus Status { get; }
		bool Enabled { get; set; }
		void Bind();
		void Delete();
	}

	/// <summary>
	/// Asks the shell's debug engine for a breakpoint at a position (column, line) of a document.
	/// </summary>
	public class BreakpointRequest
	{
		private Guid engineId;
		private string moniker;
		private Guid editorFactoryId;
		private Point position;

		public BreakpointRequest(Guid engineId, string moniker, Guid editorFactoryId, Point position)
		{
			this.engineId = engineId;
			this.moniker = moniker;
			this.editorFactoryId = editorFactoryId;
			this.position = position;
		}

		public Guid EngineId { get { return engineId; } }
		public string Moniker { get { return moniker; } }
		public Guid EditorFactoryId { get { return editorFactoryId; } }
		public Point Position { get { return position; } }
	}

	/// <summary>
	/// The shell's own debug engine that the Visual Studio engine wraps.
	/// </summary>
	public interface IDebugEngine
	{
		IBreakpoint CreateBreakpoint(BreakpointRequest request);
		/// <summary>
		/// The frames of the debuggee's call stack while it is stopped, the innermost first.
		/// </summary>
		IStackFrame[] StackFrames { get; }
	}

	/// <summary>
	/// The document service the shell uses when Visual Studio hosts it.
	/// </summary>
	public class VsDocumentService : DocumentService
	{
	}

	public static class VsDebuggerService
	{
		private static string lastMoniker;

		/// <summary>
		/// Remembers the document's moniker as the last one handed to the debugger and returns it.
		/// </summary>
		public static string SaveLastMoniker(IDocument document)
		{
			lastMoniker = document != null ? document.Moniker : null;
			return lastMoniker;
		}
	}
}
