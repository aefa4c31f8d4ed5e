using System;
using System.Collections.Generic;
using System.Drawing;
using Devart.Shell;
using Devart.Shell.Vs;

namespace VisualStudioExample
{
	/// <summary>
	/// A script open in the shell: the document the breakpoints and frames point into.
	/// </summary>
	internal sealed class ScriptDocument : Document
	{
		public ScriptDocument(string fileName, Guid editorFactoryId)
			: base(null, null, null)
		{
			FileName = fileName;
			EditorFactoryId = editorFactoryId;
		}
	}

	/// <summary>
	/// The shell's own debug engine is the product's and not in these files: this small one runs a
	/// script of statement lines. A breakpoint binds on a statement line and fails elsewhere; while
	/// stopped, the call stack is the procedures entered (innermost first).
	/// </summary>
	internal sealed class ScriptEngine : IDebugEngine
	{
		private readonly IDocument document;
		private readonly string[] lines;
		public readonly List<Breakpoint> Breakpoints = new List<Breakpoint>();
		public IStackFrame[] Stack = new IStackFrame[0];

		public ScriptEngine(IDocument document, string[] lines)
		{
			this.document = document;
			this.lines = lines;
		}

		public IBreakpoint CreateBreakpoint(BreakpointRequest request)
		{
			Breakpoint breakpoint = new Breakpoint(this, request.Position.Y);
			Breakpoints.Add(breakpoint);
			return breakpoint;
		}

		public IStackFrame[] StackFrames
		{
			get { return Stack; }
		}

		/// <summary>
		/// Stops at the line: the frames are the procedure ("name:" line) holding it, then each
		/// procedure holding the "call name" line of the frame before.
		/// </summary>
		public void StopAt(int line)
		{
			List<IStackFrame> frames = new List<IStackFrame>();
			while (line >= 0)
			{
				int header = line;
				while (header > 0 && !lines[header].EndsWith(":"))
					header--;
				string procedure = lines[header].TrimEnd(':');
				frames.Add(new Frame(procedure, new Context(document, line, lines[line].Length)));
				line = Array.FindIndex(lines, l => l.Trim() == "call " + procedure);
			}
			Stack = frames.ToArray();
		}

		public bool IsStatement(int line)
		{
			return line >= 0 && line < lines.Length && lines[line].Trim().Length > 0 && !lines[line].EndsWith(":");
		}

		internal sealed class Breakpoint : IBreakpoint
		{
			private readonly ScriptEngine engine;
			public readonly int Line;
			public bool Deleted;

			public Breakpoint(ScriptEngine engine, int line)
			{
				this.engine = engine;
				Line = line;
			}

			public BreakpointStatus Status { get; private set; }
			public bool Enabled { get; set; }

			public void Bind()
			{
				Status = engine.IsStatement(Line) ? BreakpointStatus.Bound : BreakpointStatus.Error;
			}

			public void Delete()
			{
				Deleted = true;
			}
		}

		private sealed class Frame : IStackFrame
		{
			public Frame(string name, IDocumentContext context)
			{
				Name = name;
				DocumentContext = context;
			}

			public string Name { get; private set; }
			public IDocumentContext DocumentContext { get; private set; }
		}

		private sealed class Context : IDocumentContext
		{
			public Context(IDocument document, int line, int length)
			{
				Document = document;
				SourceRange = StatementRange = new Rectangle(0, line, length, 0);
			}

			public IDocument Document { get; private set; }
			public Rectangle SourceRange { get; private set; }
			public Rectangle StatementRange { get; private set; }
		}
	}
}
