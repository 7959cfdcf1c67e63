using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ObbeTor")]
[assembly: AssemblyDescription("ObbeTor cloud storage sync client")]
[assembly: AssemblyCompany("Lanverio")]
[assembly: AssemblyProduct("ObbeTor")]
[assembly: AssemblyCopyright("Copyright © Lanverio 2026")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("MiteNia.Tests")]
