// Stand-in for Aspose.Email's MboxrdStorageReader (Aspose.Email is commercial and not to be had here):
// reads an mboxrd file one message a call, each parsed by MimeKit.
using System.IO;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    public class MboxrdStorageReader
    {
        private Stream stream;
        private bool inMessage;

        /// <summary>
        /// The reader never closes the stream: its caller does.
        /// </summary>
        public MboxrdStorageReader(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The next message, with mboxrd's ">From " quoting undone; null at the end, or when the file holds
        /// no "From " line. A message is read past before it is parsed, so a bad one throws only once.
        /// </summary>
        public MailMessage ReadNextMessage()
        {
            MemoryStream message = inMessage ? new MemoryStream() : null;
            byte[] line;
            while ((line = ReadLine()) != null)
            {
                if (IsFromLine(line, 0))
                {
                    inMessage = true;
                    if (message != null)
                    {
                        break;
                    }
                    message = new MemoryStream();
                }
                else if (message != null)
                {
                    int quotes = 0;
                    while (quotes < line.Length && line[quotes] == '>')
                    {
                        quotes++;
                    }
                    int skip = quotes > 0 && IsFromLine(line, quotes) ? 1 : 0;
                    message.Write(line, skip, line.Length - skip);
                }
            }
            if (line == null)
            {
                inMessage = false;
            }
            if (message == null)
            {
                return null;
            }
            message.Position = 0;
            return new MailMessage(MimeMessage.Load(message));
        }

        private static bool IsFromLine(byte[] line, int start)
        {
            string from = "From ";
            if (line.Length - start < from.Length)
            {
                return false;
            }
            for (int i = 0; i < from.Length; i++)
            {
                if (line[start + i] != from[i])
                {
                    return false;
                }
            }
            return true;
        }

        private byte[] ReadLine()
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                line.WriteByte((byte)b);
                if (b == '\n')
                {
                    break;
                }
            }
            return line.Length == 0 ? null : line.ToArray();
        }
    }
}
