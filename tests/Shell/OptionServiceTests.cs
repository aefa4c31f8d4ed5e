/*
 * Tests the option service: reading defaults, editing a group between StartEditGroup and
 * FinishEditGroup, applying or discarding the edit, and reading values back. A fresh OptionService
 * is used as the reader wherever a test must show a value was stored and not just held in memory.
 * OptionsChanged is expected on apply and not on discard. A module named under Options\Groups
 * supplies its own group through CreateOptionGroup.
 */
using System;
using System.Collections.Generic;
using Devart.Shell;
using Devart.Shell.Controls;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.Shell
{
	/// <summary>
	/// A module that supplies the option group registered for it.
	/// </summary>
	public class OptionTestModule : IModule, IOptionProvider
	{
		public void Attach() { }
		public void Detach() { }
		public void SetupUI() { }
		public object GetService(Guid serviceId) { return null; }
		public IToolWindowControl CreateToolWindowControl(Guid windowId) { return null; }
		/// <summary>
		/// Only the id Module yields a group; any other id gets null.
		/// </summary>
		public IOptionGroup CreateOptionGroup(string id) { return id == "Module" ? new ModuleGroup() : null; }
		public IOptionPage CreateOptionPage(string id) { return null; }

		private class ModuleGroup : SimpleOptionGroup
		{
			public ModuleGroup()
			{
				// Depth starts at 3, which the module test reads without ever setting it.
				AddOption("Depth", 3);
			}
		}
	}

	[Collection("Shell")]
	public class OptionServiceTests
	{
		/// <summary>
		/// Starts an edit of the Shell group, sets one value, then applies or discards it.
		/// </summary>
		private static void Edit(IOptionService options, string name, object value, bool apply)
		{
			options.StartEditGroup("Shell").SetValue(name, value);
			options.FinishEditGroup("Shell", apply);
		}

		[Fact]
		public void AppliedValueIsStoredForTheUserRaisesOptionsChangedAndIsReadBack()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IOptionService options = ServiceManager.Options;
				// 10 is the Shell group's value before anything is stored.
				Assert.Equal(10, options.GetValue("Shell", "WindowMenuItemsCount"));
				List<string> changed = new List<string>();
				options.OptionsChanged += delegate(string group) { changed.Add(group); };

				Edit(options, "WindowMenuItemsCount", 7, true);

				Assert.Equal(new[] { "Shell" }, changed);
				// A new OptionService has none of this instance's edits, so reading 7 from it
				// shows the value was stored.
				Assert.Equal(7, new OptionService().GetValue("Shell", "WindowMenuItemsCount"));
			}
		}

		[Fact]
		public void DiscardRestoresTheValueAndRaisesNothing()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IOptionService options = ServiceManager.Options;
				int changed = 0;
				options.OptionsChanged += delegate(string group) { changed++; };

				Edit(options, "ShowSplash", false, false);

				Assert.Equal(true, options.GetValue("Shell", "ShowSplash"));
				Assert.Equal(0, changed);
				// Discarding leaves no user key for the Shell options at all.
				Assert.Null(Registry.CurrentUser.OpenSubKey(host.Root + @"Options\Shell"));
			}
		}

		[Fact]
		public void StoredBoolAndEnumComeBackWithTheTypesTheCallersCastTo()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IOptionService options = ServiceManager.Options;
				options.StartEditGroup("Shell");
				options.StartEditGroup("Shell").SetValue("ShowSplash", false);
				options.FinishEditGroup("Shell", true);
				options.StartEditGroup("Shell").SetValue("VisualStyle", VisualStyle.Office2007Blue);
				options.FinishEditGroup("Shell", true);
				// The outer edit ends with discard: the values applied inside it stay.
				options.FinishEditGroup("Shell", false);

				OptionService fresh = new OptionService();
				// The stored false and Office2007Blue come back from a fresh service in forms that
				// cast to bool and VisualStyle.
				Assert.False((bool)fresh.GetValue("Shell", "ShowSplash"));
				Assert.Equal(VisualStyle.Office2007Blue, (VisualStyle)fresh.GetValue("Shell", "VisualStyle"));
				Assert.Equal(VisualStyle.Office2007Blue, options.GetValue("Shell", "VisualStyle"));
			}
		}

		[Fact]
		public void UnknownGroupIsAnArgumentError()
		{
			using (ShellHost host = ShellHost.Start())
			{
				// GetOptionGroup answers null for an unknown group, while GetValue throws
				// ArgumentException.
				Assert.Null(ServiceManager.Options.GetOptionGroup("NoSuchGroup"));
				Assert.Throws<ArgumentException>(() => ServiceManager.Options.GetValue("NoSuchGroup", "x"));
			}
		}

		[Fact]
		public void GroupRegisteredForAModuleComesFromThatModule()
		{
			using (ShellHost host = ShellHost.Start())
			{
				Guid moduleId = Guid.NewGuid();
				host.RegisterModule(moduleId, typeof(OptionTestModule));
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(host.Root + @"Options\Groups\Module"))
					key.SetValue("Module", moduleId.ToString("B"));

				Assert.Equal(3, ServiceManager.Options.GetValue("Module", "Depth"));
				// LoadModule returns an instance of the type registered for moduleId.
				Assert.IsType<OptionTestModule>(ServiceManager.Modules.LoadModule(moduleId));
			}
		}
	}
}
