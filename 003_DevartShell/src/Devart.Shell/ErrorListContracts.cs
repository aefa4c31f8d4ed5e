using System;
using System.Collections.Generic;

namespace Devart.Shell
{
	#region Error
	/// <summary>
	/// An entry of the error list, tied to the provider that reported it.
	/// </summary>
	public class Error : IError
	{
		private IErrorProvider errorProvider;
		private ErrorCategory category;
		private string description;
		private string moniker;
		private string location;
		private TextSpan span;
		/// <summary>
		/// Stays Guid.Empty until it is set.
		/// </summary>
		private Guid editorFactoryId;

		public Error(IErrorProvider errorProvider, ErrorCategory category, string description, string moniker, TextSpan span)
		{
			this.errorProvider = errorProvider;
			this.category = category;
			this.description = description;
			this.moniker = moniker;
			// Location starts as the moniker but is kept apart from it. Setting Moniker later
			// leaves Location unchanged.
			this.location = moniker;
			this.span = span;
		}

		public ErrorCategory Category { get { return category; } }
		public string Description { get { return description; } }
		public string Moniker { get { return moniker; } set { moniker = value; } }
		public string Location { get { return location; } set { location = value; } }
		public TextSpan Span { get { return span; } }
		public Guid EditorFactoryId { get { return editorFactoryId; } set { editorFactoryId = value; } }
		public IErrorProvider ErrorProvider { get { return errorProvider; } set { errorProvider = value; } }

		public override string ToString()
		{
			return description;
		}
	}
	#endregion
}
