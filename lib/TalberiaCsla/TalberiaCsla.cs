using System;

namespace TalberiaCsla
{
  /// <summary>Builds the text of the SQL filters that the lists run.</summary>
  public static class FilterParser
  {
    /// <summary>Escapes a value to stand inside a quoted SQL string.</summary>
    public static string Parse(string value)
    {
      return value == null ? string.Empty : value.Replace("'", "''");
    }

    /// <summary>string.Format, with each text argument escaped by Parse.</summary>
    public static string Format(string format, params object[] args)
    {
      object[] parsed = new object[args.Length];
      for (int i = 0; i < args.Length; i++)
        parsed[i] = args[i] is string ? Parse((string)args[i]) : args[i];
      return string.Format(format, parsed);
    }
  }

  /// <summary>Marks a property whose changes are not recorded in the history.</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class NotNotifyPropertyChangeAttribute : Attribute { }
}

namespace TalberiaCsla.Core
{
  /// <summary>An object that keeps its fields' values to notify their changes.</summary>
  public interface INoticeable
  {
    void StoreFields();
    void NotifyDeleted();
  }
}

namespace TalberiaCsla.HistoryLogging
{
  /// <summary>Marks a business object whose changes are logged.</summary>
  public interface IHistoryLogging { }
}
