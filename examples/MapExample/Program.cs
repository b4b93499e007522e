using System;
using EldeNix.Map;

// EldeNix.Map example: writes the .xbsp XML of a .bsp plug-in definition and, given a MyXaml form
// with its map, the form as Silverlight XAML.
//   MapExample <plugin.bsp> [<form.myxaml> <map.xml> <out.xaml>]
public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length != 1 && args.Length != 4)
		{
			Console.Error.WriteLine("usage: MapExample <plugin.bsp> [<form.myxaml> <map.xml> <out.xaml>]");
			return 2;
		}
		CipParser parser = new CipParser();
		parser.Options = CipParser.CipParserOptions.CipSaveBsp | CipParser.CipParserOptions.CipTrapErrors;
		if (!parser.Parse(args[0]))
		{
			Console.Error.WriteLine(parser.Status);
			return 1;
		}
		Console.WriteLine("wrote " + parser.DestinationFileName);
		if (args.Length == 4)
		{
			new MyXaml2SilverlightXaml().ConvertFile(args[1], args[2], args[3]);
			Console.WriteLine("wrote " + args[3]);
		}
		return 0;
	}
}
