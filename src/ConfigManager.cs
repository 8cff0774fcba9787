/*
 * Every setting of the program, shared by the main window, the settings dialog and MediaManager.
 * ConfigManagerAccess writes the public fields to the settings file and reads them back; the
 * initial values are the settings of a first start. The colours have no editor, so they are
 * fixed read-only properties and stay out of the file.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Quatarex
{
    public class ConfigManager
    {
        //ウィンドウ
        public double layoutWindowOpacityDefault = 1.0;
        public double layoutWindowLeft = 100;
        public double layoutWindowTop = 100;
        public double layoutWindowHeight = 400;
        public double layoutWindowWidth = 420;
        public double layoutRowDefinitionOption = 150;

        //チャットリスト
        public ChatState chatState = new ChatState() { typeA = true, typeF = true, typeG = true, typeQ = true, typeP = true, typeW = true, typeK = true };
        public RingtoneState ringtoneState = new RingtoneState();
        public bool ringtoneMute = true;
        public bool twitterMute = true;
        public bool checkType = false;
        public bool protectType = false;
        public List<KeyConfigInfo> keyList = new List<KeyConfigInfo>();
        public string myids = "";

        //チャットログ
        public string targetFolder = "";
        public string targetPattern = "*.txt";
        public int targetReadInterval = 1000;//ms
        public bool testMode = false;

        //リスト
        public int listMaxCount = 100;
        public double listFontSize = 12;

        //着信音
        public string ringtoneFile = "";
        public int ringtoneInterval = 3;//秒
        public double ringtoneVolume = 0.5;//0～1

        //システムメッセージ
        public double systemFontSize = 12;
        public double systemFontOpacity = 1.0;
        public int systemMessageInterval = 5;//秒

        //Twitter
        public string twitterApiUrl = "https://api.twitter.com/";
        public string twitterCommand = "!tw";
        public string twitterHash = " #Quatarex";
        public string twitterConsumerKey = "";
        public string twitterConsumerSecret = "";
        public bool twitterStatus = false;
        public string twitterAccessToken = "";
        public string twitterAccessTokenSecret = "";

        //色(固定)
        [XmlIgnore] public SolidColorBrush listFontColorBrushA { get { return Brushes.White; } }
        [XmlIgnore] public SolidColorBrush listFontColorBrushF { get { return Brushes.LightGreen; } }
        [XmlIgnore] public SolidColorBrush listFontColorBrushG { get { return Brushes.Orange; } }
        [XmlIgnore] public SolidColorBrush listFontColorBrushQ { get { return Brushes.Yellow; } }
        [XmlIgnore] public SolidColorBrush listFontColorBrushP { get { return Brushes.DeepSkyBlue; } }
        [XmlIgnore] public SolidColorBrush listFontColorBrushW { get { return Brushes.Violet; } }
        [XmlIgnore] public SolidColorBrush listBGBrushDefault { get { return Brushes.Black; } }
        [XmlIgnore] public SolidColorBrush listBGBrushFocus { get { return Brushes.DimGray; } }
        [XmlIgnore] public SolidColorBrush systemFontColorBrushInfo { get { return Brushes.White; } }
        [XmlIgnore] public SolidColorBrush systemFontColorBrushError { get { return Brushes.Red; } }
    }
}
