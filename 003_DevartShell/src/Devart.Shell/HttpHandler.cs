/*
 * Queries an update site over HTTP for a version string or for installer file details, and reports
 * the outcome through events. Each public request builds the shared parameters with Query and
 * hands them to Download. Download appends them to the address and fetches the body with a
 * WebClient. A callback then turns the text into event arguments: trimmed for the version, parsed
 * by ParseFileInfo for the file info. Network failures, parse failures and a missing address all
 * reach subscribers the same way, as the Error of the event arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Devart.Shell
{
	#region DownloadCompletedEventArgs
	/// <summary>
	/// Completion arguments that carry a typed result alongside the error and cancelled flags; no
	/// user state is kept, since null goes to the base.
	/// </summary>
	public class DownloadCompletedEventArgs<T> : AsyncCompletedEventArgs
	{
		private T result;

		public DownloadCompletedEventArgs(T result, Exception error, bool cancelled)
			: base(error, cancelled, null)
		{
			this.result = result;
		}

		/// <summary>
		/// Throws the download's error when there is one.
		/// </summary>
		public T Result
		{
			get
			{
				// The base check throws InvalidOperationException when the download was cancelled,
				// and otherwise wraps a stored error in TargetInvocationException, so read Error
				// and Cancelled first to avoid either.
				RaiseExceptionIfNecessary();
				return result;
			}
		}
	}
	#endregion

	#region HttpFileInfo
	/// <summary>
	/// The installer file the update site offers.
	/// </summary>
	public struct HttpFileInfo
	{
		public string Url;
		public string FileName;
		/// <summary>Size in bytes; -1 when the site does not tell.</summary>
		public long Size;
	}
	#endregion

	#region HttpHandler
	/// <summary>
	/// Asks the product's update site for the latest version and for the installer file. The
	/// request goes to the URI from the product info with the query parameters product, build,
	/// version, edition, lang, id and laysense; the site answers with plain text: the version, or
	/// "Url=", "FileName=" and "Size=" lines. Results arrive through the Completed events on the
	/// caller's synchronization context.
	/// </summary>
	public class HttpHandler
	{
		public event EventHandler<DownloadCompletedEventArgs<string>> DownloadStringCompleted;
		public event EventHandler<DownloadCompletedEventArgs<HttpFileInfo?>> DownloadInfoCompleted;

		public void GetLatestVersionAsync(IShell shell, string productSiteCode, BuildType buildType, string getFileInfoUri,
			string getVersionInfoUri, bool isLaysense, CultureInfo locale, string version, string productId, string edition)
		{
			Dictionary<string, string> query = Query(productSiteCode, buildType, edition, isLaysense, locale);
			query["version"] = version;
			query["id"] = productId;
			// The version request adds version and id to the shared parameters; the file-info
			// requests send the shared ones alone.
			Download(getVersionInfoUri, query, null, delegate(string text, Exception error, bool cancelled)
			{
				// Whitespace and line breaks around the reply are trimmed so the version text is
				// bare; a failed or cancelled download passes null through.
				OnDownloadStringCompleted(new DownloadCompletedEventArgs<string>(text != null ? text.Trim() : null, error, cancelled));
			});
		}

		public void GetFileInfoAsync(IShell shell, string productSiteCode, BuildType buildType, string getFileInfoUri,
			string edition, bool isLaysense, CultureInfo locale)
		{
			GetFileInfo(getFileInfoUri, Query(productSiteCode, buildType, edition, isLaysense, locale), null);
		}

		/// <summary>
		/// The request of a registered user, sent with the user's login and password.
		/// </summary>
		public void GetRestrictedFileInfoAsync(IShell shell, string productSiteCode, BuildType buildType, string getFileInfoUri,
			string edition, bool isLaysense, CultureInfo locale, string login, string password, bool savePassword)
		{
			// The WebClient offers these credentials when the site asks for authentication.
			GetFileInfo(getFileInfoUri, Query(productSiteCode, buildType, edition, isLaysense, locale), new NetworkCredential(login, password));
		}

		private void GetFileInfo(string uri, Dictionary<string, string> query, ICredentials credentials)
		{
			Download(uri, query, credentials, delegate(string text, Exception error, bool cancelled)
			{
				HttpFileInfo? info = null;
				// Only a body that actually arrived is parsed. A parse failure, such as no Url
				// line or a Url that new Uri rejects, becomes the event's error, and info stays
				// null.
				if (error == null && !cancelled)
				{
					try
					{
						info = ParseFileInfo(text);
					}
					catch (Exception ex)
					{
						error = ex;
					}
				}
				OnDownloadInfoCompleted(new DownloadCompletedEventArgs<HttpFileInfo?>(info, error, cancelled));
			});
		}

		internal static HttpFileInfo ParseFileInfo(string text)
		{
			HttpFileInfo info = new HttpFileInfo();
			// The -1 survives only when no Size line appears; a Size line that does not parse
			// leaves 0, because TryParse writes zero on failure.
			info.Size = -1;
			foreach (string line in (text ?? string.Empty).Split('\n'))
			{
				// Lines without '=' or with nothing before it are skipped. Trim also drops a
				// trailing '\r' from CRLF replies, and a repeated name keeps its last value.
				int separator = line.IndexOf('=');
				if (separator <= 0)
					continue;
				string name = line.Substring(0, separator).Trim();
				string value = line.Substring(separator + 1).Trim();
				if (string.Compare(name, "Url", StringComparison.OrdinalIgnoreCase) == 0)
					info.Url = value;
				else if (string.Compare(name, "FileName", StringComparison.OrdinalIgnoreCase) == 0)
					info.FileName = value;
				else if (string.Compare(name, "Size", StringComparison.OrdinalIgnoreCase) == 0)
					long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out info.Size);
			}
			if (string.IsNullOrEmpty(info.Url))
				throw new MessageException(ShellSR.ProductUpdate_ExpectedError);
			// Example: with a Url whose path is /files/setup.exe and no FileName line, FileName
			// becomes setup.exe.
			if (string.IsNullOrEmpty(info.FileName))
				info.FileName = Path.GetFileName(new Uri(info.Url).LocalPath);
			return info;
		}

		private static Dictionary<string, string> Query(string productSiteCode, BuildType buildType, string edition, bool isLaysense, CultureInfo locale)
		{
			Dictionary<string, string> query = new Dictionary<string, string>();
			query["product"] = productSiteCode;
			query["build"] = buildType.ToString();
			query["edition"] = edition;
			query["laysense"] = isLaysense ? "1" : "0";
			// A null locale yields an empty lang, which Download then leaves out of the address,
			// as it does with every null or empty value, such as a missing edition.
			query["lang"] = locale != null ? locale.Name : string.Empty;
			return query;
		}

		private delegate void DownloadCallback(string text, Exception error, bool cancelled);

		private static void Download(string uri, Dictionary<string, string> query, ICredentials credentials, DownloadCallback callback)
		{
			// The callback runs synchronously here, so the Completed event fires before the public
			// request method returns.
			if (string.IsNullOrEmpty(uri))
			{
				// A reason of its own: UpdateHelper follows the message with ProductUpdate_ExpectedError.
				callback(null, new MessageException("No update address is set."), false);
				return;
			}
			StringBuilder address = new StringBuilder(uri);
			// Example: for an address that already holds ?a=1, the parameters continue with '&',
			// giving ?a=1&product=...; otherwise the first one gets '?'. Only values are escaped,
			// since the keys are fixed names.
			char separator = uri.IndexOf('?') >= 0 ? '&' : '?';
			foreach (KeyValuePair<string, string> parameter in query)
			{
				if (string.IsNullOrEmpty(parameter.Value))
					continue;
				address.Append(separator).Append(parameter.Key).Append('=').Append(Uri.EscapeDataString(parameter.Value));
				separator = '&';
			}
			// A fresh client per request keeps overlapping requests apart; it is disposed either
			// when the download completes or in the catch below.
			WebClient client = new WebClient();
			client.Encoding = Encoding.UTF8;
			if (credentials != null)
				client.Credentials = credentials;
			client.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
			{
				client.Dispose();
				// e.Result throws when the download failed or was cancelled, so it is read only on
				// success and null is passed otherwise.
				callback(e.Error == null && !e.Cancelled ? e.Result : null, e.Error, e.Cancelled);
			};
			try
			{
				// An exception thrown while starting, such as from a malformed address, is
				// reported through the same callback, synchronously.
				client.DownloadStringAsync(new Uri(address.ToString()));
			}
			catch (Exception ex)
			{
				client.Dispose();
				callback(null, ex, false);
			}
		}

		/// <summary>
		/// Virtual so a derived class can act on the result before or instead of the subscribers.
		/// </summary>
		protected virtual void OnDownloadStringCompleted(DownloadCompletedEventArgs<string> e)
		{
			if (DownloadStringCompleted != null)
				DownloadStringCompleted(this, e);
		}

		protected virtual void OnDownloadInfoCompleted(DownloadCompletedEventArgs<HttpFileInfo?> e)
		{
			if (DownloadInfoCompleted != null)
				DownloadInfoCompleted(this, e);
		}
	}
	#endregion
}
