using System;

namespace Devart.Common.Vs
{
	/// <summary>
	/// An assembly reference of a project: its simple name and version.
	/// </summary>
	public class AssemblyReference
	{
		public AssemblyReference(string name, Version version)
		{
			this.Name = name;
			this.Version = version;
		}

		public string Name { get; private set; }

		public Version Version { get; private set; }
	}
}
