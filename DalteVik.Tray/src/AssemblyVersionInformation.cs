using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

[assembly: AssemblyFileVersion("16.1.15.%WSP%")]
[assembly: AssemblyCompany("Brironix Software Corporation")]
[assembly: AssemblyProduct("Brironix Software Corporation")]
[assembly: AssemblyCopyright("Copyright © 2019 Brironix Software Corporation")]
[assembly: AssemblyVersion("4.610.0.0")]
[assembly: AssemblyInformationalVersion("16.1.0.0")]
