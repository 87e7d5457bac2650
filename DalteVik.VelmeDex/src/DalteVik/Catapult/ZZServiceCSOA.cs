/*
 * Splits an outgoing message into headed pieces and sends each over the held link. It then reads a
 * four-character count prefix from the last reply and requests any further reply pieces, joining
 * them into one response. The link must be given through the constructor that takes it before
 * Transmit is called, because the parameterless one leaves it null. Dispose only drops the
 * reference to the link.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using DalteVik.Helper;

namespace DalteVik.Catapult
{
    class ZZServiceCSOA : IZZService, IDisposable
    {
        /// <summary>
        /// Link used for every send and follow-up request; cleared by Dispose.
        /// </summary>
        private EagleTcp eagleTcp = null;
        private int _MAX_CHUNK_SIZE = 4000;

        private EagleConfiguration ec = new EagleConfiguration();

        // Track whether Dispose has been called.
        private bool disposed = false;

        public ZZServiceCSOA()
        {
        }

        public ZZServiceCSOA(EagleTcp etcp)
        {
            eagleTcp = etcp;
        }

        public bool Transmit(string message, out string response, bool binary, AvailableCommands request, out string rawPreamble)
        {
            string EAGLE_FLAG;
            string EAGLE_RESPONSE;

            EAGLE_FLAG = "";
            EAGLE_RESPONSE = "";
            response = "";
            rawPreamble = "";

            string head = string.Empty;
            string tail = string.Empty;

            // Let's check how many chunks we need, chunk size is 4K
            int number_of_chunks = (message.Length + (_MAX_CHUNK_SIZE - 1)) / _MAX_CHUNK_SIZE;
            // Pieces are counted by rounding up, so 8001 characters give (8001 + 3999) / 4000 = 3
            // pieces; anything over ten is refused before a single piece is sent.
            if (number_of_chunks > 10)
            {
                return false; // return to be used when transmission message is more then 10 Chunks
            }

            for (int i = 0; i < number_of_chunks; i++)
            {
                // Characters left from this piece's start, capped at the piece size; for 8001
                // characters the third piece gets 8001 - 8000 = 1.
                int chunk_size = message.Length - (i * _MAX_CHUNK_SIZE);
                if (chunk_size > _MAX_CHUNK_SIZE)
                {
                    chunk_size = _MAX_CHUNK_SIZE;
                }
                tail = message.Substring(i * _MAX_CHUNK_SIZE, chunk_size);
                // Every piece but the last gets a CBQ header ending in its 1-based index and the
                // total, two digits each, so the first of three ends in 0103.
                if (i + 1 < number_of_chunks)
                {
                    head = "ZZSERVERXXCBQ0000" + (i + 1).ToString("00") + number_of_chunks.ToString("00");
                }
                else
                {
                    // Only the last piece's header depends on the requested command.
                    switch (request)
                    {
                        case AvailableCommands.EXE:
                            head = "ZZSERVERXXEXE0101" + (i + 1).ToString("00") + number_of_chunks.ToString("00");
                            break;
                        case AvailableCommands.CBQ:
                            head = "ZZSERVERXXCBQ0101" + (i + 1).ToString("00") + number_of_chunks.ToString("00");
                            break;
                        case AvailableCommands.CBR:
                            head = "ZZSERVERXXCBR0101" + (i + 1).ToString("00") + number_of_chunks.ToString("00");
                            break;
                        case AvailableCommands.HEL:
                            head = "ZZSERVERXXHEL0101" + (i + 1).ToString("00") + number_of_chunks.ToString("00");
                            break;
                        default:
                            // A request kind with no CSOA header is not sent.
                            return false;
                    }

                }
                head += tail;
                // response is overwritten on each send, so only the reply to the final piece is
                // kept and parsed below.
                if (!eagleTcp.Transmit(head, out response, out EAGLE_FLAG, out EAGLE_RESPONSE, binary))
                {
                    return false;
                }
            }

            int chunks_recieved;
            if (response.Length < 4)
            {
                return false;
            }
            // TryParse leaves 0 on non-numeric text, so a bad prefix yields an empty follow-up
            // loop.
            int.TryParse(response.Substring(0, 2), out chunks_recieved);
            int.TryParse(response.Substring(2, 2), out number_of_chunks);
            rawPreamble = response.Substring(0, 4);
            response = response.Substring(4);

            // For a prefix of 0103, pieces 2 and 3 are requested with CBR headers, and each one's
            // own four-character prefix is cut off before appending.
            for (int i = chunks_recieved + 1; i <= number_of_chunks; i++)
            {
                head = "ZZSERVERXXCBR0000" + i.ToString("00") + number_of_chunks.ToString("00");
                string chunk;
                if (!eagleTcp.Transmit(head, out chunk, out EAGLE_FLAG, out EAGLE_RESPONSE, binary))
                {
                    return false;
                }
                response += chunk.Substring(4);
            }

            return true;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing after the first.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    eagleTcp = null;
                }

                // Note disposing has been done.
                disposed = true;
            }
        }
    }
}
