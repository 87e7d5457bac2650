/*
 * Requires a text-keyed dictionary of InternalBusinessObject entries, for types that have a
 * parameterless constructor.
 */
using Helper = DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public interface IBusinessObjectBase<T> where T : new()
    {
        Helper.SerializableDictionary<string, InternalBusinessObject> BusinessObjects { get; set; }
    }
}
