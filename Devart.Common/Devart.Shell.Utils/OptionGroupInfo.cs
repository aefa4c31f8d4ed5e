using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// Declares a category of options on an option group class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class CategoryInfoAttribute : Attribute
	{
		private readonly string id;
		private readonly string name;
		private string description;
		private int imageId = -1;

		public CategoryInfoAttribute(string id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public string Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// The id of the category's image in the shell's images; -1 for none.
		/// </summary>
		public int ImageId
		{
			get { return imageId; }
			set { imageId = value; }
		}

		public override object TypeId
		{
			get { return this; }
		}
	}

	/// <summary>
	/// Names the IOptionGroupController class that edits an option group class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class OptionGroupControllerAttribute : Attribute
	{
		private readonly Type controllerType;

		public OptionGroupControllerAttribute(Type controllerType)
		{
			this.controllerType = controllerType;
		}

		public Type ControllerType
		{
			get { return controllerType; }
		}
	}

	/// <summary>
	/// An option of an option group: a public property of the group class with a Category
	/// attribute naming one of the class's categories. DisplayName gives its name and display
	/// text, Description its description, Browsable whether it is shown.
	/// </summary>
	public class OptionInfo
	{
		private readonly string id;
		private readonly string name;
		private readonly string description;
		private readonly bool browsable;
		private readonly string categoryInfoId;
		private readonly CategoryInfoAttribute categoryInfo;

		public OptionInfo(PropertyInfo property, CategoryInfoAttribute categoryInfo)
		{
			id = property.Name;
			DisplayNameAttribute displayName = (DisplayNameAttribute)Attribute.GetCustomAttribute(property, typeof(DisplayNameAttribute));
			name = displayName != null && !string.IsNullOrEmpty(displayName.DisplayName) ? displayName.DisplayName : property.Name;
			DescriptionAttribute descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(property, typeof(DescriptionAttribute));
			description = descriptionAttribute != null ? descriptionAttribute.Description : string.Empty;
			BrowsableAttribute browsableAttribute = (BrowsableAttribute)Attribute.GetCustomAttribute(property, typeof(BrowsableAttribute));
			browsable = browsableAttribute == null || browsableAttribute.Browsable;
			CategoryAttribute category = (CategoryAttribute)Attribute.GetCustomAttribute(property, typeof(CategoryAttribute));
			categoryInfoId = category != null ? category.Category : null;
			this.categoryInfo = categoryInfo;
		}

		/// <summary>
		/// The option's name in the option group.
		/// </summary>
		public string Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public string DisplayText
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
		}

		public bool Browsable
		{
			get { return browsable; }
		}

		public string CategoryInfoId
		{
			get { return categoryInfoId; }
		}

		/// <summary>
		/// Null when the group declares no category with CategoryInfoId.
		/// </summary>
		public CategoryInfoAttribute CategoryInfo
		{
			get { return categoryInfo; }
		}
	}

	/// <summary>
	/// Orders categories by name.
	/// </summary>
	public class CategoryInfoAttributeComparer : IComparer<CategoryInfoAttribute>
	{
		public int Compare(CategoryInfoAttribute x, CategoryInfoAttribute y)
		{
			return string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
		}
	}

	/// <summary>
	/// Orders options by category name, then by name.
	/// </summary>
	public class OptionInfoComparer : IComparer<OptionInfo>
	{
		public int Compare(OptionInfo x, OptionInfo y)
		{
			int result = string.Compare(x.CategoryInfo != null ? x.CategoryInfo.Name : null,
				y.CategoryInfo != null ? y.CategoryInfo.Name : null, StringComparison.CurrentCultureIgnoreCase);
			if (result == 0)
				result = string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
			return result;
		}
	}

	/// <summary>
	/// The categories, options and controller an option group class declares with attributes.
	/// </summary>
	public class OptionGroupInfo
	{
		private static readonly Dictionary<Type, OptionGroupInfo> cache = new Dictionary<Type, OptionGroupInfo>();

		private readonly List<CategoryInfoAttribute> categories = new List<CategoryInfoAttribute>();
		private readonly List<OptionInfo> options = new List<OptionInfo>();
		private readonly IOptionGroupController controller;

		private OptionGroupInfo(Type type)
		{
			Dictionary<string, CategoryInfoAttribute> byId = new Dictionary<string, CategoryInfoAttribute>();
			foreach (CategoryInfoAttribute category in type.GetCustomAttributes(typeof(CategoryInfoAttribute), true))
			{
				if (byId.ContainsKey(category.Id))
					continue;
				byId.Add(category.Id, category);
				categories.Add(category);
			}
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				CategoryAttribute category = (CategoryAttribute)Attribute.GetCustomAttribute(property, typeof(CategoryAttribute));
				if (category == null || property.GetIndexParameters().Length > 0)
					continue;
				CategoryInfoAttribute categoryInfo;
				byId.TryGetValue(category.Category, out categoryInfo);
				options.Add(new OptionInfo(property, categoryInfo));
			}
			OptionGroupControllerAttribute controllerAttribute = (OptionGroupControllerAttribute)Attribute.GetCustomAttribute(type, typeof(OptionGroupControllerAttribute));
			if (controllerAttribute != null)
				controller = (IOptionGroupController)Activator.CreateInstance(controllerAttribute.ControllerType);
		}

		/// <summary>
		/// Reads the type once and keeps the result.
		/// </summary>
		public static OptionGroupInfo FromType(Type type)
		{
			lock (cache)
			{
				OptionGroupInfo info;
				if (!cache.TryGetValue(type, out info))
				{
					info = new OptionGroupInfo(type);
					cache.Add(type, info);
				}
				return info;
			}
		}

		public IList<CategoryInfoAttribute> Categories
		{
			get { return categories.AsReadOnly(); }
		}

		public IList<OptionInfo> Options
		{
			get { return options.AsReadOnly(); }
		}

		/// <summary>
		/// The controller named by OptionGroupControllerAttribute, or null.
		/// </summary>
		public IOptionGroupController Controller
		{
			get { return controller; }
		}
	}
}
