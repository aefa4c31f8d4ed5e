using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Devart.Shell.Utils;

namespace Devart.Shell.Wizard
{
	/// <summary>
	/// A wizard over registered pages, shown by Execute in a dialog with Back, Next, Finish, Cancel
	/// and Help. Next and Back go to the first registered page that CanShowPage allows from the
	/// current one (by default the neighbour in registration order). Finish saves and validates the
	/// page, shows the next allowed page (the finish page) and runs DoExecuteInternal. On a
	/// Completed step only Close is left.
	/// </summary>
	public abstract class Wizard : IWizard
	{
		#region PageInfo
		private sealed class PageInfo
		{
			public Type PageType;
			public string Id;
			public string Caption;
			public string Description;
			public string HelpKeyword;
			public WizardPage Page;
		}
		#endregion

		#region Fields
		private const string ExecutionFinishProperty = "WizardPropertyExecutionFinishEvent";
		private const string ResultMessageProperty = "ResultMessage";

		private readonly List<PageInfo> pages = new List<PageInfo>();
		private bool pagesRegistered;
		private PageInfo currentPage;
		private WizardButtons enabledButtons;
		private WizardForm form;
		private bool executed;
		private string name;
		private string caption;
		/// <summary>
		/// The text of the Finish button; null keeps "Finish".
		/// </summary>
		protected string actionText;
		#endregion

		#region Properties
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Caption
		{
			get { return caption; }
			set
			{
				caption = value;
				if (form != null)
					form.Text = value;
			}
		}

		public string CurrentPageId
		{
			get { return currentPage != null ? currentPage.Id : null; }
		}

		public WizardPage CurrentPage
		{
			get { return currentPage != null ? currentPage.Page : null; }
		}
		#endregion

		#region IPropertyProvider
		public virtual bool IsPropertySupported(string propertyName)
		{
			return false;
		}

		public virtual object GetProperty(string propertyName)
		{
			return null;
		}

		public virtual void SetProperty(string propertyName, object value)
		{
		}
		#endregion

		#region Execute
		/// <summary>
		/// Shows the wizard modally; true when the operation ran.
		/// </summary>
		public bool Execute()
		{
			if (!pagesRegistered)
			{
				RegisterPages();
				pagesRegistered = true;
			}
			executed = false;
			IWindowService windowService = ServiceManager.TryGetService<IWindowService>();
			bool modal = false;
			form = new WizardForm(this);
			try
			{
				form.Name = String.IsNullOrEmpty(name) ? form.Name : name;
				form.Text = caption;
				form.SetFinishText(actionText);
				PageInfo first = FindPage(true);
				if (first == null)
					return false;
				ShowPage(first);
				// The owner is taken before the form itself becomes the last modal window.
				IWin32Window owner = windowService != null ? windowService.DialogOwner : ServiceManager.MainWindow;
				if (windowService != null)
				{
					windowService.EnterModalMode(form.Handle);
					modal = true;
				}
				form.ShowDialog(owner);
			}
			finally
			{
				if (modal)
					windowService.LeaveModalMode();
				foreach (PageInfo info in pages)
				{
					if (info.Page != null)
						info.Page.Dispose();
					info.Page = null;
				}
				currentPage = null;
				form.Dispose();
				form = null;
			}
			return executed;
		}

		internal void GoBack()
		{
			PageInfo previous = FindPage(false);
			if (previous != null)
				ShowPage(previous);
		}

		internal void GoNext()
		{
			if (!SaveAndValidate())
				return;
			PageInfo next = FindPage(true);
			if (next != null)
				ShowPage(next);
		}

		/// <summary>
		/// The finish page is shown before the operation runs, so errors reported while it runs can
		/// reload it.
		/// </summary>
		internal void Finish()
		{
			if (!SaveAndValidate())
				return;
			PageInfo next = FindPage(true);
			if (next != null)
			{
				ShowPage(next);
				form.Update();
			}
			Cursor cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				DoExecuteInternal();
				executed = true;
			}
			finally
			{
				Cursor.Current = cursor;
			}
			EventHandler<StringEventArgs> finished = GetProperty(ExecutionFinishProperty) as EventHandler<StringEventArgs>;
			if (finished != null)
				finished(this, new StringEventArgs(GetProperty(ResultMessageProperty) as string));
			if (next == null)
				form.CloseWith(DialogResult.OK);
		}

		internal void ShowHelp()
		{
			if (currentPage != null)
				MiscUtils.ShowHelpFromF1Keyword(currentPage.Page.HelpKeyword);
		}

		private bool SaveAndValidate()
		{
			if (currentPage == null)
				return false;
			currentPage.Page.SaveState();
			return IsPageValid(currentPage.Id);
		}
		#endregion

		#region Pages
		protected abstract void RegisterPages();

