/*
 * The stored form of one keyword chip: its text as typed, and/or mode and protect flag.
 */
namespace Quatarex
{
    public class KeyConfigInfo
    {
        public string keyword;
        public bool checkType;//true:and/false:or
        public bool protectType;
    }
}
