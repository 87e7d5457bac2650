/// <summary>
/// Holds constants that only the AssemblyInfo needs.
/// </summary>
internal static class AssemblyConstants
{
    // Used in AssemblyInfo
    public const string CompanyShort = "Brironix";

}
