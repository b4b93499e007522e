using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
namespace EldeNix.Encoding
{
public class TcEncoding
{
    /// <summary>
    /// Numbers that are not defined in EncodingType fall into the default branch and give the
    /// system ANSI encoding.
    /// </summary>
    public static System.Text.Encoding GetEncoding(int encoding)
    {
        return GetEncoding((EncodingType)encoding);
    }

    /// <summary>
    /// Maps an EncodingType to a .NET encoding. Unknown values give Encoding.Default. GetEncoding
    /// throws if a named code page is not available.
    /// </summary>
    public static System.Text.Encoding GetEncoding(EncodingType encoding)
    {
        System.Text.Encoding enc = null;
        switch (encoding)
        {
            case  EncodingType.win_default:
                enc = System.Text.Encoding.Default;
            break;
            case  EncodingType.utf_7:
                enc = System.Text.Encoding.GetEncoding("utf-7");
            break;
            case  EncodingType.utf_8:
                enc = System.Text.Encoding.GetEncoding("utf-8");
            break;
            case  EncodingType.utf_32:
                enc = System.Text.Encoding.GetEncoding("utf-32");
            break;
            case  EncodingType.utf_32BE:
                enc = System.Text.Encoding.GetEncoding("utf-32BE");
            break;
            case  EncodingType.utf_16:
                enc = System.Text.Encoding.GetEncoding("utf-16");
            break;
            case  EncodingType.utf_16BE:
                enc = System.Text.Encoding.GetEncoding("utf-16BE");
            break;
            case  EncodingType.us_ascii:
                enc = System.Text.Encoding.GetEncoding("us-ascii");
            break;
            case  EncodingType.windows_1250:
                enc = System.Text.Encoding.GetEncoding("windows-1250");
            break;
            case  EncodingType.windows_1251:
                enc = System.Text.Encoding.GetEncoding("windows-1251");
            break;
            case  EncodingType.Windows_1252:
                enc = System.Text.Encoding.GetEncoding("Windows-1252");
            break;
            case  EncodingType.windows_1253:
                enc = System.Text.Encoding.GetEncoding("windows-1253");
            break;
            case  EncodingType.windows_1254:
                enc = System.Text.Encoding.GetEncoding("windows-1254");
            break;
            case  EncodingType.windows_1255:
                enc = System.Text.Encoding.GetEncoding("windows-1255");
            break;
            case  EncodingType.windows_1256:
                enc = System.Text.Encoding.GetEncoding("windows-1256");
            break;
            case  EncodingType.windows_1257:
                enc = System.Text.Encoding.GetEncoding("windows-1257");
            break;
            case  EncodingType.windows_1258:
                enc = System.Text.Encoding.GetEncoding("windows-1258");
            break;
            case  EncodingType.iso_8859_1:
                enc = System.Text.Encoding.GetEncoding("iso-8859-1");
            break;
            case  EncodingType.iso_8859_2:
                enc = System.Text.Encoding.GetEncoding("iso-8859-2");
            break;
            case  EncodingType.iso_8859_3:
                enc = System.Text.Encoding.GetEncoding("iso-8859-3");
            break;
            case  EncodingType.iso_8859_4:
                enc = System.Text.Encoding.GetEncoding("iso-8859-4");
            break;
            case  EncodingType.iso_8859_5:
                enc = System.Text.Encoding.GetEncoding("iso-8859-5");
            break;
            case  EncodingType.iso_8859_6:
                enc = System.Text.Encoding.GetEncoding("iso-8859-6");
            break;
            case  EncodingType.iso_8859_7:
                enc = System.Text.Encoding.GetEncoding("iso-8859-7");
            break;
            case  EncodingType.iso_8859_8:
                enc = System.Text.Encoding.GetEncoding("iso-8859-8");
            break;
            case  EncodingType.iso_8859_9:
                enc = System.Text.Encoding.GetEncoding("iso-8859-9");
            break;
            case  EncodingType.iso_8859_13:
                enc = System.Text.Encoding.GetEncoding("iso-8859-13");
            break;
            case  EncodingType.iso_8859_15:
                enc = System.Text.Encoding.GetEncoding("iso-8859-15");
            break;
            default:
                enc = System.Text.Encoding.Default;
            break;
        }
        return enc;
    }    

