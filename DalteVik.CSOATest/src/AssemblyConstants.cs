/*
 * Provides a single shared string constant for use elsewhere in the assembly.
 */
using System.Runtime.CompilerServices;

internal static class AssemblyConstants
{
    public const string CompanyShort = "Brironix";
}
