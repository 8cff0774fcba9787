/*
 * Holds one system message for the main window: its kind (0 info, 1 error), text and time.
 */
using System;

namespace Quatarex
{
    public class SysInfo
    {
        public int type;//0:info/1:error
        public string message;
        public DateTime date;
    }
}
