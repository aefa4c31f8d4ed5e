/*
 * An add-item wizard for NHibernate models. SetModelSettings copies the first active project's
 * default namespace and assembly name into the model. The starting handler always asks for a NuGet
 * install: FluentNHibernate when an enabled template name contains "Fluent", otherwise NHibernate.
 * In both cases it uses the newest stable version. The finished handler installs that package into
 * the active project when installation is still requested and NuGet is registered. The handler
 * fields let the same delegates be removed after the run.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using System.ComponentModel.Design;
using Devart.Common.Vs;
using Devart.EntityDeveloper.Vs;
using EntityDeveloper.NHibernate;
using EntityDeveloper;
using System.Linq;
using Devart.Common.Design;

namespace Devart.EntityDeveloper.Vs
{
  class HibernateAddItemWizard : AddItemWizard
  {
    private global::EntityDeveloper.ItemWizardEventHandler itemWizardStarting;
    private global::EntityDeveloper.ItemWizardEventHandler itemWizardFinished;

    protected override global::EntityDeveloper.ModelDescriptor GetModelDescriptor()
    {
      return global::EntityDeveloper.EdConfiguration.GetHibernateDescriptor();
    }

    /// <summary>
    /// Unlike the Entity Framework wizard, this uses element 0 of DTE.ActiveSolutionProjects and
    /// not GetActiveProject. With an empty array, the model keeps the base settings.
    /// </summary>
    protected override void SetModelSettings(global::EntityDeveloper.ContextModel model, DTE dte)
    {
      base.SetModelSettings(model, dte);
      Project project = null;

      Array projects = (Array) dte.ActiveSolutionProjects;
      if (projects.Length > 0)
      {
        string ns = string.Empty;
        string assembly = string.Empty;

        // If reading AssemblyName throws after DefaultNamespace was read, ns keeps its value and
        // only the assembly stays empty.
        try
        {
          project = (Project) projects.GetValue(0);
          ns = project.Properties.Item("DefaultNamespace").Value as string;
          assembly = project.Properties.Item("AssemblyName").Value as string;
        }
        catch
        {
          // Warn: Some project types do not have "DefaultNamespace" and "AssemblyName" properties.          
        }

        if (!string.IsNullOrEmpty(ns))
          ((HibernateContextModel) model).DefaultNamespace = NamesValidator.GetValidIdentifier(ns);

        if (!string.IsNullOrEmpty(assembly))
          ((HibernateContextModel) model).DefaultAssembly = assembly;
      }
    }

    /// <summary>
    /// Adds the handlers created here. UpdateWizardFinished must run afterwards to detach them.
    /// </summary>
    protected override void UpdateWizardStarting(global::EntityDeveloper.ItemWizard wizard)
    {
      this.itemWizardStarting = new global::EntityDeveloper.ItemWizardEventHandler(this.OnItemWizardStarting);
      wizard.AddStarting(this.itemWizardStarting);
      this.itemWizardFinished = new global::EntityDeveloper.ItemWizardEventHandler(this.OnItemWizardFinished);
      wizard.AddFinished(this.itemWizardFinished);
    }

    protected override void UpdateWizardFinished(global::EntityDeveloper.ItemWizard wizard)
    {
      wizard.RemoveStarting(this.itemWizardStarting);
      wizard.RemoveFinished(this.itemWizardFinished);
    }

    private void OnItemWizardStarting(object sender, global::EntityDeveloper.ItemWizardEventArgs args)
    {
      var model = (global::EntityDeveloper.NHibernate.HibernateContextModel) args.GetModel();

      // Change options for FluentNHibernate.
      if (model.Settings.Templates.Any(t => t.Name.Contains("Fluent") && t.Enabled))
      {
        args.SetPackageName("FluentNHibernate");
        args.SetInstallPackage(true);
        args.SetPackageVersion(null);
        args.SetPreRelease(false);

        args.SetNuGetAvailable(NuGetLoader.IsAvailable(this.dte));

        return;
      }

      // Set options for NHibernate with XML.
      args.SetPackageName("NHibernate");
      args.SetInstallPackage(true);
      args.SetPackageVersion(null);
      args.SetPreRelease(false);

      args.SetNuGetAvailable(NuGetLoader.IsAvailable(this.dte));
    }

    /// <summary>
    /// Nothing is installed when args.GetInstallPackage() is false, no project is active, or NuGet is not
    /// registered.
    /// </summary>
    private void OnItemWizardFinished(object sender, global::EntityDeveloper.ItemWizardEventArgs args)
    {
      if (!args.GetInstallPackage())
        return;

      Project project = GetActiveProject();
      if (project == null)
        return;

      if (NuGetLoader.IsAvailable(this.dte))
      {
        string projectName = project.Name;
        NuGetLoader.InstallPackage(this.dte, args.GetPackageName(), args.GetPackageVersion(), args.GetPreRelease(), projectName);
      }
    }
  }
}
