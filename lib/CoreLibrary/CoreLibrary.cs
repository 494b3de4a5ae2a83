/*
 * Gives every data access in the library one connection string, read from the environment, and
 * thin wrappers over SqlConnection and SqlCommand. The pattern the callers follow is: construct an
 * OtmSqlConnection with that string, call Open, call CreateCommand, set CommandType, CommandText
 * and Parameters, then execute and dispose both. Every call is forwarded unchanged to the wrapped
 * ADO.NET object, so its exceptions reach the caller as they are.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace CoreLibrary
{
  /// <summary>The connection strings of the product's databases.</summary>
  public static class CoreDatabase
  {
    /// <summary>The main database: the setting FISCAL_PRINCIPAL_CONNECTION of the environment.</summary>
    public static string PrincipalConnections
    {
      // The variable is read on every call, so a change to the environment shows on the next
      // access. An unset variable gives null.
      get { return Environment.GetEnvironmentVariable("FISCAL_PRINCIPAL_CONNECTION"); }
    }
  }

  /// <summary>A connection to SQL Server.</summary>
  public class OtmSqlConnection : IDisposable
  {
    /// <summary>
    /// Created in the constructor and disposed with the wrapper. It stays closed until Open is
    /// called, so commands can only run after that.
    /// </summary>
    readonly SqlConnection _connection;

    public OtmSqlConnection(string connectionString) { _connection = new SqlConnection(connectionString); }

    public SqlConnection SqlConnection { get { return _connection; } }
    public string ConnectionString { get { return _connection.ConnectionString; } }

    public void Open() { _connection.Open(); }
    /// <summary>
    /// The command is created by the connection, so it runs on that connection. Disposing the
    /// command leaves the connection open.
    /// </summary>
    public OtmSqlCommand CreateCommand() { return new OtmSqlCommand(_connection.CreateCommand()); }
    public void Dispose() { _connection.Dispose(); }
  }

  /// <summary>A command on an OtmSqlConnection.</summary>
  public class OtmSqlCommand : IDisposable
  {
    readonly SqlCommand _command;

    /// <summary>
    /// Internal, so outside this assembly a command can only be obtained through CreateCommand.
    /// </summary>
    internal OtmSqlCommand(SqlCommand command) { _command = command; }

    /// <summary>
    /// Both setters are write-only; callers set them before executing and cannot read them back.
    /// </summary>
    public CommandType CommandType { set { _command.CommandType = value; } }
    public string CommandText { set { _command.CommandText = value; } }
    public SqlParameterCollection Parameters { get { return _command.Parameters; } }

    public IDataReader ExecuteReader() { return _command.ExecuteReader(); }
    public object ExecuteScalar() { return _command.ExecuteScalar(); }
    public int ExecuteNonQuery() { return _command.ExecuteNonQuery(); }
    public void Dispose() { _command.Dispose(); }
  }
}
