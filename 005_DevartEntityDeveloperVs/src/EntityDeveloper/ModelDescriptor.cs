using System;
using System.IO;
using System.Xml.Linq;

namespace EntityDeveloper
{
	/// <summary>
	/// Describes one model kind: the extension of its model files, how a new model starts and how a
	/// model is read from and written to its file.
	/// </summary>
	public abstract class ModelDescriptor
	{
		private const string RootElementName = "Model";

		/// <summary>
		/// The model file extension, with the leading dot.
		/// </summary>
		public abstract string Extension { get; }

		/// <summary>
		/// Creates a new model with the kind's default settings.
		/// </summary>
		public abstract ContextModel CreateModel();

		public ContextModel LoadModel(string fileName, string contents)
		{
			ContextModel model = CreateModel();
			model.FileName = Path.GetFileNameWithoutExtension(fileName);
			if (!string.IsNullOrEmpty(contents) && contents.Trim().Length > 0)
			{
				XElement root = XElement.Parse(contents);
				if (root.Name.LocalName != RootElementName)
					throw new InvalidDataException(string.Format("'{0}' is not a model file.", fileName));
				model.ReadXml(root);
			}
			return model;
		}

		public void SaveModel(ContextModel model, string fileName)
		{
			XElement root = new XElement(RootElementName);
			model.WriteXml(root);
			root.Save(fileName);
		}

		public bool IsModelFile(string fileName)
		{
			return string.Equals(Path.GetExtension(fileName), this.Extension, StringComparison.OrdinalIgnoreCase);
		}
	}
}
