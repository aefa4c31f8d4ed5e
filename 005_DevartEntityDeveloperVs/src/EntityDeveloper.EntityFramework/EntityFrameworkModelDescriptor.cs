/*
 * Describes Entity Framework models: their files end in ".edml", and a new model starts with an
 * enabled "DbContext" template on top of the version 4 default of EntityModelSettings.
 * IsFramework6Installed reads the version of the EntityFramework assembly file at most once per
 * process and caches the answer.
 */
using System;
using System.IO;
using System.Reflection;

namespace EntityDeveloper.EntityFramework
{
	public class EntityFrameworkModelDescriptor : ModelDescriptor
	{
		/// <summary>
		/// Null until the first read of IsFramework6Installed, then true or false for the rest of
		/// the process.
		/// </summary>
		private static bool? framework6Installed;

		/// <summary>
		/// True when an EntityFramework assembly of version 6 or later lies beside the package.
		/// </summary>
		public static bool IsFramework6Installed
		{
			get
			{
				if (framework6Installed == null)
				{
					// Set to false before the check, so a missing file or any failure to read the
					// assembly name leaves false cached and the check is not repeated.
					framework6Installed = false;
					try
					{
						string path = Path.Combine(Path.GetDirectoryName(typeof(EntityFrameworkModelDescriptor).Assembly.Location), "EntityFramework.dll");
						if (File.Exists(path))
							framework6Installed = AssemblyName.GetAssemblyName(path).Version.Major >= 6;
					}
					catch (Exception)
					{
					}
				}
				return framework6Installed.Value;
			}
		}

		public override string Extension
		{
			get { return ".edml"; }
		}

		public override ContextModel CreateModel()
		{
			EntityContextModel model = new EntityContextModel();
			model.Settings.Templates.Add(new ModelTemplate("DbContext", true));
			return model;
		}
	}
}
