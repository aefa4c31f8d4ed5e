/*
 * Popup body for the info hint; each time the provider changes it hides all its child controls
 * before the base class refreshes.
 */
using System.Windows.Forms;
using QWhale.Editor.CodeCompletion;
namespace Devart.Shell {
	internal class CompletionInfoControl : CompletionHint {
		public CompletionInfoControl(ICodeCompletionHint parent) {
			this.parent = parent;

		}
		ICodeCompletionHint parent;
		protected override void ProviderChanged() {
			foreach (Control control in Controls)
				control.Hide();

			base.ProviderChanged();
		}
	}
}
