using System.Collections.Generic;
using EntityDeveloper;
using EntityDeveloper.Common;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// The vendor's assemblies a LinqConnect model's code needs for its provider.
	/// </summary>
	internal static class LinqConnectProviderProjectReferences
	{
		/// <summary>
		/// "Devart.Data", "Devart.Data.Linq", the provider and its LINQ assembly (provider name +
		/// ".Linq"); an empty list unless the provider is a vendor provider.
		/// </summary>
		public static ICollection<string> GetModelReferences(ContextModel model)
		{
			List<string> res = new List<string>();
			string providerName = model.Connection.ProviderName;
			if (!ProvidersManager.IsDevartProvider(providerName))
				return res;
			res.Add("Devart.Data");
			res.Add("Devart.Data.Linq");
			res.Add(providerName);
			res.Add(providerName + ".Linq");
			return res;
		}
	}
}
