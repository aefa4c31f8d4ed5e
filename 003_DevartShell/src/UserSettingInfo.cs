/*
 * A value key that identifies a group of user settings by a module GUID and a category name.
 * Equality compares both parts, using a culture-sensitive comparison for the category, and the
 * hash combines them with XOR. A value counts as empty when its GUID is Guid.Empty and its
 * category is null or empty.
 */
using System;

namespace Devart.Shell
{
  /// <summary>
  /// Identifies a group of user settings by module and category.
  /// </summary>
  internal struct UserSettingInfo
  {
    public Guid ModuleId;
    public string Category;

    /// <summary>
    /// Holds the default value: Guid.Empty with a null category.
    /// </summary>
    public static readonly UserSettingInfo Empty;

    // -------------------------------------------------------------------------
    public UserSettingInfo(Guid moduleId, string category)
    {
      ModuleId = moduleId;
      Category = category;
    }

    // -------------------------------------------------------------------------
    public override bool Equals(object obj)
    {
      bool result = false;
      if (obj is UserSettingInfo)
      {
        UserSettingInfo other = (UserSettingInfo)obj;
        // Two null categories compare as equal, so the default values are equal to each other.
        result = ModuleId == other.ModuleId && 
          string.Compare(Category, other.Category, StringComparison.CurrentCulture) == 0;
      }
      return result;
    }

    // -------------------------------------------------------------------------
    public override int GetHashCode()
    {
      return (Category != null ? Category.GetHashCode() : 0) ^ ModuleId.GetHashCode();
    }

    // -------------------------------------------------------------------------
    public static bool IsEmpty(UserSettingInfo setting)
    {
      // Also true when the category is an empty string rather than null.
      return string.IsNullOrEmpty(setting.Category) && setting.ModuleId == Guid.Empty;
    }
  }
}
