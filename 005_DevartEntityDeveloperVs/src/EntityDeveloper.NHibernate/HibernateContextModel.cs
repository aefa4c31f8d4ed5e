using System.Xml.Linq;

namespace EntityDeveloper.NHibernate
{
	/// <summary>
	/// An NHibernate model: classes go to DefaultNamespace, mappings name DefaultAssembly.
	/// </summary>
	public class HibernateContextModel : ContextModel
	{
		public string DefaultNamespace { get; set; }

		public string DefaultAssembly { get; set; }

		public override void WriteXml(XElement element)
		{
			base.WriteXml(element);
			element.SetAttributeValue("DefaultNamespace", this.DefaultNamespace);
			element.SetAttributeValue("DefaultAssembly", this.DefaultAssembly);
		}

		public override void ReadXml(XElement element)
		{
			base.ReadXml(element);
			this.DefaultNamespace = (string) element.Attribute("DefaultNamespace");
			this.DefaultAssembly = (string) element.Attribute("DefaultAssembly");
		}
	}

	public class HibernateModelDescriptor : ModelDescriptor
	{
		public override string Extension
		{
			get { return ".hbml"; }
		}

		/// <summary>
		/// A new model maps with XML files; the Fluent NHibernate template is there but off.
		/// </summary>
		public override ContextModel CreateModel()
		{
			HibernateContextModel model = new HibernateContextModel();
			model.Settings.TargetFramework = TargetFramework.Net40;
			model.Settings.Templates.Add(new ModelTemplate("NHibernate", true));
			model.Settings.Templates.Add(new ModelTemplate("Fluent NHibernate", false));
			return model;
		}
	}
}
