using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using LayerView.Protocols.L4;
using System.Drawing.Drawing2D;
using System.Text;

namespace LayerView
{
  /// <summary>
  /// Shared helpers for drawing, byte and bit parsing, text conversion, number parsing and files.
  /// </summary>
  static class LayerUtilities
  {
    public static Color ToColour(uint argb) { return Color.FromArgb((int) argb); }

    /// <summary>
    /// The arcs use an r by r bounding box, so the corner curve has radius r/2, while the straight
    /// edges stop r short of each corner.
    /// </summary>
    public static GraphicsPath getRoundedRectangle(int x, int y, int w, int h, int r)
    {
      GraphicsPath gp = new GraphicsPath();
      gp.AddLine(x+r,y,x+w-r,y);
      gp.AddArc(x+w-r, y, r, r, 270, 90);

      gp.AddLine(x+w,y+r,x+w,y+h-r);
      gp.AddArc(x+w-r, y+h-r, r, r, 0, 90);

      gp.AddLine(x+w-r,y+h,x+r,y+h);
      gp.AddArc(x, y+h-r, r, r, 90, 90);

      gp.AddLine(x,y+h-r,x,y+r);
      gp.AddArc(x, y, r, r, 180, 90);

      gp.CloseFigure();

      return gp;
    }
    /// <summary>
    /// positions and colours must have the same length, with positions running from 0 to 1; the
    /// first and last colours also set the brush's end colours.
    /// </summary>
    public static LinearGradientBrush getGradientBrush(Point x1, Point x2, float[] positions, Color[] colours)
    {
      LinearGradientBrush gb = new LinearGradientBrush(x1, x2, colours[0], colours[colours.Length-1]);
      ColorBlend cb = new ColorBlend(colours.Length);
      cb.Colors = colours;
      cb.Positions = positions;
      gb.InterpolationColors = cb;

      return gb;
    }


    public static bool IsLocalAddress(String addr)
    {
      return false;
    }

    //prefer name, if it is not null and if name format is closer to specified format. If not, then prefer IP.
    public static String FormatIPHostName(String ip, String hostname, DrawHostType format)
    {
      // A null host name or "-" both count as unresolved.
      String name = (hostname == null || hostname.Equals("-")) ? null : hostname;
      switch (format)
      {
        case DrawHostType.IP_NAME:
          return (ip == null ? "" : ip) + (ip != null && name != null ? " - " : "") + (name == null ? "" : name);
        case DrawHostType.NAME_IP:
          return (name == null ? "" : name) + (ip != null && name != null ? " - " : "") + (ip == null ? "" : ip);
        case DrawHostType.NAME:
          return name != null ? name : ("[" + ip + "]");
        default:
          return (ip == null ? "" : ip);
      }
    }

                /// <summary>
                /// The copy is truncated to size, or padded with default values when size is larger
                /// than the source.
                /// </summary>
                public static Array ResizeArray(Array array, uint size)
            {
              Type arrType = array.GetType().GetElementType();
              Array resizedArr = Array.CreateInstance(arrType, new long[]{size});
              Array.Copy(array, resizedArr, Math.Min((long) size, array.Length));
              return resizedArr;
            }
            public static bool CompareArray(Array array1, Array array2)
            {
              if (array1 == null || array2 == null)
                return (array1 == null) == (array2 == null);
              if (array1.Length != array2.Length)
                return false;
              for (int i=0; i<array1.Length; i++)
                if (!array1.GetValue(i).Equals(array2.GetValue(i)))
                  return false;

              return true;
            }
            /// <summary>
            /// Reads nBytes bytes as a big-endian integer, e.g. {0x01,0x02} gives 258; from five
            /// bytes on, the high bytes shift out.
            /// </summary>
            public static UInt32 ToUint(byte[] by, int nPos, int nBytes)
            {
              UInt32 ret = 0;

              for (int i=nPos; i<nPos + nBytes; i++)
              {
                ret <<= 8;
                ret |= by[i];
              }

              return ret;
            }
            /// <summary>
            /// Stops at the first CR or LF within nMax bytes and masks non-printable bytes as '#'.
            /// </summary>
            public static String ToFirstLineString(byte[] by, int nMax)
            {
              for (int i=0; i<Math.Min(by.Length, nMax); i++)
                if (by[i] == 10 || by[i] == 13)
                  return ToString(by, 0, i, false);
              return ToString(by, 0, Math.Min(by.Length, nMax), false);
            }

            public static String ToString(byte[] by)
            {
              return ToString(by, 0, by == null ? 0 : by.Length);
            }