		/// <summary>
		/// The page type needs a constructor taking the wizard (IWizard).
		/// </summary>
		protected void RegisterPage(Type pageType, string pageId, string caption, string description, string helpKeyword)
		{
			PageInfo info = new PageInfo();
			info.PageType = pageType;
			info.Id = pageId;
			info.Caption = caption;
			info.Description = description;
			info.HelpKeyword = helpKeyword;
			pages.Add(info);
		}

		/// <summary>
		/// By default the next registered page forward (the first one when nothing is shown yet)
		/// and the previous one backward.
		/// </summary>
		protected virtual bool CanShowPage(bool forward, string currentPageId, string candidateId)
		{
			int current = pages.FindIndex(delegate(PageInfo info) { return info.Id == currentPageId; });
			int candidate = pages.FindIndex(delegate(PageInfo info) { return info.Id == candidateId; });
			return forward ? candidate == current + 1 : current > 0 && candidate == current - 1;
		}

		protected virtual bool IsPageValid(string pageId)
		{
			PageInfo info = FindInfo(pageId);
			return info != null && (info.Page == null || info.Page.CanContinueState);
		}

		/// <summary>
		/// FinishPage pages are Completed, the others Started; an unknown id gives None.
		/// </summary>
		protected virtual UISequenceSteps GetUISequenceStep(string pageId)
		{
			PageInfo info = FindInfo(pageId);
			if (info == null)
				return UISequenceSteps.None;
			return IsFinishPage(info) ? UISequenceSteps.Completed : UISequenceSteps.Started;
		}

		protected abstract void DoExecuteInternal();

		/// <summary>
		/// Makes the name a full path. With mustExist a missing file is reported; otherwise an
		/// existing file is kept only if the user agrees to overwrite it. Path.GetFullPath's
		/// exceptions for a bad name reach the caller.
		/// </summary>
		protected bool ValidateFile(ref string fileName, bool mustExist)
		{
			fileName = Path.GetFullPath(fileName);
			if (File.Exists(fileName))
				return mustExist || ServiceManager.Messages.AskQuestion(form, ShellSR.AskFileOverwrite);
			if (mustExist)
				ServiceManager.Messages.ShowWarning(form, ShellRes.Wizard_FileNotFound, fileName);
			return !mustExist;
		}

		private PageInfo FindInfo(string pageId)
		{
			return pages.Find(delegate(PageInfo info) { return info.Id == pageId; });
		}

		private PageInfo FindPage(bool forward)
		{
			string currentId = CurrentPageId;
			foreach (PageInfo info in pages)
			{
				if (info != currentPage && CanShowPage(forward, currentId, info.Id))
					return info;
			}
			return null;
		}

		private static bool IsFinishPage(PageInfo info)
		{
			return typeof(FinishPage).IsAssignableFrom(info.PageType);
		}

		private void ShowPage(PageInfo info)
		{
			if (info.Page == null)
			{
				info.Page = (WizardPage)Activator.CreateInstance(info.PageType, this);
				info.Page.HelpKeyword = info.HelpKeyword;
				info.Page.Caption = info.Caption;
				info.Page.Description = info.Description;
			}
			currentPage = info;
			form.ShowPage(info.Page);
			UpdateHeader();
			info.Page.LoadState();
		}
		#endregion

		#region Buttons
		public void SetButtonsState(WizardButtons buttons, bool enabled)
		{
			if (enabled)
				enabledButtons |= buttons;
			else
				enabledButtons &= ~buttons;
			if (form != null)
				form.UpdateButtons(enabledButtons);
		}

		/// <summary>
		/// Back when a page lies behind, Next or Finish (Finish when what follows is a finish page
		/// or nothing) when the page can continue; nothing but Close on a Completed step.
		/// </summary>
		internal void UpdateButtons()
		{
			if (currentPage == null || form == null)
				return;
			bool completed = GetUISequenceStep(currentPage.Id) == UISequenceSteps.Completed;
			WizardButtons buttons = WizardButtons.None;
			if (!completed)
			{
				if (FindPage(false) != null)
					buttons |= WizardButtons.Back;
				if (currentPage.Page.CanContinueState)
				{
					PageInfo next = FindPage(true);
					buttons |= next == null || IsFinishPage(next) ? WizardButtons.Finish : WizardButtons.Next;
				}
			}
			enabledButtons = buttons;
			form.SetCompleted(completed);
			form.SetHelpEnabled(!String.IsNullOrEmpty(currentPage.Page.HelpKeyword));
			form.UpdateButtons(enabledButtons);
		}

		internal void UpdateHeader()
		{
			if (currentPage != null && form != null)
				form.SetHeader(currentPage.Page.Caption, currentPage.Page.Description);
		}
		#endregion
	}
}
