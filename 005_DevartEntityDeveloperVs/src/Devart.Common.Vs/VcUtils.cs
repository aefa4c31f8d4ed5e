using System;
using System.Globalization;
using EnvDTE;
using Microsoft.VisualStudio.Shell;

namespace Devart.Common.Vs
{
	/// <summary>
	/// Facts about the hosting Visual Studio.
	/// </summary>
	public static class VcUtils
	{
		/// <summary>
		/// The version of the hosting IDE as major.minor (DTE.Version, e.g. "17.0"); 0 when there
		/// is no host or its version can't be read.
		/// </summary>
		public static double VsVersionNumber()
		{
			DTE dte = Package.GetGlobalService(typeof(DTE)) as DTE;
			if (dte == null)
				return 0;

			double version;
			if (!double.TryParse(dte.Version, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
				return 0;
			return version;
		}
	}
}
