/*
 * Contract for getting a default manifest and looking up a product version by id.
 */
using DalteVik.Helper;

namespace DalteVik.VelmeDex
{
    public interface IManifestHeler
    {
        Manifest GetDefaultManifest();

        string GetProductVersion(string productId);
    }
}
