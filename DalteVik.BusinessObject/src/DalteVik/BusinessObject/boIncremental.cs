/*
 * Keeps persistent counters in Incremental.xml in the product data folder: a message counter, an
 * FTP counter and a dictionary of counters keyed by string. Each static GetNext method builds a
 * fresh instance, loads the file, increments one counter, saves the whole object back and returns
 * the new value, so every call is a full read-modify-write of the file. The dictionary is held as
 * XML text inside one parameter, written and read through SerializerHelper.
 */
using System;
using System.IO;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public class boIncremental : BaseBusinessObject<boIncremental>
    {
        public static int GetNextZetupInt(string pco)
        {
            int r;
            boIncremental inc = new boIncremental();
            inc.Load();
            SerializableDictionary<string, int> o = inc.GetZetupIntObject();
            // When no dictionary is stored and ToObject yields null, an empty one is used, so the
            // first request for any key returns 1.
            if (o == null) o = new SerializableDictionary<string, int>();
            // Example: with {"A": 3} stored, a call for "A" writes back 4 and returns 4, while a
            // new key "B" is added with 1 and returns 1.
            if (o.ContainsKey(pco))
            {
                o[pco] = o[pco] + 1;
            }
            else
            {
                o.Add(pco, 1);
            }
            r = o[pco];
            // The updated dictionary must be written back into the parameter before Save, or the
            // increment is lost.
            inc.SetZetupIntObject(o);
            inc.Save();
            return r;
        }
        public static int GetNextMessageInt()
        {
            int r;
            boIncremental inc = new boIncremental();
            inc.Load();
            // A missing or unparsable value reads as 0, so the first call on a fresh file returns
            // 1.
            inc.MessageInt = inc.MessageInt + 1;
            r = inc.MessageInt;
            inc.Save();
            return r;
        }

        public static int GetNextFtpInt()
        {
            int r;
            boIncremental inc = new boIncremental();
            inc.Load();
            inc.FtpInt = inc.FtpInt + 1;
            r = inc.FtpInt;
            inc.Save();
            return r;
        }


        public boIncremental()
           : base(BusinessObjectType.Incremental, 1, "Incremental Counter Object")
        {
        }

        public SerializableDictionary<string, int> GetZetupIntObject()
        {
            // The dictionary is kept as XML text in the ZetupListInt parameter; this method and
            // SetZetupIntObject are the read and write halves.
            SerializerHelper<SerializableDictionary<string, int>> a = new SerializerHelper<SerializableDictionary<string, int>>();
            return a.ToObject(Parameters.Get((int)Parameter.ZetupListInt));
        }

        public void SetZetupIntObject(SerializableDictionary<string, int> value)
        {
            SerializerHelper<SerializableDictionary<string, int>> a = new SerializerHelper<SerializableDictionary<string, int>>();
            Parameters.Set((int)Parameter.ZetupListInt, a.ToXml(value));
        }

        public int MessageInt //#1
        {
            get
            {
                int t = 0;
                int.TryParse(Parameters.Get((int)Parameter.MessageInt), out t);
                return t;
            }
            set { Parameters.Set((int)Parameter.MessageInt, value.ToString()); }
        }

        public int FtpInt //#3
        {
            get
            {
                int t = 0;
                int.TryParse(Parameters.Get((int)Parameter.FtpInt), out t);
                return t;
            }
            set { Parameters.Set((int)Parameter.FtpInt, value.ToString()); }
        }



        #region Loading and Saving

        public void Load()
        {
            // Without the file, an empty string is parsed. If that yields no object of this type,
            // the counters keep the fresh instance's values, and TryParse turns those into 0.
            string file = Path.Combine(PathHelper.GetProductDataPath(), "Incremental.xml");
            string s = string.Empty;
            if (File.Exists(file))
            {
                s = File.ReadAllText(file);
            }
            FromString(s);
        }
        public void Save()
        {
            string file = Path.Combine(PathHelper.GetProductDataPath(), "Incremental.xml");
            // Replaces the whole file, so every counter is rewritten on each increment.
            File.WriteAllText(file, this.ToString());
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // A null parse or an object of another type leaves the counters unchanged and returns
            // false.
            if (iBo == null || iBo.Type != (int)Type)
            {
                return false;
            }
            else
            {
                LoadInternal(iBo);
                return true;
            }
        }

        #endregion


        /// <summary>
        /// These numbers are the saved keys. Changing one would move stored counts into a different
        /// counter.
        /// </summary>
        private enum Parameter
        {
            Invalid = 0,
            MessageInt = 1,
            ZetupListInt = 2,
            FtpInt = 3
        }

    }
}
