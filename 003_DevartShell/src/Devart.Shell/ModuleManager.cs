using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	#region ObjectCreator
	/// <summary>
	/// Creates the object a module hands out for a GUID.
	/// </summary>
	public delegate object ObjectCreator();
	#endregion

	#region ModuleManager
	/// <summary>
	/// Finds modules by GUID under HKLM\&lt;RegistryRoot&gt;Modules\{module}: "Assembly" (name or path
	/// of the assembly), "Class" (full type name) and "Startup" (nonzero to load at start). A module
	/// that fails to load is marked under HKCU\&lt;RegistryRoot&gt;Modules\{module} ("LoadFailed") and
	/// skipped on later starts until ResetModulesLoading (the /reset switch) clears the marks.
	/// </summary>
	public class ModuleManager : IModuleManager
	{
		private const string ModulesKey = "Modules";
		private const string LoadFailedValue = "LoadFailed";

		/// <summary>
		/// Loaded modules in load order, so SetupUI and unloading follow it.
		/// </summary>
		private List<KeyValuePair<Guid, IModule>> modules = new List<KeyValuePair<Guid, IModule>>();
		/// <summary>
		/// Modules placed with SetModuleInstance: the manager neither attaches nor disposes them.
		/// </summary>
		private List<Guid> externalModules = new List<Guid>();

		private static string RegistryRoot
		{
			get { return ServiceManager.Shell.RegistryRoot; }
		}

		public IModule FindModule(Guid moduleId)
		{
			foreach (KeyValuePair<Guid, IModule> entry in modules)
				if (entry.Key == moduleId)
					return entry.Value;
			return null;
		}

		public bool IsModuleLoaded(Guid moduleId)
		{
			return FindModule(moduleId) != null;
		}

		/// <summary>
		/// Returns the loaded module, or loads it from its registry entry. Returns null when the
		/// module is not registered, was marked as failed, or fails now (the failure is reported).
		/// </summary>
		public IModule LoadModule(Guid moduleId)
		{
			IModule module = FindModule(moduleId);
			if (module != null || moduleId == Guid.Empty)
				return module;
			if (IsLoadingFailed(moduleId))
				return null;

			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(RegistryRoot + ModulesKey + @"\" + moduleId.ToString("B"), false);
				if (key == null)
					return null;
				string assemblyName = key.GetValue("Assembly") as string;
				string className = key.GetValue("Class") as string;
				if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(className))
					throw new MessageException(string.Format("Module {0} is registered without an assembly or class.", moduleId.ToString("B")));
				Assembly assembly = assemblyName.IndexOfAny(new char[] { '\\', '/' }) >= 0 || assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
					? Assembly.LoadFrom(assemblyName)
					: Assembly.Load(assemblyName);
				Type type = assembly.GetType(className, true);
				module = (IModule)Activator.CreateInstance(type);
				modules.Add(new KeyValuePair<Guid, IModule>(moduleId, module));
				module.Attach();
				return module;
			}
			catch (Exception ex)
			{
				if (module != null)
					modules.RemoveAll(delegate(KeyValuePair<Guid, IModule> entry) { return entry.Key == moduleId; });
				SetLoadingFailed(moduleId);
				ServiceManager.HandleException(this, ex);
				return null;
			}
			finally
			{
				if (key != null)
					key.Close();
			}
		}

		/// <summary>
		/// Loads every registered module whose Startup value is nonzero.
		/// </summary>
		public void LoadStartupModules()
		{
			foreach (Guid moduleId in GetRegisteredModules())
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryRoot + ModulesKey + @"\" + moduleId.ToString("B"), false);
				if (key == null)
					continue;
				try
				{
					object startup = key.GetValue("Startup");
					if (startup != null && Convert.ToInt32(startup) != 0)
						LoadModule(moduleId);
				}
				catch (FormatException ex)
				{
					Tracer.WriteException(ex);
				}
				finally
				{
					key.Close();
				}
			}
		}

		/// <summary>
		/// Places a module that already exists, such as the shell itself, under its GUID.
		/// </summary>
		public void SetModuleInstance(Guid moduleId, IModule module)
		{
			modules.RemoveAll(delegate(KeyValuePair<Guid, IModule> entry) { return entry.Key == moduleId; });
			if (module == null)
				return;
			modules.Add(new KeyValuePair<Guid, IModule>(moduleId, module));
			if (!externalModules.Contains(moduleId))
				externalModules.Add(moduleId);
		}

		/// <summary>
		/// Loads every registered module and lets each add its UI (commands, bars), the modules
		/// already loaded first in their load order. Used when the UI cache is built.
		/// </summary>
		public void SetupUI()
		{
			foreach (Guid moduleId in GetRegisteredModules())
				LoadModule(moduleId);
			foreach (KeyValuePair<Guid, IModule> entry in modules.ToArray())
				entry.Value.SetupUI();
		}

		/// <summary>
		/// Detaches the modules in reverse load order and disposes those the manager created.
		/// </summary>
		public void UnloadAllModules()
		{
			KeyValuePair<Guid, IModule>[] loaded = modules.ToArray();
			modules.Clear();
			for (int i = loaded.Length - 1; i >= 0; i--)
			{
				try
				{
					loaded[i].Value.Detach();
					IDisposable disposable = loaded[i].Value as IDisposable;
					if (disposable != null && !externalModules.Contains(loaded[i].Key))
						disposable.Dispose();
				}
				catch (Exception ex)
				{
					Tracer.WriteException(ex);
				}
			}
			externalModules.Clear();
		}

		/// <summary>
		/// Forgets which modules failed to load, so the next LoadModule tries them again.
		/// </summary>
		public void ResetModulesLoading()
		{
			try
			{
				Registry.CurrentUser.DeleteSubKeyTree(RegistryRoot + ModulesKey);
			}
			catch (ArgumentException)
			{
				// No module was ever marked.
			}
		}

		/// <summary>
		/// The GUIDs of the subkeys of HKLM\&lt;RegistryRoot&gt;Modules; other names are traced and
		/// skipped.
		/// </summary>
		public IList<Guid> GetRegisteredModules()
		{
			List<Guid> result = new List<Guid>();
			RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryRoot + ModulesKey, false);
			if (key == null)
				return result;
			try
			{
				foreach (string name in key.GetSubKeyNames())
				{
					try
					{
						result.Add(new Guid(name));
					}
					catch (FormatException ex)
					{
						Tracer.WriteException(ex);
					}
				}
			}
			finally
			{
				key.Close();
			}
			return result;
		}

		private static bool IsLoadingFailed(Guid moduleId)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryRoot + ModulesKey + @"\" + moduleId.ToString("B"), false);
			if (key == null)
				return false;
			try
			{
				object value = key.GetValue(LoadFailedValue);
				return value != null && Convert.ToInt32(value) != 0;
			}
			finally
			{
				key.Close();
			}
		}

		private static void SetLoadingFailed(Guid moduleId)
		{
			try
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryRoot + ModulesKey + @"\" + moduleId.ToString("B"));
				if (key != null)
				{
					key.SetValue(LoadFailedValue, 1);
					key.Close();
				}
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
		}
	}
	#endregion
}
