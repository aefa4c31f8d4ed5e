namespace Devart.Shell.Studio.ED {
	/// <summary>
	/// Strings of the Studio window service (Devart.Shell.Studio.ED.StudioRes.resources); the
	/// service names the class but reads none of them.
	/// </summary>
	internal class StudioRes {
		private static global::System.Resources.ResourceManager resourceMan;

		internal StudioRes() {
		}

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("Devart.Shell.Studio.ED.StudioRes", typeof(StudioRes).Assembly);
				return resourceMan;
			}
		}
	}
}
