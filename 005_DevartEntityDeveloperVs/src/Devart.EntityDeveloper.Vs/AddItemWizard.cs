using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using EntityDeveloper;
using Microsoft.VisualStudio.TemplateWizard;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// Base of the package's add-item wizards. When Visual Studio starts the item template, the
	/// wizard creates the new model, lets the subclass preset it from the project and runs the item
	/// wizard's starting event; the model is written to the generated item, and the finished event
	/// runs when the template is done.
	/// </summary>
	abstract class AddItemWizard : IWizard
	{
		protected DTE dte;
		private ModelDescriptor descriptor;
		private ContextModel model;
		private ItemWizard wizard;
		private ItemWizardEventArgs wizardArgs;

		protected abstract ModelDescriptor GetModelDescriptor();

		protected abstract void UpdateWizardStarting(ItemWizard wizard);

		protected abstract void UpdateWizardFinished(ItemWizard wizard);

		/// <summary>
		/// Presets the new model from the project; the base does nothing.
		/// </summary>
		protected virtual void SetModelSettings(ContextModel model, DTE dte)
		{
		}

		/// <summary>
		/// The first of the active solution projects, or null.
		/// </summary>
		protected Project GetActiveProject()
		{
			if (this.dte == null)
				return null;
			Array projects = (Array) this.dte.ActiveSolutionProjects;
			if (projects == null || projects.Length == 0)
				return null;
			return projects.GetValue(0) as Project;
		}

		#region IWizard

		public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
		{
			this.dte = (DTE) automationObject;
			this.descriptor = GetModelDescriptor();
			this.model = this.descriptor.CreateModel();
			string rootName;
			if (replacementsDictionary != null && replacementsDictionary.TryGetValue("$rootname$", out rootName))
				this.model.FileName = Path.GetFileNameWithoutExtension(rootName);
			SetModelSettings(this.model, this.dte);

			this.wizard = new ItemWizard(this.model);
			UpdateWizardStarting(this.wizard);
			this.wizardArgs = this.wizard.Start();
		}

		public void ProjectFinishedGenerating(Project project)
		{
		}

		/// <summary>
		/// Writes the new model into the generated model file.
		/// </summary>
		public void ProjectItemFinishedGenerating(ProjectItem projectItem)
		{
			if (this.model == null)
				return;
			string fileName = projectItem.get_FileNames(1);
			if (this.descriptor.IsModelFile(fileName))
				this.descriptor.SaveModel(this.model, fileName);
		}

		public bool ShouldAddProjectItem(string filePath)
		{
			return true;
		}

		public void BeforeOpeningFile(ProjectItem projectItem)
		{
		}

		public void RunFinished()
		{
			if (this.wizard == null)
				return;
			try
			{
				this.wizard.Finish(this.wizardArgs);
			}
			finally
			{
				UpdateWizardFinished(this.wizard);
				this.wizard = null;
				this.wizardArgs = null;
				this.model = null;
			}
		}

		#endregion
	}
}
