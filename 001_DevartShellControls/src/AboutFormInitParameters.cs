using System;
using System.Text;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// Defines an information about product version.
	/// </summary>
	public struct AboutFormInitParameters
	{
		/// <summary>
		/// Represents the short or normal product name.
		/// </summary>
		public string ProductTitle;

		/// <summary>
		/// Represents the full product name.
		/// </summary>
		public string ProductFullName;

		/// <summary>
		/// Represents the edition of the product (e.g. "Professional").
		/// </summary>
		public string Edition;

		/// <summary>
		/// Represents the localization		
		/// </summary>
		public string Localization;

		/// <summary>
		/// Represents the product build status.
		/// </summary>
		public string Status;

		/// <summary>
		/// Represents the product version.
		/// </summary>
		public Version ProductVersion;

		/// <summary>
		/// Represents the web address of the product forum. If empty the Forum link will not be displayed.
		/// </summary>
		public string ForumAddress;

		/// <summary>
		/// Represents the product page title.
		/// </summary>
		public string ProductPageTitle;

		/// <summary>
		/// Represents the product web page.
		/// </summary>
		public string ProductPage;

		/// <summary>
		/// Represents the support section title.
		/// </summary>
		public string SupportTitle;

		/// <summary>
		/// Represents the product support address.
		/// </summary>
		public string Support;

		/// <summary>
		/// Represents the high-order part of the license status.
		/// </summary>
		public int Reserved1;

		/// <summary>
		/// Represents the low-order part of the license status.
		/// </summary>
		public int Reserved2;

		/// <summary>
		/// Represents additional information that will be displayed after Reserved1 and Reserved2 values, for example License Expires ...
		/// </summary>
		public string AdditionalInfo;

		/// <summary>
		/// Represents copyright information.
		/// </summary>
		public string Copyright;

		/// <summary>
		/// Creates an <see cref="AboutFormInitParameters"/> instance based on the specified <see cref="IProductInfo"/> instance.
		/// </summary>
		/// <param name="productInfo">The product info.</param>
		/// <returns>Returns an <see cref="AboutFormInitParameters"/> instance.</returns>
		public static AboutFormInitParameters FromProductInfo(IProductInfo productInfo)
		{
			// A new struct starts with every string null and both Reserved fields 0. They stay
			// that way unless set below.
			AboutFormInitParameters parameters = new AboutFormInitParameters();
			parameters.ProductTitle = productInfo.GetString(ProductInfoString.Title);
			// The full name starts out the same as the title.
			parameters.ProductFullName = parameters.ProductTitle;
			parameters.ProductVersion = productInfo.Version;
			switch (productInfo.BuildType)
			{
				case BuildType.Alpha:
					parameters.Status = GlossaryRes.Alpha;
					break;
				case BuildType.Beta:
					parameters.Status = GlossaryRes.Beta;
					break;
				case BuildType.CTP:
					parameters.Status = GlossaryRes.CTP;
					break;
				// Any other build type shows no status text.
				default:
					parameters.Status = string.Empty;
					break;
			}

			parameters.Edition = productInfo.GetString(ProductInfoString.Edition);
			parameters.ForumAddress = productInfo.GetString(ProductInfoString.ForumUrl);
			parameters.ProductPageTitle = productInfo.GetString(ProductInfoString.ShowWebPageName);
			parameters.ProductPage = productInfo.GetString(ProductInfoString.ShowWebPageUrl);
			parameters.SupportTitle = productInfo.GetString(ProductInfoString.ShowSupportPageName); ;
			parameters.Support = productInfo.GetString(ProductInfoString.ShowSupportPageUrl);
			// The license fields are set only when the product also implements ILaysenseInfo and
			// reports a non-zero status. Otherwise they stay 0 and AdditionalInfo stays null.
			ILaysenseInfo info = productInfo as ILaysenseInfo;
			if (info != null)
			{
				int status = info.LaysenseStatus;
				if (status != 0)
				{
					// The status is split into its two 16-bit halves: 0x00030005 gives Reserved1 =
					// 3 and Reserved2 = 5. The shift is arithmetic, so a negative status gives a
					// negative Reserved1.
					parameters.Reserved1 = status >> 16;
					parameters.Reserved2 = status & 0x0000FFFF;
					parameters.AdditionalInfo = productInfo.GetString(ProductInfoString.LicenseExpiresText);
				}
			}
			parameters.Copyright = productInfo.GetString(ProductInfoString.Copyright);
			return parameters;
		}
	}
}
