// Part of the SQL Server stand-in (see Program.cs): one client connection, and its MariaDB connection.
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
  class Session
  {
    const byte PacketSqlBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketLogin7 = 0x10, PacketPrelogin = 0x12;
    const byte TokenColMetadata = 0x81, TokenRow = 0xD1, TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF,
      TokenError = 0xAA, TokenEnvChange = 0xE3, TokenLoginAck = 0xAD, TokenReturnStatus = 0x79, TokenReturnValue = 0xAC;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    const ushort CmdSelect = 0xC1, CmdOther = 0xC3;
    const int PacketSize = 4096;

    readonly TcpClient _client;
    readonly NetworkStream _stream;
    readonly string _mariadb;
    MySqlConnection _db;

    public Session(TcpClient client, string mariadb) { _client = client; _stream = client.GetStream(); _mariadb = mariadb; }

    public void Run()
    {
      try
      {
        while (true)
        {
          byte type;
          byte[] message = ReadMessage(out type);
          if (message == null) break;
          // Only these four packet types get a reply; an attention, a transaction manager request
          // or any other type is read and answered with nothing, where SQL Server replies to each.
          switch (type)
          {
            case PacketPrelogin: Send(Prelogin()); break;
            case PacketLogin7: Send(Login()); break;
            case PacketSqlBatch: Send(Batch(message)); break;
            case PacketRpc: Send(Rpc(message)); break;
          }
        }
      }
      catch (IOException) { }
      catch (Exception ex) { Console.Error.WriteLine(ex); }
      finally
      {
        if (_db != null) _db.Dispose();
        _client.Dispose();
      }
    }

    #region Packets
    byte[] ReadMessage(out byte type)
    {
      MemoryStream ms = new MemoryStream();
      type = 0;
      byte[] header = new byte[8];
      while (true)
      {
        if (!ReadExactly(header)) return null;
        type = header[0];
        int length = header[2] << 8 | header[3];
        byte[] body = new byte[length - 8];
        if (!ReadExactly(body)) return null;
        ms.Write(body);
        if ((header[1] & 0x01) != 0) return ms.ToArray();
      }
    }

    bool ReadExactly(byte[] buffer)
    {
      int read = 0;
      while (read < buffer.Length)
      {
        int n = _stream.Read(buffer, read, buffer.Length - read);
        if (n == 0) return false;
        read += n;
      }
      return true;
    }

    void Send(TdsWriter w)
    {
      byte[] data = w.ToArray();
      int offset = 0;
      byte id = 1;
      do
      {
        int n = Math.Min(PacketSize - 8, data.Length - offset);
        bool last = offset + n >= data.Length;
        byte[] packet = new byte[n + 8];
        packet[0] = PacketReply;
        packet[1] = last ? (byte)0x01 : (byte)0x00;
        packet[2] = (byte)((n + 8) >> 8);
        packet[3] = (byte)(n + 8);
        packet[6] = id++;
        Array.Copy(data, offset, packet, 8, n);
        _stream.Write(packet, 0, packet.Length);
        offset += n;
      } while (offset < data.Length);
    }
    #endregion

    #region Login
    static TdsWriter Prelogin()
    {
      // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, then their data.
      byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
      TdsWriter w = new TdsWriter();
      int offset = data.Length * 5 + 1;
      for (int i = 0; i < data.Length; i++)
      {
        w.Byte((byte)i);
        w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
        w.Byte((byte)(data[i].Length >> 8)); w.Byte((byte)data[i].Length);
        offset += data[i].Length;
      }
      w.Byte(0xFF);
      foreach (byte[] d in data) w.Raw(d);
      return w;
    }

    TdsWriter Login()
    {
      // The LOGIN7 message is not read: any user name and password are accepted, the database,
      // language and packet size it asks for are ignored, the MariaDB connection string alone
      // decides, and the packet size is always reported as 4096.
      TdsWriter w = new TdsWriter();
      try
      {
        _db = new MySqlConnection(_mariadb);
        _db.Open();
      }
      catch (Exception ex)
      {
        Error(w, 4060, "MariaDB: " + ex.Message);
        Done(w, TokenDone, DoneError, 0, 0);
        return w;
      }
      EnvChange(w, 1, "dbo", "master");
      TdsWriter collation = new TdsWriter();
      collation.Byte(7); collation.Byte(5); collation.Raw(TdsType.DefaultCollation); collation.Byte(0);
      w.Byte(TokenEnvChange); w.UShort((ushort)collation.Length); w.Raw(collation.ToArray());
      TdsWriter ack = new TdsWriter();
      ack.Byte(1); ack.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVarChar("Microsoft SQL Server"); ack.Raw(new byte[] { 15, 0, 0x07, 0xD0 });
      w.Byte(TokenLoginAck); w.UShort((ushort)ack.Length); w.Raw(ack.ToArray());
      EnvChange(w, 4, PacketSize.ToString(), PacketSize.ToString());
      Done(w, TokenDone, 0, 0, 0);
      return w;
    }

    static void EnvChange(TdsWriter w, byte type, string newValue, string oldValue)
    {
      TdsWriter e = new TdsWriter();
      e.Byte(type); e.BVarChar(newValue); e.BVarChar(oldValue);
      w.Byte(TokenEnvChange); w.UShort((ushort)e.Length); w.Raw(e.ToArray());
    }
    #endregion

    #region SQL batch
    TdsWriter Batch(byte[] message)
    {
      TdsReader r = new TdsReader(message);
      r.Pos = (int)BitConverter.ToUInt32(message, 0);
      string sql = Rewrite(r.Unicode((message.Length - r.Pos) / 2));
      TdsWriter w = new TdsWriter();
      if (RowNumberUnordered.IsMatch(sql))
      {
        // SQL Server refuses what MariaDB takes: a ROW_NUMBER with no ORDER BY in its OVER clause.
        Error(w, 4112, "The function 'ROW_NUMBER' must have an OVER clause with ORDER BY.");
        Done(w, TokenDone, DoneError, 0, 0);
        return w;
      }
      try
      {
        using (MySqlCommand cm = new MySqlCommand(sql, _db))
        using (MySqlDataReader dr = cm.ExecuteReader())
        {
          bool any = false;
          do
          {
            if (dr.FieldCount == 0) continue;
            int rows = WriteResult(w, dr);
            Done(w, TokenDone, DoneMore | DoneCount, CmdSelect, rows);
            any = true;
          } while (dr.NextResult());
          int affected = dr.RecordsAffected;
          if (!any || affected > 0) Done(w, TokenDone, DoneCount, CmdOther, Math.Max(affected, 0));
          else Done(w, TokenDone, 0, 0, 0);
        }
      }
      catch (Exception ex)
      {
        // Results already written for earlier statements of the batch are dropped and only the
        // error is sent; SQL Server sends the earlier results before the error.
        w = new TdsWriter();
        Error(w, ex);
        Done(w, TokenDone, DoneError, 0, 0);
      }
      return w;
    }

    static readonly Regex Top = new Regex(@"\bSELECT\s+TOP\s+\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
    static readonly Regex NoLock = new Regex(@"\s*WITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex RowNumberUnordered = new Regex(@"\bROW_NUMBER\s*\(\s*\)\s*OVER\s*\(\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex RowStar = new Regex(@"(\bAS\s+Row\s*,\s*)\*(\s+FROM\s+)([\w.]+)", RegexOptions.IgnoreCase);

    /// <summary>The T-SQL that FiscalLibrary sends, in MariaDB's dialect: WITH (NOLOCK), ", *" after ROW_NUMBER,
    /// the TOP n that starts its statements (also around a sub-select) as a LIMIT n at their end,
    /// and a backslash, which is no escape in T-SQL.</summary>
    public static string Rewrite(string sql)
    {
      sql = sql.Replace("\\", "\\\\");
      sql = NoLock.Replace(sql, string.Empty);
      sql = RowStar.Replace(sql, m => m.Groups[1].Value + m.Groups[3].Value + ".*" + m.Groups[2].Value + m.Groups[3].Value);
      Match top = Top.Match(sql);
      if (top.Success)
        sql = sql.Substring(0, top.Index) + "SELECT " + sql.Substring(top.Index + top.Length).TrimEnd() + " LIMIT " + top.Groups[1].Value;
      return sql;
    }
    #endregion

    #region RPC
    class Parameter { public string Name; public bool Output; public TdsType Type; public object Value; }

    TdsWriter Rpc(byte[] message)
    {
      TdsReader r = new TdsReader(message);
      r.Pos = (int)BitConverter.ToUInt32(message, 0);
      string procedure = r.Unicode(r.UShort());
      r.UShort();
      List<Parameter> parameters = new List<Parameter>();
      while (!r.End && r.Pos < message.Length)
      {
        Parameter p = new Parameter { Name = r.BVarChar() };
        p.Output = (r.Byte() & 0x01) != 0;
        p.Type = TdsType.ReadInfo(r);
        p.Value = p.Type.ReadValue(r);
        parameters.Add(p);
      }

      TdsWriter w = new TdsWriter();
      try
      {
        CallProcedure(w, procedure, parameters);
      }
      catch (Exception ex)
      {
        w = new TdsWriter();
        Error(w, ex);
        Done(w, TokenDoneProc, DoneError, 0, 0);
      }
      return w;
    }

    void CallProcedure(TdsWriter w, string name, List<Parameter> parameters)
    {
      List<string> declared = new List<string>();
      using (MySqlCommand cm = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", _db))
      {
        cm.Parameters.AddWithValue("@name", name);
        using (MySqlDataReader dr = cm.ExecuteReader()) while (dr.Read()) declared.Add(dr.GetString(0));
      }

      // Arguments by name (a procedure's parameter p_X takes the caller's @X); the outputs through user variables.
      MySqlCommand call = new MySqlCommand { Connection = _db };
      List<string> args = new List<string>();
      List<Parameter> outputs = new List<Parameter>();
      foreach (string d in declared)
      {
        Parameter p = parameters.Find(x => string.Equals("p_" + x.Name.TrimStart('@'), d, StringComparison.OrdinalIgnoreCase));
        int i = parameters.IndexOf(p);
        call.Parameters.AddWithValue("@p" + i, p.Value ?? DBNull.Value);
        if (p.Output)
        {
          outputs.Add(p);
          using (MySqlCommand set = new MySqlCommand("SET @_out" + i + " = @p" + i, _db)) { set.Parameters.AddWithValue("@p" + i, p.Value ?? DBNull.Value); set.ExecuteNonQuery(); }
          args.Add("@_out" + i);
        }
        else args.Add("@p" + i);
      }
      call.CommandText = "CALL `" + name + "`(" + string.Join(", ", args) + ")";

      using (call)
      using (MySqlDataReader dr = call.ExecuteReader())
      {
        bool any = false;
        do
        {
          if (dr.FieldCount == 0) continue;
          int rows = WriteResult(w, dr);
          Done(w, TokenDoneInProc, DoneMore | DoneCount, CmdSelect, rows);
          any = true;
        } while (dr.NextResult());
        if (dr.RecordsAffected > 0 || (!any && dr.RecordsAffected == 0)) Done(w, TokenDoneInProc, DoneMore | DoneCount, CmdOther, dr.RecordsAffected);
      }

      // The return status is always 0; SQL Server sends the value the procedure returned.
      w.Byte(TokenReturnStatus); w.Int(0);
      if (outputs.Count > 0)
      {
        string select = "SELECT " + string.Join(", ", outputs.Select(p => "@_out" + parameters.IndexOf(p)));
        using (MySqlCommand cm = new MySqlCommand(select, _db))
        using (MySqlDataReader dr = cm.ExecuteReader())
        {
          dr.Read();
          for (int i = 0; i < outputs.Count; i++)
          {
            Parameter p = outputs[i];
            w.Byte(TokenReturnValue);
            w.UShort((ushort)parameters.IndexOf(p));
            w.BVarChar(p.Name);
            w.Byte(0x01);
            w.UInt(0);
            w.UShort(0x0001);
            p.Type.WriteInfo(w);
            p.Type.WriteValue(w, dr.IsDBNull(i) ? null : dr.GetValue(i));
          }
        }
      }
      Done(w, TokenDoneProc, 0, 0, 0);
    }
    #endregion

    #region Results and errors
    /// <summary>Writes COLMETADATA and the ROWs of the current result; returns the row count.</summary>
    static int WriteResult(TdsWriter w, MySqlDataReader dr)
    {
      // The whole result is read into memory before COLMETADATA is written, where SQL Server
      // streams rows as it produces them.
      List<object[]> rows = new List<object[]>();
      while (dr.Read())
      {
        object[] values = new object[dr.FieldCount];
        for (int i = 0; i < values.Length; i++) values[i] = dr.IsDBNull(i) ? null : dr.GetValue(i);
        rows.Add(values);
      }
      var schema = dr.GetColumnSchema();
      TdsType[] types = new TdsType[dr.FieldCount];
      w.Byte(TokenColMetadata);
      w.UShort((ushort)types.Length);
      for (int i = 0; i < types.Length; i++)
      {
        types[i] = TdsType.ForColumn(dr.GetFieldType(i), schema[i].NumericScale ?? 0);
        w.UInt(0);
        // Every column is flagged nullable, whatever MariaDB says of it; SQL Server reports each
        // column's real nullability.
        w.UShort(0x0001);
        types[i].WriteInfo(w);
        w.BVarChar(dr.GetName(i));
      }
      foreach (object[] values in rows)
      {
        w.Byte(TokenRow);
        for (int i = 0; i < types.Length; i++) types[i].WriteValue(w, values[i]);
      }
      return rows.Count;
    }

    static void Done(TdsWriter w, byte token, ushort status, ushort command, long rows)
    {
      w.Byte(token); w.UShort(status); w.UShort(command); w.ULong((ulong)rows);
    }

    /// <summary>A business error (SIGNAL SQLSTATE '45000') is number 50000, as RAISERROR's; constraint errors keep MariaDB's text.</summary>
    static void Error(TdsWriter w, Exception exception)
    {
      MySqlException ex = exception as MySqlException;
      if (ex == null) { Error(w, 4000, exception.Message); return; }
      int number = ex.SqlState == "45000" ? 50000 : 50000 + ex.Number;
      Error(w, number, ex.Message);
    }

    static void Error(TdsWriter w, int number, string message)
    {
      TdsWriter e = new TdsWriter();
      // The state, severity, server name and line are fixed values here, where SQL Server sends
      // those of the actual error.
      e.Int(number); e.Byte(1); e.Byte(16); e.USVarChar(message); e.BVarChar("standin"); e.BVarChar(string.Empty); e.Int(1);
      w.Byte(TokenError); w.UShort((ushort)e.Length); w.Raw(e.ToArray());
    }
    #endregion
  }
}
