using EntityDeveloper.EntityFramework;
using EntityDeveloper.Linq;
using EntityDeveloper.NHibernate;

namespace EntityDeveloper
{
	/// <summary>
	/// The model kinds the package knows, one descriptor each.
	/// </summary>
	public static class EdConfiguration
	{
		private static readonly ModelDescriptor entityFrameworkDescriptor = new EntityFrameworkModelDescriptor();
		private static readonly ModelDescriptor hibernateDescriptor = new HibernateModelDescriptor();
		private static readonly ModelDescriptor linqDescriptor = new LinqModelDescriptor();

		public static ModelDescriptor GetEntityFrameworkDescriptor()
		{
			return entityFrameworkDescriptor;
		}

		public static ModelDescriptor GetHibernateDescriptor()
		{
			return hibernateDescriptor;
		}

		/// <summary>
		/// The descriptor whose model files have the extension of fileName, or null.
		/// </summary>
		public static ModelDescriptor FindDescriptor(string fileName)
		{
			foreach (ModelDescriptor descriptor in new ModelDescriptor[] { entityFrameworkDescriptor, hibernateDescriptor, linqDescriptor })
				if (descriptor.IsModelFile(fileName))
					return descriptor;
			return null;
		}
	}
}
