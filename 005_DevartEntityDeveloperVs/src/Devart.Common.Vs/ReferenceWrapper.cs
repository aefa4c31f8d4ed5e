using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using VSLangProj;

namespace Devart.Common.Vs
{
	/// <summary>
	/// Reads and adds the assembly references of a project through its VSProject object.
	/// </summary>
	public class ReferenceWrapper
	{
		private readonly EnvDTE.Project project;

		public ReferenceWrapper(EnvDTE.Project project)
		{
			this.project = project;
		}

		private References References
		{
			get
			{
				VSProject vsProject = this.project.Object as VSProject;
				return vsProject != null ? vsProject.References : null;
			}
		}

		/// <summary>
		/// The project's assembly references; empty when the project has no references.
		/// </summary>
		public AssemblyReference[] GetAssemblyReferences()
		{
			List<AssemblyReference> result = new List<AssemblyReference>();
			References references = this.References;
			if (references != null)
				foreach (Reference reference in references)
					if (reference.Type == prjReferenceType.prjReferenceTypeAssembly)
						result.Add(new AssemblyReference(reference.Name, new Version(reference.MajorVersion, reference.MinorVersion, reference.BuildNumber, reference.RevisionNumber)));
			return result.ToArray();
		}

		/// <summary>
		/// Adds a reference by assembly name or file path, unless the project has it already.
		/// </summary>
		public void AddReference(string nameOrPath)
		{
			References references = this.References;
			if (references == null)
				return;
			string name = File.Exists(nameOrPath) ? Path.GetFileNameWithoutExtension(nameOrPath) : nameOrPath;
			if (references.Find(name) != null)
				return;
			references.Add(nameOrPath);
		}
	}
}
