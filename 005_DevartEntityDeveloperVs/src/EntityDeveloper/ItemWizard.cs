using System;

namespace EntityDeveloper
{
	/// <summary>
	/// Handler of the item wizard's starting and finished events.
	/// </summary>
	public delegate void r(object sender, s args);

	/// <summary>
	/// The item wizard's event arguments: the model and the NuGet package to install for it (name,
	/// version, pre-release, whether to install, whether NuGet is available).
	/// </summary>
	public class s : EventArgs
	{
		private readonly ContextModel model;
		private string packageName;
		private string packageVersion;
		private bool installPackage;
		private bool preRelease;
		private bool nuGetAvailable;

		public s(ContextModel model)
		{
			this.model = model;
		}

		public ContextModel a()
		{
			return this.model;
		}

		public void a(string packageName)
		{
			this.packageName = packageName;
		}

		public void a(bool nuGetAvailable)
		{
			this.nuGetAvailable = nuGetAvailable;
		}

		public void b(bool installPackage)
		{
			this.installPackage = installPackage;
		}

		/// <summary>
		/// Sets the package version; null means the latest.
		/// </summary>
		public void b(string packageVersion)
		{
			this.packageVersion = packageVersion;
		}

		public void c(bool preRelease)
		{
			this.preRelease = preRelease;
		}

		public bool c()
		{
			return this.installPackage;
		}

		public string d()
		{
			return this.packageName;
		}

		public string e()
		{
			return this.packageVersion;
		}

		public bool f()
		{
			return this.preRelease;
		}

		public bool g()
		{
			return this.nuGetAvailable;
		}
	}

	/// <summary>
	/// The item wizard of a new model. Its starting handlers choose the package options for the model,
	/// its finished handlers act on them once the model item exists.
	/// </summary>
	public class q
	{
		private readonly ContextModel model;
		private r starting;
		private r finished;

		public q(ContextModel model)
		{
			this.model = model;
		}

		public ContextModel Model
		{
			get { return this.model; }
		}

		public void a(r handler)
		{
			this.starting += handler;
		}

		public void b(r handler)
		{
			this.starting -= handler;
		}

		public void c(r handler)
		{
			this.finished += handler;
		}

		public void d(r handler)
		{
			this.finished -= handler;
		}

		/// <summary>
		/// Raises the starting event. Without NuGet no package is installed.
		/// </summary>
		public s Start()
		{
			s args = new s(this.model);
			if (this.starting != null)
				this.starting(this, args);
			if (!args.g())
				args.b(false);
			return args;
		}

		public void Finish(s args)
		{
			if (this.finished != null)
				this.finished(this, args);
		}
	}
}
