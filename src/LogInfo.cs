/*
 * Holds one parsed chat log line: sender ID and name, message text, time, and a type number, 0 to
 * 5 for chat channels or 7 for system lines.
 */
using System;

namespace Quatarex
{
    public class LogInfo
    {
        public const int TYPE_A = 0;
        public const int TYPE_F = 1;
        public const int TYPE_G = 2;
        public const int TYPE_Q = 3;
        public const int TYPE_P = 4;
        public const int TYPE_W = 5;

        public const int TYPE_S = 7;

        public int type;//0:area/1:feild/2:guild/3:union/4:party/5:whisper/7:system
        public string id;
        public string name;
        public string message;
        public DateTime date;
    }
}
