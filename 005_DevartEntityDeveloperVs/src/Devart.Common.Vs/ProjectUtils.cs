using System;
using System.IO;
using System.Text.RegularExpressions;
using EnvDTE;

namespace Devart.Common.Vs
{
	/// <summary>
	/// Tells project kinds apart by their target framework, project type GUIDs and code model.
	/// </summary>
	public static class ProjectUtils
	{
		private const string VsxProjectTypeGuid = "{82b43b9b-a64c-4715-b499-d71e9ca2bd60}";

		public static ProjectWrapper GetProjectWrapper(Project project)
		{
			return new ProjectWrapper(project);
		}

		/// <summary>
		/// A data project: one without a language code model.
		/// </summary>
		public static bool IsEntityData(Project project)
		{
			try
			{
				return project.CodeModel == null;
			}
			catch (Exception)
			{
				return true;
			}
		}

		public static bool IsSilverlight(Project project)
		{
			return GetTargetFrameworkMoniker(project).StartsWith("Silverlight", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsPhone(Project project)
		{
			return GetTargetFrameworkMoniker(project).IndexOf("WindowsPhone", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// A Visual Studio extension (VSIX) project.
		/// </summary>
		public static bool IsVsx(Project project)
		{
			return GetProjectTypeGuids(project).IndexOf(VsxProjectTypeGuid, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// The value of a project property, or null when the project type lacks it.
		/// </summary>
		public static object GetProperty(Project project, string name)
		{
			try
			{
				return project.Properties.Item(name).Value;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static string GetTargetFrameworkMoniker(Project project)
		{
			return GetProperty(project, "TargetFrameworkMoniker") as string ?? string.Empty;
		}

		private static string GetProjectTypeGuids(Project project)
		{
			string fileName = project.FullName;
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
				return string.Empty;
			Match match = Regex.Match(File.ReadAllText(fileName), "<ProjectTypeGuids>([^<]*)</ProjectTypeGuids>");
			return match.Success ? match.Groups[1].Value : string.Empty;
		}
	}
}
