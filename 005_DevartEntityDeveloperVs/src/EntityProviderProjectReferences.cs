/*
 * Works out which Devart data provider assemblies and names a model needs. GetModelReferences
 * takes the provider name from the model's connection, or else from its model-first target
 * provider. Only for a Devart provider does it collect "Devart.Data", the provider name and the
 * DLLs of the matching Entity Framework subfolder. GetDevartProviderAssemblyName maps an Entity
 * Framework version to the same subfolder and assembly name, returning a full assembly name when
 * the DLL exists. GetDevartEntityProviderServiceClass maps a provider invariant name to its
 * provider services class name. The version-to-folder switch appears twice, so both copies must
 * change together.
 */
using System;
using System.Collections.Generic;
using EntityDeveloper.Common;
using Microsoft.VisualStudio.Shell;
using EntityDeveloper;
using EntityDeveloper.EntityFramework;
using System.IO;
using EnvDTE80;
using EnvDTE;

namespace Devart.EntityDeveloper.Vs
{
	internal class EntityProviderProjectReferences
	{
		/// <summary>
		/// Returns an empty list when the provider is not a Devart one, or when its install folder
		/// or Entity Framework subfolder cannot be found.
		/// </summary>
		public static ICollection<string> GetModelReferences(EntityContextModel model)
		{
			List<string> res = new List<string>();
			string provName = null;
			// The connection can be null, for example in a model-first model. A null or empty
			// provider name then falls back to the model-first target provider.
			if(model.Connection != null)
				provName = model.Connection.ProviderName;
			if (String.IsNullOrEmpty(provName))
				provName = model.Settings.ModelFirstSettings.TargetProviderName;

			if(ProvidersManager.IsDevartProvider(provName))
				AddDevartProviderDlls(res, provName, model.Settings.EntityFrameworkVersion);
			
			return res;
		}

		/// <summary>
		/// Appends to the caller's list in order: "Devart.Data", the provider name, then the full
		/// path of each matching DLL. It returns without adding anything when the provider folder
		/// is null or empty or the subfolder does not exist. An unknown version throws before any
		/// check on disk.
		/// </summary>
		static void AddDevartProviderDlls(List<string> list, string providerName, EntityFrameworkVersion entityFrameworkVersion)
		{
			string devartProvPath = ProvidersManager.GetDevartProviderFolder(providerName);
			if(String.IsNullOrEmpty(devartProvPath))
				return;

			// The EF6 default is overwritten by every case that does not throw.
			string entityFwAssemblyNamePart = providerName + ".Entity.EF6";
			string entityFwFolder = "";
			switch( entityFrameworkVersion )
			{
				case EntityFrameworkVersion.Version1:
					entityFwFolder = @"\Entity\EF1";
					entityFwAssemblyNamePart = providerName + ".Entity.EF1";
					break;
				case EntityFrameworkVersion.Version41:
				case EntityFrameworkVersion.Version4:
					entityFwFolder = @"\Entity\EF4";
					entityFwAssemblyNamePart = providerName + ".Entity.EF4";
					break;
				// Only Oracle has an EF5 folder; every other provider uses the EF4 build under
				// Version5. Example: "Devart.Data.MySql" gives "\Entity\EF4" and
				// "Devart.Data.MySql.Entity.EF4".
				case EntityFrameworkVersion.Version5:
					if(providerName=="Devart.Data.Oracle"){
						entityFwFolder = @"\Entity\EF5";
						entityFwAssemblyNamePart = providerName + ".Entity.EF5";
					}
					else{
						entityFwFolder = @"\Entity\EF4";
						entityFwAssemblyNamePart = providerName + ".Entity.EF4";
					}
					break;
				case EntityFrameworkVersion.Version6:
					entityFwFolder = @"\Entity\EF6";
					entityFwAssemblyNamePart = providerName + ".Entity.EF6";
					break;
				default:
					throw new InvalidOperationException("Unexpected EntityFrameworkVersion.");
			}

			// The separator comes from the leading backslash of the subfolder string.
			string efFolder = devartProvPath + entityFwFolder;
			if(!Directory.Exists(efFolder))
				return;

			// These two names are added only when the subfolder exists, even if no DLL in it
			// matches below.
			list.Add("Devart.Data");

			list.Add(providerName);
			var dir = new DirectoryInfo(efFolder);
			var fileNames = dir.GetFiles();
			foreach(var fileName in fileNames)
			{
				// This is a case-sensitive suffix match, so any file whose name ends in, say,
				// "Devart.Data.Oracle.Entity.EF6.dll" is added, prefixed names included.
				if(fileName.Name.EndsWith(entityFwAssemblyNamePart + ".dll"))
					list.Add(fileName.FullName);
			}
		}

