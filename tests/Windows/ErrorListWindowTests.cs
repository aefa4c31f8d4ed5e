using System.Windows.Forms;
using Devart.Shell;
using Program.Tests.Studio;
using Xunit;

namespace Program.Tests.Windows
{
	[Collection("Shell")]
	public class ErrorListWindowTests
	{
		/// <summary>
		/// An error added to the error list service becomes a row of the Error List window with its
		/// description and file; removing it from the service drops the row.
		/// </summary>
		[Fact]
		public void TheErrorListWindowShowsAnAddedErrorAndDropsItWhenRemoved()
		{
			using (StudioHost host = new StudioHost())
			{
				ListView rows = null;
				Error error = new Error(null, ErrorCategory.Error, "probe failed", "probe.sql", new TextSpan());
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						IToolWindow window = (IToolWindow)ServiceManager.ErrorList.Window;
						window.Activate();
						rows = StudioWindowRun.Find<ListView>(window.HostedControl, "lvErrors");
						ServiceManager.ErrorList.Add(error);
					}),
					delegate { return FindRow(rows, error) != null; },
					StudioWindowRun.Do(delegate
					{
						ListViewItem row = FindRow(rows, error);
						Assert.Equal("probe failed", row.SubItems[1].Text);
						Assert.Equal("probe.sql", row.SubItems[2].Text);
						ServiceManager.ErrorList.RemoveError(error);
					}),
					delegate { return FindRow(rows, error) == null; });
			}
		}

		/// <summary>
		/// Errors added before the Error List window was ever shown (it was closed when Studio last
		/// closed) are listed when it is first shown (the initial synchronization), each once.
		/// </summary>
		[Fact]
		public void ErrorsAddedBeforeTheWindowIsShownAreListedOnceWhenItIs()
		{
			using (StudioHost host = new StudioHost())
			{
				ListView rows = null;
				Error first = new Error(null, ErrorCategory.Error, "early one", "a.sql", new TextSpan());
				Error second = new Error(null, ErrorCategory.Warning, "early two", "b.sql", new TextSpan());
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate { ServiceManager.ErrorList.Window.Close(); }));
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						IToolWindow window = (IToolWindow)ServiceManager.ErrorList.Window;
						window.Close();
						Assert.False(window.IsControlCreated);
						ServiceManager.ErrorList.Add(new IError[] { first, second });
						window.Activate();
						rows = StudioWindowRun.Find<ListView>(window.HostedControl, "lvErrors");
					}),
					delegate { return FindRow(rows, first) != null && FindRow(rows, second) != null; },
					StudioWindowRun.Do(delegate
					{
						int count = 0;
						foreach (ListViewItem row in rows.Items)
							if (row.Tag == first || row.Tag == second)
								count++;
						Assert.Equal(2, count);
					}));
			}
		}

		/// <summary>
		/// An error the service reports changed (ForEach) is shown again with its new location, and an
		/// error the service selects is the selected row.
		/// </summary>
		[Fact]
		public void AChangedErrorIsShownAgainAndASelectedOneIsSelected()
		{
			using (StudioHost host = new StudioHost())
			{
				ListView rows = null;
				Error first = new Error(null, ErrorCategory.Error, "first", "a.sql", new TextSpan());
				Error second = new Error(null, ErrorCategory.Error, "second", "b.sql", new TextSpan());
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						IToolWindow window = (IToolWindow)ServiceManager.ErrorList.Window;
						window.Activate();
						rows = StudioWindowRun.Find<ListView>(window.HostedControl, "lvErrors");
						ServiceManager.ErrorList.Add(new IError[] { first, second });
					}),
					delegate { return FindRow(rows, second) != null; },
					StudioWindowRun.Do(delegate
					{
						ServiceManager.ErrorList.ForEach(delegate(IError error)
						{
							if (error != second)
								return false;
							second.Location = "renamed.sql";
							return true;
						});
						ServiceManager.ErrorList.SelectError(second);
					}),
					delegate { return FindRow(rows, second).SubItems[2].Text == "renamed.sql" && FindRow(rows, second).Selected; },
					StudioWindowRun.Do(delegate
					{
						Assert.False(FindRow(rows, first).Selected);
						Assert.Equal("a.sql", FindRow(rows, first).SubItems[2].Text);
					}));
			}
		}

		private static ListViewItem FindRow(ListView rows, IError error)
		{
			foreach (ListViewItem row in rows.Items)
				if (row.Tag == error)
					return row;
			return null;
		}
	}
}
