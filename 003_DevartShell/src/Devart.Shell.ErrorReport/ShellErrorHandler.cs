/*
 * Writes the text of each error report part. These parts are the exception with its sender's type,
 * the product name, version, build and IDE, the operating system, runtime, culture and local time,
 * and the full names of all assemblies loaded in the application domain. Each part opens with a
 * heading framed by DelimiterTop and DelimiterBottom. Deciding how exceptions are classified is
 * left to the base class.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using Devart.Common;

namespace Devart.Shell.ErrorReport
{
	/// <summary>
	/// The shell's own error handler: the classification of ErrorHandlerBase, and the report parts
	/// about the exception, the product and the machine.
	/// </summary>
	public class ShellErrorHandler : ErrorHandlerBase
	{
		public ShellErrorHandler(IShell shell)
			: base(shell)
		{
		}

		public override void AddErrorReportText(ErrorReportInfoType contentType, StringBuilder text, object sender, Exception ex, IProductInfo productInfo)
		{
			switch (contentType)
			{
				case ErrorReportInfoType.Exception:
					text.Append(DelimiterTop).Append("Exception").AppendLine(DelimiterBottom);
					if (sender != null)
						text.AppendLine("Sender: " + sender.GetType().FullName);
					// The exception's ToString includes its type, message, stack trace and any
					// inner exceptions.
					text.AppendLine(ex.ToString());
					break;
				case ErrorReportInfoType.ProductInfo:
					// With no product info, the whole Product part is left out, heading included.
					if (productInfo == null)
						break;
					text.Append(DelimiterTop).Append("Product").AppendLine(DelimiterBottom);
					text.AppendLine("Name: " + productInfo.GetString(ProductInfoString.ProductName));
					text.AppendLine("Version: " + productInfo.Version);
					text.AppendLine("Build: " + productInfo.BuildType);
					// The invariant culture makes this line read the same under any user locale.
					text.AppendLine(string.Format(CultureInfo.InvariantCulture, "IDE: {0} {1}", shell.IdeType, shell.IdeVersion));
					break;
				case ErrorReportInfoType.Environment:
					text.Append(DelimiterTop).Append("Environment").AppendLine(DelimiterBottom);
					text.AppendLine("OS: " + Environment.OSVersion);
					text.AppendLine("CLR: " + Environment.Version);
					text.AppendLine("Culture: " + CultureInfo.CurrentCulture.Name);
					text.AppendLine("Time: " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
					break;
				case ErrorReportInfoType.LoadedAssemblies:
					text.Append(DelimiterTop).Append("Loaded assemblies").AppendLine(DelimiterBottom);
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
						text.AppendLine(assembly.FullName);
					break;
			}
		}
	}
}
