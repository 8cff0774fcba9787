/*
 * Holds one channel marker per chat type a log line may carry; TYPE_W has the same text as
 * ChatTypeFrom.TYPE_ID.
 */
namespace Quatarex
{
    public class ChatTypeTO
    {
        public static string TYPE_A = "AREA";
        public static string TYPE_F = "FIELD";
        public static string TYPE_G = "GUILD";
        public static string TYPE_Q = "UNION";
        public static string TYPE_P = "PARTY";
        public static string TYPE_W = "ID:";
    }
}