            public static String ToString(byte[] by, int nStart, int nCount)
            {
              return ToString(by, nStart, nCount, true);
            }
            private static String ToString(byte[] by, int nStart, int nCount, bool bRaw)
            {
              if (by == null)
               return "null";

              // Non-raw mode replaces bytes outside 32-126 with '#'; raw mode passes them to the
              // ASCII decoder unchanged.
              byte[] asciibytes = new byte[nCount];
              for (int i=nStart; i<nCount + nStart; i++)
              {
                asciibytes[i-nStart] = (bRaw || IsAsciiChar(by[i], false)) ? by[i] : (byte) '#';
              }

              try
              {
                return new System.Text.ASCIIEncoding().GetString(asciibytes);
              }
              catch (Exception ex)
              {
                System.Console.WriteLine(ex.StackTrace);
                return "" + ex;
              }
            }

            public static String ToNullTerminatedString(byte[] by)
            {
              return ToNullTerminatedString(by, 0, by.Length);
            }
            public static String ToNullTerminatedString(byte[] by, int nStart, int nCount)
            {
              // The loop keeps going after a zero, so nCount ends at the last zero byte in the
              // range, not the first.
              for (int i=nStart; i<nStart + nCount; i++)
                if (by[i] == 0)
                  nCount = i-nStart;
              return new System.Text.ASCIIEncoding().GetString(by, nStart, nCount);
            }

            public static String KeyValToString(String key, String val) //e.g. returns "Resolution=40kHz"
            {
              StringBuilder sb = new StringBuilder();
              for (int i=0; i<key.Length; i++)
              {
                // Backslash and '=' in the key are escaped with a backslash so StringToKeyVal can
                // split at the first unescaped '='.
                if (key[i] == '\\' || key[i] == '=')
                  sb.Append("\\");
                sb.Append(key[i]);
              }
              sb.Append("=");
              sb.Append(val == null ? "" : val);

              return sb.ToString();
            }
            /// <summary>
            /// Returns {key, value}, where the value is everything after the first unescaped '='; a
            /// null input returns null, and with no '=' the value is "".
            /// </summary>
            public static String[] StringToKeyVal(string s)
            {
              StringBuilder sb = s == null ? null : new StringBuilder(s.Length);
              String val = "";
              for (int i=0; s != null && i<s.Length; i++)
              {
                // A trailing lone backslash is kept as a literal character.
                if (i < s.Length-1 && s[i] == '\\')
                {
                  sb.Append(s[i+1]);
                  i++;
                }
                else if (s[i] == '=')
                {
                  val = s.Substring(i+1);
                  break;
                }
                else
                  sb.Append(s[i]);
              }

              return sb == null ? null : new String[] {sb.ToString(), val};
            }

            public static bool IsAscii(byte[] by, int nStart, int nCount)
            {
              // Checks nCount bytes from nStart, stopping at the end of the buffer.
              for (int i=nStart; i<Math.Min(by.Length, nStart + nCount); i++)
                if (!IsAsciiChar(by[i], true))
                  return false;
              return true;
            }

            public static bool IsAsciiChar(byte by, bool bPermitAsciiControlChars)
            {
              // With control characters allowed, NUL, tab, LF and CR also pass.
              if (bPermitAsciiControlChars)
              switch (by)
              {
                case 0:
                case 9:
                case 10:
                case 13:
                  return true;
              }
              if (by < 32 || by > 126)
                return false;

              return true;
            }


              public static char ToAsciiChar(byte by)
              {
                return (char) by;
              }

              public static byte[] ToByteArray(String s)
              {
                return new System.Text.ASCIIEncoding().GetBytes(s);
              }

              public static String ByteArrayToString(byte[] by)
              {
                StringBuilder sb = new StringBuilder();
                for (int i=0; i<by.Length; i++)
                {
                  if (sb.Length != 0)
                    sb.Append(" ");
                  sb.AppendFormat("{0:X2}", by[i]);
                }
                return sb.ToString();
              }

              public static int ConstrainInt(int n, int nMin, int nMax)
              {
                return n < nMin ? nMin : (n > nMax ? nMax : n);
              }

              public static int ParseInt(String s, int nDef)
              {
                try
                {
                  return int.Parse(s);
                }
                catch (Exception ex)
                {
                  System.Console.WriteLine(ex.StackTrace);
                }
                return nDef;
              }

              public static float ParseFloat(String s, float def)
              {
                  return ParseFloat(s, def, false);
              }

              public static float ParseFloat(String s, float def, bool bUseCulture)
              {
                try
                {
                  // Uses the en-US format by default so '.' is always the decimal point, whatever
                  // the user's locale.
                  return float.Parse(s, bUseCulture ? System.Globalization.CultureInfo.CurrentCulture.NumberFormat : new System.Globalization.CultureInfo("en-US").NumberFormat);
                }
                catch (Exception ex)
                {
                  System.Console.WriteLine(ex.StackTrace);
                }
                return def;
              }

