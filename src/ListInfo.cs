/*
 * Pairs a parsed LogInfo with its chat type number (0 to 5, as the constants list) and two result
 * flags for one list row.
 */
namespace Quatarex
{
    public class ListInfo
    {
        public const int TYPE_A = 0;
        public const int TYPE_F = 1;
        public const int TYPE_G = 2;
        public const int TYPE_Q = 3;
        public const int TYPE_P = 4;
        public const int TYPE_W = 5;

        public int type;//0:エリア/1:フィールド/2:ギルド/3:ユニオン/4:パーティ/5:個チャ
        public LogInfo logInfo;
        public bool keyResult;
        public bool protectResult;
    }
}
