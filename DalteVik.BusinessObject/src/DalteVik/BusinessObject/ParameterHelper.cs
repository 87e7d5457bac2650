/*
 * Wraps a caller-supplied dictionary of integer keys to text values, adding missing-key handling,
 * renaming and a sorted copy. Every method works on the dictionary held in the field, which must
 * not be null.
 */
using System;
using System.Collections.Generic;

namespace DalteVik.BusinessObject
{
    public class ParameterHelper
    {
        private Helper.SerializableDictionary<int, String> parameters;
        /// <summary>
        /// Holds the key passed to the most recent Get, whether or not it was found, and is 0 until
        /// Get is first called.
        /// </summary>
        private int lastIdRetrieved;

        public ParameterHelper(Helper.SerializableDictionary<int, String> ParameterDictionary)
        {
            parameters = ParameterDictionary;
        }
        public void Remove(int ParameterId)
        {
            if (parameters.ContainsKey(ParameterId))
            {
                parameters.Remove(ParameterId);
            }
        }

        /// <summary>
        /// If the new key already exists, its value wins, and the old key is dropped either way.
        /// For example, renaming 1 to 2 in {1:"a",2:"b"} gives {2:"b"}.
        /// </summary>
        public void Rename(int OldParameterId, int NewParameterId)
        {
            if (parameters.ContainsKey(OldParameterId))
            {
                if (!parameters.ContainsKey(NewParameterId))
                {
                    this.Set(NewParameterId, this.Get(OldParameterId));
                }
                parameters.Remove(OldParameterId);
            }
        }
        public String Get(int ParameterId)
        {
            lastIdRetrieved = ParameterId;
            if (parameters.ContainsKey(ParameterId))
            {
                return parameters[ParameterId];
            }
            else
            {
                // A missing key reads as an empty string, so callers cannot tell it apart from a
                // stored empty value.
                return String.Empty;
            }
        }

        public void Set(int ParameterId, String Value)
        {
            if (parameters.ContainsKey(ParameterId))
            {
                parameters[ParameterId] = Value;
            }
            else
            {
                parameters.Add(ParameterId, Value);
            }
        }

        public int GetLastIdRetrieved()
        {
            return lastIdRetrieved;
        }

        public SortedDictionary<int, string> GetCopyOfDictionary()
        {
            SortedDictionary<int, string> temp = new SortedDictionary<int, string>();

            foreach (int key in parameters.Keys)
            {
                temp.Add(key, parameters[key]);
            }

            return temp;
        }
    }
}
