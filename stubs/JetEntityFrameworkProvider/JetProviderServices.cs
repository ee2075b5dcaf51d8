// Stand-in for the DbProviderServices of JetEntityFrameworkProvider, the Entity Framework 6
// provider for Jet, which is not served: the manifest token (read without opening the connection),
// the manifest of the Jet types, and the commands of the Jet SQL that JetSqlGenerator writes for a
// command tree. App.config registers it under the invariant name JetEntityFrameworkProvider.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;

namespace JetEntityFrameworkProvider
{
    public sealed class JetProviderServices : DbProviderServices
    {
        public static readonly JetProviderServices Instance = new JetProviderServices();

        private const string ManifestToken = "Jet";

        protected override string GetDbProviderManifestToken(DbConnection connection) => ManifestToken;

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => JetProviderManifest.Instance;

        /// <summary>OleDb takes DBNull, not null, for a missing value.</summary>
        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            parameter.Value = value ?? DBNull.Value;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return CreateCommandDefinition(JetSqlGenerator.CreateCommand(commandTree));
        }
    }
}
