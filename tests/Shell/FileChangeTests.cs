/*
 * Tests that the file change service reports outside writes and deletes of watched files. Changes
 * made while EnableRaisingEvents is false are expected to be held back until it is set true again.
 * Each test works in its own temporary folder, created in the constructor and deleted with its
 * contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Shell
{
	/// <summary>
	/// The watchers outlive the shell (the service is not unloaded), so each test removes its
	/// file before the shell goes.
	/// </summary>
	[Collection("Shell")]
	public class FileChangeTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "ProgramTestsShell_" + Guid.NewGuid().ToString("N"));

		public FileChangeTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private string NewFile(string name)
		{
			string path = Path.Combine(folder, name);
			File.WriteAllText(path, "1");
			return path;
		}

		[Fact]
		public void ExternalWriteToAWatchedFileIsReported()
		{
			using (ShellHost host = ShellHost.Start())
			{
				string file = NewFile("watched.txt");
				IFileChangeService files = ServiceManager.FileChange;
				List<string> changed = new List<string>();
				files.FileChanged += delegate(object sender, FileSystemEventArgs e) { changed.Add(e.Name); };
				files.AddFile(file);
				try
				{
					// A short wait after AddFile, so the write lands after watching has begun.
					Thread.Sleep(200);

					File.AppendAllText(file, "2");

					// Pump runs the message queue until a change has been recorded or three
					// seconds pass.
					Assert.True(ShellHost.Pump(delegate { return changed.Count > 0; }));
					Assert.Equal("watched.txt", changed[0]);
				}
				finally
				{
					files.RemoveFile(file);
				}
			}
		}

		[Fact]
		public void ChangesWhileRaisingIsOffAreHeldAndFiredWhenItIsOn()
		{
			using (ShellHost host = ShellHost.Start())
			{
				string file = NewFile("held.txt");
				IFileChangeService files = ServiceManager.FileChange;
				List<string> events = new List<string>();
				files.FileChanged += delegate(object sender, FileSystemEventArgs e) { events.Add("changed"); };
				files.FileDeleted += delegate(object sender, FileSystemEventArgs e) { events.Add("deleted"); };
				files.AddFile(file);
				try
				{
					Thread.Sleep(200);
					files.EnableRaisingEvents = false;

					File.AppendAllText(file, "2");
					Thread.Sleep(100);
					File.Delete(file);
					// A full second of pumping with a condition that never holds; no held event
					// gets out while raising is off.
					ShellHost.Pump(delegate { return false; }, 1000);
					Assert.Empty(events);

					files.EnableRaisingEvents = true;
					Assert.True(ShellHost.Pump(delegate { return events.Count > 0; }));
					// Another 200 ms after the first event shows the earlier append is not
					// reported once the file is gone: only deleted arrives.
					ShellHost.Pump(delegate { return false; }, 200);
					Assert.Equal(new[] { "deleted" }, events);
				}
				finally
				{
					files.RemoveFile(file);
				}
			}
		}
	}
}
