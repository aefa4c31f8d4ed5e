using System;
using System.Configuration;
using System.Drawing;
using Devart.Shell;
using Devart.Shell.Studio;

namespace Studio
{
	internal static class Program
	{
		/// <summary>
		/// Starts the Studio shell. Its installation data (the services and tool windows it owns) is
		/// read from HKLM\Software\Studio\ (Studio.reg).
		/// </summary>
		[STAThread]
		private static int Main(string[] args)
		{
			StudioInitParameters parameters = new StudioInitParameters();
			parameters.ApplicationName = "Studio";
			parameters.IdeType = IdeType.Studio;
			parameters.RegistryRoot = @"Software\Studio\";
			parameters.ConfigFolderName = "Studio";
			parameters.ProductInfo = new ProductInfo();
			parameters.MainFormCaption = "Studio";
			parameters.DefaultLayoutResourceAssembly = typeof(Program).Assembly;
			parameters.DefaultLayoutResourceName = "Studio.DefaultLayout.xml";
			parameters.Features.ProjectSupport = false;
			StudioShell.Start(parameters);
			return Environment.ExitCode;
		}

		/// <summary>
		/// A preview build (Beta) without licence information: no paid edition, so the shell
		/// counts it as not registered.
		/// </summary>
		private sealed class ProductInfo : IProductInfo
		{
			public Version Version { get { return new Version(1, 0, 0, 0); } }
			public BuildType BuildType { get { return BuildType.Beta; } }
			public Icon Icon { get { return SystemIcons.Application; } }

			public string GetString(ProductInfoString id)
			{
				switch (id)
				{
					case ProductInfoString.Name:
					case ProductInfoString.Title:
					case ProductInfoString.BriefName:
						return "Studio";
					case ProductInfoString.ProductVersion:
						return "1.0";
					case ProductInfoString.Copyright:
						return "Studio";
					case ProductInfoString.VersionLatestUri:
					case ProductInfoString.GetVersionInfoUri:
					case ProductInfoString.GetFileInfoUri:
						// The update server's addresses: appSettings of Studio.exe.config (App.config).
						return ConfigurationManager.AppSettings[id.ToString()];
				}
				return null;
			}
		}
	}
}
