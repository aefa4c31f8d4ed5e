using System;
using System.Runtime.InteropServices;

namespace Devart.Shell
{
	#region IPropertyProvider
	/// <summary>
	/// An object whose settings are read and written by name, such as an editor or a wizard
	/// ("Inplaced", "BorderVisible", "WizardPropertyActionType").
	/// </summary>
	public interface IPropertyProvider
	{
		bool IsPropertySupported(string name);
		object GetProperty(string name);
		void SetProperty(string name, object value);
	}
	#endregion

	#region IWebBrowserService
	/// <summary>
	/// Shows the product's help pages in a browser.
	/// </summary>
	[Guid("ECABDE6E-D69B-575C-BF42-A4BC54FA94E4")]
	public interface IWebBrowserService
	{
		void ShowBrowser();
	}
	#endregion
}
