/*
 * Requires a text-keyed dictionary of nested SerialBusinessObject children.
 */
using System;
using Helper = DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public interface IBusinessObjectSerial
    {
        Helper.SerializableDictionary<String, SerialBusinessObject> SerialBusinessObjects { get; set; }
    }
}
