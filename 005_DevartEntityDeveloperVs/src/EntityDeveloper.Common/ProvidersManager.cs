using System;
using System.Data.Common;
using System.IO;

namespace EntityDeveloper.Common
{
	/// <summary>
	/// Knows the vendor's ADO.NET providers (invariant names "Devart.Data.*") and where they are installed.
	/// </summary>
	public static class ProvidersManager
	{
		private const string DevartProviderPrefix = "Devart.Data.";

		public static bool IsDevartProvider(string invariantName)
		{
			return !string.IsNullOrEmpty(invariantName) && invariantName.StartsWith(DevartProviderPrefix, StringComparison.Ordinal);
		}

		/// <summary>
		/// The folder of the registered provider's assembly, or null when the provider is not a
		/// vendor provider or not registered.
		/// </summary>
		public static string GetDevartProviderFolder(string invariantName)
		{
			if (!IsDevartProvider(invariantName))
				return null;
			try
			{
				DbProviderFactory factory = DbProviderFactories.GetFactory(invariantName);
				return Path.GetDirectoryName(factory.GetType().Assembly.Location);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
