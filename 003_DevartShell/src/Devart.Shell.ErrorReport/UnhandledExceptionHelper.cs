using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Devart.Common;
using Devart.Shell.Utils;

namespace Devart.Shell.ErrorReport
{
	#region UnhandledExceptionHelper
	/// <summary>
	/// The shell's error reporting policy: every exception handed to ServiceManager.HandleException
	/// ends here. The registered handlers decide whether it is suppressed, shown as a plain
	/// message, or reported as an unexpected error with a report file.
	/// </summary>
	public class UnhandledExceptionHelper : IErrorReportService
	{
		public delegate void ReportExceptionDelegate(object sender, Exception ex, bool terminating, bool fatal, bool showMessage);

		private static UnhandledExceptionHelper instance;
		private static ReportExceptionDelegate reportDelegate;
		private static bool globalHandlersInstalled;

		private List<IErrorHandler> handlers = new List<IErrorHandler>();

		#region Static members
		public static UnhandledExceptionHelper Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// When set, errors are reported through it instead of message boxes (console mode).
		/// </summary>
		public static ReportExceptionDelegate ReportDelegate
		{
			get { return reportDelegate; }
			set { reportDelegate = value; }
		}

		/// <summary>
		/// Creates the instance once and routes ServiceManager.HandleException to it. With
		/// catchUnhandled the exceptions nobody caught on UI threads and in the application domain
		/// come here too; false removes those hooks again.
		/// </summary>
		public static void Initialize(bool catchUnhandled)
		{
			if (instance == null)
				instance = new UnhandledExceptionHelper();
			ServiceManager.HandleExceptionDelegate = instance.HandleException;
			if (catchUnhandled && !globalHandlersInstalled)
			{
				Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
				globalHandlersInstalled = true;
			}
			else if (!catchUnhandled && globalHandlersInstalled)
				RemoveGlobalHandlers();
		}

		public static void Terminate()
		{
			if (globalHandlersInstalled)
				RemoveGlobalHandlers();
			if (instance != null)
				ServiceManager.HandleExceptionDelegate = null;
			instance = null;
		}

		private static void RemoveGlobalHandlers()
		{
			Application.ThreadException -= new ThreadExceptionEventHandler(Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			globalHandlersInstalled = false;
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			if (instance != null)
				instance.HandleException(sender, e.Exception, false);
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = e.ExceptionObject as Exception;
			if (instance != null && ex != null)
				instance.HandleException(sender, ex, e.IsTerminating);
		}
		#endregion

		#region Handlers
		public IList<IErrorHandler> Handlers
		{
			get { return handlers.AsReadOnly(); }
		}

		public void AddErrorHandler(IErrorHandler handler)
		{
			if (handler != null && !handlers.Contains(handler))
				handlers.Add(handler);
		}

		public void RemoveErrorHandler(IErrorHandler handler)
		{
			handlers.Remove(handler);
		}
		#endregion

		#region HandleException
		public void HandleException(object sender, Exception ex)
		{
			HandleException(sender, ex, false);
		}

		/// <summary>
		/// Suppressed exceptions are only traced. A message exception that a handler wants shown
		/// is shown as its message; anything else is an unexpected error with a report.
		/// </summary>
		public void HandleException(object sender, Exception ex, bool terminating)
		{
			if (ex == null)
				return;
			Tracer.WriteException(ex);
			foreach (IErrorHandler handler in handlers)
				if (handler.ShouldSuppressException(sender, ex))
					return;

			bool fatal = false;
			bool message = false;
			string customMessage = null;
			foreach (IErrorHandler handler in handlers)
			{
				fatal |= handler.IsFatalException(sender, ex);
				if (handler.IsMessageException(sender, ex) && handler.ShouldShowMessageException(sender, ex))
					message = true;
				if (customMessage == null)
					customMessage = handler.GetCustomMessage(ex);
			}
			if (handlers.Count == 0)
				message = ex is MessageException;

			if (reportDelegate != null)
			{
				reportDelegate(sender, ex, terminating, fatal, message);
				return;
			}
			if (message)
				ShowMessage(customMessage ?? ex.Message);
			else
			{
				UnexpectedError error = new UnexpectedError(ex, sender, terminating, fatal);
				string path = null;
				try
				{
					path = error.ReportFilePath;
				}
				catch (Exception reportException)
				{
					Tracer.WriteException(reportException);
				}
				string text = string.Format(CultureInfo.CurrentCulture, ErrorsRes.ErrorGeneral, customMessage ?? ex.Message);
				if (path != null)
				{
					IProductInfo productInfo = ServiceManager.Shell != null ? ServiceManager.Shell.ProductInfo : null;
					string company = productInfo != null ? productInfo.GetString(ProductInfoString.Company) : null;
					text += Environment.NewLine + Environment.NewLine +
						string.Format(CultureInfo.CurrentCulture, ShellSR.ErrorReportFileSendTip, company, path);
				}
				ShowMessage(text);
			}
		}

		private static void ShowMessage(string text)
		{
			IWin32Window owner = ServiceManager.MainWindow;
			string caption = ServiceManager.Shell != null ? ServiceManager.Shell.ApplicationName : Application.ProductName;
			MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion

		#region Report text
		/// <summary>
		/// Every handler adds its text to every part, in the order of ErrorReportInfoType.
		/// </summary>
		internal string BuildReport(object sender, Exception ex)
		{
			StringBuilder text = new StringBuilder();
			foreach (ErrorReportInfoType type in Enum.GetValues(typeof(ErrorReportInfoType)))
				foreach (IErrorHandler handler in handlers)
					handler.AddErrorReportText(type, text, sender, ex, handler.GetProductInfo(sender, ex));
			if (text.Length == 0)
				text.Append(ex.ToString());
			return text.ToString();
		}
		#endregion
	}
	#endregion

	#region UnexpectedError
	/// <summary>
	/// An exception nobody expected, with its report; the report file is written on first request.
	/// </summary>
	public class UnexpectedError
	{
		private Exception exception;
		private object sender;
		private bool terminating;
		private bool fatal;
		private string reportText;
		private string reportFilePath;

		public UnexpectedError(Exception exception, object sender, bool terminating, bool fatal)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");
			this.exception = exception;
			this.sender = sender;
			this.terminating = terminating;
			this.fatal = fatal;
		}

		public Exception Exception { get { return exception; } }
		public object Sender { get { return sender; } }
		public bool Terminating { get { return terminating; } }
		public bool Fatal { get { return fatal; } }

		public string ReportText
		{
			get
			{
				if (reportText == null)
				{
					UnhandledExceptionHelper helper = UnhandledExceptionHelper.Instance;
					reportText = helper != null ? helper.BuildReport(sender, exception) : exception.ToString();
				}
				return reportText;
			}
		}

		/// <summary>
		/// A text file in the temporary folder holding ReportText.
		/// </summary>
		public string ReportFilePath
		{
			get
			{
				if (reportFilePath == null)
				{
					string path = Path.Combine(Path.GetTempPath(), "ErrorReport_" + Guid.NewGuid().ToString("N") + ".txt");
					File.WriteAllText(path, ReportText, Encoding.UTF8);
					reportFilePath = path;
				}
				return reportFilePath;
			}
		}
	}
	#endregion
}
