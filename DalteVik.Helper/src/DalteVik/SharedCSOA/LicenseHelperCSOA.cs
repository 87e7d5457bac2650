/*
 * Reads the license key from the settings file, checks and decodes it, and returns the decoded
 * text or an empty string. ReadCsoaLicense stores the raw key through the write-once CSOALicense
 * setter, then calls p_sDecryptLicenseKey. That method checks a checksum held in the first
 * character and picks one of five substitution tables from position 13. It maps positions 1 to 14
 * through that table and shifts the data positions back by an offset taken from position 1.
 * Failures come back as marker text, which ReadCsoaLicense turns into an empty string.
 */
namespace DalteVik.SharedCSOA
{
    using DalteVik.Helper;
    using System;
    using System.Text;
    public class LicenseHelperCSOA : ILicenseHelperCSOA
    {
        # region Private Members

        /// <summary>
        /// Has two roles: the index of the key's position-13 character in this string selects the
        /// table, and a mapped character that falls in this string blanks its position.
        /// </summary>
        const string smNULL = "#$%&()@[]{}";
        const string smKEY  = "01234ABCDEFGHIJKLMNOPQRSTUVWXYZ56789#$%&()@[]{}";

        private EagleConfiguration ec = new EagleConfiguration();
        private string _key = "";

        #endregion //Private Members

        # region Public Members

        public string ReadCsoaLicense()
        {
            string lLicenseKey = "";
            lLicenseKey = ec.Get3appsValue("CSOA", "LicenseKey", string.Empty);
            return RecognizeLicense(lLicenseKey);
        }

        /// <summary>
        /// Publishes and decodes a key read elsewhere (the service reads it under its own account).
        /// </summary>
        public string RecognizeLicense(string lLicenseKey)
        {
            if (string.IsNullOrEmpty(lLicenseKey))
                return string.Empty;

            // The raw key is stored before decoding, so even a key that fails to decode reaches
            // EagleConfiguration.CSOA_LICENSE.
            CSOALicense = lLicenseKey;

            string license = p_sDecryptLicenseKey(lLicenseKey);

            // Decoding failures return marker strings rather than throwing. Matching any of these
            // words, in any case, turns them into an empty result.
            if (license.ToLower().Contains("not") || license.ToLower().Contains("error") || license.ToLower().Contains("invalid"))
                return string.Empty;

            return license;
        }

        #endregion //Public Members

