/*
 * Exercises library code from outside: CipParser on hand-built .bsp byte streams,
 * MyXaml2SilverlightXaml on a form plus a map, TcEncoding code-page lookup, detection and saving,
 * and the SessionData constructors. Each test instance gets its own temp folder, created in the
 * constructor and deleted recursively in Dispose, so files one test writes never reach another.
 * The parser tests share the Bsp helper, whose layout number decides which optional sections it
 * writes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using BrateVex.Platform.Common;
using EldeNix.Encoding;
using EldeNix.Map;
using Xunit;

public class LibraryTests : IDisposable
{
	/// <summary>
	/// The "N" format gives 32 hex digits with no dashes, so the folder name is unique for each
	/// test instance.
	/// </summary>
	private readonly string _dir = Path.Combine(Path.GetTempPath(), "libtests-" + Guid.NewGuid().ToString("N"));

	public LibraryTests() { Directory.CreateDirectory(_dir); }
	public void Dispose() { Directory.Delete(_dir, true); }

	// Writes a .bsp in the binary layout CipParser reads: little-endian int32s and int16-prefixed strings.
	internal static byte[] Bsp(int layout, Action<BinaryWriter> frameworkParameters = null)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		// Writes an int16 length, then the Latin-1 (code page 28591) bytes. The length counts
		// characters, which matches the byte count because that code page writes one byte per
		// character.
		Action<string> s = t => { w.Write((short)t.Length); w.Write(Encoding.GetEncoding(28591).GetBytes(t)); };
		// The fixed header fields come first, in this order. The layout value comes back out of
		// the parser, for example as BSPFileFormatVersion 7 in the XBSP test.
		w.Write(layout); w.Write(1); s("me"); s("Books"); w.Write(5); s("1.0"); w.Write(2); s(""); w.Write(0);
		// Sections added in later layouts are written only at or above their threshold of 11, 13,
		// 16 or 19. Layout 7 writes none of them, and layout 23 writes all of them.
		if (layout >= 16) w.Write(1);
		if (layout >= 19) s("");
		w.Write(0);
		if (layout >= 11) { w.Write(0); s(""); s(""); s(""); s(""); }
		// The callback is called without a null check, so any layout of 19 or more needs a
		// frameworkParameters writer.
		if (layout >= 19) frameworkParameters(w);
		for (int i = 0; i < 4; i++) { w.Write(0); w.Write(1); s("csv"); w.Write(0); }
		// One lookup titled UOM, holding a single EA/Each entry. The XBSP test checks this title.
		w.Write(1); s("UOM"); w.Write(1); s("EA"); s("Each"); s("");
		if (layout >= 13) s("SKU1");
		if (layout >= 19) { s("Asm"); s("Cls"); w.Write(0); }
		return ms.ToArray();
	}

	[Fact]
	public void CipParserWritesXbspForLayout7()
	{
		string bsp = Path.Combine(_dir, "map.bsp");
		File.WriteAllBytes(bsp, Bsp(7));
		// With CipSaveBsp, the test expects Parse to write map.xbsp in the same folder as map.bsp.
		CipParser parser = new CipParser { Options = CipParser.CipParserOptions.CipSaveBsp };

		Assert.True(parser.Parse(bsp));

		XmlDocument saved = new XmlDocument();
		saved.Load(Path.Combine(_dir, "map.xbsp"));
		Assert.Equal("7", saved.SelectSingleNode("BSP/BSPFileFormatVersion").InnerText);
		XmlElement lookup = (XmlElement)saved.SelectSingleNode("BSP/Lookups/Lookup");
		Assert.Equal("UOM", lookup.GetAttribute("Title"));
		Assert.Equal("Lookup", lookup.GetAttribute("Type"));
	}

	[Fact]
	public void CipParserReadsFrameworkParametersOfLayout23AndSkipsUnknownTypes()
	{
		// Uses ASCII instead of Latin-1, which gives the same bytes for these ASCII-only strings.
		Action<string, BinaryWriter> s = (t, w) => { w.Write((short)t.Length); w.Write(Encoding.ASCII.GetBytes(t)); };
		byte[] data = Bsp(23, w =>
		{
			// Two parameter entries. The first has type 9, which the single-Parameter assertion
			// below expects to be dropped. The second, ItemCode, is expected under Items.
			w.Write(2);
			w.Write(9); s("Other", w); s("skipped", w); w.Write(0); s("", w);
			w.Write(1); s("ItemCode", w); s("Item code", w); w.Write(3); s("A;B", w);
		});
		CipParser parser = new CipParser { Options = CipParser.CipParserOptions.CipTrapErrors };

		// parser.Status is the assertion message, so a failed parse reports its status text.
		Assert.True(parser.Parse(new MemoryStream(data)), parser.Status);

		Assert.Equal("ItemCode", parser.Xml.SelectSingleNode("BSP/FrameworkParameters/Items/Parameter/@Name").Value);
		Assert.Single(parser.Xml.SelectNodes("BSP/FrameworkParameters/*/Parameter"));
		Assert.Equal("SKU1", parser.Xml.SelectSingleNode("BSP/SKU").InnerText);
		Assert.Equal("False", parser.Xml.SelectSingleNode("BSP/FrameworkOptions/ItemEnabled").InnerText);
	}

	[Fact]
	public void SilverlightConverterBuildsControlsFromFormAndMap()
	{
		// The panel code binds txtPO to "Doc.Header.T100", which lines up with Token ID 100 in the
		// map. The output is checked for T100.
		string form = "<MyXaml xmlns=\"\" xmlns:def=\"Definition\" xmlns:tiuwcc=\"tiuwcc\" xmlns:iwuwg=\"iwuwg\" xmlns:iwuws=\"iwuws\" Name=\"Form1\">"
			+ "<tiuwcc:TcDynamicPanel def:Name=\"dynamicPanel\"><def:Code><![CDATA[ dynamicPanel.BindToTextBox(\"txtPO\", \"Doc.Header.T100\"); ]]></def:Code>"
			+ "<Controls><TabControl def:Name=\"tabMain\" Location=\"0, 0\" Size=\"600, 400\"><Controls>"
			+ "<TabPage def:Name=\"tpHeader\" Text=\"Header\" Location=\"0, 0\" Size=\"600, 380\"><Controls>"
			+ "<TextBox def:Name=\"txtPO\" Location=\"10, 10\" Size=\"150, 20\" MaxLength=\"22\" />"
			+ "<Label def:Name=\"lblPO\" Text=\"PO Number\" Location=\"10, 34\" Size=\"150, 16\" />"
			+ "</Controls></TabPage></Controls></TabControl></Controls></tiuwcc:TcDynamicPanel></MyXaml>";
		string map = "<EPP><EDFPrefix>AB</EDFPrefix><PrjVersion>1.0</PrjVersion><Transaction Name=\"Purchase Order\"><TokenIDs>"
			+ "<Token ID=\"100\" DataType=\"0\" SplitType=\"0\" MinLen=\"1\" MaxLen=\"22\" ElementSegment=\"BEG\" ElementPos=\"3\"/>"
			+ "</TokenIDs><Loops/></Transaction></EPP>";

		string xaml;
		new MyXaml2SilverlightXaml().Convert(form, map, out xaml);

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xaml);
		Assert.Equal("UserControl", doc.DocumentElement.LocalName);
		Assert.Contains("TabItem", xaml);
		Assert.Contains("T100", xaml);
		Assert.Contains("PO Number", xaml);
	}

	[Fact]
	public void TcEncodingMapsCodesAndDetectsFileEncodings()
	{
		Assert.Equal(65001, TcEncoding.GetEncoding(TcEncoding.EncodingType.utf_8).CodePage);
		Assert.Equal(1252, TcEncoding.GetEncoding(10).CodePage);

		string bom = Path.Combine(_dir, "bom.txt");
		// FF FE is the UTF-16 little-endian byte order mark, which is code page 1200. The ASCII
		// fallback is not used.
		File.WriteAllBytes(bom, new byte[] { 0xFF, 0xFE, 0x61, 0x00 });
		Assert.Equal(1200, TcEncoding.GetEncodingForFile(bom, Encoding.ASCII).CodePage);

		string xml = Path.Combine(_dir, "decl.xml");
		// With no byte order mark, the encoding has to come from the XML declaration, so
		// windows-1250 gives 1250.
		File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"windows-1250\"?><a/>", Encoding.ASCII);
		Assert.Equal(1250, TcEncoding.GetEncodingForFile(xml, Encoding.ASCII).CodePage);

		// A file another handle has open for reading is still detected.
		using (new FileStream(bom, FileMode.Open, FileAccess.Read, FileShare.Read))
			Assert.Equal(1200, TcEncoding.GetEncodingForFile(bom, Encoding.ASCII).CodePage);
	}

	[Fact]
	public void SaveWithEncodingWritesOrOmitsTheUtf8Bom()
	{
		string with = Path.Combine(_dir, "with.txt"), without = Path.Combine(_dir, "without.txt");

		TcEncoding.SaveWithEncoding(with, "abc", new UTF8Encoding(true));
		// The trailing true drops the byte order mark, even though this UTF8Encoding would emit
		// one.
		TcEncoding.SaveWithEncoding(without, "abc", new UTF8Encoding(true), true);

		Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, 0x61, 0x62, 0x63 }, File.ReadAllBytes(with));
		Assert.Equal(new byte[] { 0x61, 0x62, 0x63 }, File.ReadAllBytes(without));
	}

	[Fact]
	public void SessionDataKeepsItsRowInTheTypedDataSet()
	{
		// With the same three-argument constructor, "AsyncUser1" gives SessionId -2 while "bob"
		// gives -1. The typed row still carries the profile id.
		SessionData async = new SessionData(7, "AsyncUser1", "conn");
		Assert.Equal(-2, async.SessionId);
		Assert.Equal(7, async.DataSet.ttcSsnSession[0].CustProfileId);

		SessionData given = new SessionData(7, 42, "bob", "conn", "hj", "dw", "fr");
		Assert.Equal(42, given.SessionId);
		Assert.Equal("bob", given.UserName);
		Assert.Equal("fr", given.LanguageID);

		SessionData plain = new SessionData(3, "bob", "conn");
		Assert.Equal(-1, plain.SessionId);
	}
}
