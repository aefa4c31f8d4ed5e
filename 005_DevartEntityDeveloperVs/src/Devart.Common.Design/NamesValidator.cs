using System.CodeDom.Compiler;
using System.Text;
using Microsoft.CSharp;

namespace Devart.Common.Design
{
	/// <summary>
	/// Turns names into valid (dotted) identifiers.
	/// </summary>
	public static class NamesValidator
	{
		private static readonly CodeDomProvider csharp = new CSharpCodeProvider();

		/// <summary>
		/// Each dot-separated part keeps letters, digits and underscores, other characters become
		/// underscores; a part that starts with a digit or is a keyword gets a leading underscore.
		/// For example "My-App.2nd" gives "My_App._2nd".
		/// </summary>
		public static string GetValidIdentifier(string name)
		{
			if (string.IsNullOrEmpty(name))
				return "_";
			string[] parts = name.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				StringBuilder part = new StringBuilder();
				foreach (char c in parts[i])
					part.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
				if (part.Length == 0 || char.IsDigit(part[0]) || !csharp.IsValidIdentifier(part.ToString()))
					part.Insert(0, '_');
				parts[i] = part.ToString();
			}
			return string.Join(".", parts);
		}
	}
}
