// Stand-in for Aspose.Email's MapiMessage (Aspose.Email is commercial and not to be had here): the message
// as it goes into a PersonalStorage folder.
namespace Aspose.Email.Mapi
{
    public class MapiMessage
    {
        internal MailMessage Message;

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return new MapiMessage { Message = message };
        }
    }
}
