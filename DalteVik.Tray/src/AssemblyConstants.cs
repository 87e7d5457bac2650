/*
 * Holds one shared string constant for the assembly's code.
 */
using System.Runtime.CompilerServices;

internal static class AssemblyConstants
{
    public const string CompanyShort = "Brironix";
}
