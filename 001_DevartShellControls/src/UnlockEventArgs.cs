using System;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// Contains event args for UnLock event.
  /// </summary>
  public class UnlockEventArgs : EventArgs
  {
    /// <summary>
    /// Set only in the constructor; read-only afterwards, so handlers cannot alter it.
    /// </summary>
    private bool afterError;

    /// <summary>
    /// Creates an instance of class.
    /// </summary>
    /// <param name="afterError">True when unlock initiated from an error</param>
    public UnlockEventArgs(bool afterError)
    {
      this.afterError = afterError;
    }

    /// <summary>
    /// [Read] Gets whether unlock occured from an error
    /// </summary>
    public bool AfterError
    {
      get { return afterError; }
    }
  }
}
