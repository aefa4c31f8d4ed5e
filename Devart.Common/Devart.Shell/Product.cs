using System;
using System.Drawing;

namespace Devart.Shell
{
	/// <summary>
	/// The kind of build of a product.
	/// </summary>
	public enum BuildType
	{
		Standard,
		Professional,
		Alpha,
		Beta,
		CTP
	}

	/// <summary>
	/// The texts a product describes itself with.
	/// </summary>
	public enum ProductInfoString
	{
		Name,
		ProductName = Name,
		Title,
		BriefName,
		Edition,
		ProductVersion,
		Company,
		Copyright,
		WebSiteName,
		WebSiteCode,
		ShowWebPageName,
		ShowWebPageUrl,
		ShowSupportPageName,
		ShowSupportPageUrl,
		ForumUrl,
		Feedback,
		SuggestFeature,
		GetFileInfoUri,
		GetVersionInfoUri,
		VersionLatestUri,
		LicenseExpiresText
	}

	public interface IProductInfo
	{
		Version Version { get; }
		BuildType BuildType { get; }
		Icon Icon { get; }
		/// <summary>
		/// Returns null or an empty string for a text the product does not have.
		/// </summary>
		string GetString(ProductInfoString id);
	}

	/// <summary>
	/// A product under a licence; LaysenseStatus is 0 when there is nothing to report.
	/// </summary>
	public interface ILaysenseInfo
	{
		int LaysenseStatus { get; }
	}

	/// <summary>
	/// Values of ILaysenseInfo.LaysenseStatus.
	/// </summary>
	public static class LaysenseStatus
	{
		public const int Valid = 0;
		public const int Invalid = -1;
	}
}
