/*
 * Moves per-category user settings between an XML file, the registry and settings controllers.
 * Each category is paired with a module id, which GetSettingsController resolves to an
 * IUserSettings object; an empty id means the shell options. Export writes a UserSettings root
 * with one Settings element per category and lets each controller write its content inside that
 * element. Import walks those elements and hands the reader to the matching controller, while
 * reset calls each controller directly, and GetSettingsFromFile and GetSettingsFromRegistry only
 * list categories. Failures go to an optional UserSettingsProcessErrorHandler, whose ref flag set
 * to true lets a batch loop go on; with no handler, ProcessError returns false and the loop stops.
 */
using System.ComponentModel;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Devart.Shell {
  internal sealed class UserSettingsManager {
    /// <summary>
    /// Element and attribute names of the settings file. Category and Controller are written in
    /// that order on each Settings element because ReadInfo reads attributes by position, not by
    /// name.
    /// </summary>
    public const string Settings  = "Settings";
    public const string Category  = "Category";
    public const string Controller  = "Controller";
    public const string Version  = "Version";
    /// <summary>
    /// Written as the Version attribute of the root element by ExportSettings.
    /// </summary>
    public const string CurrentFileFormatVersion  = "1.1";
    public const string UserSettings  = "UserSettings";
    public const string UserSettingsCaption = "Caption";
    public const string UserSettingsCategory = "Category";
    public const string UserSettingsCategoryId = "CategoryId";
    public const string UserSettingsDescription = "Description";
    /// <summary>
    /// Shared with SaveSettingsPage, which uses it to build default file names and to search
    /// folders.
    /// </summary>
    public const string UserSettingsExtentsion = ".settings";
    public const string UserSettingsFolder  = "UserSettingsFolder";
    /// <summary>
    /// Also used, together with Category, as a registry value name read by RetrieveSettings.
    /// </summary>
    public const string UserSettingsModuleId = "ModuleId";
    public const string UserSettingsResourceAssembly = "ResourceAssembly";
    public const string UserSettingsWizard = "UserSettingsWizard";

    /// <summary>
    /// Lists the categories stored in a file without importing them. After the root start tag, each
    /// child element yields one entry from its first two attributes, and Skip then moves past the
    /// whole element, so nested content is ignored; the loop ends at the root end tag.
    /// </summary>
    public static List<UserSettingInfo> GetSettingsFromFile(string filePath) {
      List<UserSettingInfo> result = new List<UserSettingInfo>();
      XmlTextReader xmlIn = null;
      UserSettingInfo readInfo = UserSettingInfo.Empty;
      
      // Opened outside the try, so a missing or unreadable file surfaces as its own exception
      // rather than as a MessageException.
      xmlIn = new XmlTextReader(new StreamReader(filePath));
      try {
        xmlIn.WhitespaceHandling = WhitespaceHandling.None;        
        xmlIn.MoveToContent();
        xmlIn.ReadStartElement();
        
        while (xmlIn.NodeType != XmlNodeType.EndElement) {
          ReadInfo(out readInfo, xmlIn);
          result.Add(readInfo);
          xmlIn.Skip();
        }
      }
      catch (XmlException x) {
        // Only XmlException is wrapped with the file path. A MessageException from ReadInfo, or a
        // FormatException from a malformed module id, passes through unchanged.
        throw new MessageException(string.Format(CultureInfo.CurrentCulture, 
        ShellSR.UserSettingsInvalidFileContent, filePath), x);
      }
      finally {
        if (xmlIn != null)
          xmlIn.Close();
      }
      
      return result;
    }
    
    /// <summary>
    /// Walks the key and all of its subkeys depth first, so a parent key's entry comes before its
    /// children's entries.
    /// </summary>
    public static List<UserSettingInfo> GetSettingsFromRegistry(RegistryKey key) {
      List<UserSettingInfo> result = new List<UserSettingInfo>();
      RetrieveSettings(key, result);
      return result;
    }
    
    /// <summary>
    /// Returns false at once for an empty list and writes no file. A setting whose controller
    /// cannot be resolved is reported to the handler, and it ends the loop unless the handler sets
    /// its flag; either way the root is then closed and the result is true. XML, I/O, argument,
    /// access and not-supported errors are held and reported only after the writer is closed, with
    /// Empty info and a null controller, and the result stays false.
    /// </summary>
    public static bool ExportSettings(string filePath, List<UserSettingInfo> settings, 
        UserSettingsProcessErrorHandler errorHandler) {
      bool result = false;
      Exception settingsException = null;

      if (settings.Count == 0)
        return result;
      
      UserSettingInfo setting = UserSettingInfo.Empty;
      XmlTextWriter xmlOut = null;
      IUserSettings controller = null;

      try {
        xmlOut = new XmlTextWriter(filePath, Encoding.UTF8);
        xmlOut.Formatting = Formatting.Indented;

        xmlOut.WriteStartDocument();
        xmlOut.WriteStartElement(UserSettings);
        xmlOut.WriteAttributeString(Version,CurrentFileFormatVersion);
          
        for (int index = 0; index < settings.Count; index++) {
          setting = settings[index];
          controller = GetSettingsController(setting.ModuleId);
          if (controller != null) {
            xmlOut.WriteStartElement(Settings);
            xmlOut.WriteAttributeString(Category, setting.Category);
            // The "B" format writes the id in braces. An empty id is written as an empty string,
            // which ReadInfo does not parse.
            xmlOut.WriteAttributeString(Controller, setting.ModuleId == Guid.Empty ? 
                "" : setting.ModuleId.ToString("B"));

            try {
              controller.ExportSettings(setting.Category, xmlOut);
            }
            finally {
              // Closing the element even when the controller throws keeps the writer's nesting
              // consistent while the exception travels on to the outer catch.
              xmlOut.WriteEndElement();
            }
          }
          else {
            if (!ProcessError(errorHandler, controller, setting, null))
              break;
          }
        }

        xmlOut.WriteEndElement();
        result = true;
      }
      catch(XmlException x) {settingsException = x;}
      catch(IOException x) {settingsException = x;}
      catch(ArgumentException x) {settingsException = x;}
      catch(UnauthorizedAccessException x) {settingsException = x;}
      catch(NotSupportedException x) {settingsException = x;}
      finally {
        if (xmlOut != null)
          xmlOut.Close();
      }
      if (settingsException != null && errorHandler != null) {
        bool errorHandlePosted = true;
        // The handler's flag is ignored here because nothing is left to continue.
        errorHandler(UserSettingInfo.Empty, null, settingsException, ref errorHandlePosted);
      }
      return result;
    }
    
    /// <summary>
    /// Returns false for an empty list, or when the file is not well-formed XML; that exception is
    /// traced, not rethrown. Other exceptions, such as a missing file, propagate. Only elements
    /// whose Category matches an entry in the list are imported.
    /// </summary>
    public static bool ImportSettings(string filePath, List<UserSettingInfo> settings, 
        UserSettingsProcessErrorHandler errorHandler) {
      bool result = true;
      
      if (settings.Count == 0)
        return false;

      XmlTextReader xmlIn = null;
      
      try {
        xmlIn = new XmlTextReader(new StreamReader(filePath));
        xmlIn.WhitespaceHandling = WhitespaceHandling.None;
        xmlIn.MoveToContent();
        xmlIn.ReadStartElement();
        
        // ReadSettings returns false both at the root end tag and after a failure the handler
        // declines. In the second case the reader may not be on an end tag, and ReadEndElement
        // then throws an XmlException that makes the result false.
        while (!xmlIn.EOF) {  //will read UserSettings to the end of file
          if (!ReadSettings(xmlIn, settings, errorHandler))
            break;
        }
            
        xmlIn.ReadEndElement();
        result = true;
      }
      catch(XmlException x) {
        ServiceManager.TraceException(null, x);
        result = false;
      }
      finally {
        if (xmlIn != null)
          xmlIn.Close();
      }
      
      return result;
    }

    /// <summary>
    /// Returns true only if every entry was reset; an empty list gives 0 == 0 and so returns true.
    /// An unresolved controller goes through ProcessError, which stops the loop when there is no
    /// handler or when the handler leaves its flag false. A throwing controller is reported to the
    /// handler, or to ServiceManager.HandleException when there is none, and that entry is not
    /// counted.
    /// </summary>
    public static bool ResetSettings(List<UserSettingInfo> settings, 
        UserSettingsProcessErrorHandler errorHandler) {
      int resetCount = 0;

      foreach (UserSettingInfo info in settings) {
        IUserSettings controller = GetSettingsController(info.ModuleId);
        if (controller == null) {
          if (!ProcessError(errorHandler, controller, info, null))
            break;
        }
        else {
          try {
            controller.ResetSettings(info.Category);
          }
          catch(Exception x) {
            if (errorHandler != null) {
              if (!ProcessError(errorHandler, controller, info, x))
                break;
            }
            else
              ServiceManager.HandleException(controller, x);
            continue;
          }
          resetCount++;
        }
      }
      
      return resetCount == settings.Count;
    }
    
    #region GetSettingsController
    /// <summary>
    /// Guid.Empty selects the shell options object, and any other id loads its module. The result
    /// is null when the object does not implement IUserSettings.
    /// </summary>
    private static IUserSettings GetSettingsController(Guid moduleId) {
      if (moduleId == Guid.Empty)
        return ServiceManager.Options as IUserSettings;
      else
        return ServiceManager.Modules.LoadModule(moduleId) as IUserSettings;
    }
    #endregion
    
    #region ReadSettings
    /// <summary>
    /// Handles one child of the root per call and returns true to go on, or false at an end tag,
    /// which marks the end of the root. Self-closing elements, such as an exported category whose
    /// controller wrote no content, are skipped without import. Matching is by Category alone, and
    /// the controller comes from the list entry's ModuleId, not from the file. The controller
    /// receives the reader on the element's first child and must leave it on that element's end tag
    /// for ReadEndElement.
    /// </summary>
    private static bool ReadSettings(XmlTextReader xmlIn, List<UserSettingInfo> settings, 
        UserSettingsProcessErrorHandler errorHandler) {
      UserSettingInfo serialized = UserSettingInfo.Empty;
      IUserSettings controller = null;
      bool result = false;
      try {
        if (xmlIn.NodeType == XmlNodeType.EndElement)
          return result;

        while (xmlIn.IsEmptyElement)
          xmlIn.Skip();
        if (xmlIn.NodeType == XmlNodeType.EndElement)
          return result;

        ReadInfo(out serialized, xmlIn);

        UserSettingInfo found = settings.Find(
            delegate(UserSettingInfo setting) {return setting.Category == serialized.Category;});
        
        if (UserSettingInfo.IsEmpty(found))
          xmlIn.Skip();
        else {
          // From the attribute position, Read moves to the first node inside the element.
          xmlIn.Read();
          controller = GetSettingsController(found.ModuleId);
          // A null controller makes this call throw, and that failure goes to the handler like any
          // other.
          controller.ImportSettings(found.Category, xmlIn);
          xmlIn.ReadEndElement();
        }

        result = true;
      }
      catch(Exception x) {
        if (errorHandler != null)
          errorHandler(serialized, controller, x, ref result);
        else
          throw;
      }

      return result;
    }
    
    /// <summary>
    /// Reads the first attribute as Category and, when present and non-empty, the second as a
    /// module id; attribute names are not checked. An element with no attributes throws
    /// MessageException, and a second value that is not a Guid throws FormatException. The reader
    /// is left among the attributes, so callers must Skip or Read to move on.
    /// </summary>
    private static void ReadInfo(out UserSettingInfo setting, XmlTextReader xmlIn) {
      setting = UserSettingInfo.Empty;
      if (!xmlIn.MoveToFirstAttribute() && !xmlIn.HasValue)
        throw new MessageException("Invalid settings file content.");
      xmlIn.ReadAttributeValue();
      setting.Category = xmlIn.Value;
      if (xmlIn.MoveToNextAttribute() && xmlIn.HasValue) {
        xmlIn.ReadAttributeValue();
        if (!string.IsNullOrEmpty(xmlIn.Value))
          setting.ModuleId = new Guid(xmlIn.Value.ToString());
      }
    }
    #endregion

    #region RetrieveSettings
    /// <summary>
    /// Reads the key's Category and ModuleId values, adds an entry unless IsEmpty reports it empty,
    /// and recurses into every subkey. Both values are cast to string, so a value of another
    /// registry type throws InvalidCastException.
    /// </summary>
    private static void RetrieveSettings(RegistryKey key, List<UserSettingInfo> result) {
      UserSettingInfo serialized = UserSettingInfo.Empty;
      serialized.Category = (string) key.GetValue(Category);
      string uid = (string)key.GetValue(UserSettingsModuleId);
      if (uid != null)
        serialized.ModuleId = new Guid(uid);
      
      if (!UserSettingInfo.IsEmpty(serialized))
        result.Add(serialized);

      string[] subKeyNames = key.GetSubKeyNames();
      foreach (string subKeyName in subKeyNames)
        RetrieveSettings(key.OpenSubKey(subKeyName), result);
    }
    #endregion
        
    /// <summary>
    /// Returns false when there is no handler, which callers take as the signal to stop; otherwise
    /// the handler decides through its ref flag.
    /// </summary>
    private static bool ProcessError(UserSettingsProcessErrorHandler errorHandler,
        IUserSettings controller, UserSettingInfo info, Exception exception) {
      bool handled = false;
      if (errorHandler != null)
        errorHandler(info, controller, exception, ref handled);
      return handled;
    }
  }
}
