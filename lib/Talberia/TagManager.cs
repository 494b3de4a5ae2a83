/*
 * Fills a text's [Class.Property] tags: Convert copies the text between tags and passes each tag's
 * inner text to Value, which finds the registered object by name, ignoring case, and reads that
 * public property by reflection. The result goes back into the caller's builder only at the end,
 * so a bad tag throws and leaves the text as it was, and inserted values are not scanned again for
 * tags.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Talberia.TagManagement
{
  public class TagManagerException : Exception
  {
    public TagManagerException(string message) : base(message) { }
  }

  public class TagManagerFormatException : Exception
  {
    public TagManagerFormatException(string message) : base(message) { }
  }

  /// <summary>An object whose properties tags may name, under a name.</summary>
  public class ClassInfo
  {
    readonly string _name;
    readonly object _instance;

    public ClassInfo(string name, object instance) { _name = name; _instance = instance; }
    public string Name { get { return _name; } }
    public object Instance { get { return _instance; } }
  }

  public class ClassInfoCollection : Collection<ClassInfo> { }

  /// <summary>
  /// Replaces the tags [Class.Property] of a text by the value of that property of the object registered
  /// under that name; numbers with '.' as the decimal point, dates as dd/MM/yyyy.
  /// </summary>
  public static class TagManager
  {
    public static void Convert(StringBuilder text, ClassInfoCollection classes)
    {
      string s = text.ToString();
      StringBuilder result = new StringBuilder();
      int i = 0;
      while (i < s.Length)
      {
        // A ']' with no '[' before it is copied as plain text, and a tag runs to the first ']'
        // after its '[', so in "[A[B.C]" the tag is "A[B.C".
        int open = s.IndexOf('[', i);
        if (open < 0) { result.Append(s, i, s.Length - i); break; }
        int close = s.IndexOf(']', open);
        if (close < 0) throw new TagManagerFormatException("Tag sem ']': " + s.Substring(open));
        result.Append(s, i, open - i);
        result.Append(Value(s.Substring(open + 1, close - open - 1), classes));
        i = close + 1;
      }
      text.Clear().Append(result.ToString());
    }

    static string Value(string tag, ClassInfoCollection classes)
    {
      // A tag needs exactly one dot: "Pedido.Valor" splits in two, while "Pedido" or "A.B.C"
      // throw; both parts are trimmed, so "[ Pedido . Valor ]" also resolves.
      string[] parts = tag.Split('.');
      if (parts.Length != 2 || parts[0].Trim().Length == 0 || parts[1].Trim().Length == 0)
        throw new TagManagerFormatException("Tag inválida: [" + tag + "]");
      foreach (ClassInfo info in classes)
      {
        if (!string.Equals(info.Name, parts[0].Trim(), StringComparison.OrdinalIgnoreCase)) continue;
        PropertyInfo p = info.Instance.GetType().GetProperty(parts[1].Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        if (p == null) throw new TagManagerException("Propriedade desconhecida na tag: [" + tag + "]");
        object value = p.GetValue(info.Instance, null);
        // Formats do not depend on the culture: a decimal 12.5 gives "12.5", true gives "1", and a
        // null property value gives an empty string through Convert.ToString.
        if (value is DateTime) return ((DateTime)value).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        if (value is bool) return (bool)value ? "1" : "0";
        return System.Convert.ToString(value, CultureInfo.InvariantCulture);
      }
      throw new TagManagerException("Classe desconhecida na tag: [" + tag + "]");
    }
  }
}
