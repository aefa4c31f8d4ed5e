using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EntityDeveloper
{
	/// <summary>
	/// A model of a data context: its file name, connection and settings. The model file holds it as
	/// XML; each model kind adds its own attributes.
	/// </summary>
	public abstract class ContextModel
	{
		private readonly ModelConnection connection = new ModelConnection();
		private readonly ModelSettings settings;

		protected ContextModel()
		{
			this.settings = CreateSettings();
		}

		/// <summary>
		/// The model file name without its extension.
		/// </summary>
		public string FileName { get; set; }

		public ModelConnection Connection
		{
			get { return this.connection; }
		}

		public ModelSettings Settings
		{
			get { return this.settings; }
		}

		protected virtual ModelSettings CreateSettings()
		{
			return new ModelSettings();
		}

		#region Xml

		public virtual void WriteXml(XElement element)
		{
			element.Add(new XElement("Connection",
				new XAttribute("ProviderName", this.connection.ProviderName ?? string.Empty),
				new XAttribute("ConnectionString", this.connection.ConnectionString ?? string.Empty)));
			XElement settingsElement = new XElement("Settings");
			this.settings.WriteXml(settingsElement);
			element.Add(settingsElement);
		}

		public virtual void ReadXml(XElement element)
		{
			XElement connectionElement = element.Element("Connection");
			if (connectionElement != null)
			{
				this.connection.ProviderName = (string) connectionElement.Attribute("ProviderName");
				this.connection.ConnectionString = (string) connectionElement.Attribute("ConnectionString");
			}
			XElement settingsElement = element.Element("Settings");
			if (settingsElement != null)
				this.settings.ReadXml(settingsElement);
		}

		#endregion
	}

	/// <summary>
	/// The provider and the store connection string of a model.
	/// </summary>
	public class ModelConnection
	{
		public string ProviderName { get; set; }

		public string ConnectionString { get; set; }
	}

	/// <summary>
	/// Model settings common to all model kinds: the target framework and the code templates.
	/// </summary>
	public class ModelSettings
	{
		private readonly List<ModelTemplate> templates = new List<ModelTemplate>();

		public TargetFramework TargetFramework { get; set; }

		public List<ModelTemplate> Templates
		{
			get { return this.templates; }
		}

		public virtual void WriteXml(XElement element)
		{
			element.SetAttributeValue("TargetFramework", this.TargetFramework);
			foreach (ModelTemplate template in this.templates)
				element.Add(new XElement("Template", new XAttribute("Name", template.Name), new XAttribute("Enabled", template.Enabled)));
		}

		public virtual void ReadXml(XElement element)
		{
			string framework = (string) element.Attribute("TargetFramework");
			if (!string.IsNullOrEmpty(framework))
				this.TargetFramework = (TargetFramework) Enum.Parse(typeof(TargetFramework), framework);
			this.templates.Clear();
			foreach (XElement templateElement in element.Elements("Template"))
				this.templates.Add(new ModelTemplate((string) templateElement.Attribute("Name"), (bool?) templateElement.Attribute("Enabled") ?? true));
		}
	}

	/// <summary>
	/// A code generation template of a model; only enabled templates generate code.
	/// </summary>
	public class ModelTemplate
	{
		public ModelTemplate(string name, bool enabled)
		{
			this.Name = name;
			this.Enabled = enabled;
		}

		public string Name { get; private set; }

		public bool Enabled { get; set; }
	}

	/// <summary>
	/// The framework the generated code targets. Net20SL is Silverlight.
	/// </summary>
	public enum TargetFramework
	{
		Net30,
		Net35,
		Net40,
		Net20SL
	}

	public static class TargetFrameworkExtensions
	{
		/// <summary>
		/// True for the desktop .NET Framework targets, false for Silverlight.
		/// </summary>
		public static bool IsDotNet(this TargetFramework framework)
		{
			return framework != TargetFramework.Net20SL;
		}
	}

	public static class ModelUtils
	{
		/// <summary>
		/// Doubles the double quotes, so the text can stand between double quotes in a connection
		/// string (or a verbatim string literal).
		/// </summary>
		public static string GetQuotedString(string value)
		{
			if (value == null)
				return string.Empty;
			return value.Replace("\"", "\"\"");
		}
	}
}
