/*
 * Evaluates small arithmetic and logical expressions over decimal with a recursive-descent parser.
 * Each level calls the next tighter one: Logic ("e"/"ou"), then one Comparison, then Sum (+ -),
 * then Product (* /), then Unary (minus, parentheses, numbers). Parser keeps the text and a single
 * cursor that every level advances. Evaluate needs the whole input consumed, and
 * EvaluateTextExpression runs Evaluate on each {…} span of a text. "1 + 2 * 3" gives 7, and "2 > 1
 * e 3 = 3" gives 1.
 */
using System;
using System.Globalization;
using System.Text;

namespace Talberia
{
  public class CalculatorFormatException : Exception
  {
    public CalculatorFormatException(string message) : base(message) { }
  }

  /// <summary>
  /// Evaluates arithmetic (+ - * / and parentheses, '.' as the decimal point) and comparisons
  /// (= &lt;&gt; &lt; &lt;= &gt; &gt;=, which give 1 or 0), joined by "e"/"ou" (and/or).
  /// </summary>
  public static class Calculator
  {
    public static decimal Evaluate(string expression)
    {
      // Null is treated as an empty expression, which fails in Unary because no number is found.
      Parser p = new Parser(expression ?? string.Empty);
      decimal value = p.Logic();
      p.SkipSpaces();
      // Text left after a complete expression is an error. "2 3" stops after 2 and throws at
      // position 2, and so does "1 < 2 < 3", because only one comparison is read per level.
      if (!p.End) throw p.Error();
      return value;
    }

    /// <summary>Replaces each {expression} of a text by its value, with two decimals in the current culture.</summary>
    public static string EvaluateTextExpression(string text)
    {
      StringBuilder sb = new StringBuilder();
      int i = 0;
      while (i < text.Length)
      {
        // Braces do not nest: the first '}' after a '{' closes it. A '}' with no '{' before it is
        // copied as plain text. The text itself must not be null.
        int open = text.IndexOf('{', i);
        if (open < 0) { sb.Append(text, i, text.Length - i); break; }
        int close = text.IndexOf('}', open);
        if (close < 0) throw new CalculatorFormatException("Expressão sem '}' no texto: " + text);
        sb.Append(text, i, open - i);
        // With pt-BR as the current culture, "Total {2*3.5}" becomes "Total 7,00".
        sb.Append(Evaluate(text.Substring(open + 1, close - open - 1)).ToString("N2", CultureInfo.CurrentCulture));
        i = close + 1;
      }
      return sb.ToString();
    }

    class Parser
    {
      readonly string _s;
      int _i;
      public Parser(string s) { _s = s; }
      public bool End { get { return _i >= _s.Length; } }

      /// <summary>
      /// The position is 1-based and points at the cursor where parsing stopped.
      /// </summary>
      public CalculatorFormatException Error() { return new CalculatorFormatException(string.Format("Expressão inválida: '{0}' (posição {1})", _s, _i + 1)); }
      public void SkipSpaces() { while (!End && char.IsWhiteSpace(_s[_i])) _i++; }

      bool Take(string token)
      {
        SkipSpaces();
        // Matching ignores case and skips spaces before the token, so "E" and "OU" also work.
        if (string.Compare(_s, _i, token, 0, token.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
        // A word token must not be followed by a letter or digit, so "ou" is not taken from
        // "outro" and "e" is not taken from "eu".
        if (char.IsLetter(token[0]) && _i + token.Length < _s.Length && char.IsLetterOrDigit(_s[_i + token.Length])) return false;
        _i += token.Length;
        return true;
      }

      public decimal Logic()
      {
        decimal v = Comparison();
        while (true)
        {
          // "e" and "ou" have the same precedence and group from the left: "1 ou 0 e 0" is (1 ou
          // 0) e 0, which gives 0. Any non-zero value counts as true.
          if (Take("e")) { decimal r = Comparison(); v = v != 0 && r != 0 ? 1 : 0; }
          else if (Take("ou")) { decimal r = Comparison(); v = v != 0 || r != 0 ? 1 : 0; }
          else return v;
        }
      }

      decimal Comparison()
      {
        decimal v = Sum();
        // Two-character operators are tried before "<", ">" and "=", so "<=" is never read as "<"
        // followed by "=".
        if (Take("<=")) return v <= Sum() ? 1 : 0;
        if (Take(">=")) return v >= Sum() ? 1 : 0;
        if (Take("<>")) return v != Sum() ? 1 : 0;
        if (Take("<")) return v < Sum() ? 1 : 0;
        if (Take(">")) return v > Sum() ? 1 : 0;
        if (Take("=")) return v == Sum() ? 1 : 0;
        return v;
      }

      decimal Sum()
      {
        decimal v = Product();
        while (true)
        {
          if (Take("+")) v += Product();
          else if (Take("-")) v -= Product();
          else return v;
        }
      }

      decimal Product()
      {
        decimal v = Unary();
        while (true)
        {
          if (Take("*")) v *= Unary();
          else if (Take("/")) v /= Unary();
          else return v;
        }
      }

      decimal Unary()
      {
        // Minus binds tighter than * and /, and it may repeat: "-2*3" gives -6 and "--2" gives 2.
        if (Take("-")) return -Unary();
        if (Take("("))
        {
          decimal v = Logic();
          if (!Take(")")) throw Error();
          return v;
        }
        SkipSpaces();
        int start = _i;
        while (!End && (char.IsDigit(_s[_i]) || _s[_i] == '.')) _i++;
        decimal n;
        if (!decimal.TryParse(_s.Substring(start, _i - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out n)) throw Error();
        return n;
      }
    }
  }
}
