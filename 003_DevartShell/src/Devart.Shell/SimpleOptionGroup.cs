using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;

namespace Devart.Shell
{
	/// <summary>
	/// An option group that keeps named values, each with the default given to AddOption. Values
	/// keep the type of their default; Save and Load write them to and read them from a registry
	/// key, one value per option.
	/// </summary>
	public class SimpleOptionGroup : IOptionGroup
	{
		private Dictionary<string, object> defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private List<string> names = new List<string>();

		/// <summary>
		/// Adds an option with its default value, or replaces the default of an existing one.
		/// </summary>
		protected void AddOption(string name, object defaultValue)
		{
			if (!defaults.ContainsKey(name))
				names.Add(name);
			defaults[name] = defaultValue;
			values[name] = defaultValue;
		}

		public IList<string> OptionNames
		{
			get { return names.AsReadOnly(); }
		}

		public bool HasOption(string name)
		{
			return defaults.ContainsKey(name);
		}

		public object GetDefaultValue(string name)
		{
			CheckName(name);
			return defaults[name];
		}

		public virtual object GetValue(string name)
		{
			CheckName(name);
			return values[name];
		}

		/// <summary>
		/// The value is converted to the type of the option's default when it differs.
		/// </summary>
		public virtual void SetValue(string name, object value)
		{
			CheckName(name);
			values[name] = ConvertValue(value, defaults[name]);
		}

		public void ResetValues()
		{
			foreach (string name in names)
				values[name] = defaults[name];
		}

		/// <summary>
		/// Writes every option: bools and integers as DWORD values, everything else as strings.
		/// </summary>
		public virtual void Save(RegistryKey key)
		{
			foreach (string name in names)
			{
				object value = values[name];
				if (value == null)
				{
					key.DeleteValue(name, false);
					continue;
				}
				if (value is bool)
					key.SetValue(name, (bool)value ? 1 : 0, RegistryValueKind.DWord);
				else if (value is int || value is Enum)
					key.SetValue(name, Convert.ToInt32(value, CultureInfo.InvariantCulture), RegistryValueKind.DWord);
				else
					key.SetValue(name, ToInvariantString(value), RegistryValueKind.String);
			}
		}

		/// <summary>
		/// Reads the options found in the key; a missing or unreadable value keeps the current one.
		/// </summary>
		public virtual void Load(RegistryKey key)
		{
			foreach (string name in names)
			{
				object stored = key.GetValue(name);
				if (stored == null)
					continue;
				try
				{
					values[name] = ConvertValue(stored, defaults[name]);
				}
				catch (Exception ex)
				{
					Devart.Shell.Utils.Tracer.WriteException(ex);
				}
			}
		}

		private void CheckName(string name)
		{
			if (name == null || !defaults.ContainsKey(name))
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Unknown option \"{0}\".", name), "name");
		}

		internal static object ConvertValue(object value, object sample)
		{
			if (value == null || sample == null)
				return value;
			Type type = sample.GetType();
			if (type.IsInstanceOfType(value))
				return value;
			if (type == typeof(bool) && !(value is string))
				return Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
			if (type.IsEnum)
			{
				if (value is string)
					return Enum.Parse(type, (string)value, true);
				return Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
			}
			if (value is string)
				return TypeDescriptor.GetConverter(type).ConvertFromInvariantString((string)value);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		internal static string ToInvariantString(object value)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
			if (converter.CanConvertTo(typeof(string)))
				return converter.ConvertToInvariantString(value);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
