/*
 * Routes text and error messages to named output panes, marshalling each request through the
 * synchronizing object and handling it in OnOutputAction. Text for the displayed pane collects in
 * a shared buffer that a one-shot timer, or a pane switch, flushes into the pane and reports
 * through TextFlushed; other panes get text appended to their own builders directly. Each pane
 * tracks its line count so errors can be keyed by line, and panes that grow past MaxOutputSize
 * lose whole lines from their start, with error keys shifted to match.
 */
using System;
using System.Drawing;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Devart.Shell.Controls;
using Devart.Shell.Utils;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Devart.Shell.Studio {
	internal sealed class StudioOutputService : OutputService {
		private static int MaxOutputSize = 1048576;
		/// <summary>
		/// Limit on currentTotalOutputSize that OutputString checks when it is called off the UI
		/// thread.
		/// </summary>
		private static int MaxTotalOutputSize = MaxOutputSize * 10;
        /// <summary>
        /// Text written to the displayed pane waits here until FlushTextBuffer moves it into the
        /// active pane's Text.
        /// </summary>
        private StringBuilder textBuffer = new StringBuilder();
        /// <summary>
        /// Created on the first error, so the ErrorsRemoved subscription is made only once.
        /// </summary>
        private EventHandler<ErrorListEventArgs> errorListEventHandler;
		private StudioOutputPane activePane;
        private object syncObject = new object();

        private System.Timers.Timer outputDelayTimer;

        public event EventHandler UpdatePane;
		public event OutputEventHandler TextFlushed;

        /// <summary>
        /// Characters handed to OutputString and not yet written or dropped; raised there, lowered
        /// in InternalOutputString or OnOutputAction, always under syncObject.
        /// </summary>
        private int currentTotalOutputSize;

        public StudioOutputService() { }

        #region Inherited members
        protected override void Initialize() {
            base.Initialize();

            outputDelayTimer = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.outputDelayTimer)).BeginInit();
            // One-shot: WriteToOutput starts it only when it is not already running, so text is
            // flushed at most 300 ms after the first pending write of a batch.
            outputDelayTimer.AutoReset = false;
            outputDelayTimer.Interval = 300;
            outputDelayTimer.Elapsed += new System.Timers.ElapsedEventHandler(outputDelayTimer_Elapsed);
            ((System.ComponentModel.ISupportInitialize)(this.outputDelayTimer)).EndInit();
            // When set, Elapsed is marshalled through the same object the write requests go
            // through.
            outputDelayTimer.SynchronizingObject = base.SynchronizingObject;

            IWindowService windowService = ServiceManager.TryGetService<IWindowService>();
            if(windowService != null) {
                // Without the output window every action is dropped in OnOutputAction.
                this.outputWindow = windowService.FindToolWindow(ToolWindows.Output);
            }
		}
		public override string ActivePane {
			get { return activePane == null ? string.Empty : activePane.Name; }
			set {
                // Switching panes touches the UI, so off the UI thread the switch is queued and
                // the setter returns before it happens.
                if(this.SynchronizingObject != null && this.SynchronizingObject.InvokeRequired) {
                    this.SynchronizingObject.BeginInvoke(this.outputActionHandler, new object[] { OutputAction.SetActivePane, value, null });
                } else {
                    OnOutputAction(OutputAction.SetActivePane, value, null);
                }
			}
		}
		public override void LoadFromCache(System.IO.Stream stream) {
			base.LoadFromCache(stream);
			LoadUserSettings();
		}
		protected override OutputPane CreateOutputPane(string name, string caption, int iconIndex, int position, bool showTime, bool canContainErrors) {
			return new StudioOutputPane(this, name, caption, iconIndex, position, showTime, canContainErrors);
		}

		public override void OutputString(string paneName, string text, bool activatePane) {
            lock(syncObject) {
                // Counted before marshalling so the total covers text still waiting in the invoke
                // queue; it is subtracted once the text is written or dropped.
                currentTotalOutputSize += text.Length;
            }
            if(SynchronizingObject != null && SynchronizingObject.InvokeRequired) {
                while(currentTotalOutputSize > MaxTotalOutputSize) {
                }
                SynchronizingObject.BeginInvoke(outputActionHandler, new object[] { OutputAction.OutputText, paneName, new object[] { text, activatePane } });
            } else {
                OnOutputAction(OutputAction.OutputText, paneName, new object[] { text, activatePane });
            }
		}
		public override void OutputErrorString(string paneName, string text, IError error) {
            if(SynchronizingObject != null && SynchronizingObject.InvokeRequired) {
                SynchronizingObject.BeginInvoke(outputActionHandler, new object[] { OutputAction.OutputError, paneName, new object[] { text, error } });
            } else {
                OnOutputAction(OutputAction.OutputError, paneName, new object[] { text, error });
            }
        }
		public override void Clear(string paneName) {
            if(SynchronizingObject != null && SynchronizingObject.InvokeRequired) {
                SynchronizingObject.BeginInvoke(outputActionHandler, new object[] { OutputAction.Clear, paneName, null });
            } else {
                OnOutputAction(OutputAction.Clear, paneName, null);
            }
        }
		public override void SetScroll(string paneName, bool enabled) {
			// Runs directly, and an unknown pane name is ignored instead of being reported through
			// OnInvalidPane.
			StudioOutputPane pane = GetPane(paneName) as StudioOutputPane;
			if(pane != null)
				pane.ToScroll = enabled;
		}
		public override void Unload() {
            // The null check makes a second Unload skip both the disposal and the settings save.
            if(this.outputDelayTimer != null) {
                outputDelayTimer.Dispose();
                this.outputDelayTimer = null;
                SaveUserSettings();
            }
            base.Unload();
        }
		#endregion
		internal IList<OutputPane> Panes { get { return sortedPanes; } }

		protected override void OnOutputAction(OutputAction action, string paneName, object[] args) {
            if(outputWindow == null) {
                // The dropped text must still leave the pending total, or the total would only
                // ever grow.
                if(action == OutputAction.OutputText) {
                    lock(syncObject) {
                        currentTotalOutputSize -= ((string)args[0]).Length;
                    }
                }
				return;
            }

			switch(action) {
				case OutputAction.OutputError:
					InternalOutputErrorString(paneName, (string)args[0], (IError)args[1]);
					break;

				case OutputAction.OutputText:
					InternalOutputString(paneName, (string)args[0], (bool)args[1]);
					break;

				case OutputAction.SetActivePane:
                    // An unknown name is reported and the current pane stays active.
                    if(GetPane(paneName) == null) {
                        OnInvalidPane(paneName);
						break;
                    }
                    SelectPane(paneName, false);
					break;

				case OutputAction.Clear:
					InternalClear(paneName);
					break;

				default:
					base.OnOutputAction(action, paneName, args);
					break;
			}
		}

		private void InternalClear(string paneName) {
			StudioOutputPane pane = (StudioOutputPane)panes[paneName];
			// The buffer holds text written to the active pane that waits for the flush; it is
			// part of what is cleared, or it would come back after the clear.
			if(pane == activePane)
				textBuffer.Length = 0;
			pane.Clear();
			OnUpdatePane();
		}
        private void InternalOutputErrorString(string paneName, string text, IError error) {
            // WriteToOutput returns the index of the last line written, which is the line the
            // error is keyed to.
            int line = WriteToOutput(paneName, text);

            StudioOutputPane pane = (StudioOutputPane)panes[paneName];
            pane.Errors.Add(line, error);
            if(error.Category == ErrorCategory.Warning) {
                Tracer.WriteWarningLine("Output: {0}", text);
            } else {
                Tracer.WriteErrorLine("Output: {0}", text);
            }

			//add links on the following lines
			int row = error.Description.Length;
            for(int i = 0; i < row && line >= 0; i++) {
                i = error.Description.IndexOf("\n", i);
                if(i < 0)
                    break;

                line--;
                pane.Errors.Add(line, error);
            }

            if(errorListEventHandler == null) {
                errorListEventHandler = new EventHandler<ErrorListEventArgs>(OnErrorsRemoved);
                if(ServiceManager.ErrorList != null)
                    ServiceManager.ErrorList.ErrorsRemoved += errorListEventHandler;
            }
        }
        private void InternalOutputString(string paneName, string text, bool activatePane) {
            lock(syncObject) {
                Tracer.WriteInfoLine("Output: {0}", text);
                // The text is being written now, so it leaves the pending total.
                currentTotalOutputSize -= text.Length;
            }

            if(activatePane) {
				SelectPane(paneName, false);
			}
            WriteToOutput(paneName, text);
		}

		private void SelectPane(string paneName, bool force) {
            // Returning early when the pane is already active means no flush and no UpdatePane
            // event.
            if(outputWindow == null || this.ActivePane == paneName)
				return;

            // Buffered text belongs to the old active pane, so it is flushed there before
            // activePane changes; the timer is stopped so it does not flush again afterwards.
            if(outputDelayTimer.Enabled)
                outputDelayTimer.Stop();
            
            FlushTextBuffer();

			activePane = (StudioOutputPane)panes[paneName];
			OnUpdatePane();
		}

        private void FlushTextBuffer() {
            // Returning here leaves the buffer untouched, so pending text is kept until it can be
            // shown.
            if(outputWindow == null || !outputWindow.IsControlCreated || activePane == null)
                return;

            if(textBuffer.Length > 0) {
                int oldLength = activePane.Text.Length;
                string addedText = null;
                if(oldLength == 0) {
                    // Leading CR and LF characters are dropped when the pane is empty, so it never
                    // starts with blank lines.
                    addedText = MiscUtils.TrimStart(textBuffer, new char[] { '\r', '\n' });
                } else {
                    addedText = textBuffer.ToString();
                }
                activePane.Text.Append(addedText);

                // Trimming only runs for panes that scroll, because of the &&. When clear is set,
                // listeners reload the whole pane instead of appending: either old lines were just
                // cut or the pane was empty.
                bool clear = activePane.ToScroll && (CheckTextCapacity(activePane) || oldLength == 0);

                int lines = 0;
                // Lines are recounted over the whole pane text, and LinesCount is reset to that
                // count of '\n' characters below.
                for(int i = 0; i < activePane.Text.Length; i++) {
                    if(activePane.Text[i] == '\n')
                        lines++;
                }

                //perform flush
                OnTextFlushed(activePane.Name,
                    clear ? null : addedText,
                    activePane.ToScroll ? lines : -1, clear);
                if(!activePane.IsGroup) {
                    activePane.ToScroll = true;
                }
                activePane.LinesCount = lines;
            } else {
                // An empty buffer still raises TextFlushed, with empty text, the stored line count
                // and no refresh.
                OnTextFlushed(activePane.Name, string.Empty, activePane.LinesCount, false);
            }

            textBuffer.Length = 0;
        }
        /// <summary>
        /// Advances LinesCount for every line added, including the closing newline, and returns the
        /// index of the text's last line. E.g. a pane with 4 lines receiving "a\nb" ends with 6
        /// lines and returns 5.
        /// </summary>
        private int WriteToOutput(string paneName, string text) {
            StudioOutputPane pane = (StudioOutputPane)GetPane(paneName);
            if(pane == null) {
                OnInvalidPane(paneName);
                return -1;
            }

            bool displayedPane = ActivePane == pane.Name && outputWindow != null && outputWindow.IsControlCreated;
            StringBuilder destination;
            if(displayedPane) {
                destination = this.textBuffer;
            } else {
                destination = pane.Text;
            }
            // Line count before this write; zero means nothing has been written to the pane yet.
            int lineIndex = pane.LinesCount;

            bool textStartsWithNR = text.StartsWith(System.Environment.NewLine);
            bool appendTime = ((bool)ServiceManager.Options.GetValue("Shell", "ShowEventTime")) && pane.ShowTime;
            if(appendTime && !pane.IsGroup) {
                // The separator newline is skipped only for an empty pane that is not active, so
                // the stamp does not open with a blank line. It is skipped as well for the
                // displayed pane while neither it nor the buffer holds text: the flush trims that
                // leading newline, and counting it would link errors one line too far down.
                if(pane.Text.Length != 0 || (activePane == pane && (!displayedPane || destination.Length != 0))) {
                    destination.Append(System.Environment.NewLine);
                    pane.LinesCount++;
                }

                destination.Append("-- " + DateTime.Now.ToLongTimeString() + " --");
                pane.LinesCount++;

                if(!textStartsWithNR) {
                    destination.Append(System.Environment.NewLine);
                }
            }

            for(int i = -1; (i = text.IndexOf('\n', ++i)) > -1; ) {
                pane.LinesCount++;
            }

            if(textStartsWithNR && lineIndex == 0 && !appendTime) {
                // A leading newline on the first write to a pane without a time stamp is dropped,
                // along with the line it was counted as.
                destination.Append(text, System.Environment.NewLine.Length, text.Length - System.Environment.NewLine.Length);
                pane.LinesCount--;
            } else {
                destination.Append(text);
            }
            pane.LinesCount++;
            destination.Append(System.Environment.NewLine);

            if(displayedPane) {
                // For the displayed pane the limit covers stored text plus buffer. If the buffer
                // alone is under the limit, the stored text is moved in front of it and both are
                // trimmed together; otherwise the stored text and its error keys are discarded and
                // only the buffer is trimmed.
                if(pane.ToScroll && pane.Text.Length + destination.Length > MaxOutputSize) {
                    if(destination.Length < MaxOutputSize) {
                        destination.Insert(0, pane.Text);
                    } else {
                        pane.Errors.Clear();
                    }
                    int removedLinesCount = CheckTextCapacity(pane, destination);
                    if(removedLinesCount > 0) {
                        pane.LinesCount -= removedLinesCount;
                    }
                    // The stored text now lives in the buffer, so it is emptied; the flush then
                    // sees an empty pane and asks for a full reload.
                    activePane.Text.Length = 0;
                    pane.CarriagePosition = new Point(-1, -1);
                }
                if(!this.outputDelayTimer.Enabled) {
                    this.outputDelayTimer.Start();
                }
            } else {
                // A pane that is not displayed is trimmed at once, but only when it scrolls.
                if(pane.ToScroll) {
                    CheckTextCapacity(pane);
                    pane.CarriagePosition = new Point(-1, -1);
                }
                if(!pane.IsGroup) {
                    pane.ToScroll = true;
                }
            }

            return pane.LinesCount - 1;
        }

        
        private static bool CheckTextCapacity(StudioOutputPane targetPane) {
            int removedLinesCoung = CheckTextCapacity(targetPane, targetPane.Text);
            if(removedLinesCoung > 0) {
                targetPane.LinesCount -= removedLinesCoung;
                return true;
            }
            return false;
        }
        private static int CheckTextCapacity(StudioOutputPane targetPane, StringBuilder text) {
            // Drops whole lines from the start, counting each, until at most MaxOutputSize / 2
            // characters remain; with no newline left the whole text goes. E.g. 1,048,600
            // characters in lines of 100 (CRLF included): 5,244 lines are cut, leaving 524,200.
            if(text.Length > MaxOutputSize) {
                int length = text.Length;
                int newStart = -1;
                int countOfRemoveLines = 0;
                do {
                    newStart = MiscUtils.IndexOf(text, newStart == -1 ? 0 : newStart, System.Environment.NewLine);
                    if(newStart == -1) {
                        newStart = length;
                    } else {
                        newStart += System.Environment.NewLine.Length;
                    }
                    countOfRemoveLines++;
                } while(length - newStart > (MaxOutputSize / 2));
                text.Remove(0, newStart);

                //Edit Errors positions
                if(targetPane.CanContainErrors) {
                    ChangeErrorsPositions(targetPane, countOfRemoveLines);
                }

                return countOfRemoveLines;
            }
            return 0;
        }
        private static void ChangeErrorsPositions(StudioOutputPane targetPane, int removedLinesCount) {
            Dictionary<int, IError> tempErrors = new Dictionary<int, IError>(targetPane.Errors);
            targetPane.Errors.Clear();

            foreach(KeyValuePair<int, IError> pair in tempErrors) {
                int line = pair.Key - removedLinesCount;
                if(line >= 0) {
                    targetPane.Errors.Add(line, pair.Value);
                }
            }
        }

        #region Events handlers
        private void OnErrorsRemoved(object sender, ErrorListEventArgs e) {
            // Unlinks errors the error list removed from every pane; keys are collected first
            // because a dictionary cannot change while it is enumerated.
            foreach(string paneName in panes.Keys) {
                System.Collections.ArrayList keysToRemove = new System.Collections.ArrayList();
                foreach(int key in ((StudioOutputPane)panes[paneName]).Errors.Keys) {
                    if(e.Errors.Contains(((StudioOutputPane)panes[paneName]).Errors[key]))
                        keysToRemove.Add(key);
                }
                foreach(int key in keysToRemove) {
                    ((StudioOutputPane)panes[paneName]).Errors.Remove(key);
                }
            }
        }
        private void outputDelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            FlushTextBuffer();
        }

        private void OnUpdatePane() {
            if(UpdatePane != null)
                UpdatePane(this, EventArgs.Empty);
        }
		private void OnTextFlushed(string pane, string text, int line, bool refresh) {
			if(TextFlushed != null)
				TextFlushed(this, new OutputEventArgs(pane, text, line, refresh));
		}
        #endregion
	}

	/// <summary>
	/// Describes one flush: Text is null when Refresh asks for a full reload, and Line is -1 when
	/// the pane should not scroll.
	/// </summary>
	public class OutputEventArgs : System.EventArgs {
		private string pane;
		private string text;
		private int line;
		private bool refresh;

        public OutputEventArgs(string pane, string text, int line, bool refresh) {
			this.pane = pane;
			this.text = text;
			this.line = line;
			this.refresh = refresh;
		}

		public string Pane {
			get { return pane; }
		}
		public string Text {
			get { return text; }
		}
		public int Line {
			get { return line; }
		}
		public bool Refresh {
			get { return refresh; }
		}
	}
}
