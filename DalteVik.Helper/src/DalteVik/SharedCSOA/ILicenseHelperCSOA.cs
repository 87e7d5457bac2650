/*
 * Declares a helper that reads a licence string and accepts a new one through a set-only property.
 */
namespace DalteVik.SharedCSOA
{
    public interface ILicenseHelperCSOA
    {
        string ReadCsoaLicense();
        string CSOALicense { set; }
    }
}
