using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ObveNo")]
[assembly: AssemblyDescription("Phishing link warnings for the mail client")]
[assembly: AssemblyProduct("ObveNo")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("ObveNo.Tests")]
