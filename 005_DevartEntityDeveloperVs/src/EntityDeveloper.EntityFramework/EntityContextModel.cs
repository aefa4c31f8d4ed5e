using System;
using System.Xml.Linq;

namespace EntityDeveloper.EntityFramework
{
	/// <summary>
	/// Entity Framework versions a model targets, in release order.
	/// </summary>
	public enum EntityFrameworkVersion
	{
		Version1 = 1,
		Version4 = 4,
		// EF 4.1 runs on the EF4 runtime and its providers.
		Version41 = Version4,
		Version5 = 5,
		Version6 = 6
	}

	/// <summary>
	/// An Entity Framework model.
	/// </summary>
	public class EntityContextModel : ContextModel
	{
		public new EntityModelSettings Settings
		{
			get { return (EntityModelSettings) base.Settings; }
		}

		protected override ModelSettings CreateSettings()
		{
			return new EntityModelSettings();
		}
	}

	public class EntityModelSettings : ModelSettings
	{
		private readonly ModelFirstSettings modelFirstSettings = new ModelFirstSettings();

		public EntityModelSettings()
		{
			this.EntityFrameworkVersion = EntityFrameworkVersion.Version4;
		}

		public EntityFrameworkVersion EntityFrameworkVersion { get; set; }

		public ModelFirstSettings ModelFirstSettings
		{
			get { return this.modelFirstSettings; }
		}

		public override void WriteXml(XElement element)
		{
			base.WriteXml(element);
			element.SetAttributeValue("EntityFrameworkVersion", this.EntityFrameworkVersion);
			element.SetAttributeValue("TargetProviderName", this.modelFirstSettings.TargetProviderName);
		}

		public override void ReadXml(XElement element)
		{
			base.ReadXml(element);
			string version = (string) element.Attribute("EntityFrameworkVersion");
			if (!string.IsNullOrEmpty(version))
				this.EntityFrameworkVersion = (EntityFrameworkVersion) Enum.Parse(typeof(EntityFrameworkVersion), version);
			this.modelFirstSettings.TargetProviderName = (string) element.Attribute("TargetProviderName");
		}
	}

	/// <summary>
	/// Settings of model-first design: the provider the database script is made for.
	/// </summary>
	public class ModelFirstSettings
	{
		public string TargetProviderName { get; set; }
	}
}
