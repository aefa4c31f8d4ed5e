/*
 * Tests the error list service: adding, sorting and removing errors, the ErrorsAdded and
 * ErrorsRemoved events these raise, the callbacks to each error's provider, and a subscriber that
 * throws. Each test pumps the message queue with ShellHost.Pump until the expected number of
 * events has been recorded, and only then asserts. Record turns each event into a line such as
 * "Added a,c", so a whole sequence of events can be compared at once.
 */
using System;
using System.Collections.Generic;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Shell
{
	[Collection("Shell")]
	public class ErrorListTests
	{
		private class Provider : IErrorProvider
		{
			/// <summary>
			/// Keeps every error the service hands back on removal, in call order.
			/// </summary>
			public readonly List<IError> Removed = new List<IError>();
			public void NavigateToError(IError error) { }
			public void OnErrorRemoved(IError error) { Removed.Add(error); }
		}

		private static Error NewError(string description, string moniker, IErrorProvider provider)
		{
			return new Error(provider, ErrorCategory.Error, description, moniker, new TextSpan());
		}

		/// <summary>
		/// Every event of the service as "Added a,b" / "Removed c", in the order they arrive.
		/// </summary>
		private static List<string> Record(IErrorListService errors)
		{
			List<string> events = new List<string>();
			EventHandler<ErrorListEventArgs> added = delegate(object s, ErrorListEventArgs e) { events.Add("Added " + Join(e.Errors)); };
			EventHandler<ErrorListEventArgs> removed = delegate(object s, ErrorListEventArgs e) { events.Add("Removed " + Join(e.Errors)); };
			errors.ErrorsAdded += added;
			errors.ErrorsRemoved += removed;
			return events;
		}

		private static string Join(IList<IError> errors)
		{
			List<string> names = new List<string>();
			foreach (IError error in errors)
				names.Add(error.Description);
			// Descriptions joined with commas in the order the event gave them; errors b and c
			// become "b,c".
			return string.Join(",", names.ToArray());
		}

		[Fact]
		public void AddSortAndRemoveChangeTheListAndRaiseTheirEvents()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IErrorListService errors = ServiceManager.ErrorList;
				List<string> events = Record(errors);

				errors.Add(NewError("b", "one.sql", null));
				errors.Add(new IError[] { NewError("a", "two.sql", null), NewError("c", "one.sql", null) });
				// Sorting shows up as removal of the whole list followed by an add of it in the
				// new order: "Removed a,b,c" then "Added a,b,c".
				errors.SortErrors(delegate(IError x, IError y) { return string.CompareOrdinal(x.Description, y.Description); });
				// Both errors with moniker one.sql go out in one event, leaving only a from
				// two.sql.
				errors.RemoveErrors("one.sql");
				ShellHost.Pump(delegate { return events.Count == 5; });

				Assert.Equal(1, errors.Count);
				Assert.Equal("a", errors[0].Description);
				Assert.Equal(new[] { "Added b", "Added a,c", "Removed a,b,c", "Added a,b,c", "Removed b,c" }, events);
			}
		}

		[Fact]
		public void RemovalTellsTheProviderAndRemovingNothingRaisesNothing()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IErrorListService errors = ServiceManager.ErrorList;
				Provider provider = new Provider();
				Error mine = NewError("mine", "x.sql", provider), other = NewError("other", "x.sql", null);
				errors.Add(new IError[] { mine, other, NewError("mine too", "y.sql", provider) });
				// Pumping before Record subscribes lets the pending add event pass before the
				// recording handlers are attached.
				ShellHost.Pump(delegate { return true; });
				List<string> events = Record(errors);

				errors.RemoveErrors(provider);
				// mine was already removed with its provider, so this call and the second Clear
				// raise nothing; only the first Clear raises "Removed other".
				errors.RemoveError(mine);
				errors.Clear();
				errors.Clear();
				ShellHost.Pump(delegate { return events.Count >= 2; });

				// The provider hears of each of its own errors, in removal order; other has no
				// provider.
				Assert.Equal(new[] { "mine", "mine too" }, new[] { provider.Removed[0].Description, provider.Removed[1].Description });
				Assert.Equal(new[] { "Removed mine,mine too", "Removed other" }, events);
				Assert.Throws<ArgumentNullException>(() => errors.RemoveErrors((IErrorProvider)null));
			}
		}

		[Fact]
		public void HandlerThatThrowsIsReportedAndLaterEventsStillArrive()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IErrorListService errors = ServiceManager.ErrorList;
				List<string> events = Record(errors);
				// Subscribed after Record, so the recording handler has already seen the event
				// when this one throws.
				errors.ErrorsAdded += delegate(object s, ErrorListEventArgs e) { if (e.Errors[0].Description == "bad") throw new InvalidOperationException("handler"); };

				errors.Add(NewError("bad", "x.sql", null));
				errors.Add(NewError("good", "x.sql", null));
				ShellHost.Pump(delegate { return events.Count == 2; });

				Assert.Equal(new[] { "Added bad", "Added good" }, events);
				// The exception goes to the host's Reported list, not to the caller, and the
				// second add is still delivered.
				Assert.Equal("handler", Assert.Single(host.Reported).Message);
			}
		}
	}
}
