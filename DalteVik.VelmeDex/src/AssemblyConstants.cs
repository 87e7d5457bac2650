/// <summary>
/// Holds a company short-name constant visible only inside this assembly.
/// </summary>
internal static class AssemblyConstants
{
    public const string CompanyShort = "Brironix";
}
