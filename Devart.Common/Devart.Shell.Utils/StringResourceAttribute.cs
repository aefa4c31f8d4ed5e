using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// Names a string of a resource class (a class with a static ResourceManager property).
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class StringResourceAttribute : Attribute
	{
		private readonly Type resourceType;
		private readonly string name;

		public StringResourceAttribute(Type resourceType, string name)
		{
			this.resourceType = resourceType;
			this.name = name;
		}

		public Type ResourceType
		{
			get { return resourceType; }
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The string in the current UI culture, or null when the class has no such string.
		/// </summary>
		public string GetValue()
		{
			PropertyInfo property = resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			ResourceManager manager = property != null ? property.GetValue(null, null) as ResourceManager : null;
			if (manager == null || string.IsNullOrEmpty(name))
				return null;
			return manager.GetString(name, CultureInfo.CurrentUICulture);
		}
	}
}
