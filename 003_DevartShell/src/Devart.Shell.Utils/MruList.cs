using System.Collections.Specialized;
using System.Globalization;
using Microsoft.Win32;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// A most-recently-used list of strings, newest first, kept in the registry as a subkey whose
	/// values are named ItemName0, ItemName1, ... in list order.
	/// </summary>
	public class MruList
	{
		private StringCollection itemList = new StringCollection();
		private int maxCount = 20;
		private string itemName = "Item";

		public StringCollection ItemList
		{
			get { return itemList; }
		}

		/// <summary>
		/// The most items kept; 0 or less means no limit.
		/// </summary>
		public int MaxCount
		{
			get { return maxCount; }
			set { maxCount = value; }
		}

		/// <summary>
		/// The prefix of the registry value names.
		/// </summary>
		public string ItemName
		{
			get { return itemName; }
			set { itemName = value ?? string.Empty; }
		}

		/// <summary>
		/// Adds the item after the ones already there; empty items, repeats and items beyond
		/// MaxCount are left out.
		/// </summary>
		public void AddItem(string item)
		{
			if (string.IsNullOrEmpty(item) || itemList.Contains(item))
				return;
			if (maxCount > 0 && itemList.Count >= maxCount)
				return;
			itemList.Add(item);
		}

		/// <summary>
		/// Adds the items stored under key\name, in their order, to the list.
		/// </summary>
		public void LoadFromRegistry(RegistryKey key, string name)
		{
			if (key == null || name == null)
				return;
			using (RegistryKey listKey = key.OpenSubKey(name))
			{
				if (listKey == null)
					return;
				for (int i = 0; ; i++)
				{
					object value = listKey.GetValue(ValueName(i));
					if (value == null)
						break;
					AddItem(value.ToString());
				}
			}
		}

		/// <summary>
		/// Writes the list under key\name, replacing what was stored there.
		/// </summary>
		public void SaveToRegistry(RegistryKey key, string name)
		{
			if (key == null || name == null)
				return;
			using (RegistryKey old = key.OpenSubKey(name))
			{
				if (old != null)
				{
					old.Close();
					key.DeleteSubKeyTree(name);
				}
			}
			using (RegistryKey listKey = key.CreateSubKey(name))
			{
				if (listKey == null)
					return;
				for (int i = 0; i < itemList.Count; i++)
					listKey.SetValue(ValueName(i), itemList[i]);
			}
		}

		private string ValueName(int index)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", itemName, index);
		}
	}
}
