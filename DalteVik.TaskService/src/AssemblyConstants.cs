using System.Reflection;

// Assembly-wide constants that will be compiled into any assembly that compiles this file.
// The defaults are placed there to ensure we keep this pattern.
internal static class AssemblyConstants
{
    public const string CompanyShort = "Brironix";
}
