/*
 * An add-item wizard for Entity Framework models. SetModelSettings derives the model's default
 * target framework and Entity Framework version from the active project's properties and
 * references. UpdateWizardStarting and UpdateWizardFinished hook two handlers onto the wizard for
 * the length of one run. The starting handler decides which EntityFramework NuGet package, if any,
 * to offer. It drops the install when the project already references a suitable EntityFramework
 * assembly. The finished handler installs the package only when installation is still requested,
 * the model is Version4 or later and NuGet is registered.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TemplateWizard;
using EntityDeveloper.EntityFramework;
using System.ComponentModel.Design;
using Devart.Common.Vs;
using Devart.EntityDeveloper.Vs;
using EntityDeveloper;
using EDEntityFramework = EntityDeveloper.EntityFramework;
using System.Linq;

namespace Devart.EntityDeveloper.Vs
{
  class EfAddItemWizard : AddItemWizard
  {
    /// <summary>
    /// Both delegates are kept in fields so that UpdateWizardFinished removes the same instances
    /// that UpdateWizardStarting added.
    /// </summary>
    private global::EntityDeveloper.ItemWizardEventHandler itemWizardStarting;
    private global::EntityDeveloper.ItemWizardEventHandler itemWizardFinished;

    protected override global::EntityDeveloper.ModelDescriptor GetModelDescriptor()
    {
      return EdConfiguration.GetEntityFrameworkDescriptor();
    }

    protected override void SetModelSettings(global::EntityDeveloper.ContextModel contextModel, DTE dte)
    {
      base.SetModelSettings(contextModel, dte);

      // With no active project, the settings left by the base call stand unchanged.
      Project activeProject = GetActiveProject();
      if (activeProject == null)
        return;

      // Convert.ToInt32 turns a null property value into 0, which falls into the lowest branch
      // (Net30 with Version1).
      int targetFrameworkValue = Convert.ToInt32(activeProject.Properties.Item("TargetFramework").Value);

      EntityFrameworkVersion defaultDatabaseVersion;
      TargetFramework defaultTargetVersion;

      // 262146 or above gives Net40 with Version41. 262144 or 262145 gives Net40 with Version4.
      // Anything lower gives Net30 with Version1.
      if (targetFrameworkValue >= 262146)
      {
        defaultTargetVersion = TargetFramework.Net40;
        defaultDatabaseVersion = EntityFrameworkVersion.Version41;
      }
      else if (targetFrameworkValue >= 262144)
      {
        defaultTargetVersion = TargetFramework.Net40;
        defaultDatabaseVersion = EntityFrameworkVersion.Version4;
      }
      else
      {
        defaultTargetVersion = TargetFramework.Net30;
        defaultDatabaseVersion = EntityFrameworkVersion.Version1;
      }

      // The version is raised to Version6 only when Framework 6 is installed and the project
      // already references EntityFramework 6.0 or later. For example, a 6.1 reference gives
      // Version6, while a 5.0 reference keeps Version41 or Version4.
      if (defaultDatabaseVersion >= EntityFrameworkVersion.Version4 && EntityFrameworkModelDescriptor.IsFramework6Installed)
      {
        Version version = GetEntityFrameworkVersion(activeProject);
        if (version != null)
          if (version >= new Version(6, 0))
            defaultDatabaseVersion = EntityFrameworkVersion.Version6;
      }

      EntityContextModel model = (EntityContextModel) contextModel;
      model.Settings.TargetFramework = defaultTargetVersion;
      model.Settings.EntityFrameworkVersion = defaultDatabaseVersion;
    }

    /// <summary>
    /// This must be paired with UpdateWizardFinished on the same wizard. Otherwise the handlers
    /// stay attached and a later call overwrites the fields.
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

    /// <summary>
    /// A Version6 model asks for the newest EntityFramework package, since the version is null. A
    /// Version4 or Version41 model asks for 5.0.0 only when an enabled template's name contains
    /// "DbContext". In every other case the package arguments are left as the wizard supplied them.
    /// </summary>
    private void OnItemWizardStarting(object sender, global::EntityDeveloper.ItemWizardEventArgs args)
    {
      EntityContextModel model = (EntityContextModel) args.GetModel();
      Project project = GetActiveProject();
      if (project == null)
        return;

      // Change package options for Entity Framework projects.
      if (model.Settings.EntityFrameworkVersion >= EntityFrameworkVersion.Version4)
      {
        // Set options for Entity Framework 6.0.
        if (model.Settings.EntityFrameworkVersion >= EntityFrameworkVersion.Version6)
        {
          args.SetPackageName("EntityFramework");
          args.SetInstallPackage(true);
          args.SetPackageVersion(null);
          args.SetPreRelease(false);
        }
        else
        {
          // Set options for Entity Framework 5.0.
          if (model.Settings.Templates.Any(t => t.Name.Contains("DbContext") && t.Enabled))
          {
            args.SetPackageName("EntityFramework");
            args.SetInstallPackage(true);
            args.SetPackageVersion("5.0.0");
            args.SetPreRelease(false);
          }
        }
      }

      if (args.GetInstallPackage())
      {
        Version actualVersion = GetEntityFrameworkVersion(project);

        // args.SetInstallPackage(false) is called when the project already references EntityFramework and the
        // model is below Version6, or the reference is 6.0 or later. A 5.0 reference with a
        // Version6 model leaves it alone.
        if (actualVersion != null && model.Settings.EntityFrameworkVersion >= EntityFrameworkVersion.Version4)
        {
          if (model.Settings.EntityFrameworkVersion < EntityFrameworkVersion.Version6 ||
              actualVersion >= new Version(6, 0))
          {
            args.SetInstallPackage(false);
          }
        }

        // NuGet availability is reported whenever an install was requested on entry, even if it
        // was just turned off above.
        args.SetNuGetAvailable(NuGetLoader.IsAvailable(this.dte));
      }
    }

    private void OnItemWizardFinished(object sender, global::EntityDeveloper.ItemWizardEventArgs args)
    {
      if (!args.GetInstallPackage())
        return;

      Project project = GetActiveProject();
      if (project == null)
        return;

      EntityContextModel model = (EntityContextModel)args.GetModel();
      // Models below Version4 never trigger an install, even when args.GetInstallPackage() is true.
      if (model.Settings.EntityFrameworkVersion >= EntityFrameworkVersion.Version4 &&
          NuGetLoader.IsAvailable(this.dte))
      {
        string projectName = project.Name;
        // The package name, version and prerelease flag are read back from args, so they are
        // whatever values the args hold when the wizard finishes.
        NuGetLoader.InstallPackage(this.dte, args.GetPackageName(), args.GetPackageVersion(), args.GetPreRelease(), projectName);
      }
    }

    /// <summary>
    /// Returns the Version of the assembly reference whose Name is exactly "EntityFramework"
    /// (case-sensitive match). Returns null when the project has no Object or no such reference
    /// exists.
    /// </summary>
    private Version GetEntityFrameworkVersion(Project project)
    {
      if (project.Object != null)
      {
        ProjectWrapper projectWrapper = ProjectUtils.GetProjectWrapper(project);
        AssemblyReference[] assemblyReferences = projectWrapper.ReferenceWrapper.GetAssemblyReferences();
        AssemblyReference entityFramework = assemblyReferences.FirstOrDefault(r => r.Name == "EntityFramework");
        if (entityFramework != null)
          return entityFramework.Version;
      }

      return null;
    }
  }
}
