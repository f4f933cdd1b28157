using System;

namespace LayerView
{
	/// <summary>
	/// StringTokenizer - Java.util replacement of the StringTokenizer class.
	/// </summary>
	public class StringTokenizer
	{
		/// <summary>
		/// Views either a byte array or a char array through one indexer; positions are relative to
		/// nStart and bytes are widened to char one by one.
		/// </summary>
		class StringTokenizerChars
		{
			byte[] m_sby;
			char[] m_sch;
			int m_nStart;
			int m_nLen;

			public StringTokenizerChars(byte[] s, int nStart, int nLen)
			{
				m_sby = s;
				m_nStart = nStart;
				m_nLen = nLen;
			}

			public StringTokenizerChars(char[] s, int nStart, int nLen)
			{
				m_sch = s;
				m_nStart = nStart;
				m_nLen = nLen;
			}

			public char this[int nPos]
			{
				get
				{
					// A non-null byte array always wins, so only one of the two arrays is ever set
					// per instance.
					if(m_sby != null)
						return (char)m_sby[nPos + m_nStart];
					return m_sch[nPos + m_nStart];
				}
			}

			public int Length
			{
				get{ return m_nLen; }
			}

			public int Start
			{
				get{ return m_nStart; }
			}
		}

		StringTokenizerChars m_s;                 // The string being 'tokenized'

		int m_nPos;                               // The latest position (0 is first char in this string)
		int m_nTokenStart;                        // The latest token start - absolute in the string
		bool m_bIncludeTokens;                    // Whether to return tokens as strings
		string m_tokens;                          // String containing token chars

		/// <summary>
		/// Default constructor - accepts the string to be parsed
		/// </summary>
		public StringTokenizer(string s, string tokens, bool bIncludeTokens)
		{
			char [] ach = s.ToCharArray();
			m_s = new StringTokenizerChars(ach, 0, ach.Length);
			m_tokens = tokens;
			m_bIncludeTokens = bIncludeTokens;
		}

		public StringTokenizer(byte[] s, int nStart, int nLen, string tokens, bool bIncludeTokens)
		{
			m_s = new StringTokenizerChars(s, nStart, nLen);
			m_tokens = tokens;
			m_bIncludeTokens = bIncludeTokens;
		}

		public StringTokenizer(char[] s, int nStart, int nLen, string tokens, bool bIncludeTokens)
		{
			m_s = new StringTokenizerChars(s, nStart, nLen);
			m_tokens = tokens;
			m_bIncludeTokens = bIncludeTokens;
		}

		public StringTokenizer(string s, string tokens)
			: this(s, tokens, false)
		{
		}
 
		/// <summary>
		/// Returns the next token as a string
		/// </summary>
		public string GetNextToken()
		{
			lock(m_s)
			{
				SkipToNextToken();
				if(m_nPos >= m_s.Length)
					return null;
				int nLen = m_s.Length - m_nPos;
				int nNextToken = GetNextTokenPos(nLen);
				int nEnd;
				// With no separator ahead, the token runs to the end; when the separator sits at
				// the current position (only when tokens are included), the separator itself is
				// returned as the token.
				if(nNextToken == -1)
					nEnd = m_s.Length;
				else if(nNextToken == m_nPos)
					nEnd = nNextToken + GetTokenLength();
				else
					nEnd = nNextToken;
				nLen = nEnd - m_nPos;
				string ret = Substring(m_s, m_nPos, nLen);
				m_nPos = nEnd;
				return ret;
			}
		}

		static string Substring(StringTokenizerChars chs, int nStart, int nLen)
		{
			char [] ach = new char[nLen];
			for(int i = 0; i < nLen; i++)
				ach[i] = chs[nStart + i];
			return new string(ach);
		}

		static int IndexOf(StringTokenizerChars chs, string search, int nStart, int nLen)
		{
			char [] ach = search.ToCharArray();
			// The bound stops early enough that the inner match never reads past nStart + nLen;
			// with a longer search string than nLen the loop does not run.
			for(int i = nStart; i < nStart + nLen - ach.Length + 1; i++)
			{
				bool bMatch = true;
				for(int j = 0; j < ach.Length; j++)
				{
					if(chs[j + i] != ach[j])
					{
						bMatch = false;
						break;
					}
				}
				if(bMatch)
					return i;
			}
			return -1;
		}

		static int IndexOfAny(StringTokenizerChars chs, char [] srch, int nStart, int nLen)
		{
			for(int i = nStart; i < nStart + nLen; i++)
			{
				for(int j = 0; j < srch.Length; j++)
				{
					if(chs[i] == srch[j])
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Find the next token position
		/// </summary>
		int GetNextTokenPos(int nLen)
		{
			// A separator string beginning with "**" means the rest is one multi-character
			// separator; otherwise every character is a separate separator.
			if(m_tokens.StartsWith("**"))
			{
				// Guards the multi-character search against reading past the end of the view.
				if(m_nPos + nLen > m_s.Length)
					return -1;
				return IndexOf(m_s, m_tokens.Substring(2), m_nPos, nLen);
			}
			return IndexOfAny(m_s, m_tokens.ToCharArray(), m_nPos, nLen);
		}

		int GetTokenLength()
		{
			if(!m_tokens.StartsWith("**"))
				return 1;
			return m_tokens.Length - 2;
		}

		/// <summary>
		/// Returns a boolean indicating whether there are more 
		/// tokens in the string
		/// </summary>
		public bool HasMoreTokens()
		{
			SkipToNextToken();
			return m_nPos < m_s.Length;
		}

		/// <summary>
		/// Skip forward to the end of the current token(s)
		/// </summary>
		void SkipToNextToken()
		{
			lock(m_s)
			{
				int nLenToken = GetTokenLength();
				// Separators are only skipped when they are not returned as tokens; consecutive
				// separators collapse, so "a,,b" gives "a" and "b".
				while(!m_bIncludeTokens && m_nPos < m_s.Length && GetNextTokenPos(nLenToken) == m_nPos)
					m_nPos += nLenToken;
				// Stored as an absolute index, adding the view's start offset, unlike m_nPos.
				m_nTokenStart = m_nPos + m_s.Start;
			}
		}

		/// <summary>
		/// Count the tokens
		/// </summary>
		public uint CountTokens()
		{
			// Counting consumes tokens, so the position is restored afterwards; the lock is
			// re-entrant, so the nested locks in GetNextToken do not deadlock.
			lock(m_s)
			{
				int nCurPos = m_nPos;
				uint nCount = 0;
				while(HasMoreTokens())
				{
					GetNextToken();
					nCount++;
				}
				m_nPos = nCurPos;
				return nCount;
			}
		}

		/// <summary>
		/// Returns the current location in the string being tokenized
		/// </summary>
		public int Position
		{
			// Absolute in the underlying array, so a byte view starting at 10 reports 10 before
			// any token is read.
			get{return m_nPos + m_s.Start; }
		}
		/// <summary>
		/// Returns the start of the current token
		/// </summary>
		public int TokenStart
		{
			get{return m_nTokenStart; }
		}
	}
}
