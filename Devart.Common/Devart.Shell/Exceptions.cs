using System;

namespace Devart.Shell
{
	/// <summary>
	/// An error whose message is meant for the user as it is; it is shown without error details.
	/// </summary>
	[Serializable]
	public class MessageException : Exception
	{
		public MessageException(string message)
			: base(message)
		{
		}

		public MessageException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Thrown to stop an operation the user cancelled or that cannot go on; it is not reported.
	/// </summary>
	[Serializable]
	public class OperationAbortedException : Exception
	{
		public OperationAbortedException()
			: base("The operation was aborted.")
		{
		}

		public OperationAbortedException(string message)
			: base(message)
		{
		}
	}
}
