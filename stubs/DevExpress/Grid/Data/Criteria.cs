// Stand-in for DevExpress.Data.Filtering criteria (outside library not available): parses and evaluates simple
// filter criteria ("[Field] = 'x'", "[Field] LIKE '%x%'", AND/OR/NOT, parentheses) against a row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Data.Filtering
{
	/// <summary>
	/// This stub's BinaryOperatorType has only the comparison members and Like. The DevExpress enum
	/// also lists arithmetic and bitwise operators such as Plus, Minus, Multiply and BitwiseAnd.
	/// </summary>
	public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like }
	public enum GroupOperatorType { And, Or }

	public abstract class CriteriaOperator
	{
		/// <summary>Evaluates the criteria; getValue returns a field's value.</summary>
		public abstract object Evaluate(Func<string, object> getValue);

		/// <summary>
		/// In this stub rows are tested through Evaluate and Fit on the criteria object itself.
		/// DevExpress's CriteriaOperator has no such members; it evaluates criteria through a
		/// separate ExpressionEvaluator.
		/// </summary>
		public bool Fit(Func<string, object> getValue)
		{
			object r = Evaluate(getValue);
			return r is bool && (bool)r;
		}

		/// <summary>
		/// This stub's parser accepts only field names in brackets or bare, quoted strings,
		/// #dates#, numbers, True, False and Null, the comparison signs, Like, Is [Not] Null, And,
		/// Or, Not and parentheses. DevExpress's criteria language also accepts function calls such
		/// as Contains, arithmetic, In and Between.
		/// </summary>
		public static CriteriaOperator Parse(string text)
		{
			if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
				return null;
			return new CriteriaParser(text).ParseAll();
		}

		public static string ToString(CriteriaOperator criteria) { return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString(); }

		public override bool Equals(object obj) { return obj is CriteriaOperator && obj.ToString() == ToString(); }
		public override int GetHashCode() { return ToString().GetHashCode(); }
	}

	public class OperandProperty : CriteriaOperator
	{
		public OperandProperty(string propertyName) { PropertyName = propertyName; }
		public string PropertyName { get; private set; }
		public override object Evaluate(Func<string, object> getValue) { return getValue(PropertyName); }
		public override string ToString() { return "[" + PropertyName + "]"; }
	}

	public class OperandValue : CriteriaOperator
	{
		public OperandValue(object value) { Value = value; }
		public object Value { get; private set; }
		public override object Evaluate(Func<string, object> getValue) { return Value; }
		public override string ToString()
		{
			if (Value == null) return "null";
			if (Value is string) return "'" + ((string)Value).Replace("'", "''") + "'";
			if (Value is bool) return (bool)Value ? "True" : "False";
			if (Value is DateTime) return "#" + ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}
	}

	public class BinaryOperator : CriteriaOperator
	{
		public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type)
		{
			LeftOperand = left;
			RightOperand = right;
			OperatorType = type;
		}
		public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
			: this(new OperandProperty(propertyName), value as CriteriaOperator ?? new OperandValue(value), type) { }
		public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }

		public CriteriaOperator LeftOperand { get; private set; }
		public CriteriaOperator RightOperand { get; private set; }
		public BinaryOperatorType OperatorType { get; private set; }

		public override object Evaluate(Func<string, object> getValue)
		{
			object l = LeftOperand.Evaluate(getValue), r = RightOperand.Evaluate(getValue);
			if (l is DBNull) l = null;
			if (r is DBNull) r = null;
			if (OperatorType == BinaryOperatorType.Like)
				return l != null && r != null && LikeData.IsMatch(Convert.ToString(l, CultureInfo.CurrentCulture), Convert.ToString(r, CultureInfo.CurrentCulture));
			if (OperatorType == BinaryOperatorType.Equal || OperatorType == BinaryOperatorType.NotEqual)
			{
				bool equal = l == null || r == null ? l == r : Compare(l, r) == 0;
				return OperatorType == BinaryOperatorType.Equal ? equal : !equal;
			}
			if (l == null || r == null)
				return false;
			int c = Compare(l, r);
			switch (OperatorType)
			{
				case BinaryOperatorType.Greater: return c > 0;
				case BinaryOperatorType.Less: return c < 0;
				case BinaryOperatorType.GreaterOrEqual: return c >= 0;
				default: return c <= 0;
			}
		}

		static int Compare(object l, object r)
		{
			if (l.GetType() != r.GetType() && l is IConvertible && r is IConvertible)
			{
				try { r = Convert.ChangeType(r, l.GetType(), CultureInfo.InvariantCulture); }
				catch (Exception) { return string.Compare(l.ToString(), r.ToString(), StringComparison.CurrentCulture); }
			}
			if (l is string)
				return string.Compare((string)l, (string)r, StringComparison.CurrentCulture);
			return new DataValueComparer().Compare(l, r);
		}

		public override string ToString()
		{
			string op;
			switch (OperatorType)
			{
				case BinaryOperatorType.Equal: op = "="; break;
				case BinaryOperatorType.NotEqual: op = "<>"; break;
				case BinaryOperatorType.Greater: op = ">"; break;
				case BinaryOperatorType.Less: op = "<"; break;
				case BinaryOperatorType.GreaterOrEqual: op = ">="; break;
				case BinaryOperatorType.LessOrEqual: op = "<="; break;
				default: op = "Like"; break;
			}
			return LeftOperand + " " + op + " " + RightOperand;
		}
	}

	public class GroupOperator : CriteriaOperator
	{
		public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
		{
			OperatorType = type;
			Operands = new List<CriteriaOperator>();
			foreach (CriteriaOperator o in operands)
				if (!ReferenceEquals(o, null))
					Operands.Add(o);
		}
		public GroupOperatorType OperatorType { get; private set; }
		public List<CriteriaOperator> Operands { get; private set; }

		public override object Evaluate(Func<string, object> getValue)
		{
			foreach (CriteriaOperator o in Operands)
			{
				bool fit = o.Fit(getValue);
				if (OperatorType == GroupOperatorType.And && !fit) return false;
				if (OperatorType == GroupOperatorType.Or && fit) return true;
			}
			return OperatorType == GroupOperatorType.And;
		}

		public override string ToString()
		{
			List<string> parts = Operands.ConvertAll(o => o is GroupOperator ? "(" + o + ")" : o.ToString());
			return string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ", parts.ToArray());
		}
	}

	public class NotOperator : CriteriaOperator
	{
		public NotOperator(CriteriaOperator operand) { Operand = operand; }
		public CriteriaOperator Operand { get; private set; }
		public override object Evaluate(Func<string, object> getValue) { return !Operand.Fit(getValue); }
		public override string ToString() { return "Not (" + Operand + ")"; }
	}

	public class CriteriaParserException : Exception
	{
		public CriteriaParserException(string message) : base(message) { }
	}

	class CriteriaParser
	{
		readonly string text;
		int pos;

		public CriteriaParser(string text) { this.text = text; }

		public CriteriaOperator ParseAll()
		{
			CriteriaOperator result = ParseOr();
			SkipSpaces();
			if (pos < text.Length)
				throw new CriteriaParserException("Unexpected text at " + pos + ": " + text.Substring(pos));
			return result;
		}

		CriteriaOperator ParseOr()
		{
			CriteriaOperator left = ParseAnd();
			while (TryKeyword("or"))
				left = new GroupOperator(GroupOperatorType.Or, left, ParseAnd());
			return left;
		}

		CriteriaOperator ParseAnd()
		{
			CriteriaOperator left = ParseNot();
			while (TryKeyword("and"))
				left = new GroupOperator(GroupOperatorType.And, left, ParseNot());
			return left;
		}

		CriteriaOperator ParseNot()
		{
			if (TryKeyword("not"))
				return new NotOperator(ParseNot());
			return ParseComparison();
		}

		CriteriaOperator ParseComparison()
		{
			SkipSpaces();
			if (Peek() == '(')
			{
				pos++;
				CriteriaOperator inner = ParseOr();
				Expect(')');
				return inner;
			}
			CriteriaOperator left = ParseOperand();
			SkipSpaces();
			BinaryOperatorType type;
			if (TryKeyword("like")) type = BinaryOperatorType.Like;
			else if (TryText("<>") || TryText("!=")) type = BinaryOperatorType.NotEqual;
			else if (TryText(">=")) type = BinaryOperatorType.GreaterOrEqual;
			else if (TryText("<=")) type = BinaryOperatorType.LessOrEqual;
			else if (TryText("==") || TryText("=")) type = BinaryOperatorType.Equal;
			else if (TryText(">")) type = BinaryOperatorType.Greater;
			else if (TryText("<")) type = BinaryOperatorType.Less;
			else if (TryKeyword("is"))
			{
				bool not = TryKeyword("not");
				if (!TryKeyword("null"))
					throw new CriteriaParserException("null expected at " + pos);
				return new BinaryOperator(left, new OperandValue(null), not ? BinaryOperatorType.NotEqual : BinaryOperatorType.Equal);
			}
			else
				return left;
			return new BinaryOperator(left, ParseOperand(), type);
		}

		CriteriaOperator ParseOperand()
		{
			SkipSpaces();
			char c = Peek();
			if (c == '[')
			{
				int end = text.IndexOf(']', pos);
				if (end < 0) throw new CriteriaParserException("] expected");
				string name = text.Substring(pos + 1, end - pos - 1);
				pos = end + 1;
				return new OperandProperty(name);
			}
			if (c == '\'')
			{
				StringBuilder sb = new StringBuilder();
				pos++;
				while (true)
				{
					if (pos >= text.Length) throw new CriteriaParserException("' expected");
					if (text[pos] == '\'')
					{
						if (pos + 1 < text.Length && text[pos + 1] == '\'') { sb.Append('\''); pos += 2; continue; }
						pos++;
						break;
					}
					sb.Append(text[pos++]);
				}
				return new OperandValue(sb.ToString());
			}
			if (c == '#')
			{
				int end = text.IndexOf('#', pos + 1);
				if (end < 0) throw new CriteriaParserException("# expected");
				DateTime d = DateTime.Parse(text.Substring(pos + 1, end - pos - 1), CultureInfo.InvariantCulture);
				pos = end + 1;
				return new OperandValue(d);
			}
			int start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '.' || text[pos] == '_' || (pos == start && text[pos] == '-')))
				pos++;
			string word = text.Substring(start, pos - start);
			if (word.Length == 0) throw new CriteriaParserException("Operand expected at " + pos);
			if (string.Equals(word, "null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
			if (string.Equals(word, "true", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
			if (string.Equals(word, "false", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
			int i;
			if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return new OperandValue(i);
			decimal m;
			if (decimal.TryParse(word, NumberStyles.Number, CultureInfo.InvariantCulture, out m)) return new OperandValue(m);
			return new OperandProperty(word);
		}

		char Peek() { return pos < text.Length ? text[pos] : '\0'; }
		void SkipSpaces() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

		void Expect(char c)
		{
			SkipSpaces();
			if (Peek() != c) throw new CriteriaParserException(c + " expected at " + pos);
			pos++;
		}

		bool TryText(string s)
		{
			SkipSpaces();
			if (string.CompareOrdinal(text, pos, s, 0, s.Length) != 0) return false;
			pos += s.Length;
			return true;
		}

		bool TryKeyword(string word)
		{
			SkipSpaces();
			if (pos + word.Length > text.Length || string.Compare(text, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
				return false;
			int after = pos + word.Length;
			if (after < text.Length && (char.IsLetterOrDigit(text[after]) || text[after] == '_'))
				return false;
			pos = after;
			return true;
		}
	}
}

namespace DevExpress.Data.Filtering.Helpers
{
	/// <summary>LIKE patterns: % any text, _ one character, [c] the character c itself.</summary>
	public static class LikeData
	{
		public static string Escape(string text)
		{
			if (text == null) return null;
			StringBuilder sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (c == '%' || c == '_' || c == '[')
					sb.Append('[').Append(c).Append(']');
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		public static string CreateStartsWithPattern(string text) { return Escape(text) + "%"; }
		public static string CreateContainsPattern(string text) { return "%" + Escape(text) + "%"; }
		public static string CreateEndsWithPattern(string text) { return "%" + Escape(text); }

		public static bool IsMatch(string value, string pattern)
		{
			StringBuilder re = new StringBuilder("^");
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				if (c == '%') re.Append(".*");
				else if (c == '_') re.Append('.');
				else if (c == '[' && i + 2 < pattern.Length && pattern[i + 2] == ']')
				{
					re.Append(Regex.Escape(pattern[i + 1].ToString()));
					i += 2;
				}
				else re.Append(Regex.Escape(c.ToString()));
			}
			re.Append('$');
			return Regex.IsMatch(value, re.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
	}
}
