/*
 * Copies bytes between files, streams and strings. StreamToStream does the copying for both file
 * helpers. Conversions between strings and bytes use Encoding.Default.
 */
using System;
using System.Text;
using System.IO;

namespace DalteVik.Helper
{
    public class StreamHelper
    {
        public static void FileToStream(string ReadFile, Stream WriteStream)
        {
            Stream ReadStream = File.OpenRead(ReadFile);
            StreamToStream(ReadStream, WriteStream);
            // StreamToStream has already closed both streams, so these Close calls act on closed
            // streams, and closing a stream a second time has no effect.
            WriteStream.Close();
            ReadStream.Close();
        }

        public static void StreamToFile(Stream ReadStream, string WriteFile)
        {
            Stream WriteStream = File.Create(WriteFile);
            StreamToStream(ReadStream, WriteStream);
            WriteStream.Close();
            ReadStream.Close();
        }

        public static void StreamToStream(Stream ReadStream, Stream WriteStream)
        {
            int messageSize = 4096;
            byte[] buffer = new byte[messageSize];
            // Read returning 0 marks the end of the stream; a short read just writes fewer bytes
            // on that pass.
            int bytesRead = ReadStream.Read(buffer, 0, messageSize);
            while (bytesRead > 0)
            {
                WriteStream.Write(buffer, 0, bytesRead);
                bytesRead = ReadStream.Read(buffer, 0, messageSize);
            }
            // Both streams are closed here, including the one the caller passed in, so callers
            // cannot use either stream afterwards.
            ReadStream.Close();
            WriteStream.Close();
        }

        public static string StreamToString(Stream ReadStream)
        {
            string retval = String.Empty;
            int messageSize = 256;
            // The buffer has one spare byte that is never filled, because each read asks for at
            // most 256 bytes.
            byte[] buffer = new byte[messageSize + 1];
            int bytesRead;
            while ((bytesRead = ReadStream.Read(buffer, 0, messageSize)) > 0)
            {
                retval += Encoding.Default.GetString(buffer, 0, bytesRead);
            }
            // Only trailing NULs are removed, so "OK\0\0" becomes "OK" while a NUL inside the text
            // stays; the stream is left open.
            return retval.TrimEnd('\0');
        }

        public static Stream StringToStream(string ReadString)
        {
            byte[] toStreamArray = Encoding.Default.GetBytes(ReadString);
            // The new stream starts at position 0 and can be read at once; passing it to
            // StreamToString returns the original text, since both methods use the same encoding.
            MemoryStream msWrite = new MemoryStream(toStreamArray);
            return msWrite;
        }
    }
}
