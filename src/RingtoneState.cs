/*
 * Holds a second, separate set of per-chat-type flags with the same letters as ChatState.
 */
namespace Quatarex
{
    public class RingtoneState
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
