using System;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// Represents a file event.
	/// </summary>
	internal class FileEvent
	{
		#region Fields
		/// <summary>
		/// A file event held back while raising is disabled: the watcher that sent it, the handler
		/// delegate and the event arguments.
		/// </summary>
		private object watcher;
		private EventArgs fileEventArgs;
		private Delegate method;
		#endregion

		#region Ctors
		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		/// <param name="watcher">The sender object.</param>
		/// <param name="method">A delegate list.</param>
		/// <param name="fileEventArgs">The event argument.</param>
		public FileEvent(object watcher, System.Delegate method,
			EventArgs fileEventArgs)
		{
			// The watcher and the arguments are required. The method may be null; FireEvent skips
			// dispatch when it is.
			if (watcher == null || fileEventArgs == null)
				throw new System.ArgumentException("Arguments is wrong");
			this.watcher = watcher;
			this.method = method;
			this.fileEventArgs = fileEventArgs;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the file watcher.
		/// </summary>
		public object Watcher
		{
			get { return watcher; }
		}

		/// <summary>
		/// Gets the method.
		/// </summary>
		/// <value>A Delegate list.</value>
		public Delegate Method
		{
			get { return method; }
		}

		/// <summary>
		/// Gets the event args.
		/// </summary>
		public EventArgs FileEventArgs
		{
			get { return fileEventArgs; }
		}
		#endregion
	}
}
