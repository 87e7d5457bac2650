using System;
using System.Reflection;
using System.Runtime.CompilerServices;

//
// Version Information
// ===================
// Where applicable, assembly and file versions should take the format of 
//    <major>.<minor>.<build>.<revision>
// 
// The following guidelines may apply:
//    Increment major release                - Development loop, usually when migrating to a
//                                           - new product release iteration
//    Increment minor release                - Feature release loop
//    Increment build number                  - During active development cycle (Development Build)
//    Increment revision beyond 9999 or when 
//    appropriate during source code check-in 
//    outside development cycle               - Committed Revision (e.g. Bugfix Release)
// 
// Update Assembly Version and File Version
// ========================================
// The AssemblyVersion applies to a discrete assembly inside the product.
// 
// The AssemblyFileVersion applies to the revision of the all code in the 
//  build segment.  This AssemblyFileVersion must be updated on every 
//  committed revision to ensure consistency in the file properties.
//

// 
// Assembly Version and File Version. See "Update Assembly Version and File Version" above.
// 
[assembly: AssemblyVersion("7.13.0.0")]
[assembly: AssemblyFileVersion("7.13.0.0")]

//
// Company Name (Include a record per assembly)
//
internal static class AssemblyConstants
{
	public const string CompanyShort = "Brironix";
}
