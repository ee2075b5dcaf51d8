// Stand-in for the DbProviderFactory of JetEntityFrameworkProvider, the Entity Framework 6 provider
// for Jet, which is not served: it makes the connections, commands and OleDb parameters of this
// folder, and App.config registers it under the invariant name JetEntityFrameworkProvider.
using System.Data.Common;
using System.Data.OleDb;

namespace JetEntityFrameworkProvider
{
    public sealed class JetProviderFactory : DbProviderFactory
    {
        public static readonly JetProviderFactory Instance = new JetProviderFactory();

        public override DbConnection CreateConnection() => new JetConnection(string.Empty);

        public override DbCommand CreateCommand() => new JetCommand();

        public override DbParameter CreateParameter() => new OleDbParameter();
    }
}
