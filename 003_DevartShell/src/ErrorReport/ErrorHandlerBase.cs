/*
 * Decides how exceptions raised in the shell are treated: which are suppressed silently, which are
 * fatal, which are shown as plain messages, and whether product info goes into a report.
 * Subclasses supply the report text through AddErrorReportText. The IShell passed to the
 * constructor supplies IdeType: in a standalone application every error counts as the product's
 * own, otherwise only errors traced by sender or stack to assemblies whose name matches the
 * default prefix.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

using System.Text;
using System.Windows.Forms;

using Devart.Common;
using Devart.Shell.Utils;

#pragma warning disable 1591

namespace Devart.Shell.ErrorReport
{
	public abstract class ErrorHandlerBase: IErrorHandler
	{
		#region Helper methods

		/// <summary>
		/// Returns true when obj's type, or for an exception any method along its InnerException
		/// chain, lives in an assembly whose full name starts with assemblyName. A null
		/// assemblyName falls back to the built-in prefix, and a null obj gives false.
		/// </summary>
		protected static bool CheckMembership(string assemblyName, object obj)
		{
			if (obj == null)
				return false;

			if (obj is Type)
				return ((Type)obj).Assembly.FullName.StartsWith(assemblyName ?? "Devart.");

			if (obj is Exception)
			{
				for (Exception ex = (Exception)obj; ex != null; ex = ex.InnerException)
				{
					// TargetSite can be null, for example on an exception that was never thrown,
					// so that link is skipped instead of failing.
					if (ex.TargetSite != null && CheckMembership(assemblyName, ex.TargetSite.ReflectedType))
						return true;
				}
				return false;
			}

			return CheckMembership(assemblyName, obj.GetType());
		}

		#endregion

		#region Abstract methods

		public abstract void AddErrorReportText(ErrorReportInfoType contentType, StringBuilder text, object sender, Exception ex, IProductInfo productInfo);

		#endregion

		#region virtual methods

		/// <summary>
		/// True when the control's assembly has the same public key as this handler's assembly, so
		/// only controls from identically signed assemblies are tracked.
		/// </summary>
		public virtual bool ShouldTrackMessages(Control control)
		{
			return MiscUtils.Compare(control.GetType().Assembly.GetName().GetPublicKey(), GetType().Assembly.GetName().GetPublicKey()) == 0;
		}

		public virtual bool ShouldSuppressException(object sender, Exception ex)
		{
			if (ex is OperationAbortedException || ex is System.Threading.ThreadAbortException)
				return true;
			else
				return false;
		}

		public virtual bool IsFatalException(object sender, Exception ex)
		{
			return ex is StackOverflowException || ex is OutOfMemoryException;
		}

		public virtual string GetCustomMessage(Exception e)
		{
			return null;
		}

		public virtual bool IsMessageException(object sender, Exception ex)
		{
			// Operator precedence makes the FileLoadException exclusion apply only to the
			// IOException test; every other listed type matches on its own.
			return ex is MessageException || ex is UnauthorizedAccessException || ex is System.IO.IOException && !(ex is System.IO.FileLoadException)
				|| ex is UriFormatException || ex is System.ComponentModel.Win32Exception || ex is NotSupportedException
				|| ex is DllNotFoundException || ex is System.Drawing.Printing.InvalidPrinterException
				|| ex is AccessViolationException || ex is EntryPointNotFoundException;
		}

		public virtual bool ShouldShowMessageException(object sender, Exception ex)
		{
			// Uses the same condition as GetProductInfo, so a message is shown exactly when
			// product info would be attached to its report.
			return shell.IdeType == IdeType.Application
				|| ex is MessageException
				|| CheckMembership(null, sender)
				|| CheckMembership(null, ex);
		}

		public virtual IProductInfo GetProductInfo(object sender, Exception ex)
		{
			if (shell.IdeType != IdeType.Application
				&& !CheckMembership(null, sender)
				&& !CheckMembership(null, ex))
				return null;

			return shell.ProductInfo;
		}

		#endregion

		#region Constructors

		public ErrorHandlerBase(IShell shell)
		{
			this.shell = shell;
		}

		#endregion

		#region Fields

		protected IShell shell;

		/// <summary>
		/// A line break followed by 25 '=' characters; DelimiterTop adds a further line break and a
		/// space after it.
		/// </summary>
		protected static readonly string DelimiterBottom = Environment.NewLine + "".PadRight(25, '=');
		protected static readonly string DelimiterTop = DelimiterBottom + Environment.NewLine + " ";

		#endregion
	}
}
