using System.Reflection;

[assembly: AssemblyCompany(AssemblyConstants.CompanyShort)]
