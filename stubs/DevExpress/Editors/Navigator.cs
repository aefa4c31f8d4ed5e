// Stand-in for DevExpress.XtraEditors.ControlNavigator (outside library not available): record navigation buttons whose clicks and enabled states come from the control they navigate.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
	public enum NavigatorButtonType { First, PrevPage, Prev, Next, NextPage, Last, Append, Remove, Edit, EndEdit, CancelEdit, Custom }

	/// <summary>Implemented by a navigated control that carries out the navigator's buttons.</summary>
	public interface INavigatorActions
	{
		bool IsActionEnabled(NavigatorButtonType type);
		void DoAction(NavigatorButtonType type);
	}

	public interface INavigatorOwner
	{
		void OnButtonClick(NavigatorButtonClickEventArgs e);
	}

	public class NavigatorButton
	{
		private readonly ControlNavigator owner;
		private bool enabled = true;

		internal NavigatorButton(ControlNavigator owner, NavigatorButtonType type)
		{
			this.owner = owner;
			ButtonType = type;
		}

		public NavigatorButtonType ButtonType { get; private set; }

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool DefaultEnabled
		{
			get
			{
				INavigatorActions actions = owner.NavigatableControl as INavigatorActions;
				return actions != null && actions.IsActionEnabled(ButtonType);
			}
		}
	}

	/// <summary>
	/// Only the CancelEdit button exists in this stub; DevExpress NavigatorButtons also exposes
	/// First, Prev, Next, Last, Append, Remove and the other record buttons.
	/// </summary>
	public class NavigatorButtons
	{
		private readonly NavigatorButton cancelEdit;

		internal NavigatorButtons(ControlNavigator owner)
		{
			cancelEdit = new NavigatorButton(owner, NavigatorButtonType.CancelEdit);
		}

		public NavigatorButton CancelEdit
		{
			get { return cancelEdit; }
		}
	}

	public class NavigatorButtonClickEventArgs : System.EventArgs
	{
		public NavigatorButtonClickEventArgs(NavigatorButton button)
		{
			Button = button;
		}

		public NavigatorButton Button { get; private set; }
	}

	/// <summary>
	/// This stub draws no buttons and handles no mouse clicks, so OnButtonClick runs only when
	/// called through INavigatorOwner; DevExpress paints the buttons and reacts to clicks on them.
	/// </summary>
	public class ControlNavigator : Control, INavigatorOwner
	{
		private readonly NavigatorButtons buttons;
		private Control navigatableControl;

		public ControlNavigator()
		{
			buttons = new NavigatorButtons(this);
		}

		public NavigatorButtons Buttons
		{
			get { return buttons; }
		}

		/// <summary>The control whose actions the buttons carry out; the parent unless set.</summary>
		public Control NavigatableControl
		{
			get { return navigatableControl ?? Parent; }
			set { navigatableControl = value; }
		}

		void INavigatorOwner.OnButtonClick(NavigatorButtonClickEventArgs e)
		{
			INavigatorActions actions = NavigatableControl as INavigatorActions;
			if (e.Button.Enabled && actions != null && actions.IsActionEnabled(e.Button.ButtonType))
				actions.DoAction(e.Button.ButtonType);
		}
	}
}
