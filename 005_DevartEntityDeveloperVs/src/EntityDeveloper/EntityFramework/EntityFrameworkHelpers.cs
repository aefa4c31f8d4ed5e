/*
 * Builds the Entity Framework connection string for a context model, whose metadata section names
 * the model's .csdl, .ssdl and .msl resources under a given prefix. Its provider part is the model
 * connection's provider name, and its provider connection string part is the model's connection
 * string in quotes.
 */
namespace EntityDeveloper.EntityFramework
{
    internal static class EntityFrameworkHelpers
    {
        #region Methods

        internal static string GetEntityConnectionString(ContextModel model, string metadataPrefix)
        {
            // Uses the unescaped form, so the provider connection string is wrapped in literal
            // double quotes by the format string.
            return GetEntityConnectionString(model, metadataPrefix, false);
        }

        internal static string GetEntityConnectionString(ContextModel model, string metadataPrefix, bool escapeQuotes)
        {
            string connectionString = ModelUtils.GetQuotedString(model.Connection.ConnectionString);
            // In the escaped form the quotes are added to the value itself and the result goes
            // through GetQuotedString a second time, so the format string below carries no quotes
            // of its own.
            if (escapeQuotes)
            {
                connectionString = '"' + connectionString + '"';
                connectionString = ModelUtils.GetQuotedString(connectionString);
                return string.Format
                (
                    "metadata={0}{1}.csdl|{0}{1}.ssdl|{0}{1}.msl;provider={2};provider connection string={3}",
                    metadataPrefix,
                    model.FileName,
                    model.Connection.ProviderName,
                    connectionString
                );
            }

            return string.Format
            (
                "metadata={0}{1}.csdl|{0}{1}.ssdl|{0}{1}.msl;provider={2};provider connection string=\"{3}\"",
                metadataPrefix,
                model.FileName,
                model.Connection.ProviderName,
                connectionString
            );
        }

        #endregion

    }
}
