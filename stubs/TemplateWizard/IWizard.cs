// Stand-in for Microsoft.VisualStudio.TemplateWizard (Visual Studio host not available): the item-template wizard contract
// Visual Studio calls with its automation object and the template's replacements dictionary.
using System.Collections.Generic;
using EnvDTE;

namespace Microsoft.VisualStudio.TemplateWizard
{
	/// <summary>
	/// What the template runs: a new project, a new project item or several projects.
	/// </summary>
	public enum WizardRunKind
	{
		AsNewItem = 1,
		AsNewProject = 2,
		AsMultiProject = 3
	}

	/// <summary>
	/// A custom wizard of a Visual Studio template. The host calls RunStarted before the items are
	/// generated, the item and project callbacks while they are, and RunFinished at the end.
	/// </summary>
	public interface IWizard
	{
		void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);
		void ProjectFinishedGenerating(Project project);
		void ProjectItemFinishedGenerating(ProjectItem projectItem);
		bool ShouldAddProjectItem(string filePath);
		void BeforeOpeningFile(ProjectItem projectItem);
		void RunFinished();
	}
}