              public static bool Equals(Object o1, Object o2)
              {
                if (o1 == null || o2 == null)
                  return o1 == o2;

                if (!o1.GetType().Equals(o2.GetType()))
                  return false;

                if (o1 is Array)
                  return ArrayEquals((Array) o1, (Array) o2);

                return o1.Equals(o2);
              }
              public static bool ArrayEquals(Array a1, Array a2)
              {
                if (a1.Rank != a2.Rank)
                  return false;
                long[] dim = new long[a1.Rank];
                long iter = 1;
                for (int i=0; i<dim.Length; i++)
                {
                  dim[i] = a1.GetLength(i);
                  if (dim[i] != a2.GetLength(i))
                    return false;
                  iter *= dim[i];
                }

                // Turns the flat counter ip into per-dimension indices with the last dimension
                // varying fastest, e.g. dims {2,3} and ip 4 give {1,1}.
                for (long ip=0; ip<iter; ip++)
                {
                  long[] indices = new long[a1.Rank];
                  long t = ip;
                  for (int i=indices.Length-1; i>=0; i--)
                  {
                    indices[i] = t % dim[i];
                    t /= dim[i];
                  }
                  if (!Equals(a1.GetValue(indices), a2.GetValue(indices)))
                    return false;
                }

                return true;
              }

              /// <summary>
              /// Reads nBits bits starting at bit offset nPos, most significant bit first within
              /// each byte; e.g. byte 0xA0 at nPos 0 and nBits 3 gives 5.
              /// </summary>
              public static short GetShortAt(byte[] by, UInt32 nPos, int nBits)
              {
                short n = 0;
                for (int i=0; i<nBits; i++)
                {
                  n <<= 1;
                  n |= (short) ((by[(nPos+i)/8] >> (int) (7-((nPos+i)%8))) & 0x01);
                }
                return n;
              }
              public static int GetIntAt(byte[] by, UInt32 nPos, int nBits)
              {
                int n = 0;
                for (int i=0; i<nBits; i++)
                {
                  n <<= 1;
                  n |= (by[(nPos+i)/8] >> (int) (7-((nPos+i)%8))) & 0x01;
                }
                return n;
              }
              public static UInt32 GetUIntAt(byte[] by, UInt32 nPos, int nBits)
              {
                UInt32 n = 0;
                for (int i=0; i<nBits; i++)
                {
                  n <<= 1;
                  n |= (UInt32) ((by[(nPos+i)/8] >> (int) (7-((nPos+i)%8))) & 0x01);
                }
                return n;
              }

              public static UInt64 GetULongAt(byte[] by, UInt32 nPos, UInt32 nBits)
              {
                UInt64 n = 0;
                for (int i=0; i<nBits; i++)
                {
                  n <<= 1;
                  n |= (UInt32) ((by[(nPos+i)/8] >> (int) (7-((nPos+i)%8))) & 0x01);
                }
                return n;
              }
              public static Int64 GetLongAt(byte[] by, UInt32 nPos, UInt32 nBits)
              {
                Int64 n = 0;
                for (int i=0; i<nBits; i++)
                {
                  n <<= 1;
                  n |= (UInt32) ((by[(nPos+i)/8] >> (int) (7-((nPos+i)%8))) & 0x01);
                }
                return n;
              }
              public static byte[] GetBytesAt(byte[] by, UInt32 nPos, UInt32 nBytes)
              {
                byte[] n = new byte[nBytes];
                Array.Copy(by, nPos, n, 0, nBytes);
                return n;
              }

    public static String ReadTextFile(String file)
    {
      StreamReader sr = null;
      try
      {
        // Returns null on any failure; sr can still be null in finally, and the catch there
        // absorbs the resulting exception.
        sr = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read));
        return sr.ReadToEnd();
      }
        catch (Exception)
        {
          return null;
        }
        finally
        {
          try
          {
          sr.Close();
          }
          catch (Exception) {}
        }
      }

      public static bool WriteTextFile(String file, String line)
      {
        StreamWriter sw = null;
        try
        {
          sw = new StreamWriter(new FileStream(file, FileMode.Create, FileAccess.Write));

          sw.Write(line);
          return true;
        }
        catch (Exception)
        {
          return false;
        }
        finally
        {
          try
          {
            sw.Close();
          }catch (Exception){}
        }
      }

      public static void GoWebPage(String page)
      {
        try
        {
          Process.Start(new ProcessStartInfo(page));
        }
        catch (Exception)
        {
          System.Windows.Forms.MessageBox.Show("Please visit:\n\n" + page, Boot.AppName);
        }
      }

      /// <summary>
      /// ASCII letters, digits, '.' and '-' pass through and every other UTF-8 byte becomes %XX.
      /// </summary>
      public static String UrlEncode(String s)
      {
        StringBuilder sb = s == null ? null : new StringBuilder();
        byte[] by = s == null ? null : Encoding.UTF8.GetBytes(s);
        for (int i=0; by != null && i<by.Length; i++)
        {
          char c = (char) by[i];
          sb.Append(c < 128 && (char.IsLetterOrDigit(c) || c=='.' || c=='-') ? "" + c : String.Format("%{0:X2}", (int) c));
        }

        return sb == null ? null : sb.ToString();
      }
  }
}
