/*
 * One keyword chip in the main window: a Border that MainWindow.addKeyword fills, holding the
 * typed text, and/or mode, protect flag and the +words and -words split out of the text.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Quatarex
{
    public class KeyInfo : Border
    {
        public string keyword;
        public bool checkType;//true:and/false:or
        public bool protectType;
        public List<string> plusList = new List<string>();
        public List<string> minusList = new List<string>();

        public KeyConfigInfo getKeyConfigInfo()
        {
            KeyConfigInfo _keyConfigInfo = new KeyConfigInfo();
            _keyConfigInfo.keyword = keyword;
            _keyConfigInfo.checkType = checkType;
            _keyConfigInfo.protectType = protectType;
            return _keyConfigInfo;
        }
    }
}
