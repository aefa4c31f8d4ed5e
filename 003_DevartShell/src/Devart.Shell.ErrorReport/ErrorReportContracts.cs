using System;
using System.Text;
using System.Windows.Forms;
using Devart.Common;
using System.Runtime.InteropServices;

namespace Devart.Shell.ErrorReport
{
	#region ErrorReportInfoType
	/// <summary>
	/// The parts of an error report, in the order they are written.
	/// </summary>
	public enum ErrorReportInfoType
	{
		Exception,
		ProductInfo,
		Environment,
		LoadedAssemblies
	}
	#endregion

	#region IErrorHandler
	/// <summary>
	/// Decides how an exception is treated and what the error report says about it.
	/// </summary>
	public interface IErrorHandler
	{
		void AddErrorReportText(ErrorReportInfoType contentType, StringBuilder text, object sender, Exception ex, IProductInfo productInfo);
		bool ShouldTrackMessages(Control control);
		bool ShouldSuppressException(object sender, Exception ex);
		bool IsFatalException(object sender, Exception ex);
		string GetCustomMessage(Exception e);
		bool IsMessageException(object sender, Exception ex);
		bool ShouldShowMessageException(object sender, Exception ex);
		IProductInfo GetProductInfo(object sender, Exception ex);
	}
	#endregion

	#region IErrorReportService
	[Guid("263B70D6-A7DB-5B39-9C5A-3C84298ED70B")]
	public interface IErrorReportService
	{
		void AddErrorHandler(IErrorHandler handler);
		void RemoveErrorHandler(IErrorHandler handler);
		void HandleException(object sender, Exception ex);
	}
	#endregion
}