        /// <summary>
        /// Sums the character codes of the key and returns the smKEY character at index sum divided
        /// by the length of smKEY. Only the sum counts, so reordering the characters leaves the
        /// checksum unchanged. A sum large enough to point past the end of smKEY makes Substring
        /// throw.
        /// </summary>
        public static string ComputeCheckSum(string key)
        {
            int nsum = 0;
            for (int i = 0; i < key.Length; i++)
            {
                nsum = nsum + key.Substring(i, 1)[0];
            }
            return smKEY.Substring(nsum / smKEY.Length, 1);
        }
        private static string p_sRubric(int lRubric)
        {
            string lRubric1 = "";
            switch (lRubric)
            {
                case 0:
                    lRubric1 = "O7NH&I}56UDA3QJ(ZRPBG0#YVXW{LSEK1$F9@4[])TM2%C8"; break;
                case 1:
                    lRubric1 = "0U(M4Q}%YWTS1{7VN$2]L#86FBZJ[IGHKEXOCD9P53RA@)&"; break;
                case 2:
                    lRubric1 = "D%UZKBV5H[AOC#4JR$E)1{I}L7X]9P8&S0WG3M26N@FY(TQ"; break;
                case 3:
                    lRubric1 = "1{U5JL]HG#WVZMPCF2)83@94B$ETDIX0AS(KR7}%O[N6Q&Y"; break;
                case 4:
                    lRubric1 = "H2B[{MX4%)F&P$6@30YRZ}]GOIEA(1L7W5DS89NTQ#JCUVK"; break;
            }
            return lRubric1;
        }
        private static string p_sDecryptLicenseKey(string skey)
        {
          
            string sLicenseKey = "*** Not Decrypted ***";
            if (string.IsNullOrEmpty(skey))
                return "*** Not Decrypted ***";

            if (ComputeCheckSum(skey.Substring(1)) != skey[0].ToString())
            {
                sLicenseKey = "*** Invalid Checksum ***";
                return sLicenseKey;
            }

            // Keeps the index modulo 5 to pick one of the five tables, so index 7 becomes 7 - 5 =
            // 2. A character missing from smNULL gives -1, which selects no table.
            int nrub = smNULL.IndexOf(skey.Substring(13, 1)); nrub -= (nrub / 5 * 5);

            string sKeyRub = skey;
            int npos = 0; string ss = ""; int i = 1;
            // Position 0 holds the checksum and position 13 the table selector, and neither is
            // mapped. Every other character is looked up in the chosen table, and the smKEY
            // character at that index replaces it, or a space does when that character is in
            // smNULL. The key must be at least 15 characters long, or Substring throws.
            for (i = 1; i < 15; i++)
            {
                if (i != 13)
                {
                    npos = p_sRubric(nrub).IndexOf(sKeyRub.Substring(i, 1)); ss = smKEY.Substring(npos, 1);
                    if (smNULL.IndexOf(ss, StringComparison.Ordinal) > -1)
                    {
                        char[] cArrayRub = sKeyRub.ToCharArray();
                        cArrayRub[i] = ' ';
                        sKeyRub = new string(cArrayRub);
                    }
                    else
                    {
                        char[] cArrayRub1 = sKeyRub.ToCharArray();
                        cArrayRub1[i] = ss.ToCharArray()[0];
                        sKeyRub = new string(cArrayRub1);
                    }
                }
            }
            // Positions 1 and 2 decode to offsets counted from index 22 of smKEY. Every data
            // position from 3 on is shifted back by the offset from position 1.
            int nsum = 0;
            int ALetterFound = 0;
            //'look for the A character
            nsum = smKEY.IndexOf(sKeyRub.Substring(1, 1)) - 22;
            ALetterFound = smKEY.IndexOf(sKeyRub.Substring(2, 1)) - 22;
            //'find A and B letter

            StringBuilder Final = new StringBuilder();
            for (i = 3; i < 13; i++)
            {
                // Blanked positions compare equal to a space and are dropped, so the decoded text
                // has between 0 and 10 characters.
                if (string.Compare(sKeyRub.Substring(i, 1), " ") > 0)
                {
                    npos = smKEY.IndexOf(sKeyRub.Substring(i, 1));
                    if (i / 2 > 0)
                    {
                        Final.Append(smKEY.Substring(npos - nsum, 1));
                    }
                    else
                    {
                        Final.Append(smKEY.Substring(npos - ALetterFound, 1));
                    }
                }

            }
            //Adjust the capitalization since it has just been decrypted
            string NewItemNew = Final.ToString();
            // Position 14 gives the expected length and case mode as its character code minus 65.
            // For example, D gives 3, so the decoded text must be 3 characters long and comes back
            // with its first letter upper case and the rest lower case. A value of 1 upper-cases a
            // single character, 0 leaves an empty result as it is, and any length mismatch yields
            // the length-error marker.
            int cap_lock = Convert.ToInt32(sKeyRub.Substring(14, 1)[0]) - 65;
            if (NewItemNew.Length == cap_lock)
            {
                if (cap_lock == 1)
                {
                    NewItemNew = NewItemNew.ToUpper();
                }
                else if (cap_lock > 1)
                {
                    NewItemNew = NewItemNew[0].ToString().ToUpper() + NewItemNew.Substring(1).ToLower();
                }
                sLicenseKey = NewItemNew;
            }
            else
            {
                sLicenseKey = "*** Length Error ***";
            }

            return sLicenseKey;
        }
        /// <summary>
        /// Write-only and set once: later values are ignored while _key holds text that is not
        /// blank. The setter also publishes the key to the static EagleConfiguration.CSOA_LICENSE.
        /// </summary>
        public string CSOALicense
        {
            set{

                if (string.IsNullOrWhiteSpace(_key))
                {
                    _key = value;
                    EagleConfiguration.CSOA_LICENSE = _key;
                }
            }
        }
    }

    /// <summary>
    /// The task service's way in to the CSOA licence check of LicenseHelperCSOA.
    /// </summary>
    public static class CSOALicenseDecrypter
    {
        public static string P_CSOALicenseDecryptor(string license)
        {
            return new LicenseHelperCSOA().RecognizeLicense(license);
        }
    }
}
