using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.Common.Vs
{
	/// <summary>
	/// Keeps Visual Studio from reacting to changes of the given files (reload prompts) until it is
	/// disposed; then the files are watched again and synchronised.
	/// </summary>
	public sealed class FileChangesSuspender : IDisposable
	{
		private readonly IVsFileChangeEx fileChange;
		private readonly List<string> files = new List<string>();

		public FileChangesSuspender(IServiceProvider serviceProvider)
		{
			if (serviceProvider != null)
				this.fileChange = serviceProvider.GetService(typeof(SVsFileChangeEx)) as IVsFileChangeEx;
		}

		public void Suspend(string fileName)
		{
			if (this.files.Contains(fileName))
				return;
			this.files.Add(fileName);
			if (this.fileChange != null)
				this.fileChange.IgnoreFile(0, fileName, 1);
		}

		public void Dispose()
		{
			if (this.fileChange != null)
				foreach (string fileName in this.files)
				{
					this.fileChange.SyncFile(fileName);
					this.fileChange.IgnoreFile(0, fileName, 0);
				}
			this.files.Clear();
		}
	}
}
