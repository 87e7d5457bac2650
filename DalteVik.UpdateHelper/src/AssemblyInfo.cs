using System.Reflection;
using System.Resources;
using System.Security.Permissions;

[assembly: AssemblyCompany(AssemblyConstants.CompanyShort)]
[assembly: AssemblyVersion(AssemblyInfo.VersionStr)]

class AssemblyInfo
{
    public const string VersionStr = "4.610.0.0";
}
