using System;

namespace Devart.Shell.VersionControl
{
	/// <summary>
	/// An error reported by a version control system; the message is the system's own.
	/// </summary>
	[Serializable]
	public class VCException : Exception
	{
		public VCException(string message)
			: base(message)
		{
		}

		public VCException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
