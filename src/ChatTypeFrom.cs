/*
 * Holds the text markers that show who a chat log line comes from.
 */
namespace Quatarex
{
    public class ChatTypeFrom
    {
        public static string TYPE_ID = "ID:";
        public static string TYPE_SYS = "SYSTEM";
    }
}
