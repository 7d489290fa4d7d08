// STAND-IN for SQL Server Compact (System.Data.SqlServerCe), which no package serves and which runs
// only on Windows. It has only the members that SdfImporter and its test call, and hands them on to
// Microsoft.Data.Sqlite: a legacy ".sdf" file read through it is a SQLite file with the legacy
// tables. On Windows with the real SQL Server Compact this project is replaced by that assembly.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe;

public sealed class SqlCeConnection : IDisposable
{
    internal SqliteConnection Inner { get; }

    /// <summary>"Data Source=path" means the same file to both engines. Like SQL Server Compact,
    /// it opens an existing file only and never creates one.</summary>
    public SqlCeConnection(string connectionString) => Inner = new SqliteConnection(
        new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadWrite }.ToString());

    public void Open() => Inner.Open();

    public void Dispose() => Inner.Dispose();
}

public sealed class SqlCeCommand : IDisposable
{
    private readonly SqliteCommand _inner;

    public SqlCeCommand(string commandText, SqlCeConnection connection) =>
        _inner = new SqliteCommand(commandText, connection.Inner);

    public DbDataReader ExecuteReader() => _inner.ExecuteReader();

    public int ExecuteNonQuery() => _inner.ExecuteNonQuery();

    public void Dispose() => _inner.Dispose();
}
