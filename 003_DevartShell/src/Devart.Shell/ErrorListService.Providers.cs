using System;

namespace Devart.Shell
{
	internal partial class ErrorListService
	{
		/// <summary>
		/// Tells the error's provider that the error leaves the list; a provider that fails is
		/// traced and the removal goes on.
		/// </summary>
		private void NotifyProviderOfErrorRemoval(IError error)
		{
			IErrorProvider provider = error != null ? error.ErrorProvider : null;
			if (provider == null)
				return;
			try
			{
				provider.OnErrorRemoved(error);
			}
			catch (Exception ex)
			{
				ServiceManager.TraceException(this, ex);
			}
		}
	}
}
