/*
 * Keeps each chat kind's three-character bracketed label in static strings shared by every caller.
 */
namespace Quatarex
{
    public class ChatType
    {
        public static string TYPE_A = "(A)";
        public static string TYPE_F = "(F)";
        public static string TYPE_G = "(G)";
        public static string TYPE_Q = "(Q)";
        public static string TYPE_P = "(P)";
        /// <summary>
        /// This label brackets a space, not a letter.
        /// </summary>
        public static string TYPE_W = "( )";
        public ChatType()
        {
        }
    }
}
