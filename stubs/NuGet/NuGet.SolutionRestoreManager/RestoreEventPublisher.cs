// Stands in for NuGet.SolutionRestoreManager of Visual Studio's NuGet console: the publisher of
// restore events that a console host is created with.
using System;
using NuGet.Common;

namespace NuGet.SolutionRestoreManager
{
	public class RestoreEventPublisher
	{
		private readonly Lazy<ILogger> logger;

		public RestoreEventPublisher(Lazy<ILogger> logger)
		{
			this.logger = logger;
		}

		public Lazy<ILogger> Logger
		{
			get { return logger; }
		}
	}
}
