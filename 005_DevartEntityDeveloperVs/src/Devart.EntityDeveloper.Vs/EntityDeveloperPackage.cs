using System;
using Devart.Common.Vs;
using Microsoft.VisualStudio.Shell;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// The Visual Studio package the tool windows belong to.
	/// </summary>
	public sealed class EntityDeveloperPackage : Package
	{
		/// <summary>
		/// True in Visual Studio 2012 (11.0) and later, whose tool windows follow the IDE's colour
		/// themes.
		/// </summary>
		public static bool UseThemes
		{
			get { return VcUtils.VsVersionNumber() >= 11; }
		}
	}
}
