/*
 * Holds one on/off flag per chat type, named after the ChatTypeTO letters, plus typeK.
 */
namespace Quatarex
{
    public class ChatState
    {
        public bool typeA;
        public bool typeF;
        public bool typeG;
        public bool typeQ;
        public bool typeP;
        public bool typeW;
        public bool typeK;
    }
}
