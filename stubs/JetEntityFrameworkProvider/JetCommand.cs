// Stand-in for the DbCommand of JetEntityFrameworkProvider, the Entity Framework 6 provider for
// Jet, which is not served: it runs its text as an OleDb command on the OleDb connection of its
// JetConnection and in its transaction. Jet runs one statement a command, so an INSERT that must
// hand back a COUNTER key runs first, and the SELECT of the new row through @@IDENTITY runs after it
// as a second command. The reader hands on each value as the type that Entity Framework expects.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;

namespace JetEntityFrameworkProvider
{
    public class JetCommand : DbCommand, ICloneable
    {
        private readonly OleDbCommand _command = new OleDbCommand();
        private JetConnection _connection;
        private DbTransaction _transaction;

        /// <summary>The SELECT that reads back the row just inserted, or null.</summary>
        internal string IdentityQuery { get; set; }

        /// <summary>The types of the columns that Entity Framework reads, or null.</summary>
        internal Type[] ColumnTypes { get; set; }

        public override string CommandText { get => _command.CommandText; set => _command.CommandText = value; }

        public override int CommandTimeout { get => _command.CommandTimeout; set => _command.CommandTimeout = value; }

        public override CommandType CommandType { get => _command.CommandType; set => _command.CommandType = value; }

        public override bool DesignTimeVisible { get => _command.DesignTimeVisible; set => _command.DesignTimeVisible = value; }

        public override UpdateRowSource UpdatedRowSource { get => _command.UpdatedRowSource; set => _command.UpdatedRowSource = value; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (JetConnection)value;
                _command.Connection = _connection?.OleDbConnection;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set
            {
                _transaction = value;
                _command.Transaction = value as OleDbTransaction;
            }
        }

        protected override DbParameterCollection DbParameterCollection => _command.Parameters;

        public override void Cancel() => _command.Cancel();

        public override void Prepare() => _command.Prepare();

        protected override DbParameter CreateDbParameter() => _command.CreateParameter();

        public override int ExecuteNonQuery() => _command.ExecuteNonQuery();

        public override object ExecuteScalar() => _command.ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            if (IdentityQuery == null)
                return new JetDataReader(_command.ExecuteReader(behavior), ColumnTypes);
            _command.ExecuteNonQuery();
            var identityCommand = new OleDbCommand(IdentityQuery, _command.Connection, _command.Transaction);
            return new JetDataReader(identityCommand.ExecuteReader(behavior), ColumnTypes);
        }

        public object Clone()
        {
            var clone = new JetCommand
            {
                CommandText = CommandText,
                CommandTimeout = CommandTimeout,
                CommandType = CommandType,
                IdentityQuery = IdentityQuery,
                ColumnTypes = ColumnTypes
            };
            foreach (ICloneable parameter in _command.Parameters)
                clone.Parameters.Add(parameter.Clone());
            return clone;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _command.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A reader over an OleDb reader that converts each value to the type that Entity Framework
    /// expects of its column: Jet hands back an IIF of True and False, or an expression over a
    /// SHORT, in a type of its own choice.
    /// </summary>
    internal class JetDataReader : DbDataReader
    {
        private readonly OleDbDataReader _reader;
        private readonly Type[] _types;

        public JetDataReader(OleDbDataReader reader, Type[] types)
        {
            _reader = reader;
            _types = types;
        }

        public override object GetValue(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            Type type = _types != null && ordinal < _types.Length ? _types[ordinal] : null;
            return value is DBNull || type == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);

        public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);

        public override char GetChar(int ordinal) => (char)GetValue(ordinal);

        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);

        public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);

        public override double GetDouble(int ordinal) => (double)GetValue(ordinal);

        public override float GetFloat(int ordinal) => (float)GetValue(ordinal);

        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);

        public override short GetInt16(int ordinal) => (short)GetValue(ordinal);

        public override int GetInt32(int ordinal) => (int)GetValue(ordinal);

        public override long GetInt64(int ordinal) => (long)GetValue(ordinal);

        public override string GetString(int ordinal) => (string)GetValue(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override Type GetFieldType(int ordinal) => _types != null && ordinal < _types.Length && _types[ordinal] != null ? _types[ordinal] : _reader.GetFieldType(ordinal);

        public override string GetDataTypeName(int ordinal) => _reader.GetDataTypeName(ordinal);

        public override string GetName(int ordinal) => _reader.GetName(ordinal);

        public override int GetOrdinal(string name) => _reader.GetOrdinal(name);

        public override bool IsDBNull(int ordinal) => _reader.IsDBNull(ordinal);

        public override int FieldCount => _reader.FieldCount;

        public override bool HasRows => _reader.HasRows;

        public override bool IsClosed => _reader.IsClosed;

        public override int RecordsAffected => _reader.RecordsAffected;

        public override int Depth => _reader.Depth;

        public override bool NextResult() => _reader.NextResult();

        public override bool Read() => _reader.Read();

        public override DataTable GetSchemaTable() => _reader.GetSchemaTable();

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override void Close() => _reader.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
