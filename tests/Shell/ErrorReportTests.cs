/*
 * Sends five exceptions through ServiceManager.HandleException, from a shell service and from the
 * test itself, and reads the outcome from the host's Reported and ShownAsMessage lists.
 */
using System;
using System.IO;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Shell
{
	/// <summary>
	/// The shell's error-report policy (ShellErrorHandler on ErrorHandlerBase) behind
	/// ServiceManager.HandleException.
	/// </summary>
	[Collection("Shell")]
	public class ErrorReportTests
	{
		[Fact]
		public void ReportedErrorsAreSuppressedShownAsMessagesOrReportedAsUnexpected()
		{
			using (ShellHost host = ShellHost.Start())
			{
				object shellSender = ServiceManager.Modules;
				ServiceManager.HandleException(shellSender, new OperationAbortedException());
				ServiceManager.HandleException(this, new MessageException("stop"));
				// The same IOException is sent once from the shell's sender and once from the
				// test.
				ServiceManager.HandleException(shellSender, new IOException("disk"));
				ServiceManager.HandleException(this, new IOException("disk"));
				ServiceManager.HandleException(shellSender, new InvalidOperationException("bug"));

				Assert.Equal(4, host.Reported.Count);
				// Four of the five calls are reported: the first two as plain messages, the other
				// two not.
				Assert.Equal(new[] { true, true, false, false }, host.ShownAsMessage);
			}
		}
	}
}
