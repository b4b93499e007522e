/*
 * Reads values from a legacy binary map format and wraps them as XML nodes. The primitive readers
 * take fixed-width integers, a ten-byte float and length-prefixed byte strings from a stream.
 * ReadFully fills each buffer across short reads, and SPJReadBlock checks a length before
 * allocating for it. Each Read*Element and Read*Attribute helper consumes exactly one value and
 * returns a node of the given document that is not yet attached to anything. Because of that,
 * callers must invoke them in the order the fields appear in the data, or every later read is
 * misaligned. Other helpers build nodes from values already in hand, escape and unescape strings
 * with '#' codes, and escape text for a C# string literal.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace EldeNix.Map
{
    /// <summary>
    /// 用于兼容以前的 Map 类库
    /// </summary>
    public static class LegacyIO
    {
        /// <summary>
        /// 读取单字符
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取值</returns>
        public static byte SPJReadByte(Stream stream)
        {
            byte[] bs = new byte[1];
            // The number of bytes read is not checked, so at end of stream the result is the
            // array's initial 0.
            stream.Read(bs, 0, 1);
            return bs[0];
        }

        /// <summary>
        /// 读取短整数
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取值</returns>
        public static int SPJReadWord(Stream stream)
        {
            byte[] bs = new byte[2];
            // BitConverter follows the machine's byte order and ToInt16 is signed, so bytes FF FF
            // give -1 rather than 65535.
            ReadFully(stream, bs);
            return BitConverter.ToInt16(bs, 0);
        }

        /// <summary>
        /// 读取整数
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取值</returns>
        public static int SPJReadInteger(Stream stream)
        {
            byte[] bs = new byte[4];
            ReadFully(stream, bs);
            return BitConverter.ToInt32(bs, 0);
        }

        /// <summary>
        /// 读取布尔值（用整数的方式保存）
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取值</returns>
        public static bool SPJReadBoolean(Stream stream)
        {
            Int32 Value;

            Value = SPJReadInteger(stream);

            // Only strictly positive values count as true; 0 and every negative value give false.
            return Value > 0;
        }

        /// <summary>
        /// 读取布尔值（用1字节的方式保存）
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取值</returns>
        public static bool SPJReadBool(Stream stream)
        {
            byte Value;

            Value = SPJReadByte(stream);

            return Value > 0;
        }

        /// <summary>
        /// 2 的次幂
        /// </summary>
        /// <param name="P">整数次幂</param>
        /// <returns></returns>
        public static double ToTwo(int P)
        {
            double Rslt;
            int i;

            // Doubles once per unit of |P| and takes the reciprocal for negative P. For example, P
            // = -3 gives 8 and then 0.125, and P = 0 returns 1 without looping.
            Rslt = 1;
            for (i = 1; i <= System.Math.Abs(P); i++)
            {
                Rslt = 2 * Rslt;
            }
            if (P < 0)
            {
                Rslt = 1 / Rslt;
            }

            return Rslt;
        }

        /// <summary>
        /// 读浮点数
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取值</returns>
        public static double SPJReadFloat(Stream stream)
        {
            double MX, Mant;
            ushort E3, E2, E1, E0, ES;

            // This is 1/65536, the weight of one 16-bit word relative to the next more significant
            // one.
            MX = 0.0000152587890625;
            byte[] bs = new byte[10];
            ReadFully(stream, bs);

            // The layout is four 16-bit mantissa words, least significant first, followed by one
            // word holding the sign in its top bit and a 15-bit exponent.
            E0 = BitConverter.ToUInt16(bs, 0);
            E1 = BitConverter.ToUInt16(bs, 2);
            E2 = BitConverter.ToUInt16(bs, 4);
            E3 = BitConverter.ToUInt16(bs, 6);
            ES = BitConverter.ToUInt16(bs, 8);
            // Horner form gives E3/65536 + E2/65536^2 + ... and then doubles it, so E3 = 32768
            // with the other words 0 yields a mantissa of exactly 1.
            Mant = 2 * ((((E0 * MX + E1) * MX + E2) * MX + E3) * MX);
            if (ES > 32767)
                Mant = -Mant;

            // The exponent is biased by 16383. Tracing the example above: ES = 16383 gives
            // ToTwo(0) = 1, so the result is 1.0, and ES = 16384 would give 2.0.
            return Mant * ToTwo((ES & 32767) - 16383);
        }

        /// <summary>
        /// 读取指定长度的字节块
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <param name="length">长度</param>
        /// <returns>读取字节数组</returns>
        private static byte[] SPJReadBlock(Stream stream, int length)
        {
            // Negative lengths are always rejected. The remaining-bytes check only applies to
            // seekable streams, so a non-seekable stream can still request any non-negative size.
            if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
            {
                throw new InvalidDataException(string.Format("Invalid block length {0} in map data.", length));
            }
            byte[] bs = new byte[length];
            ReadFully(stream, bs);
            return bs;
        }

        /// <summary>
        /// Fills bs from the stream, calling Read until it is full or the stream ends, since one
        /// Read call may return fewer bytes than asked for.
        /// </summary>
        private static void ReadFully(Stream stream, byte[] bs)
        {
            int offset = 0;
            while (offset < bs.Length)
            {
                int n = stream.Read(bs, offset, bs.Length - offset);
                // When the stream ends early the loop stops without an error, and the unfilled
                // tail keeps its zero bytes.
                if (n <= 0) break;
                offset += n;
            }
        }

        /// <summary>
        /// 编码字符串
        /// </summary>
        /// <param name="StrIn">原串</param>
        /// <param name="ReleaseChars">敏感字符表</param>
        /// <returns>编码后的字符串</returns>
        public static string SPJEncodeString(string StrIn, string ReleaseChars)
        {
            string Rslt;
            int i;

            Rslt = "";
            for (i = 0; i < StrIn.Length; i++)
            {
                char c = StrIn[i];
                // Every '#' is escaped along with the listed characters, so a literal '#' in the
                // output can only start an escape.
                if ((c == '#') || (ReleaseChars.IndexOf(c) != -1))
                {
                    // The code is written with at least two decimal digits: '#' (35) becomes "#35"
                    // and a tab (9) becomes "#09".
                    Rslt = string.Format("{0}#{1:d2}", Rslt, (int) (c));
                }
                else
                {
                    Rslt = Rslt + c.ToString();
                }
            }

            return Rslt;
        }

        /// <summary>
        /// 解码字符串
        /// </summary>
        /// <param name="StrIn">编码字符串</param>
        /// <returns>原始字符串</returns>
        public static string SPJDecodeString(string StrIn)
        {
            int i;
            string rslt = "";

            for (i = 0; i < StrIn.Length; i++)
            {
                if (StrIn.Substring(i, 1) == "#")
                {
                    // This reads exactly the two characters after '#' as a decimal byte, so
                    // "A#35B" decodes to "A#B". A '#' with fewer than two characters after it
                    // makes Substring throw.
                    rslt = rslt + Convert.ToChar(Convert.ToByte(StrIn.Substring(i + 1, 2))).ToString();
                    // Together with the loop's own i++, this skips the '#' and both digits.
                    i = i + 2;
                }
                else
                {
                    rslt = rslt + StrIn.Substring(i, 1);
                }
            }

            return rslt;
        }

        /// <summary>
        /// 读字符串
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns></returns>
        public static string SPJReadString(Stream stream)
        {
            string str = "";

            // The length is a 4-byte integer prefix, and a length of 0 yields an empty string.
            int Length = SPJReadInteger(stream);
            byte[] bs = SPJReadBlock(stream, Length);
            // Each byte becomes the char with the same code and no text encoding is applied, so
            // only single-byte characters come through unchanged.
            foreach (byte b in bs) {
                str += ((char)b).ToString();
            }
            return str;
        }

        /// <summary>
        /// 读短字符串
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns></returns>
        public static string SPJReadShortString(Stream stream)
        {

            string str = "";

            // The prefix is a signed 16-bit value, so prefixes above 32767 read as negative and
            // SPJReadBlock rejects them.
            int Length = SPJReadWord(stream);
            byte[] bs = SPJReadBlock(stream, Length);
            foreach (byte b in bs) {
                str += ((char)b).ToString();
            }
            return str;
        }

        /// <summary>
        /// 读字符串列表
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取字符串列表（回车作为分割符号）</returns>
        public static string SPJReadStringList(Stream stream)
        {
            int count, i;
            string str = "";

            // A count of zero or less reads nothing more and returns an empty string.
            count = SPJReadInteger(stream);
            for (i = 0; i < count; i++) {
                // The separator goes only between items, so three strings give "a\nb\nc" with no
                // trailing newline.
                if (i > 0) str += "\n";
                str += SPJReadString(stream);
            }

            return str;
        }

        /// <summary>
        /// 读取字节数组
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取字节数组</returns>
        public static byte[] SPJReadArray(Stream stream)
        {
            // The length prefix is a 4-byte integer and the raw bytes are returned unconverted.
            var Length = SPJReadInteger(stream);

            byte[] bs = SPJReadBlock(stream, Length);
            return bs;
        }

        /// <summary>
        /// 读取回车结尾的字符串
        /// </summary>
        /// <param name="stream">输入流</param>
        /// <returns>读取值</returns>
        public static string SPJReadDelimString(Stream stream)
        {
            string str = "";
            byte[] bs = new byte[1];

            // Reading stops at the first carriage return or at end of stream. The '\r' itself
            // never appears in the result.
            while (stream.Read(bs, 0, 1) == 1)
            {
                if (bs[0] != '\r')
                {
                    str += ((char)bs[0]).ToString();
                }
                else
                {
                    // This consumes and discards the one byte after '\r' whatever it is, so the
                    // next read starts after a two-byte line end.
                    stream.Read(bs, 0, 1);
                    break;
                }
            }

            return str;
        }

        /// <summary>
        /// 对应所有的Read类函数
        /// </summary>
        /// <param name="doc">XML 文档</param>
        /// <param name="stream">输入流</param>
        /// <param name="NodeName">节点名</param>
        /// <returns></returns>
        public static XmlNode ReadStringElement(XmlDocument doc, Stream stream, string NodeName)
        {
            // The element is created by doc but not appended. The caller must insert it, otherwise
            // it is not part of the document.
            XmlElement node = doc.CreateElement(NodeName);
            node.InnerText = LegacyIO.SPJReadString(stream);
            return node;
        }

        public static XmlNode ReadShortStringElement(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            node.InnerText = LegacyIO.SPJReadShortString(stream);
            return node;
        }

        public static XmlNode ReadStringAttribute(XmlDocument doc, Stream stream, string NodeName)
        {
            // An attribute returned as XmlNode must be added through an element's Attributes
            // collection, not AppendChild.
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = LegacyIO.SPJReadString(stream);
            return attr;
        }

        public static XmlNode ReadShortStringAttribute(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = LegacyIO.SPJReadShortString(stream);
            return attr;
        }

        public static XmlNode ReadIntElement(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            node.InnerText = string.Format("{0}", SPJReadInteger(stream));
            return node;
        }

        public static XmlNode ReadIntAttribute(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = string.Format("{0}", SPJReadInteger(stream));
            return attr;
        }

        public static XmlNode ReadFloatElement(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            // string.Format uses the current culture, so the decimal separator in this text can
            // differ between machines.
            node.InnerText = string.Format("{0}", SPJReadFloat(stream));
            return node;
        }

        public static XmlNode ReadFloatAttribute(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = string.Format("{0}", SPJReadFloat(stream));
            return attr;
        }

        public static XmlNode ReadIntAsBooleanElement(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            // Booleans format as "True" or "False".
            node.InnerText = string.Format("{0}", SPJReadBoolean(stream));
            return node;
        }

        public static XmlNode ReadIntAsBooleanAttribute(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = string.Format("{0}", SPJReadBoolean(stream));
            return attr;
        }

        public static XmlNode ReadBooleanElement(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            node.InnerText = string.Format("{0}", SPJReadBool(stream));
            return node;
        }

        public static XmlNode ReadBooleanAttribute(XmlDocument doc, Stream stream, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = string.Format("{0}", SPJReadBool(stream));
            return attr;
        }

        /// <summary>
        /// These overloads build the same nodes as the readers from values already in hand, without
        /// touching a stream.
        /// </summary>
        public static XmlNode CreateElement(XmlDocument doc, string value, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            node.InnerText = value;
            return node;
        }

        public static XmlNode CreateElement(XmlDocument doc, int value, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            node.InnerText = string.Format("{0}", value);
            return node;
        }

        public static XmlNode CreateElement(XmlDocument doc, bool value, string NodeName)
        {
            XmlElement node = doc.CreateElement(NodeName);
            node.InnerText = string.Format("{0}", value);
            return node;
        }

        public static XmlNode CreateAttribute(XmlDocument doc, string value, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = value;
            return attr;
        }

        public static XmlNode CreateAttribute(XmlDocument doc, int value, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = string.Format("{0}", value);
            return attr;
        }

        public static XmlNode CreateAttribute(XmlDocument doc, bool value, string NodeName)
        {
            XmlAttribute attr = doc.CreateAttribute(NodeName);
            attr.InnerText = string.Format("{0}", value);
            return attr;
        }

        /// <summary>
        /// Produces text that can be placed between double quotes in a regular C# string literal.
        /// </summary>
        public static string FormatForCSharp(string value)
        {
            // Backslashes must be doubled first. Otherwise the backslashes inserted by the later
            // replacements would be doubled again, turning a newline into \\n instead of \n.
            value = value.Replace(@"\", @"\\");
            value = value.Replace("\n", @"\n");
            value = value.Replace("\t", @"\t");
            value = value.Replace("\v", @"\v");
            value = value.Replace("\b", @"\b");
            value = value.Replace("\r", @"\r");
            value = value.Replace("\f", @"\f");
            value = value.Replace("\a", @"\a");
            value = value.Replace("\"", @"\""");
            // A NUL char becomes the two characters \0, which C# reads back as the same char.
            value = value.Replace("\0", @"\0");

            return value;
        }
    }
}
