using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Devart.Shell.LanguageService
{
	/// <summary>
	/// A language's service as its module hands it out; the supplier disposes it on unload.
	/// </summary>
	public interface ILanguageService : IDisposable
	{
		/// <summary>
		/// Formats the block of the editor's text that starts at position.
		/// </summary>
		void FormatBlock(ITextEditor editor, System.Drawing.Point position);
	}

	/// <summary>
	/// Lists the language services registered under &lt;RegistryRoot&gt;Languages\Services and loads
	/// them from their modules.
	/// </summary>
	[Guid("9AA4B331-6A85-57A4-8497-6A6A206DA076")]
	public interface ILanguagesSupplierService
	{
		IList<Guid> LanguageServices { get; }
		string GetLanguageServiceName(Guid languageServiceId);
		ILanguageService GetLanguageService(Guid languageServiceId);
	}

	/// <summary>
	/// One registered language: its name, service id, owning module and the service once loaded.
	/// </summary>
	internal struct LangServiceHolder
	{
		public string Name;
		public Guid ID;
		public Guid ModuleId;
		public ILanguageService Service;
	}
}
