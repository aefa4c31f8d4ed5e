using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Devart.Shell.UI
{
	/// <summary>
	/// Asks whether a component is listed in the property browser's drop-down and with which type
	/// text. Display starts true and TypeName with the component's full type name.
	/// </summary>
	public class SelectableListFilterEventArgs : EventArgs
	{
		private IDesignerHost designerHost;
		private IComponent component;
		private string typeName;
		private bool display = true;

		public SelectableListFilterEventArgs(IDesignerHost designerHost, IComponent component, string typeName)
		{
			this.designerHost = designerHost;
			this.component = component;
			this.typeName = typeName;
		}

		/// <summary>
		/// The designer host of the component's site, or null.
		/// </summary>
		public IDesignerHost DesignerHost
		{
			get { return designerHost; }
		}

		public IComponent Component
		{
			get { return component; }
		}

		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		public bool Display
		{
			get { return display; }
			set { display = value; }
		}
	}
}
