using System;
using System.Drawing;
using Devart.Shell;
using Program.Tests.Shell;
using Xunit;

namespace Program.Tests.Windows
{
	[Collection("Shell")]
	public class UpdateCheckTests
	{
		/// <summary>
		/// A product that names no update address: the silent check lists one warning that gives
		/// the reason and says once that the check failed.
		/// </summary>
		[Fact]
		public void ACheckWithoutAnUpdateAddressWarnsOnceWithItsReason()
		{
			using (ShellHost host = ShellHost.Start())
			{
				UpdateHelper.CheckUpdates(new UpdateProduct(null), true);
				Assert.True(ShellHost.Pump(delegate { return !UpdateHelper.CheckUpdatesStarted; }));

				Assert.Equal(1, ServiceManager.ErrorList.Count);
				IError warning = ServiceManager.ErrorList[0];
				Assert.Equal(ErrorCategory.Warning, warning.Category);
				Assert.Contains("No update address", warning.Description);
				string[] parts = warning.Description.Split(new string[] { ShellSR.ProductUpdate_ExpectedError }, StringSplitOptions.None);
				Assert.Equal(2, parts.Length);
			}
		}

		/// <summary>
		/// Version 1.0 of a preview build without licence information, whose update server is at
		/// prefix (none when null).
		/// </summary>
		private sealed class UpdateProduct : IProductInfo
		{
			private readonly string prefix;

			public UpdateProduct(string prefix)
			{
				this.prefix = prefix;
			}

			public Version Version { get { return new Version(1, 0, 0, 0); } }
			public BuildType BuildType { get { return BuildType.Beta; } }
			public Icon Icon { get { return SystemIcons.Application; } }

			public string GetString(ProductInfoString id)
			{
				if (prefix != null && id == ProductInfoString.GetVersionInfoUri)
					return prefix + "version";
				if (prefix != null && id == ProductInfoString.GetFileInfoUri)
					return prefix + "fileinfo";
				return id == ProductInfoString.Name ? "Studio" : null;
			}
		}
	}
}
