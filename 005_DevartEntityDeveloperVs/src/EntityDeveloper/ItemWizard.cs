using System;

namespace EntityDeveloper
{
	/// <summary>
	/// Handler of the item wizard's starting and finished events.
	/// </summary>
	public delegate void ItemWizardEventHandler(object sender, ItemWizardEventArgs args);

	/// <summary>
	/// The item wizard's event arguments: the model and the NuGet package to install for it (name,
	/// version, pre-release, whether to install, whether NuGet is available).
	/// </summary>
	public class ItemWizardEventArgs : EventArgs
	{
		private readonly ContextModel model;
		private string packageName;
		private string packageVersion;
		private bool installPackage;
		private bool preRelease;
		private bool nuGetAvailable;

		public ItemWizardEventArgs(ContextModel model)
		{
			this.model = model;
		}

		public ContextModel GetModel()
		{
			return this.model;
		}

		public void SetPackageName(string packageName)
		{
			this.packageName = packageName;
		}

		public void SetNuGetAvailable(bool nuGetAvailable)
		{
			this.nuGetAvailable = nuGetAvailable;
		}

		public void SetInstallPackage(bool installPackage)
		{
			this.installPackage = installPackage;
		}

		/// <summary>
		/// Sets the package version; null means the latest.
		/// </summary>
		public void SetPackageVersion(string packageVersion)
		{
			this.packageVersion = packageVersion;
		}

		public void SetPreRelease(bool preRelease)
		{
			this.preRelease = preRelease;
		}

		public bool GetInstallPackage()
		{
			return this.installPackage;
		}

		public string GetPackageName()
		{
			return this.packageName;
		}

		public string GetPackageVersion()
		{
			return this.packageVersion;
		}

		public bool GetPreRelease()
		{
			return this.preRelease;
		}

		public bool GetNuGetAvailable()
		{
			return this.nuGetAvailable;
		}
	}

	/// <summary>
	/// The item wizard of a new model. Its starting handlers choose the package options for the model,
	/// its finished handlers act on them once the model item exists.
	/// </summary>
	public class ItemWizard
	{
		private readonly ContextModel model;
		private ItemWizardEventHandler starting;
		private ItemWizardEventHandler finished;

		public ItemWizard(ContextModel model)
		{
			this.model = model;
		}

		public ContextModel Model
		{
			get { return this.model; }
		}

		public void AddStarting(ItemWizardEventHandler handler)
		{
			this.starting += handler;
		}

		public void RemoveStarting(ItemWizardEventHandler handler)
		{
			this.starting -= handler;
		}

		public void AddFinished(ItemWizardEventHandler handler)
		{
			this.finished += handler;
		}

		public void RemoveFinished(ItemWizardEventHandler handler)
		{
			this.finished -= handler;
		}

		/// <summary>
		/// Raises the starting event. Without NuGet no package is installed.
		/// </summary>
		public ItemWizardEventArgs Start()
		{
			ItemWizardEventArgs args = new ItemWizardEventArgs(this.model);
			if (this.starting != null)
				this.starting(this, args);
			if (!args.GetNuGetAvailable())
				args.SetInstallPackage(false);
			return args;
		}

		public void Finish(ItemWizardEventArgs args)
		{
			if (this.finished != null)
				this.finished(this, args);
		}
	}
}
