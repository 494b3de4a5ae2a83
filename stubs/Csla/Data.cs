// Stand-in for CSLA.NET 3.x: Csla.Data.SafeDataReader (see Csla.cs).
using System;
using System.Data;

namespace Csla.Data
{
  /// <summary>Reads columns by name, turning NULL into the type's empty value.</summary>
  public class SafeDataReader : IDisposable
  {
    readonly IDataReader _dataReader;

    public SafeDataReader(IDataReader dataReader) { _dataReader = dataReader; }

    public bool Read() { return _dataReader.Read(); }

    object Get(string name)
    {
      object value = _dataReader[name];
      return value == DBNull.Value ? null : value;
    }

    public object this[string name] { get { return Get(name); } }

    /// <summary>
    /// Values pass through Convert, so a column of another type, such as a string holding digits,
    /// is converted; CSLA's reader calls the wrapped reader's typed getter, which does not convert.
    /// </summary>
    public string GetString(string name) { object v = Get(name); return v == null ? string.Empty : Convert.ToString(v); }
    public int GetInt32(string name) { object v = Get(name); return v == null ? 0 : Convert.ToInt32(v); }
    public byte GetByte(string name) { object v = Get(name); return v == null ? (byte)0 : Convert.ToByte(v); }
    public decimal GetDecimal(string name) { object v = Get(name); return v == null ? 0m : Convert.ToDecimal(v); }
    public double GetDouble(string name) { object v = Get(name); return v == null ? 0d : Convert.ToDouble(v); }
    public bool GetBoolean(string name) { object v = Get(name); return v != null && Convert.ToBoolean(v); }

    public Guid GetGuid(string name)
    {
      object v = Get(name);
      if (v == null) return Guid.Empty;
      return v is Guid ? (Guid)v : new Guid(Convert.ToString(v));
    }

    public SmartDate GetSmartDate(string name, bool minIsEmpty)
    {
      object v = Get(name);
      return v == null ? new SmartDate(minIsEmpty) : new SmartDate(Convert.ToDateTime(v), minIsEmpty);
    }

    public SmartDate GetSmartDate(string name, bool minIsEmpty, DateTimeKind kind)
    {
      object v = Get(name);
      return v == null ? new SmartDate(minIsEmpty) : new SmartDate(DateTime.SpecifyKind(Convert.ToDateTime(v), kind), minIsEmpty);
    }

    public void Dispose() { _dataReader.Dispose(); }
  }
}
