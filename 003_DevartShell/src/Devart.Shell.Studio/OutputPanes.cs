using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Devart.Shell.Studio
{
	public delegate void OutputEventHandler(object sender, OutputEventArgs e);

	/// <summary>
	/// A pane of the Studio output window: its text, line count, the errors its lines lead to (by
	/// zero-based line), whether new text scrolls it to the end, and the caret kept while another
	/// pane is shown ((-1, -1) for none).
	/// </summary>
	internal sealed class StudioOutputPane : OutputPane
	{
		private StudioOutputService service;
		private StringBuilder text = new StringBuilder();
		private Dictionary<int, IError> errors = new Dictionary<int, IError>();
		private int linesCount;
		private bool toScroll = true;
		private Point carriagePosition = new Point(-1, -1);

		public StudioOutputPane(StudioOutputService service, string name, string caption, int iconIndex, int position, bool showTime, bool canContainErrors)
			: base(name, caption, iconIndex, position, showTime, canContainErrors)
		{
			this.service = service;
		}

		public StudioOutputService Service
		{
			get { return service; }
		}

		public StringBuilder Text
		{
			get { return text; }
		}

		public Dictionary<int, IError> Errors
		{
			get { return errors; }
		}

		public int LinesCount
		{
			get { return linesCount; }
			set { linesCount = value; }
		}

		public bool ToScroll
		{
			get { return toScroll; }
			set { toScroll = value; }
		}

		/// <summary>
		/// The caret as (column, line).
		/// </summary>
		public Point CarriagePosition
		{
			get { return carriagePosition; }
			set { carriagePosition = value; }
		}

		/// <summary>
		/// Empties the text and its error links; the next text scrolls to the end.
		/// </summary>
		public void Clear()
		{
			text.Length = 0;
			errors.Clear();
			linesCount = 0;
			toScroll = true;
			carriagePosition = new Point(-1, -1);
		}
	}
}
