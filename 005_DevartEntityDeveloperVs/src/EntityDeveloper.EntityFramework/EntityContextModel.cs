using System;
using System.Xml.Linq;

namespace EntityDeveloper.EntityFramework
{
	/// <summary>
	/// Entity Framework versions a model targets, in release order.
	/// </summary>
	public enum EntityFrameworkVersion
	{
		// Ten times the version, so that 4.1 has its own value between 4 and 5.
		Version1 = 10,
		Version4 = 40,
		Version41 = 41,
		Version5 = 50,
		Version6 = 60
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
