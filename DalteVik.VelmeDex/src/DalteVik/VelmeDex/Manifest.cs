/*
 * Maps each manifest section name to its key/value entries.
 */
using System.Collections.Generic;

namespace DalteVik.VelmeDex
{
    public class Manifest : Dictionary<string, Dictionary<string, string>>
    {
        public Manifest() { }
    }
}
