using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;
using System.Security;

[assembly: CLSCompliant(true)]
[assembly: AllowPartiallyTrustedCallers]

[assembly: ComVisible(false)]

internal
    static class
    AssemblyConstants
{
    public
        const
            string
            CompanyShort = "Brironix";
}
