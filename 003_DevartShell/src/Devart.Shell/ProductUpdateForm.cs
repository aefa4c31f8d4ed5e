/*
 * Shows a modal dialog for downloading the installer of a newer version and saving it. The
 * constructor fills the controls from update option keys and shows the login row only for
 * registered products. Download saves the user's choices and starts an asynchronous WebClient
 * download. The completion handler either reports the error and restores the dialog, or finishes
 * in one of two ways: for a plain download it just confirms, otherwise it records the file and
 * version. While a download runs, the client field is non-null and the static flag is set; Cancel
 * and closing both check the client field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>
	/// Offers the newer version found by the update check: shows the version and the installer
	/// file, asks where to save it (and, for registered users, the login), downloads it and
	/// records it in the update options so the installer can be offered at the next start.
	/// </summary>
	public class ProductUpdateForm : Form
	{
		/// <summary>
		/// Static, so all instances share it and code with no reference to the dialog can read it
		/// through IsDownloading. It is set just before the download starts and cleared first in
		/// OnDownloaded.
		/// </summary>
		private static bool isDownloading;

		private string latestVersion;
		private HttpFileInfo? fileInfo;
		private UpdateOptionGroup options;
		private IProductInfo productInfo;
		/// <summary>
		/// Non-null only from the start of a download until OnDownloaded. btCancel_Click and
		/// OnFormClosing use this to tell whether a download is running.
		/// </summary>
		private WebClient client;

		private Label lbInfo = new Label();
		private Label lbLocation = new Label();
		private TextBox edFolder = new TextBox();
		private Button btBrowse = new Button();
		private Label lbLogin = new Label();
		private TextBox edLogin = new TextBox();
		private TextBox edPassword = new TextBox();
		private CheckBox chkSaveLogin = new CheckBox();
		private CheckBox chkJustDownload = new CheckBox();
		private ProgressBar progress = new ProgressBar();
		private Button btDownload = new Button();
		private Button btCancel = new Button();

		/// <summary>
		/// True while an installer is being downloaded.
		/// </summary>
		public static bool IsDownloading
		{
			get { return isDownloading; }
		}

		/// <summary>
		/// The edition sent to the update site: the product's edition, or its build type when it
		/// names none. The login travels with the restricted request itself.
		/// </summary>
		public static string GetProductEdition(IProductInfo productInfo, string login)
		{
			string edition = productInfo.GetString(ProductInfoString.Edition);
			// Falls back when Edition is null or empty: an empty edition gives the ToString text
			// of BuildType.
			return string.IsNullOrEmpty(edition) ? productInfo.BuildType.ToString() : edition;
		}

		public ProductUpdateForm(string latestVersion, HttpFileInfo? fileInfo, UpdateOptionGroup options, IProductInfo productInfo)
		{
			this.latestVersion = latestVersion;
			this.fileInfo = fileInfo;
			this.options = options;
			this.productInfo = productInfo;

			Text = productInfo.GetString(ProductInfoString.ProductName);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(440, 250);

			lbInfo.SetBounds(12, 12, 416, 48);
			lbInfo.Text = InfoText();
			lbLocation.SetBounds(12, 66, 416, 16);
			lbLocation.Text = ShellSR.ProductUpdate_FileLocation;
			edFolder.SetBounds(12, 86, 330, 20);
			edFolder.Text = (string)options.GetValue("ProductUpdateFolder");
			btBrowse.SetBounds(350, 84, 78, 23);
			btBrowse.Text = "...";
			btBrowse.Click += new EventHandler(btBrowse_Click);
			// Login controls appear only for registered products, and btDownload_Click checks
			// edLogin.Visible, so credentials are never attached for an unregistered one.
			bool registered = UpdateHelper.IsShellRegistered(productInfo);
			lbLogin.SetBounds(12, 116, 80, 16);
			lbLogin.Text = "Login:";
			edLogin.SetBounds(96, 114, 120, 20);
			edLogin.Text = (string)options.GetValue("ProductUserLogin");
			edPassword.SetBounds(222, 114, 120, 20);
			edPassword.UseSystemPasswordChar = true;
			edPassword.Text = (string)options.GetValue("ProductUserPassword");
			chkSaveLogin.SetBounds(350, 114, 80, 20);
			chkSaveLogin.Text = "Save";
			// Unboxing casts: the option group must hold a bool under ProductSaveLoginInfo and
			// ProductJustDownload, or the constructor throws. The string casts above accept null.
			chkSaveLogin.Checked = (bool)options.GetValue("ProductSaveLoginInfo");
			lbLogin.Visible = edLogin.Visible = edPassword.Visible = chkSaveLogin.Visible = registered;
			chkJustDownload.SetBounds(12, 144, 416, 20);
			chkJustDownload.Text = "Only download the installer";
			chkJustDownload.Checked = (bool)options.GetValue("ProductJustDownload");
			progress.SetBounds(12, 174, 416, 18);
			btDownload.SetBounds(272, 212, 75, 25);
			btDownload.Text = "Download";
			// Without file info there is nothing to fetch, and btDownload_Click relies on this
			// when it reads fileInfo.Value without checking.
			btDownload.Enabled = fileInfo.HasValue;
			btDownload.Click += new EventHandler(btDownload_Click);
			btCancel.SetBounds(353, 212, 75, 25);
			btCancel.Text = GlossaryRes.CancelButton;
			btCancel.Click += new EventHandler(btCancel_Click);
			Controls.AddRange(new Control[] { lbInfo, lbLocation, edFolder, btBrowse, lbLogin, edLogin, edPassword, chkSaveLogin, chkJustDownload, progress, btDownload, btCancel });
			AcceptButton = btDownload;
		}

		private string InfoText()
		{
			// The first line is always the version. When no file info came from the site, the
			// expected-error text follows. Otherwise the file name follows, with either a size or
			// a size-not-available line.
			string text = string.Format(CultureInfo.CurrentCulture, "{0} {1}", ShellSR.Version, latestVersion);
			if (!fileInfo.HasValue)
				return text + Environment.NewLine + ShellSR.ProductUpdate_ExpectedError;
			text += Environment.NewLine + fileInfo.Value.FileName;
			if (fileInfo.Value.Size < 0)
				return text + Environment.NewLine + ShellSR.FileSizeNotAvailableFromSite;
			// Rounds up to whole kilobytes: 1500 bytes gives (1500 + 1023) / 1024 = 2, exactly
			// 1024 gives 1, and 0 gives 0. A negative size means the site reported none.
			return text + string.Format(CultureInfo.CurrentCulture, " ({0:N0} KB)", (fileInfo.Value.Size + 1023) / 1024);
		}

		private void btBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = ShellSR.ProductUpdate_SelectLocation;
				dialog.SelectedPath = edFolder.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					edFolder.Text = dialog.SelectedPath;
			}
		}

		private void btDownload_Click(object sender, EventArgs e)
		{
			string path = Path.Combine(edFolder.Text, fileInfo.Value.FileName);
			// If the user declines to overwrite, the method returns before anything is saved or
			// started, and the dialog stays as it was.
			if (File.Exists(path) && !ServiceManager.Messages.AskQuestion(this, ShellSR.AskFileOverwrite))
				return;
			options.SetValue("ProductUpdateFolder", edFolder.Text);
			options.SetValue("ProductJustDownload", chkJustDownload.Checked);
			options.SetValue("ProductSaveLoginInfo", chkSaveLogin.Checked);
			// Login and password are stored only when Save is checked; otherwise any stored values
			// are overwritten with empty strings.
			options.SetValue("ProductUserLogin", chkSaveLogin.Checked ? edLogin.Text : string.Empty);
			options.SetValue("ProductUserPassword", chkSaveLogin.Checked ? edPassword.Text : string.Empty);
			// Saved before the download starts, so the folder and choices persist even if the
			// download then fails or is cancelled.
			UpdateOptionGroup.SaveUpdateOptions(options);

			client = new WebClient();
			if (edLogin.Visible && !string.IsNullOrEmpty(edLogin.Text))
				client.Credentials = new NetworkCredential(edLogin.Text, edPassword.Text);
			// ProgressPercentage runs 0 to 100, which matches the ProgressBar default Minimum and
			// Maximum.
			client.DownloadProgressChanged += delegate(object s, DownloadProgressChangedEventArgs args) { progress.Value = args.ProgressPercentage; };
			// The target path is captured here so completion can delete a partial file or record
			// the finished one.
			client.DownloadFileCompleted += delegate(object s, AsyncCompletedEventArgs args) { OnDownloaded(path, args); };
			btDownload.Enabled = false;
			lbInfo.Text = ShellSR.ProductUpdate_Status;
			isDownloading = true;
			try
			{
				client.DownloadFileAsync(new Uri(fileInfo.Value.Url), path);
			}
			catch (Exception ex)
			{
				// A synchronous failure goes through the same completion path as an asynchronous
				// error, so the flag, client and button are reset the same way. An example is a
				// malformed Url rejected by the Uri constructor.
				OnDownloaded(path, new AsyncCompletedEventArgs(ex, false, null));
			}
		}

		/// <summary>
		/// Records the installer, then offers to close and install unless only downloading.
		/// </summary>
		private void OnDownloaded(string path, AsyncCompletedEventArgs e)
		{
			// The client is cleared before any message box is shown, so OnFormClosing stops
			// blocking the close once completion has begun.
			isDownloading = false;
			client.Dispose();
			client = null;
			// On cancel the partial file is removed and the dialog stays open. Because client is
			// now null, a further Cancel closes it.
			if (e.Cancelled)
			{
				DeleteFile(path);
				return;
			}
			if (e.Error != null)
			{
				DeleteFile(path);
				ServiceManager.Messages.ShowError(this, ShellSR.ProductUpdate_SaveFileError + Environment.NewLine + e.Error.Message);
				btDownload.Enabled = true;
				lbInfo.Text = InfoText();
				return;
			}
			// With only-download checked, ProductUpdatePath and the version keys are left
			// unchanged, so nothing new is offered at the next start.
			if (chkJustDownload.Checked)
			{
				ServiceManager.Messages.ShowMessage(this, ShellSR.ProductUpdate_Completed);
				DialogResult = DialogResult.OK;
				return;
			}
			options.SetValue("ProductUpdatePath", path);
			options.SetValue("DownloadedProductVersion", latestVersion);
			options.SetValue("IsRegisteredProduct", UpdateHelper.IsShellRegistered(productInfo));
			// This second save is needed because these keys are set after the save in
			// btDownload_Click.
			UpdateOptionGroup.SaveUpdateOptions(options);
			// DialogResult is set before the question, so the dialog ends with OK whatever the
			// answer. On yes, the main window is closed as well, when it is a Form.
			DialogResult = DialogResult.OK;
			if (ServiceManager.Messages.AskQuestion(this, ShellSR.ProductUpdate_AskRestart))
			{
				Form main = ServiceManager.MainWindow as Form;
				if (main != null)
					main.Close();
			}
		}

		/// <summary>
		/// Only IOException is swallowed; other exceptions, such as UnauthorizedAccessException,
		/// reach the caller.
		/// </summary>
		private static void DeleteFile(string path)
		{
			try
			{
				if (File.Exists(path))
					File.Delete(path);
			}
			catch (IOException)
			{
			}
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			// During a download, Cancel only asks and requests cancellation. The dialog does not
			// close until a later Cancel, because OnDownloaded sets no DialogResult on cancel.
			if (client != null)
			{
				if (ServiceManager.Messages.AskQuestion(this, ShellSR.AskDownloadCancel))
					client.CancelAsync();
				return;
			}
			DialogResult = DialogResult.Cancel;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The dialog stays open while downloading; Cancel stops the download first.
			if (client != null && e.CloseReason == CloseReason.UserClosing)
				e.Cancel = true;
			// Close reasons other than UserClosing, such as application exit or Windows shutdown,
			// are not blocked even while a download runs.
			base.OnFormClosing(e);
		}
	}
}
