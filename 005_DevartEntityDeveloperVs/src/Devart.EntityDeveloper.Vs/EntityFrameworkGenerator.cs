using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Devart.Common.Vs;
using EntityDeveloper;
using EntityDeveloper.EntityFramework;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// The custom tool of Entity Framework models, the counterpart of LinqToSqlGenerator.
	/// </summary>
	[Guid("6B1E4C2A-3F0D-4E8B-9A57-2C81D0F4E6A3")]
	[ComVisible(true)]
	class EntityFrameworkGenerator : EntityDeveloperCodeGenerator
	{
		public const string CustomToolName = "DevartEntityFrameworkGenerator";

		protected override VsCodeGenerationService CreateCodeGenerationService(EnvDTE.ProjectItem projectItem, ContextModel model, FileChangesSuspender fileChangesSuspender)
		{
			return new EntityVsCodeGenerationService(projectItem, model, fileChangesSuspender);
		}

		protected override string ToolName
		{
			get { return CustomToolName; }
		}
	}

	/// <summary>
	/// The code of an Entity Framework model carries its entity connection string, whose metadata
	/// are the model's resources in the project's assembly, and needs the provider's assemblies.
	/// </summary>
	class EntityVsCodeGenerationService : VsCodeGenerationService
	{
		private const string MetadataPrefix = "res://*/";

		public EntityVsCodeGenerationService(EnvDTE.ProjectItem modelProjectItem, ContextModel model, FileChangesSuspender fileChangesSuspender)
			: base(modelProjectItem, model, fileChangesSuspender)
		{
		}

		protected override string ConnectionString
		{
			get { return EntityFrameworkHelpers.GetEntityConnectionString(Model, MetadataPrefix); }
		}

		protected override List<string> GetModelProjectReferences()
		{
			return new List<string>(EntityProviderProjectReferences.GetModelReferences((EntityContextModel) Model));
		}
	}
}
