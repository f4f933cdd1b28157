using System;
using System.Diagnostics;

namespace LayerView
{
	/// <summary>
	/// Encapsulates filtering logic for packets.  Can evaluate
	/// a textual filter expression into a TRUE or FALSE value
	/// to determining whether a packet matches the filter.
	/// </summary>
	public class PacketFilter
	{
		private string m_filterExpression;
		private string m_filterName;

		/// <summary>
		/// Constructs a new packet filter with the
		/// specified filter expression and filter name.
		/// </summary>
		public PacketFilter(string filterExpression, string filterName)
		{
			this.FilterExpression = filterExpression;
			this.FilterName = filterName;
		}

		/// <summary>
		/// Constructs a new packet filter with the
		/// specified filter expression.
		/// </summary>
		public PacketFilter(string filterExpression)
			: this(filterExpression, null)
		{
		}

		/// <summary>
		/// Gets/sets the filter expression of this packet filter.
		/// A filter expression must be non-null and must only
		/// contain boolean variables, parenthesies, and boolean
		/// operators.
		/// </summary>
		public string FilterExpression
		{
			get
			{
				return m_filterExpression;
			}
			set
			{
				m_filterExpression = value;
			}
		}

		/// <summary>
		/// Gets/sets the filter name of this packet filter.
		/// </summary>
		public string FilterName
		{
			get
			{
				return m_filterName;
			}
			set
			{
				m_filterName = value;
			}
		}

