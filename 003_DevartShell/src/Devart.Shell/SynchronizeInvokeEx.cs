using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>
	/// Runs calls on the thread that created it (the UI thread) through a hidden control. An
	/// exception thrown by a call made with BeginInvoke is not lost: it is reported through
	/// UnhandledError.
	/// </summary>
	public class SynchronizeInvokeEx : ISynchronizeInvokeEx, IDisposable
	{
		private Control control;
		private bool disposed;

		public event EventHandler<SyncInvokeCompleteEventArgs> UnhandledError;

		public SynchronizeInvokeEx()
		{
			control = new Control();
			control.CreateControl();
			// The handle is what binds the control to this thread.
			IntPtr handle = control.Handle;
		}

		public bool IsDisposed
		{
			get { return disposed; }
		}

		public bool InvokeRequired
		{
			get { return !disposed && control.InvokeRequired; }
		}

		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			CheckDisposed();
			return control.BeginInvoke(new RunDelegate(Run), new object[] { method, args, true });
		}

		public object EndInvoke(IAsyncResult result)
		{
			return control.EndInvoke(result);
		}

		/// <summary>
		/// Runs at once on the owning thread; from another thread it waits for the owning thread.
		/// Exceptions reach the caller.
		/// </summary>
		public object Invoke(Delegate method, object[] args)
		{
			CheckDisposed();
			if (!control.InvokeRequired)
				return Run(method, args, false);
			return control.Invoke(new RunDelegate(Run), new object[] { method, args, false });
		}

		private delegate object RunDelegate(Delegate method, object[] args, bool report);

		private object Run(Delegate method, object[] args, bool report)
		{
			try
			{
				return method.DynamicInvoke(args);
			}
			catch (TargetInvocationException ex)
			{
				Exception inner = ex.InnerException ?? ex;
				if (!report)
					throw inner;
				OnUnhandledError(inner);
			}
			catch (Exception ex)
			{
				if (!report)
					throw;
				OnUnhandledError(ex);
			}
			return null;
		}

		protected virtual void OnUnhandledError(Exception ex)
		{
			if (UnhandledError != null)
				UnhandledError(this, new SyncInvokeCompleteEventArgs(ex));
			else
				ServiceManager.HandleException(this, ex);
		}

		private void CheckDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			control.Dispose();
		}
	}
}