    /// <summary>
    /// Try to autoselect encoding type from import file stream
    /// </summary>
    /// <param name="fsImportFile">
    /// Filestream
    /// </param>
    /// <param name="DefaultEncoding">
    /// Default encoding if can't get from file
    /// </param>
    /// <returns>
    /// Encoding
    /// </returns>
    public static System.Text.Encoding GetEncodingForStream(Stream fsImportFile,System.Text.Encoding DefaultEncoding)
    {
        System.Text.Encoding enc = DefaultEncoding;
        //Reset stream to begin
        fsImportFile.Position = 0;
        StreamReader sr1 = new StreamReader(fsImportFile, enc , true);
        // StreamReader detects a byte order mark only when it first reads, so CurrentEncoding
        // reports the detected encoding only after this call and the default before it.
        sr1.Peek(); //We need it for trigger auto detection
        enc = sr1.CurrentEncoding;
        int fb = sr1.Peek();
       // Peek returns -1 for an empty stream, so the stream's BOM or the default encoding is kept.
       if (fb != -1)
       {
            if(fb == '<')
            {
                //XML file here
                try
                {
                    XmlReaderSettings xrs = new XmlReaderSettings();
                    xrs.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;

                    // Disposing this reader also disposes sr1, and with it the caller's stream.
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(sr1, xrs))
                    {
                        // With Fragment conformance, the first node read is the XML declaration
                        // when there is one, so its encoding attribute is read here. Without a
                        // declaration GetAttribute gives null and the encoding found so far is
                        // kept.
                        reader.Read();
                        string strEnc =reader.GetAttribute("encoding");
                        if(strEnc!=null)
                            enc=System.Text.Encoding.GetEncoding(strEnc);	
                    }
                }
                catch
                {
                
                }


            }

        } 

        // The peek and the XML read have moved the position, so it is set back to the start for
        // the caller to read the whole content.
        fsImportFile.Position = 0;

        return enc;
    }


    /// <summary>
    /// Try to autoselect encoding type from import file 
    /// </summary>
    /// <param name="FileName">
    /// Filename
    /// </param>
    /// <param name="DefaultEncoding">
    /// Default encoding if can't get from file
    /// </param>
    /// <returns>
    /// Encoding
    /// </returns>
    public static System.Text.Encoding GetEncodingForFile(string FileName,System.Text.Encoding DefaultEncoding)
    {
        System.Text.Encoding enc=DefaultEncoding;

        // The file is opened for reading only, and other handles may read it at the same time.
        FileStream fsImportFile = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

        enc=GetEncodingForStream(fsImportFile, DefaultEncoding);

        // Close is skipped if GetEncodingForStream throws, and the file then stays locked until
        // the stream is finalized.
        fsImportFile.Close();
        return enc;
    }

     /// <summary>
     /// Returns the encoding declared in an XML declaration at the start of Data, or
     /// DefaultEncoding when there is none or it cannot be read.
     /// </summary>
     public static System.Text.Encoding GetEncodingForString(string Data,System.Text.Encoding DefaultEncoding)
    {
        System.Text.Encoding enc=DefaultEncoding;

         StringReader sr1 = new StringReader(Data);
         // Only a string whose first character is '<' is parsed, so a leading BOM character or
         // whitespace before the declaration leaves the default encoding in place.
         if((!string.IsNullOrEmpty(Data)) && (Data.Substring(0,1) == "<"))
         {
                //XML file here
                try
                {
                    XmlReaderSettings xrs = new XmlReaderSettings();
                    xrs.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;

                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(sr1, xrs))
                    {
                        reader.Read();
                        string strEnc =reader.GetAttribute("encoding");
                        if(strEnc!=null)
                            enc=System.Text.Encoding.GetEncoding(strEnc);	
                    }
                }
                catch
                {
                
                }


            }