		/// <summary>
		/// Returns true if the specified packet matches this
		/// packet filter.
		/// </summary>
		public bool MatchesPacket(Packet p)
		{
			try
			{
				return Evaluate(m_filterExpression, p);
			}
			catch (Exception x)
			{
				// Any error, including a malformed expression, is logged and counts as no match,
				// so a malformed filter matches no packet.
				Console.WriteLine(x.Message + "\r\n" + x.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Evaluates the specified expression after substituting boolean field names
		/// where appropriate.  Throws an exception if there are unknown variables in the expression.
		/// </summary>
		private static bool Evaluate(string text, Packet p)
		{
			// Searching from the last "(" finds an innermost bracket, since no "(" follows it, so
			// the first ")" after it is its match. In "a and (b or (c))" the "(c)" is handled
			// first.
			int iStartOfBracket = text.LastIndexOf("(");
			int iEndOfBracket = (iStartOfBracket >= 0 ? text.IndexOf(")", iStartOfBracket) : -1);

			// Substitute each bracketed expression, innermost first, with a boolean
			// value, recursing to evaluate each expression in brackets
			while (iStartOfBracket >= 0)
			{
				// When a "(" has no ")" after it, iEndOfBracket is -1 and fails this test.
				if (iEndOfBracket < iStartOfBracket)
				{
					throw (new FilterExpressionException("Bracket mismatch"));
				}

				bool bInvert = false;

				int iStartOfInvert = iStartOfBracket;

				// Skips blanks leftwards so "! (x)" inverts like "!(x)". The "!" is then cut off
				// along with the bracket.
				for (int i = iStartOfBracket - 1; i >= 0; i--)
				{
					if (text[i] != ' ' && text[i] != '\t')
					{
						if (text[i] == '!')
						{
							iStartOfInvert = i;
							bInvert = true;
						}
						break;
					}
				}

				string sBefore = text.Substring(0, iStartOfInvert);
				string sBracketExpression = text.Substring(iStartOfBracket + 1, iEndOfBracket - iStartOfBracket - 1);
				bool bValue = Evaluate(sBracketExpression, p) ^ bInvert;
				string sAfter = (text.Length > iEndOfBracket + 1 ? text.Substring(iEndOfBracket + 1) : "");
				// The literals "true" and "false" are recognised by EvaluateTerm, so the bracket
				// collapses into an ordinary term.
				text = sBefore + (bValue ?
					"true" : "false") + sAfter;

				iStartOfBracket = text.LastIndexOf("(");
				iEndOfBracket = (iStartOfBracket >= 0 ? text.IndexOf(")", iStartOfBracket) : -1);
			}

			// No brackets left, so expression is now a tree of OR expressions, recursively
			// evaluated below. Note that ORs must come out before ANDs are processed because ANDs need to have
			// higher precedence because they are more specific.
			if (iStartOfBracket < 0 || iEndOfBracket < iStartOfBracket)
			{
				if (text.IndexOf(")") >= 0)
				{
					throw (new FilterExpressionException("Bracket mismatch"));
				}
			}

			string sExpressionFound = null;
			// Splitting at the first OR before looking for AND makes AND bind tighter, so "a and b
			// or c" becomes "a and b" and "c". " or " needs surrounding spaces and is
			// case-sensitive, while "||" needs no spaces.
			int iOrPos = FirstIndexOf(text, new string[] { " or ", "||" }, out sExpressionFound);
			if (iOrPos >= 0)
			{
				bool bLeftPart = Evaluate(text.Substring(0, iOrPos), p);
				if (iOrPos + sExpressionFound.Length >= text.Length + 1)
				{
					throw (new FilterExpressionException("Invalid OR statement"));
				}
				// Both sides are always evaluated, so an error on the right throws even when the
				// left side is true.
				bool bRightPart = Evaluate(text.Substring(iOrPos + sExpressionFound.Length), p);
				return bLeftPart || bRightPart;
			}

			sExpressionFound = null;
			int iAndPos = FirstIndexOf(
				text, new string[] { " and ", "&&" }, out sExpressionFound);
			if (iAndPos >= 0)
			{
				bool bLeftPart = Evaluate(text.Substring(0, iAndPos), p);
				if (iAndPos + sExpressionFound.Length >= text.Length + 1)
				{
					throw (new FilterExpressionException("Invalid AND statement"));
				}
				// Returning here skips the right side, so errors in it are not raised when the
				// left side is false.
				if (!bLeftPart)
					return false;
				bool bRightPart = Evaluate(text.Substring(iAndPos + sExpressionFound.Length), p);
				return bLeftPart && bRightPart;
			}

			// Evaluate the remaining single term.
			return EvaluateTerm(text.Trim(), p);
		}

		/// <summary>
		/// Evaluates a single 'term' from a filter expression. That is, the expression
		/// which has no NOT/OR/AND operators below it and no brackets. This method checks for
		/// matching relational operators and extracts key/value pairs.
		/// </summary>
		private static bool EvaluateTerm(string term, Packet p)
		{
			string termLower = term.ToLower();

			if (termLower.Equals("true"))
			{
				return true;
			}
			else
			{
				if (termLower.Equals("false"))
				{
					return false;
				}
			}

			// A dangling operator leaves an empty side, for example "tcp and " yields "" here.
			if (term.Equals(""))
			{
				throw (new FilterExpressionException("Invalid term: '" + term + "'"));
			}

			// Find relational operator.
			string[] relOperators = { "<=", ">=", "!=", "=", "<", ">" };
			string szMatchedOperator = null;
			// Ties keep the earlier list entry, which is why two-character operators come first.
			// In "ip.ttl<=5" both "<=" and "<" sit at 6, and "<=" wins.
			int iOperatorPos = FirstIndexOf(term, relOperators, out szMatchedOperator);

			// No relational operators, so check for invert
			if (szMatchedOperator == null || iOperatorPos < 0)
			{
				// With no comparison the term is a protocol name, matched case-insensitively, and
				// a leading "!" negates it.
				string sProtocol = termLower.Trim();

				bool bInvert = sProtocol.StartsWith("!");
				if (bInvert)
				{
					sProtocol = sProtocol.Substring(1).Trim();
				}

				return bInvert ^ ImplementsProtocol(sProtocol, p);
			}

			// Extract key and value.
			string key = term.Substring(0, iOperatorPos).Trim();
			string val = term.Substring(iOperatorPos + szMatchedOperator.Length).Trim();
			if ("".Equals(key) || key == null)
			{
				throw (new FilterExpressionException("Cannot find key in term: '" + term + "'"));
			}
			if ("".Equals(val) || val == null)
			{
				throw (new FilterExpressionException("Cannot find val in term: '" + term + "'"));
			}

			// Look up field represented by the key. 
			object fieldOrVal = GetValueForKey(key, p);

			// If it not found, return false
			if (fieldOrVal == null)
			{
				// An absent layer or value gives false for every operator, including "!=".
				return false;
			}

			// Evaluate according to type of field
			if (fieldOrVal is int || fieldOrVal is uint)
			{
				long lval = 0;
				try
				{
					// Comparing as long holds the whole int and uint ranges, so a uint of
					// 4000000000 is still greater than -1.
					lval = long.Parse(val);
				}
				catch (Exception)
				{
					throw (new FilterExpressionException("Value not an integer: '" + val + "'"));
				}
				// A boxed value must be unboxed to its exact type before widening.
				long fieldval = (fieldOrVal is int ? (long)(int)fieldOrVal : (uint)fieldOrVal);
				if (">=".Equals(szMatchedOperator))
				{
					return fieldval >= lval;
				}
				else if (">".Equals(szMatchedOperator))
				{
					return fieldval > lval;
				}
				else if ("<=".Equals(szMatchedOperator))
				{
					return fieldval <= lval;
				}
				else if ("<".Equals(szMatchedOperator))
				{
					return fieldval < lval;
				}
				else if ("=".Equals(szMatchedOperator))
				{
					return fieldval == lval;
				}
				else if ("!=".Equals(szMatchedOperator))
				{
					return fieldval != lval;
				}
				else
				{
					throw (new FilterExpressionException("Invalid operator for integer type: '" + szMatchedOperator + "'"));
				}
			}
			else if (fieldOrVal is float || fieldOrVal is double)
			{
				double fval = 0;
				try
				{
					// double.Parse follows the current culture's decimal separator.
					fval = double.Parse(val);
				}
				catch (Exception)
				{
					throw (new FilterExpressionException("Value not a decimal number: '" + val + "'"));
				}
				double fieldval = (fieldOrVal is double ? (double)fieldOrVal : (float)fieldOrVal);
				if (">=".Equals(szMatchedOperator))
				{
					return fieldval >= fval;
				}
				else if (">".Equals(szMatchedOperator))
				{
					return fieldval > fval;
				}
				else if ("<=".Equals(szMatchedOperator))
				{
					return fieldval <= fval;
				}
				else if ("<".Equals(szMatchedOperator))
				{
					return fieldval < fval;
				}
				else if ("=".Equals(szMatchedOperator))
				{
					return fieldval == fval;
				}
				else if ("!=".Equals(szMatchedOperator))
				{
					return fieldval != fval;
				}
				else
				{
					throw (new FilterExpressionException("Invalid operator for floating-point type: '" + szMatchedOperator + "'"));
				}
			}
			else if (fieldOrVal is string)
			{
				string sval = val;
				string sfieldval = (string)fieldOrVal;

				if ("=".Equals(szMatchedOperator))
				{
					// Ordinal, case-sensitive comparison with the trimmed value, and no quotes are
					// stripped.
					return sfieldval.Equals(sval);
				}
				else if ("!=".Equals(szMatchedOperator))
				{
					return !sfieldval.Equals(sval);
				}
				else
				{
					throw (new FilterExpressionException("Invalid operator for string type: '" + szMatchedOperator + "'"));
				}
			}
			else
			{
				throw (new FilterExpressionException("Field '" + key + "' is of type '" + fieldOrVal.GetType().Name + "' and cannot be used in a filter expression"));
			}
		}

		/// <summary>
		/// Returns true if the packet has a Layer with
		/// the specified protocol.
		/// </summary>
		private static bool ImplementsProtocol(string prot, Packet p)
		{
			// Get all the layers
			Layer2Packet l2 = p.Layer2Packet;
			Layer3Packet l3 = p.Layer3Packet;
			Layer4Packet l4 = p.Layer4Packet;

			// If the layer exists, compare the names and return true if they equal
			// as this means that the packet implements the specified protocol
			if (l2 != null && l2.Name.ToLower().Equals(prot))
				return true;
			if (l3 != null && l3.Name.ToLower().Equals(prot))
				return true;
			if (l4 != null && l4.Name.ToLower().Equals(prot))
				return true;

			return false;
		}

		/// <summary>
		/// Returns the value where the specified
		/// key is found in a packet, using late binding
		/// based on a ceratin naming scheme (described below).
		/// Returns null if the key is unknown.
		/// </summary>
		private static object GetValueForKey(string key, Packet p)
		{
			// A key should be of the form "layer name.field name".

			int iIndexOfDot = key.IndexOf('.');
			if (iIndexOfDot < 0)
			{
				throw (new FilterExpressionException("Invalid key: '" + key + "'"));
			}

			// Splits at the first dot, so "a.b.c" gives layer "a" and field "b.c". Layer names are
			// compared lowercased, field names as typed.
			string layerName = key.Substring(0, iIndexOfDot).ToLower();
			string fieldName = key.Substring(iIndexOfDot + 1);

			Type t = Type.GetType(layerName);

			Layer l = null;

			// Get packet layer
			Layer2Packet l2 = p.Layer2Packet;
			Layer3Packet l3 = p.Layer3Packet;
			Layer4Packet l4 = p.Layer4Packet;

			// Layers are checked in the order 2, 3, 4, and layer 5 is tried only when the packet
			// has a Session.
			if (l2 != null && l2.Name.ToLower().Equals(layerName))
				l = l2;
			else if (l3 != null && l3.Name.ToLower().Equals(layerName))
				l = l3;
			else if (l4 != null && l4.Name.ToLower().Equals(layerName))
				l = l4;
			else if (p.Session != null)
			{
				Layer5Packet l5 = p.GetLayer5Packet();
				if (l5.Name.ToLower().Equals(layerName))
					l = l5;
			}

			// If the corresponding layer was not found in the packet
			// return null
			if (l == null)
				return null;

			PacketDataField[] adfFields = l.GetAllDataFields();
			PacketDataField dfByIName = null;

			for (int i = 0; adfFields != null && i < adfFields.Length; i++)
			{
				if (adfFields[i].IName.Equals(fieldName))
				{
					dfByIName = adfFields[i];
					break;
				}
			}

			// Throw an exception if the field name was not found
			if (dfByIName == null)
			{
				// An unknown field throws, whereas an unknown layer only yields null.
				throw (new FilterExpressionException("Unknown field name: '." + fieldName + "'"));
			}

			PacketDataValue[] dataValues = l.DataValues;

			for (int i = 0; dataValues != null && i < dataValues.Length; i++)
			{
				// A declared field without a value falls through to null.
				if (dataValues[i].Field.Equals(dfByIName.IName))
				{
					return dataValues[i].Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first index of any of the strings found in the
		/// specified string from the specified list of strings to find.
		/// If none of the strings are found, returns -1.  Puts the
		/// found string in out parameter 'found'.
		/// </summary>
		private static int FirstIndexOf(string s, string[] find, out string found)
		{
			int iFirstPos = -1;
			found = null;
			for (int i = 0; i < find.Length; i++)
			{
				int iPos = s.IndexOf(find[i]);
				if (iPos >= 0)
				{
					// Strict ">" keeps the earlier find entry when two match at the same position.
					if (iFirstPos < 0 || (iFirstPos > iPos))
					{
						iFirstPos = iPos;
						found = find[i];
					}
				}
			}
			return iFirstPos;
		}
	}
}
