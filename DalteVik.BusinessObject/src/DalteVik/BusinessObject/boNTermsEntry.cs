/*
 * Represents one line of an NTERMS listing: an active flag, an address, a terminal number, a list
 * of further terminal numbers, a terminal type and an optional comment. ParseNTermsRecord splits
 * the raw text on '#' to separate the comment and on ':' into up to four fields, then fills a new
 * entry through its property setters. Every property is stored as a string parameter: the bool and
 * int via ToString and TryParse, the list as XML through SerializerHelper, and the type enum as
 * its integer. Load and FromString fill an entry from saved XML instead.
 */
using System;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public class boNTermsEntry : BaseBusinessObject<boNTermsEntry>
    {
        public boNTermsEntry()
           : base(BusinessObjectType.NTermsEntry, 1, "NTERMS Entry")
        {
        }

        /// <summary>
        /// Takes values from NTERMS and converts them to a (read only) object
        /// </summary>
        /// <param name="value">example input valid***# comment</param>
        /// <returns>A boNTermsEntry object or null if something failed</returns>
        public static boNTermsEntry ParseNTermsRecord(string value)
        {
            // Null or empty text yields null instead of an entry.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else
            {
                // An active record has one # before its comment, an inactive one a leading # too;
                // the comment keeps any # of its own.
                string[] tokens = value.Split(new char[] { '#' }, value.StartsWith("#") ? 3 : 2);
                boNTermsEntry n = new boNTermsEntry();
                // A leading '#' marks the record inactive and shifts the address and the comment
                // one token to the right, as offset and pos below record.
                n.IsActive = !value.StartsWith("#");

                int offset;
                int pos;
                if (n.IsActive)
                {
                    offset = 0; //start at position 0 for address
                    pos = 1; //position for comments
                }
                else
                {
                    offset = 1; //start at position 1 for address because first is blank
                    pos = 2;
                }

                // Inactive input always splits into at least two tokens, so tokens[offset] exists.
                // A blank address, as in "#" or "#  # note", yields null.
                if (tokens[offset].Trim().Length == 0)
                {
                    return null; //no address? no results for you!
                }
                else
                {
                    string[] subTokens = tokens[offset].Split(new char[] { ':' }, 4);

                    if (subTokens.Length >= 1)
                        n.IP_Address = subTokens[0].Trim();

                    if (subTokens.Length >= 2)
                    {
                        int t = 0;
                        // A non-numeric terminal field leaves 0.
                        int.TryParse(subTokens[1], out t);
                        n.E4W_Terminal = t;
                    }

                    if (subTokens.Length >= 3)
                    {
                        System.Collections.Generic.List<int> nt = new System.Collections.Generic.List<int>();
                        // The field is split on spaces, and entries that do not parse are skipped;
                        // "4 5 x 6" gives [4, 5, 6].
                        string[] naTokens = subTokens[2].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string nai in naTokens)
                        {
                            int ai = 0;
                            if (int.TryParse(nai, out ai))
                            {
                                nt.Add(ai);
                            }
                        }
                        n.NA_Terminals = nt;
                    }

                    // Without a fourth field TerminalType is never set, and it reads back as
                    // Invalid.
                    if (subTokens.Length == 4)
                    {
                        switch (subTokens[3].Trim())
                        {
                            case "pc": n.TerminalType = TerminalTypeEnum.E4W; break;
                            case "dhcp": n.TerminalType = TerminalTypeEnum.E4W_DHCP; break;
                            case "symbol": n.TerminalType = TerminalTypeEnum.MobileDevice; break;
                            case "thin": n.TerminalType = TerminalTypeEnum.E4W_ThinClient; break;
                            default:
                                // Any other value whose untrimmed text begins with "ap" becomes
                                // AccessPoint; everything else becomes Invalid.
                                if (subTokens[3].StartsWith("ap")) { n.TerminalType = TerminalTypeEnum.AccessPoint; }
                                else { n.TerminalType = TerminalTypeEnum.Invalid; }
                                break;
                        }
                    }

                    if (tokens.Length == pos + 1) //comment is optional
                    {
                        n.Comment = tokens[pos];
                    }

                    return n;
                }
            }
        }

        public bool IsActive //#1
        {
            get
            {
                bool flag = false;
                // Anything other than a parsable "True" or "False" reads as false.
                bool.TryParse(Parameters.Get((int)Parameter.IsActive), out flag);
                return flag;
            }
            set { Parameters.Set((int)Parameter.IsActive, value.ToString()); }
        }
        public string IP_Address //#2
        {
            get { return Parameters.Get((int)Parameter.IP_Address); }
            set { Parameters.Set((int)Parameter.IP_Address, value); }
        }
        public int E4W_Terminal  //#3
        {
            get
            {
                int t = 0;
                int.TryParse(Parameters.Get((int)Parameter.E4W_Terminal), out t);
                return t;
            }
            set { Parameters.Set((int)Parameter.E4W_Terminal, value.ToString()); }
        }
        /// <summary>
        /// Stored as the XML that SerializerHelper produces for the list; each get deserializes
        /// that text again.
        /// </summary>
        public System.Collections.Generic.List<int> NA_Terminals  //#4 //Note XML Serializable Deserializable
        {
            get {
                SerializerHelper<System.Collections.Generic.List<int>> a = new SerializerHelper<System.Collections.Generic.List<int>>();
                return a.ToObject(Parameters.Get((int)Parameter.NA_Terminals)); 
            }
            set 
            {
                SerializerHelper<System.Collections.Generic.List<int>> a = new SerializerHelper<System.Collections.Generic.List<int>>();
                Parameters.Set((int)Parameter.NA_Terminals, a.ToXml(value)); 
            }
        }

        public enum TerminalTypeEnum { Invalid, E4W, E4W_DHCP, E4W_ThinClient, MobileDevice, AccessPoint };
        public TerminalTypeEnum TerminalType  //#5
        {
            get 
            { 
                int e = 0;
                // Stored as the enum's integer, for example "2" for E4W_DHCP. Unparsable text
                // gives 0, which is Invalid, and an undefined number such as 9 also maps to
                // Invalid.
                int.TryParse(Parameters.Get((int)Parameter.TerminalType), out e);
                if (Enum.IsDefined(typeof(TerminalTypeEnum), e))
                {
                    return (TerminalTypeEnum)e;
                }
                else
                {
                    return TerminalTypeEnum.Invalid;
                }
            }
            set { Parameters.Set((int)Parameter.TerminalType, ((int)value).ToString()); }
        }
        public string Comment //#6
        {
            get { return Parameters.Get((int)Parameter.Comment); }
            set { Parameters.Set((int)Parameter.Comment, value); }
        }

        #region Loading and Saving

        public bool Load(string DataFolder, string BucketId)
        {
            // The base class supplies the text; false means it did not parse to an NTermsEntry.
            return FromString(base.Load(DataFolder, BucketId));
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // Rejects a null parse or a foreign type before LoadInternal, leaving the current
            // values in place.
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
        /// Saved keys. Renumbering one would load stored data into a different property.
        /// </summary>
        private enum Parameter
        {
            Invalid = 0,
            IsActive = 1,
            IP_Address = 2,
            E4W_Terminal = 3,
            NA_Terminals = 4,
            TerminalType = 5,
            Comment = 6
        }
    }
}