        return enc;
    }








    /// <summary>
    /// The numeric values are the ones the int overload accepts, so existing values must not be
    /// renumbered.
    /// </summary>
    public enum EncodingType 
    {
	/// <summary>
	/// Windows default (Ansi)
	/// </summary>
        win_default = 0,

	/// <summary>
	/// Unicode UTF-7
	/// </summary>
        utf_7 = 1,

	/// <summary>
	/// Unicode UTF-8
	/// </summary>
        utf_8 = 2,

	/// <summary>
	/// Little-endian
	/// </summary>
        utf_32 = 3,

	/// <summary>
	/// Big-Endian
	/// </summary>
        utf_32BE = 4,

	/// <summary>
	/// Unicode UTF-16, little endian
	/// </summary>
        utf_16 = 5,

	/// <summary>
	/// Unicode UTF-16, big endian
	/// </summary>
        utf_16BE = 6,

	/// <summary>
	/// US-ASCII
	/// </summary>
        us_ascii = 7,

	/// <summary>
	/// Central European alphabet (Microsoft? Windows)
	/// </summary>
        windows_1250 = 8,

	/// <summary>
	/// Cyrillic alphabet (Microsoft? Windows)
	/// </summary>
        windows_1251 = 9,

	/// <summary>
	/// Latin1 (Microsoft? Windows)
	/// </summary>
        Windows_1252 = 10,

	/// <summary>
	/// Greek alphabet (Microsoft? Windows)
	/// </summary>
        windows_1253 = 11,

	/// <summary>
	/// Turkish alphabet (Microsoft? Windows)
	/// </summary>
        windows_1254 = 12,

	/// <summary>
	/// Hebrew alphabet (Microsoft? Windows)
	/// </summary>
        windows_1255 = 13,

	/// <summary>
	/// Arabic alphabet (Microsoft? Windows)
	/// </summary>
        windows_1256 = 14,

	/// <summary>
	/// Baltic alphabet (Microsoft? Windows)
	/// </summary>
        windows_1257 = 15,

	/// <summary>
	/// Vietnam alphabet (Microsoft? Windows)
	/// </summary>
        windows_1258 = 16,

	/// <summary>
	/// Latin1 (ISO standard)
	/// </summary>
        iso_8859_1 = 17,

	/// <summary>
	/// Latin2 (ISO standard)
	/// </summary>
        iso_8859_2 = 18,

	/// <summary>
	/// Latin3 (ISO standard)
	/// </summary>
        iso_8859_3 = 19,

	/// <summary>
	/// Latin4 (ISO standard)
	/// </summary>
        iso_8859_4 = 20,

	/// <summary>
	/// Cyrillic alphabet (ISO standard)
	/// </summary>
        iso_8859_5 = 21,

	/// <summary>
	/// Arabic alphabet (ISO standard)
	/// </summary>
        iso_8859_6 = 22,

	/// <summary>
	/// Greek alphabet (ISO standard)
	/// </summary>
        iso_8859_7 = 23,

	/// <summary>
	/// Hebrew alphabet (ISO standard)
	/// </summary>
        iso_8859_8 = 24,

	/// <summary>
	/// Latin5 (ISO standard)
	/// </summary>
        iso_8859_9 = 25,

	/// <summary>
	/// Latin7
	/// </summary>
        iso_8859_13 = 26,

	/// <summary>
	/// Latin9
	/// </summary>
        iso_8859_15 = 27,
    }

     /// <summary>
    /// Saves data with the desired encoding. If the data is XML with a declaration, the declared encoding is set to the desired one.
    /// </summary>
    /// <param name="FileName">
    /// The file to write to.
    /// </param>
    /// <param name="Data">
    /// The content to write.
    /// </param>
    /// <param name="DstEncoding">
    /// The desired encoding.
    /// </param>
    /// <param name="OmitBOM">
    /// Write UTF-8 without a byte order mark.
    /// </param>
    public static void SaveWithEncoding(string FileName, string Data, System.Text.Encoding DstEncoding, bool OmitBOM = false)
    {
        System.Text.Encoding enc;

        // Data that does not parse as XML, or XML without a declaration, falls through to the
        // plain-text path below.
        try
        {
            // if the content is reasonable XML then we can fetch the encoding declaration and set it according to
            // the desired output
            var doc = System.Xml.Linq.XDocument.Parse(Data);
            if (doc.Declaration != null)
            {
                // The declaration is rewritten so that the declared encoding matches the bytes
                // that are written. XDocument.Save uses the declared encoding for the output.
                doc.Declaration.Encoding = DstEncoding.HeaderName;

                // HeaderName is lowercase for UTF-8, so the BOM is left out only when DstEncoding
                // is UTF-8 and OmitBOM is set. Every other case keeps the writer's default, which
                // writes a BOM for UTF-8.
                if (!OmitBOM || doc.Declaration.Encoding != "utf-8")
                {
                    doc.Save(FileName, System.Xml.Linq.SaveOptions.DisableFormatting);
                }
                else
                {
                    XmlWriterSettings xws = new XmlWriterSettings();
                    xws.Encoding = new UTF8Encoding(false);
                    xws.Indent = false;

                    using (XmlWriter writer = XmlWriter.Create(FileName, xws))
                    {
                        doc.Save(writer);
                    }
                }

                // This return keeps the XML from also being written as plain text below.
                return;
            }
        }
        catch 
        {
            // not XML, written as plain text below
        }

        // For plain text the encoding declared inside Data wins over DstEncoding. With no
        // declaration the result is DstEncoding.
        enc = GetEncodingForString(Data, DstEncoding);
        // Any UTF-8 encoding matches here, whatever its own BOM setting, by its code page.
        if (OmitBOM && enc.CodePage == System.Text.Encoding.UTF8.CodePage)
        {
            // WriteAllText with no encoding argument writes UTF-8 without a BOM.
            File.WriteAllText(FileName, Data);
        }
        else
        {
            File.WriteAllText(FileName, Data, enc);
        }
    }

}
}
