/*
 * Builds a table of language services from the registry when constructed, keyed by service GUID,
 * and hands each service out on demand. Every lookup by ID goes through the sorted list. The first
 * GetLanguageService call for an ID loads the owning module and caches the service in the holder.
 * Unload disposes each loaded service and empties the table, after which every lookup by ID throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace Devart.Shell.LanguageService
{
  using Registry = Microsoft.Win32.Registry;
  using RegistryKey = Microsoft.Win32.RegistryKey;
  
  internal class LanguagesSupplierService : ILanguagesSupplierService, IService
	{
    /// <summary>
    /// Keyed by language service GUID, so LanguageServices comes back in Guid sort order. Only
    /// DetectLanguageServices fills it.
    /// </summary>
    private SortedList<Guid, LangServiceHolder> languages;
  
    public LanguagesSupplierService()
    {
      this.languages = new SortedList<Guid, LangServiceHolder>();
      DetectLanguageServices();
    }

    private void DetectLanguageServices()
    {
      RegistryKey key = null;
      try
      {
        // The services key is opened read-only. If the key is missing or the registry call fails,
        // the table stays empty.
        key = Registry.LocalMachine.OpenSubKey(ServiceManager.Shell.RegistryRoot + @"Languages\Services", false);
      }
      catch (Exception ex)
      {
        ServiceManager.TraceException(this, ex);
      }
      if (key == null)
        return;
      
      string[] langs = null;
      try
      {
        langs = key.GetSubKeyNames();
      }
      catch (Exception ex)
      {
        ServiceManager.TraceException(this, ex);
      }
      try
      {
        if (langs != null)
        {
          // Each subkey name is the language name. Its default value holds the service GUID and
          // its Module value holds the module GUID.
          foreach (string langName in langs)
          {
            RegistryKey subKey = null;
            try
            {
              subKey = key.OpenSubKey(langName, false);
            }
            catch (Exception ex)
            {
              ServiceManager.TraceException(this, ex);
            }
            if (subKey != null)
            {
              try
              {
                LangServiceHolder holder = new LangServiceHolder();
                holder.Name = langName;
                // A missing or non-string value reaches the Guid constructor as an empty string or
                // null, and the constructor throws. The catch below traces the error and skips
                // only this entry.
                holder.ID = new Guid(subKey.GetValue(null, "") as string);
                holder.ModuleId = new Guid(subKey.GetValue(@"Module", "") as string);
                // A duplicate GUID makes Add throw, so the first subkey seen for an ID is the one
                // kept.
                this.languages.Add(holder.ID, holder);
              }
              catch (Exception ex)
              {
                ServiceManager.TraceException(this, ex);
              }
              finally
              {
                subKey.Close();
              }
            }
          }
        }
      }
      finally
      {
        key.Close();
      }
    }
    
    // ILanguagesSupplierService

    public IList<Guid> LanguageServices
    {
      get { return this.languages.Keys; }
    }

    public string GetLanguageServiceName(Guid languageServiceId)
    {
      LangServiceHolder holder;
      if (!this.languages.TryGetValue(languageServiceId, out holder))
        throw new ArgumentException("Invalid language service ID");
      return holder.Name;
    }

    public ILanguageService GetLanguageService(Guid languageServiceId)
    {
      LangServiceHolder holder;
      if (!this.languages.TryGetValue(languageServiceId, out holder))
        throw new ArgumentException("Invalid language service ID");

      if (holder.Service == null)
      {
        // Service stays null if the module cannot be loaded or reports NotImplementedException, so
        // a later call tries again.
        IModule module = ServiceManager.Modules.LoadModule(holder.ModuleId);
        if (module != null)
        {
          try
          {
            holder.Service = (ILanguageService)module.GetService(languageServiceId);
            // Writes the holder back so that later calls find the loaded service.
            this.languages[languageServiceId] = holder;
          }
          catch (NotImplementedException ex)
          {
            ServiceManager.TraceException(module, ex);
          }
        } 
      }
      return holder.Service;
    }

    #region IService Members

    public void Unload()
    {
      // Only services that were actually loaded are disposed.
      foreach (LangServiceHolder holder in this.languages.Values)
      {
        if (holder.Service != null)
          ((IDisposable)holder.Service).Dispose();
      }
      this.languages.Clear();
    }

    #endregion
  }
}
