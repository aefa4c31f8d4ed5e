// Stand-in for the product's update server (a host outside this program): answers the requests of
// Devart.Shell.HttpHandler (the update check) and ProductUpdateForm (the download) from a folder.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace UpdateServer
{
	/// <summary>
	/// Serves a folder on http://localhost:port/:
	/// "version" answers the latest version, the text of version.txt;
	/// "fileinfo" answers the update file as "Url=", "FileName=", "Size=" and "Date=" lines;
	/// "file/name" answers the update file itself.
	/// The update file is the folder's first file by name other than version.txt. The query
	/// parameters the check sends (product, build, edition, lang, id, laysense, version) choose
	/// nothing here; a restricted request's login is not checked (no accounts are kept).
	/// </summary>
	public sealed class Server : IDisposable
	{
		public const string VersionFileName = "version.txt";

		private readonly string folder;
		private readonly string prefix;
		private readonly HttpListener listener = new HttpListener();

		public Server(string folder, int port)
		{
			this.folder = Path.GetFullPath(folder);
			prefix = string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/", port);
			listener.Prefixes.Add(prefix);
			listener.Start();
			listener.BeginGetContext(OnContext, null);
		}

		/// <summary>
		/// The server's address, ending with a slash.
		/// </summary>
		public string Prefix
		{
			get { return prefix; }
		}

		private void OnContext(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
				listener.BeginGetContext(OnContext, null);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (HttpListenerException)
			{
				return;
			}
			try
			{
				Answer(context.Request, context.Response);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				context.Response.StatusCode = 500;
			}
			context.Response.Close();
		}

		private void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			Console.WriteLine("{0} {1}", request.HttpMethod, request.Url);
			string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
			string versionFile = Path.Combine(folder, VersionFileName);
			FileInfo update = UpdateFile();
			if (path == "/version" && File.Exists(versionFile))
				Send(response, Encoding.UTF8.GetBytes(File.ReadAllText(versionFile).Trim()));
			else if (path == "/fileinfo" && update != null)
				Send(response, Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture,
					"Url={0}file/{1}\nFileName={2}\nSize={3}\nDate={4:r}\n",
					prefix, Uri.EscapeDataString(update.Name), update.Name, update.Length, update.LastWriteTimeUtc)));
			else if (update != null && path == "/file/" + update.Name)
			{
				response.ContentType = "application/octet-stream";
				response.Headers[HttpResponseHeader.LastModified] = update.LastWriteTimeUtc.ToString("r", CultureInfo.InvariantCulture);
				Send(response, File.ReadAllBytes(update.FullName));
			}
			else
				response.StatusCode = 404;
		}

		private FileInfo UpdateFile()
		{
			string[] files = Directory.GetFiles(folder);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
				if (string.Compare(Path.GetFileName(file), VersionFileName, StringComparison.OrdinalIgnoreCase) != 0)
					return new FileInfo(file);
			return null;
		}

		private static void Send(HttpListenerResponse response, byte[] content)
		{
			response.ContentLength64 = content.Length;
			response.OutputStream.Write(content, 0, content.Length);
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
