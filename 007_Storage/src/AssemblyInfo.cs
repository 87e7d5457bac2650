using System.Reflection;

[assembly: AssemblyCompany(AssemblyConstants.CompanyShort)]
[assembly: AssemblyVersion("4.610.0.0")]
