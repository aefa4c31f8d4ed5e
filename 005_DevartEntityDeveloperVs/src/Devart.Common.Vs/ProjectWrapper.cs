using EnvDTE;

namespace Devart.Common.Vs
{
	/// <summary>
	/// A project with access to its references.
	/// </summary>
	public class ProjectWrapper
	{
		private readonly Project project;
		private readonly ReferenceWrapper referenceWrapper;

		public ProjectWrapper(Project project)
		{
			this.project = project;
			this.referenceWrapper = new ReferenceWrapper(project);
		}

		public Project Project
		{
			get { return this.project; }
		}

		public ReferenceWrapper ReferenceWrapper
		{
			get { return this.referenceWrapper; }
		}
	}
}
