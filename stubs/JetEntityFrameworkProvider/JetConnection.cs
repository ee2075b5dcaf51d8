// Stand-in for JetEntityFrameworkProvider.JetConnection, the connection of the Entity Framework 6
// provider for Jet, which is not served: a DbConnection that hands every call on to a
// System.Data.OleDb connection for the given connection string, and reports JetProviderFactory as
// its factory so that Entity Framework finds the provider of this folder (registered in App.config).
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace JetEntityFrameworkProvider
{
    public class JetConnection : DbConnection
    {
        private readonly OleDbConnection _connection;

        public JetConnection(string connectionString)
        {
            _connection = new OleDbConnection(connectionString);
            _connection.StateChange += (sender, e) => OnStateChange(e);
        }

        internal OleDbConnection OleDbConnection => _connection;

        public override string ConnectionString
        {
            get { return _connection.ConnectionString; }
            set { _connection.ConnectionString = value; }
        }

        public override string Database => _connection.Database;

        public override string DataSource => _connection.DataSource;

        public override string ServerVersion => _connection.ServerVersion;

        public override ConnectionState State => _connection.State;

        protected override DbProviderFactory DbProviderFactory => JetProviderFactory.Instance;

        public override void ChangeDatabase(string databaseName) => _connection.ChangeDatabase(databaseName);

        public override void Open() => _connection.Open();

        public override void Close() => _connection.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new JetCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
