/*
 * Registers the "DevartLinqToSqlGenerator" custom tool as a COM-visible code generator for LINQ to
 * SQL models. It plugs in a generation service that works out which assembly references the
 * model's project needs. GetModelProjectReferences adds references based on project kind, model
 * type, serialization mode and target framework.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom;
using EntityDeveloper;
using EntityDeveloper.Linq;
using Devart.Common.Generation;
using Devart.Common.Vs;

namespace Devart.EntityDeveloper.Vs
{
  [Guid("B02161E9-1EE2-4d7c-8CF8-ACDE43708687")]
  [ComVisible(true)]
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2243:AttributeStringLiteralsShouldParseCorrectly")]
  [ProvideObject(typeof(LinqToSqlGenerator))]
  class LinqToSqlGenerator : EntityDeveloperCodeGenerator
  {
    public const string CustomToolName = "DevartLinqToSqlGenerator";

    /// <summary>
    /// The base generator calls this factory, so every generation run gets a
    /// LinqVsCodeGenerationService over the same item, model and suspender.
    /// </summary>
    protected override VsCodeGenerationService CreateCodeGenerationService(EnvDTE.ProjectItem projectItem, ContextModel model, FileChangesSuspender fileChangesSuspender)
    {
      return new LinqVsCodeGenerationService(projectItem, model, fileChangesSuspender);
    }

    protected override string ToolName
    {
      get { return CustomToolName; }
    }
  }

  class LinqVsCodeGenerationService : VsCodeGenerationService
  {
    public LinqVsCodeGenerationService(EnvDTE.ProjectItem modelProjectItem, ContextModel model, FileChangesSuspender fileChangesSuspender)
      : base(modelProjectItem, model, fileChangesSuspender)
    {
    }

    /// <summary>
    /// Entity data and Silverlight projects get an empty list. Otherwise the list can hold, in this
    /// order: LinqConnect provider references, System.Runtime.Serialization for unidirectional
    /// serialization, and System.Configuration for .NET targets in projects that are neither VSX
    /// nor phone.
    /// </summary>
    protected override List<string> GetModelProjectReferences()
    {
      List<string> result = new List<string>();

      if (ProjectUtils.IsEntityData(ModelProject))
        return result;

      if (ProjectUtils.IsSilverlight(ModelProject))
        return result;

      if (Model.Settings.TargetFramework != TargetFramework.Net20SL &&
          Model.GetType().Name == "LinqConnectContextModel")
      {
        result.AddRange(LinqConnectProviderProjectReferences.GetModelReferences(Model));
      }

      LinqContextModel model = (LinqContextModel) Model;
      if (model.SerializationMode == LinqSerializationMode.Unidirectional)
        result.Add("System.Runtime.Serialization");

      if (!ProjectUtils.IsVsx(ModelProject))
      {
        if (!ProjectUtils.IsPhone(ModelProject))
        {
          if (Model.Settings.TargetFramework.IsDotNet())
            result.Add("System.Configuration");
        }
      }

      return result;
    }
  }
}
