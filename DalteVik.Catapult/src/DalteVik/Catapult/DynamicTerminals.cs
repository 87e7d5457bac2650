/*
 * Models the two kinds of dynamic terminal a client can announce to the server. Each kind builds a
 * one-line handshake from an encoded terminal number, a type word and a GUID. EsoaTerminal always
 * reports number 999. DhcpTerminal takes a number from the caller and keeps it only if it falls in
 * fixed ranges. It encodes numbers of 1000 and up as three characters, so the number part of the
 * handshake is always three characters wide.
 */
namespace DalteVik.Catapult
{
    public class EsoaTerminal : IDynamicTerminal
    {
        private string _terminalGuid = string.Empty;
        /// <summary>
        /// Fixed at 999 and never changed. Because 999 is above zero, EagleTcp always sends the
        /// handshake for an ESOA terminal.
        /// </summary>
        private int _terminalNumber = 999;

        public EsoaTerminal(string DhcpGuid)
        {
            TerminalGuid = DhcpGuid;
        }

        public string TerminalGuid
        {
            get { return _terminalGuid; }
            set
            {
                _terminalGuid = value;
                // A null GUID is stored as empty, so TerminalGuid never returns null. The
                // handshake then ends with the type word and a trailing space.
                if (_terminalGuid == null)
                {
                    _terminalGuid = string.Empty;
                }
            }
        }

        public int TerminalNumber
        {
            get { return _terminalNumber; }
        }

        public string TerminalNumberEncoded()
        {
            // Matches _terminalNumber, so an ESOA handshake reads "999 esoa " followed by the
            // GUID.
            return "999";
        }

        public DynamicTerminalType TerminalType
        {
            get { return DynamicTerminalType.ESOA; }
        }

        public string TcpHandshakeString()
        {
            return TerminalNumberEncoded() + " esoa " + TerminalGuid;
        }

    }

    public class DhcpTerminal : IDynamicTerminal
    {
        /// <summary>
        /// Stays 0 when the constructor's number is rejected. EagleTcp skips the terminal handshake
        /// for a number of 0, and the number then encodes as "000".
        /// </summary>
        private int _terminalNumber = 0;
        private string _terminalGuid = string.Empty;


        public DhcpTerminal(int DhcpTerminal, string DhcpGuid)
        {
            // The bool result is ignored, so an out-of-range number leaves _terminalNumber at 0
            // without any error.
            SetTerminalNumber(DhcpTerminal);
            TerminalGuid = DhcpGuid;
        }

        public int TerminalNumber
        {
            get { return _terminalNumber; }
        }

        public string TerminalNumberEncoded()
        {

            try
            {
                // Numbers below 1000 are zero-padded to three digits, for example 20 gives "020".
                if (TerminalNumber < 1000)
                {
                    return TerminalNumber.ToString("000");
                }

                string useableLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ";
                string useableCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                // The offset from 1000 is split into three base-36 digits. For 1000 the offset is
                // 0, giving "A00". For 4999 the offset is 3999 = 3*1296 + 3*36 + 3, giving "D33".
                // For 8000 the offset is 7000 = 5*1296 + 14*36 + 16, giving "FEG".
                int x = (TerminalNumber - 1000) / (36 * 36);
                int y = ((TerminalNumber - 1000) % (36 * 36)) / 36;
                int z = ((TerminalNumber - 1000) % (36 * 36)) % 36;

                string TerminalNumberEncoded = "";

                // An index outside an alphabet falls back to '0'. For accepted numbers x is at
                // most 6 (8999 gives 'G'), and y and z are at most 35.
                if (x < 0 || x > useableLetters.Length - 1)
                {
                    TerminalNumberEncoded = TerminalNumberEncoded + "0";
                }
                else
                {
                    TerminalNumberEncoded = TerminalNumberEncoded + useableLetters[x];
                }

                if (y < 0 || y > useableCharacters.Length - 1)
                {
                    TerminalNumberEncoded = TerminalNumberEncoded + "0";
                }
                else
                {
                    TerminalNumberEncoded = TerminalNumberEncoded + useableCharacters[y];
                }

                if (z < 0 || z > useableCharacters.Length - 1)
                {
                    TerminalNumberEncoded = TerminalNumberEncoded + "0";
                }
                else
                {
                    TerminalNumberEncoded = TerminalNumberEncoded + useableCharacters[z];
                }
                return TerminalNumberEncoded;
            }
            catch
            {
                // Any exception yields the same text as an unassigned number.
                return "000";
            }
        }

        /// <summary>
        /// The range bounds are inclusive. For example 899 and 920 are kept, 900 is rejected, and
        /// so are 5000 and 9000. A rejected number is not stored.
        /// </summary>
        private bool SetTerminalNumber(int TerminalNumber)
        {
            // The valid ranges of terminal numbers are:
            // 20 - 899
            // 920 - 979
            // 1000 - 4999
            // 8000 - 8999
            if (TerminalNumber < 20)
            {
                return false;
            }
            else if (TerminalNumber > 899 && TerminalNumber < 920)
            {
                return false;
            }
            else if (TerminalNumber > 979 && TerminalNumber < 1000)
            {
                return false;
            }
            else if (TerminalNumber > 4999 && TerminalNumber < 8000)
            {
                return false;
            }
            else if (TerminalNumber > 8999)
            {
                return false;
            }
            else
            {
                _terminalNumber = TerminalNumber;
                return true;
            }
        }




        public string TerminalGuid
        {
            get { return _terminalGuid; }
            set
            {
                _terminalGuid = value;
                if (_terminalGuid == null)
                {
                    _terminalGuid = string.Empty;
                }
            }
        }

        public DynamicTerminalType TerminalType
        {
            get { return DynamicTerminalType.DHCP; }
        }

        public string TcpHandshakeString()
        {
            return TerminalNumberEncoded() + " dhcp " + TerminalGuid;
        }

    }
}
