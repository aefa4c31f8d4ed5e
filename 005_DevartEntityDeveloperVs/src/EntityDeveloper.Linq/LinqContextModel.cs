using System;
using System.Xml.Linq;

namespace EntityDeveloper.Linq
{
	/// <summary>
	/// How the generated entity classes are marked for serialization.
	/// </summary>
	public enum LinqSerializationMode
	{
		None,
		Unidirectional
	}

	/// <summary>
	/// A LINQ to SQL model.
	/// </summary>
	public class LinqContextModel : ContextModel
	{
		public LinqSerializationMode SerializationMode { get; set; }

		public override void WriteXml(XElement element)
		{
			base.WriteXml(element);
			element.SetAttributeValue("SerializationMode", this.SerializationMode);
		}

		public override void ReadXml(XElement element)
		{
			base.ReadXml(element);
			string mode = (string) element.Attribute("SerializationMode");
			if (!string.IsNullOrEmpty(mode))
				this.SerializationMode = (LinqSerializationMode) Enum.Parse(typeof(LinqSerializationMode), mode);
		}
	}

	/// <summary>
	/// A LinqConnect model: a LINQ to SQL model that runs on the vendor's providers.
	/// </summary>
	public class LinqConnectContextModel : LinqContextModel
	{
	}

	public class LinqModelDescriptor : ModelDescriptor
	{
		public override string Extension
		{
			get { return ".lqml"; }
		}

		public override ContextModel CreateModel()
		{
			LinqConnectContextModel model = new LinqConnectContextModel();
			model.Settings.TargetFramework = TargetFramework.Net40;
			model.Settings.Templates.Add(new ModelTemplate("LinqConnect", true));
			return model;
		}
	}
}
