using System;
using System.CodeDom;
using System.Collections.Generic;
using Devart.Common.Design;
using Devart.Common.Generation;
using EntityDeveloper;
using EnvDTE;

namespace Devart.Common.Vs
{
	/// <summary>
	/// Generates the code of a model item in its project's language and adds the references the
	/// generated code needs to the project.
	/// </summary>
	public class VsCodeGenerationService : CodeGenerationService
	{
		private readonly ProjectItem modelProjectItem;
		private readonly ContextModel model;
		private readonly FileChangesSuspender fileChangesSuspender;

		public VsCodeGenerationService(ProjectItem modelProjectItem, ContextModel model, FileChangesSuspender fileChangesSuspender)
		{
			this.modelProjectItem = modelProjectItem;
			this.model = model;
			this.fileChangesSuspender = fileChangesSuspender;
		}

		public ProjectItem ModelProjectItem
		{
			get { return this.modelProjectItem; }
		}

		public Project ModelProject
		{
			get { return this.modelProjectItem.ContainingProject; }
		}

		public ContextModel Model
		{
			get { return this.model; }
		}

		/// <summary>
		/// Generates the code for outputFileName; changes of that file are not reported to open
		/// editors until the suspender is disposed.
		/// </summary>
		public string GenerateFile(string defaultNamespace, string outputFileName)
		{
			this.fileChangesSuspender.Suspend(outputFileName);
			return Generate(defaultNamespace, this.Language);
		}

		public string Language
		{
			get { return GetLanguage(this.ModelProject); }
		}

		/// <summary>
		/// "VB" for Visual Basic projects, "CSharp" otherwise.
		/// </summary>
		public static string GetLanguage(Project project)
		{
			CodeModel codeModel = ProjectUtils.IsEntityData(project) ? null : project.CodeModel;
			return codeModel != null && string.Equals(codeModel.Language, CodeModelLanguageConstants.vsCMLanguageVB, StringComparison.OrdinalIgnoreCase) ? "VB" : "CSharp";
		}

		/// <summary>
		/// The connection string the generated context class carries: the model's.
		/// </summary>
		protected virtual string ConnectionString
		{
			get { return this.model.Connection.ConnectionString ?? string.Empty; }
		}

		/// <summary>
		/// Assembly names or file paths of the references the generated code needs.
		/// </summary>
		protected virtual List<string> GetModelProjectReferences()
		{
			return new List<string>();
		}

		public void AddModelProjectReferences()
		{
			ReferenceWrapper references = ProjectUtils.GetProjectWrapper(this.ModelProject).ReferenceWrapper;
			foreach (string reference in GetModelProjectReferences())
				references.AddReference(reference);
		}

		/// <summary>
		/// The context class: a partial class named after the model file, with the model's connection
		/// string.
		/// </summary>
		protected override CodeCompileUnit CreateCompileUnit(string defaultNamespace)
		{
			CodeTypeDeclaration context = new CodeTypeDeclaration(NamesValidator.GetValidIdentifier(this.model.FileName ?? "Model"));
			context.IsPartial = true;
			CodeMemberField connectionString = new CodeMemberField(typeof(string), "DefaultConnectionString");
			connectionString.Attributes = MemberAttributes.Public | MemberAttributes.Const;
			connectionString.InitExpression = new CodePrimitiveExpression(this.ConnectionString);
			context.Members.Add(connectionString);

			System.CodeDom.CodeNamespace ns = new System.CodeDom.CodeNamespace(defaultNamespace ?? string.Empty);
			ns.Types.Add(context);
			CodeCompileUnit unit = new CodeCompileUnit();
			unit.Namespaces.Add(ns);
			return unit;
		}
	}
}
