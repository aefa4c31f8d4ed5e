/*
 * A value pair of module Guid and category string, with value equality, a matching hash and an
 * emptiness test.
 */
using System;
using Microsoft.Win32;
using Devart.Shell.Utils;

namespace Devart.Shell {
	
	#region UserSettingInfo
	internal struct UserSettingInfo {
		public Guid ModuleId;
		public string Category;
		public static readonly UserSettingInfo Empty;
		// ---
		public UserSettingInfo(Guid moduleId, string category) {
			ModuleId = moduleId;
			Category = category;
		}
		// ---
        public override bool  Equals(object obj) {
			bool eq = false;
			if (obj != null) {
				// Any other boxed type makes the cast throw. The culture-sensitive, case-sensitive
				// compare treats two null categories as equal.
				UserSettingInfo usi = (UserSettingInfo)obj;
				eq = (ModuleId == usi.ModuleId) && (string.Compare(Category, usi.Category) == 0);
			}
			return eq;
        }
		// ---
        public override int GetHashCode() {
			return (Category == null ? 0 : Category.GetHashCode()) ^ ModuleId.GetHashCode();
        }
		// ---
        public static bool IsEmpty(UserSettingInfo setting) {
			// Empty has a null category and Guid.Empty, so it counts as empty, as does an
			// empty-string category with Guid.Empty.
			return string.IsNullOrEmpty(setting.Category) && setting.ModuleId == Guid.Empty;
        }
	}
	#endregion
}
