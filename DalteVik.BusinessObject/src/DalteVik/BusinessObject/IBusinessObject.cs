/*
 * The common surface of every record: a text id, a type number, a version, a name and
 * integer-keyed text parameters.
 */
using Helper = DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public interface IBusinessObject
    {
        string Id { get; set; }
        int Type { get; set; }
        int Version { get; set; }
        string Name { get; set; }
        Helper.SerializableDictionary<int, string> Parameters { get; set; }
    }
}
