using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

namespace Devart.Common.Generation
{
	/// <summary>
	/// Generates source code from a CodeDom compile unit in the given language ("CSharp", "VB").
	/// </summary>
	public abstract class CodeGenerationService
	{
		protected abstract CodeCompileUnit CreateCompileUnit(string defaultNamespace);

		public string Generate(string defaultNamespace, string language)
		{
			CodeCompileUnit unit = CreateCompileUnit(defaultNamespace);
			using (CodeDomProvider provider = CodeDomProvider.CreateProvider(language))
			using (StringWriter writer = new StringWriter())
			{
				CodeGeneratorOptions options = new CodeGeneratorOptions();
				options.BracingStyle = "C";
				provider.GenerateCodeFromCompileUnit(unit, writer, options);
				return writer.ToString();
			}
		}

		public static string GetFileExtension(string language)
		{
			using (CodeDomProvider provider = CodeDomProvider.CreateProvider(language))
				return "." + provider.FileExtension;
		}
	}
}
