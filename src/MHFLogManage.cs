/*
 * Holds the chat log read state; LogFileAccess reads targetAllStartCount and writes the file time
 * and line count.
 */
using System;
using System.Collections.Generic;

namespace Quatarex
{
    public class MHFLogManage
    {
        public DateTime targetFiledate;
        public List<String> targetAllLines;
        public int targetAllStartCount;
        public int targetAllLastCount;
    }
}
