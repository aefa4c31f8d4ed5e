/*
 * Edit control hosted by the member list, fixed at 420 pixels wide, that also claims every control
 * inside the parent box's popup as its own.
 */
using System.Windows.Forms;
using QWhale.Editor;
using QWhale.Editor.CodeCompletion;

namespace Devart.Shell {
	internal class MemberListHintControl : CodeCompletionEdit {
		public MemberListHintControl(ISyntaxEdit owner, ICodeCompletionBox parent)
			: base(owner, parent) {
			this.parentBox = parent;
			this.Width = 420;
		}
		private ICodeCompletionBox parentBox;

		public override bool ContainsControl(Control control) {
			return base.ContainsControl(control) || parentBox != null && parentBox.PopupControl.Contains(control);
		}
	}
}
