using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("DranonoIntSvcs")]
[assembly: AssemblyDescription("Transaction Manager On-Line Integration Services (per-user program)")]
[assembly: AssemblyProduct("Transaction Manager Integration Services")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
