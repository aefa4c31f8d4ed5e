using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Devart.Common;

namespace Devart.Shell
{
	#region IOptionProvider
	/// <summary>
	/// A module that supplies option groups and option pages by id.
	/// </summary>
	public interface IOptionProvider
	{
		IOptionGroup CreateOptionGroup(string id);
		IOptionPage CreateOptionPage(string id);
	}
	#endregion

	#region IFilterCommands
	/// <summary>
	/// A command target whose filters see each command before its own handlers.
	/// </summary>
	public interface IFilterCommands
	{
		void AddCommandsFilter(ICommandTarget target);
		void RemoveCommandsFilter(ICommandTarget target);
	}
	#endregion

	#region Command line providers
	/// <summary>
	/// Runs the work a module registers for a main command-line argument.
	/// </summary>
	public interface ICommandLineProvider
	{
		bool IsGUIModeSupported(GUIMode mode);
		bool DoWork(GUIMode mode, Devart.Shell.Utils.ICommandLine commandLine);
		/// <summary>
		/// Main argument to its description, for the general usage.
		/// </summary>
		IDictionary<string, string> GetArgumentsDescription();
		/// <summary>
		/// Switch to description for one argument; the empty key holds the argument's own text.
		/// </summary>
		IDictionary<string, string> GetOptionsDescription(string argument);
		string GetSamples(string argument, string optionName);
	}

	/// <summary>
	/// A module that hands out the command-line provider for its main arguments.
	/// </summary>
	public interface ICommandLineSupport
	{
		ICommandLineProvider GetCommandLineProvider(string argument);
	}
	#endregion

	#region User settings
	/// <summary>
	/// A module (or the option service) whose settings the settings wizard exports, imports and
	/// resets by category.
	/// </summary>
	public interface IUserSettings
	{
		void ExportSettings(string category, XmlTextWriter writer);
		void ImportSettings(string category, XmlTextReader reader);
		void ResetSettings(string category);
	}

	/// <summary>
	/// Told about a failed setting; sets handled to true to go on with the next one.
	/// </summary>
	internal delegate void UserSettingsProcessErrorHandler(UserSettingInfo info, IUserSettings controller, Exception exception, ref bool handled);
	#endregion

	#region ActionCaller
	/// <summary>
	/// A call with its argument captured now and made later.
	/// </summary>
	internal class ActionCaller<T>
	{
		private Action<T> method;
		private T parameter;

		public ActionCaller(Action<T> method, T parameter)
		{
			this.method = method;
			this.parameter = parameter;
		}

		public void Call()
		{
			method(parameter);
		}
	}
	#endregion
}
