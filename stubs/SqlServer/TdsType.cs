// Part of the SQL Server stand-in (see Program.cs): the TDS types, read from requests and written in replies.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
  /// <summary>A TDS TYPE_INFO, and how its values are read and written.</summary>
  class TdsType
  {
    public const byte Guid = 0x24, IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FloatN = 0x6D,
      DateTimeN = 0x6F, BigVarBinary = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD, NVarChar = 0xE7;

    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    public byte Type;
    public int Length;            // the declared length; 0xFFFF for the (max) types
    public byte Precision, Scale;
    public byte[] Collation = DefaultCollation;

    /// <summary>
    /// Only (max) nvarchar and varchar count as PLP in this stub; in TDS, varbinary(max) values are
    /// PLP-chunked as well.
    /// </summary>
    bool Plp { get { return Length == 0xFFFF && (Type == NVarChar || Type == BigVarChar); } }
    bool UShortLength { get { return Type == BigVarBinary || Type == BigVarChar || Type == BigBinary || Type == NVarChar; } }

    public static TdsType ReadInfo(TdsReader r)
    {
      TdsType t = new TdsType { Type = r.Byte() };
      switch (t.Type)
      {
        case Guid: case IntN: case BitN: case DateTimeN:
          t.Length = r.Byte(); break;
        case DecimalN: case NumericN:
          t.Length = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
        case BigVarBinary: case BigBinary:
          t.Length = r.UShort(); break;
        case BigVarChar: case NVarChar:
          t.Length = r.UShort(); t.Collation = r.Bytes(5); break;
        // FloatN falls here, so a float parameter throws in this stub, although SQL Server accepts
        // FLTN parameter types.
        default:
          throw new NotSupportedException(string.Format("tipo TDS 0x{0:X2} não suportado", t.Type));
      }
      return t;
    }

    public void WriteInfo(TdsWriter w)
    {
      w.Byte(Type);
      switch (Type)
      {
        case DecimalN: case NumericN: w.Byte((byte)Length); w.Byte(Precision); w.Byte(Scale); break;
        case BigVarBinary: case BigBinary: w.UShort((ushort)Length); break;
        case BigVarChar: case NVarChar: w.UShort((ushort)Length); w.Raw(Collation); break;
        default: w.Byte((byte)Length); break;
      }
    }

    /// <summary>Reads a value; null for NULL.</summary>
    public object ReadValue(TdsReader r)
    {
      if (Plp)
      {
        ulong total = r.ULong();
        if (total == ulong.MaxValue) return null;
        MemoryStream ms = new MemoryStream();
        for (uint chunk = r.UInt(); chunk != 0; chunk = r.UInt()) ms.Write(r.Bytes((int)chunk));
        return Decode(ms.ToArray());
      }
      int len;
      if (UShortLength) { len = r.UShort(); if (len == 0xFFFF) return null; }
      else { len = r.Byte(); if (len == 0) return null; }
      byte[] b = r.Bytes(len);
      switch (Type)
      {
        case Guid: return new System.Guid(b);
        // A 1-byte INTN comes back as byte and any other length is read as a 4-byte int; TDS also
        // sends 2- and 8-byte INTN values for smallint and bigint.
        case IntN: return len == 1 ? b[0] : (object)BitConverter.ToInt32(b);
        case BitN: return b[0] != 0;
        case DecimalN: case NumericN:
          BigInteger mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
          decimal d = (decimal)mag / Pow10(Scale);
          return b[0] == 1 ? d : -d;
        case DateTimeN:
          // Only the 8-byte form is read here; TDS also has a 4-byte DATETIMN form for
          // smalldatetime.
          return Epoch.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0);
        default: return Decode(b);
      }
    }

    object Decode(byte[] b)
    {
      if (Type == NVarChar) return Encoding.Unicode.GetString(b);
      // Varchar bytes are taken as code page 1252 whatever Collation holds; SQL Server takes the
      // code page from the collation.
      if (Type == BigVarChar) return Cp1252.GetString(b);
      return b;
    }

    /// <summary>Writes a value of this type; null or DBNull as NULL.</summary>
    public void WriteValue(TdsWriter w, object value)
    {
      if (value == DBNull.Value) value = null;
      if (Plp)
      {
        if (value == null) { w.ULong(ulong.MaxValue); return; }
        byte[] data = Encode(value);
        w.ULong((ulong)data.Length);
        if (data.Length > 0) { w.UInt((uint)data.Length); w.Raw(data); }
        w.UInt(0);
        return;
      }
      if (UShortLength)
      {
        if (value == null) { w.UShort(0xFFFF); return; }
        byte[] data = Encode(value);
        w.UShort((ushort)data.Length); w.Raw(data);
        return;
      }
      if (value == null) { w.Byte(0); return; }
      switch (Type)
      {
        case Guid:
          w.Byte(16); w.Raw((value is System.Guid ? (System.Guid)value : new System.Guid(Convert.ToString(value))).ToByteArray()); break;
        case IntN: w.Byte(4); w.Raw(BitConverter.GetBytes(Convert.ToInt32(value))); break;
        case BitN: w.Byte(1); w.Byte(Convert.ToBoolean(value) ? (byte)1 : (byte)0); break;
        case FloatN: w.Byte(8); w.Raw(BitConverter.GetBytes(Convert.ToDouble(value))); break;
        case DecimalN: case NumericN:
          decimal d = decimal.Round(Convert.ToDecimal(value), Scale, MidpointRounding.AwayFromZero);
          byte[] mag = new BigInteger(Math.Abs(d) * Pow10(Scale)).ToByteArray(isUnsigned: true);
          w.Byte((byte)Length); w.Byte(d < 0 ? (byte)0 : (byte)1);
          for (int i = 0; i < Length - 1; i++) w.Byte(i < mag.Length ? mag[i] : (byte)0);
          break;
        case DateTimeN:
          DateTime dt = Convert.ToDateTime(value);
          w.Byte(8);
          w.Raw(BitConverter.GetBytes((dt.Date - Epoch).Days));
          w.Raw(BitConverter.GetBytes((uint)Math.Round((dt - dt.Date).TotalMilliseconds * 3 / 10)));
          break;
        default: throw new NotSupportedException(string.Format("tipo TDS 0x{0:X2} não suportado", Type));
      }
    }

    byte[] Encode(object value)
    {
      if (Type == NVarChar) return Encoding.Unicode.GetBytes(Text(value));
      if (Type == BigVarChar) return Cp1252.GetBytes(Text(value));
      return value as byte[] ?? Encoding.UTF8.GetBytes(Text(value));
    }

    static string Text(object value)
    {
      if (value is byte[]) return Encoding.UTF8.GetString((byte[])value);
      if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
      return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    static decimal Pow10(int n) { decimal p = 1; for (int i = 0; i < n; i++) p *= 10; return p; }

    /// <summary>The type SQL Server would give a MariaDB result column.</summary>
    public static TdsType ForColumn(Type clr, int scale)
    {
      if (clr == typeof(System.Guid)) return new TdsType { Type = Guid, Length = 16 };
      if (clr == typeof(bool)) return new TdsType { Type = BitN, Length = 1 };
      // Every integer type gets a 4-byte INTN here, where SQL Server describes bigint columns as
      // 8-byte INTN.
      if (clr == typeof(sbyte) || clr == typeof(byte) || clr == typeof(short) || clr == typeof(ushort) || clr == typeof(int) || clr == typeof(uint) || clr == typeof(long) || clr == typeof(ulong))
        return new TdsType { Type = IntN, Length = 4 };
      if (clr == typeof(decimal)) return new TdsType { Type = DecimalN, Length = 17, Precision = 38, Scale = (byte)Math.Max(0, Math.Min(scale, 18)) };
      if (clr == typeof(double) || clr == typeof(float)) return new TdsType { Type = FloatN, Length = 8 };
      if (clr == typeof(DateTime)) return new TdsType { Type = DateTimeN, Length = 8 };
      if (clr == typeof(byte[])) return new TdsType { Type = BigBinary, Length = 8 };
      return new TdsType { Type = NVarChar, Length = 0xFFFF };
    }
  }

  /// <summary>Reads the little-endian fields of a request.</summary>
  class TdsReader
  {
    readonly byte[] _b;
    public int Pos;
    public TdsReader(byte[] b) { _b = b; }
    public bool End { get { return Pos >= _b.Length; } }
    public byte Byte() { return _b[Pos++]; }
    public ushort UShort() { ushort v = BitConverter.ToUInt16(_b, Pos); Pos += 2; return v; }
    public uint UInt() { uint v = BitConverter.ToUInt32(_b, Pos); Pos += 4; return v; }
    public ulong ULong() { ulong v = BitConverter.ToUInt64(_b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { byte[] v = new byte[n]; Array.Copy(_b, Pos, v, 0, n); Pos += n; return v; }
    public string Unicode(int chars) { string s = Encoding.Unicode.GetString(_b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() { return Unicode(Byte()); }
  }

  /// <summary>Builds the tokens of a reply.</summary>
  class TdsWriter
  {
    readonly MemoryStream _ms = new MemoryStream();
    public byte[] ToArray() { return _ms.ToArray(); }
    public int Length { get { return (int)_ms.Length; } }
    public void Byte(byte v) { _ms.WriteByte(v); }
    public void UShort(ushort v) { _ms.Write(BitConverter.GetBytes(v)); }
    public void UInt(uint v) { _ms.Write(BitConverter.GetBytes(v)); }
    public void Int(int v) { _ms.Write(BitConverter.GetBytes(v)); }
    public void ULong(ulong v) { _ms.Write(BitConverter.GetBytes(v)); }
    public void Raw(byte[] v) { _ms.Write(v); }
    public void BVarChar(string s) { Byte((byte)s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { UShort((ushort)s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
  }
}