		/// <summary>
		/// Returns the bare assembly name, such as "Devart.Data.Oracle.Entity.EF6", when the
		/// provider folder is unknown or the DLL is absent. Otherwise it returns the loaded
		/// assembly's full display name, with version, culture and public key token.
		/// </summary>
		public static string GetDevartProviderAssemblyName(string invariantName, EntityFrameworkVersion entityFrameworkVersion)
		{
			string devartProvPath = ProvidersManager.GetDevartProviderFolder(invariantName);

			string entityFwAssemblyNamePart = invariantName + ".Entity.EF6";
			string entityFwFolder = "";
			switch( entityFrameworkVersion )
			{
				case EntityFrameworkVersion.Version1:
					entityFwFolder = @"\Entity\EF1";
					entityFwAssemblyNamePart = invariantName + ".Entity.EF1";
					break;
				case EntityFrameworkVersion.Version41:
				case EntityFrameworkVersion.Version4:
					entityFwFolder = @"\Entity\EF4";
					entityFwAssemblyNamePart = invariantName + ".Entity.EF4";
					break;
				case EntityFrameworkVersion.Version5:
					if(invariantName=="Devart.Data.Oracle"){
						entityFwFolder = @"\Entity\EF5";
						entityFwAssemblyNamePart = invariantName + ".Entity.EF5";
					}
					else{
						entityFwFolder = @"\Entity\EF4";
						entityFwAssemblyNamePart = invariantName + ".Entity.EF4";
					}
					break;
				case EntityFrameworkVersion.Version6:
					entityFwFolder = @"\Entity\EF6";
					entityFwAssemblyNamePart = invariantName + ".Entity.EF6";
					break;
				default:
					throw new InvalidOperationException("Unexpected EntityFrameworkVersion.");
			}

			// The switch runs before this check, so an unexpected version throws even when no
			// provider folder is known.
			if(string.IsNullOrEmpty(devartProvPath))
				return entityFwAssemblyNamePart;

			string efFolder = devartProvPath + entityFwFolder;
			string fullName = Path.Combine(efFolder, entityFwAssemblyNamePart + ".dll");
			if ( !File.Exists(fullName) ) // the assembly must be present before it is loaded
				return entityFwAssemblyNamePart;
			
			// The assembly is loaded from the file's bytes and used only to read its identity.
			System.Reflection.Assembly asm = System.Reflection.Assembly.Load(File.ReadAllBytes(fullName));

			return asm.GetName().FullName;
		}

		/// <summary>
		/// Example: "Devart.Data.PostgreSql" gives
		/// "Devart.Data.PostgreSql.Entity.PgSqlEntityProviderServices". PostgreSQL uses the PgSql
		/// prefix, while every other entry repeats the last part of its invariant name.
		/// </summary>
		public static string GetDevartEntityProviderServiceClass(string invariantName)
		{
			string providerServiceName;
			switch( invariantName )
			{
				case "Devart.Data.Oracle"			: providerServiceName = "OracleEntityProviderServices"; break;
				case "Devart.Data.MySql"			: providerServiceName = "MySqlEntityProviderServices"; break;
				case "Devart.Data.PostgreSql"		: providerServiceName = "PgSqlEntityProviderServices"; break;
				case "Devart.Data.SQLite"			: providerServiceName = "SQLiteEntityProviderServices"; break;
				case "Devart.Data.DB2"				: providerServiceName = "DB2EntityProviderServices"; break;
                case "Devart.Data.Salesforce"       : providerServiceName = "SalesforceEntityProviderServices"; break;
                case "Devart.Data.Zoho"				: providerServiceName = "ZohoEntityProviderServices"; break;
                case "Devart.Data.Sugar"			: providerServiceName = "SugarEntityProviderServices"; break;
				case "Devart.Data.Dynamics"			: providerServiceName = "DynamicsEntityProviderServices"; break;
                case "Devart.Data.MailChimp"		: providerServiceName = "MailChimpEntityProviderServices"; break;
				case "Devart.Data.Magento"			: providerServiceName = "MagentoEntityProviderServices"; break;
				case "Devart.Data.ExactTarget"		: providerServiceName = "ExactTargetEntityProviderServices"; break;
				case "Devart.Data.FreshBooks"		: providerServiceName = "FreshBooksEntityProviderServices"; break;
                case "Devart.Data.QuickBooks"		: providerServiceName = "QuickBooksEntityProviderServices"; break;
				case "Devart.Data.Bigcommerce"		: providerServiceName = "BigcommerceEntityProviderServices"; break;
                case "Devart.Data.BigQuery"			: providerServiceName = "BigQueryEntityProviderServices"; break;
				default:
					// Matching is exact and case-sensitive. Any name not listed, null included,
					// throws with the text "invariantName" as the message.
					throw new ArgumentException("invariantName");
			}
			return invariantName + ".Entity." + providerServiceName;
		}
	}
}
