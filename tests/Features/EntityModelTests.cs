/*
 * Checks the NHibernate model descriptor and identifier building. FindDescriptor picks the
 * descriptor from the .hbml extension. A model built from it is saved to a temporary file and
 * loaded back with its connection, settings and namespace intact. Loading whitespace gives a
 * default model, while an unknown root element is refused. NamesValidator turns arbitrary names
 * into dotted identifiers.
 */
using System;
using System.IO;
using Devart.Common.Design;
using EntityDeveloper;
using EntityDeveloper.NHibernate;
using Xunit;

namespace Program.Tests.Features
{
	public class EntityModelTests : IDisposable
	{
		/// <summary>
		/// A fresh path for each test instance, since xUnit creates a new instance per test;
		/// Dispose removes it.
		/// </summary>
		private readonly string file = Path.Combine(Path.GetTempPath(), "ProgramTestsModel_" + Guid.NewGuid().ToString("N") + ".hbml");

		public void Dispose()
		{
			// File.Delete does not throw when the file was never written, as in the tests that do
			// not save.
			File.Delete(file);
		}

		[Fact]
		public void AModelWrittenToItsFileReadsBackTheSame()
		{
			ModelDescriptor descriptor = EdConfiguration.FindDescriptor(file);
			Assert.Same(EdConfiguration.GetHibernateDescriptor(), descriptor);
			HibernateContextModel model = (HibernateContextModel)descriptor.CreateModel();
			model.Connection.ProviderName = "Devart.Data.Oracle";
			model.Connection.ConnectionString = "User Id=a;Password=\"b c\"";
			model.Settings.TargetFramework = TargetFramework.Net20SL;
			model.Settings.Templates[0].Enabled = false;
			// "My-App.2nd.class" becomes "My_App._2nd._class": the hyphen turns into an
			// underscore, and parts starting with a digit or a letter get an underscore prefix as
			// asserted below.
			model.DefaultNamespace = NamesValidator.GetValidIdentifier("My-App.2nd.class");

			descriptor.SaveModel(model, file);
			HibernateContextModel read = (HibernateContextModel)descriptor.LoadModel(file, File.ReadAllText(file));

			Assert.Equal(Path.GetFileNameWithoutExtension(file), read.FileName);
			Assert.Equal("Devart.Data.Oracle", read.Connection.ProviderName);
			Assert.Equal("User Id=a;Password=\"b c\"", read.Connection.ConnectionString);
			Assert.Equal(TargetFramework.Net20SL, read.Settings.TargetFramework);
			Assert.Equal(new[] { "NHibernate", "Fluent NHibernate" }, read.Settings.Templates.ConvertAll(t => t.Name).ToArray());
			// Both templates load back disabled, though only the first was switched off before
			// saving.
			Assert.Equal(new[] { false, false }, read.Settings.Templates.ConvertAll(t => t.Enabled).ToArray());
			Assert.Equal("My_App._2nd._class", read.DefaultNamespace);
			Assert.Null(read.DefaultAssembly);
		}

		[Fact]
		public void AnEmptyFileGivesTheDefaultModelAndAForeignRootIsRefused()
		{
			ModelDescriptor descriptor = EdConfiguration.GetHibernateDescriptor();

			// Text that is only whitespace yields a default model: Net40 with two templates.
			ContextModel empty = descriptor.LoadModel(file, "  ");
			Assert.Equal(TargetFramework.Net40, empty.Settings.TargetFramework);
			Assert.Equal(2, empty.Settings.Templates.Count);
			// A root element other than the model's throws InvalidDataException, and a .txt name
			// finds no descriptor.
			Assert.Throws<InvalidDataException>(() => descriptor.LoadModel(file, "<Other/>"));
			Assert.Null(EdConfiguration.FindDescriptor("model.txt"));
		}

		[Fact]
		public void NamesBecomeIdentifiersPartByPart()
		{
			// An empty name becomes "_".
			Assert.Equal("_", NamesValidator.GetValidIdentifier(""));
			// The keyword "int" gets an underscore prefix, and the empty part after the dot
			// becomes "_".
			Assert.Equal("_int._", NamesValidator.GetValidIdentifier("int."));
			// A space turns into an underscore, while the non-ASCII letter and the digit after it
			// are kept.
			Assert.Equal("A_b.Ü1", NamesValidator.GetValidIdentifier("A b.Ü1"));
		}
	}
}
