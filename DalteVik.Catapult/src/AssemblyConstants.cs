/*
 * Sets the assembly's company attribute from a shared constant and leaves its configuration
 * attribute empty.
 */
using System.Reflection;

[assembly: AssemblyCompany(AssemblyConstants.CompanyShort)]
[assembly: AssemblyConfiguration("")]

internal static class AssemblyConstants
{
    public const string CompanyShort = "Brironix";
}
