/*
 * Chat-log monitor window: on load it reads the settings, restores the window, checkbox and
 * keyword-chip state from them, and starts a background thread that polls a chat log file. Each
 * pass whose file write time has changed reads lines through LogFileAccess under logManageLock,
 * cuts each entry at fixed positions, and decides from the chat-list and ringtone flags, the
 * user's own ids and the keyword chips whether the line is listed, rings or is tweeted. Results
 * reach the UI thread only through Dispatcher.BeginInvoke. System messages become fading labels
 * stacked on a canvas, and list entries go to a capped stack panel where protected entries are
 * kept. On closing, the window state is copied back into the shared ConfigManager and saved unless
 * an error close cleared configWrite, and then the thread is told to stop.
 */
namespace Quatarex {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.IO;
    using System.Windows.Threading;
    using System.Web;

    using Quatarex.Twitter;


    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window {

		//-------------------------------------------
		// 参照フィールド
		//-------------------------------------------
		public MediaManager soundManager = null;
		/// <summary>
		/// Replaced as a whole by resetMHFLogManage and updated in place by checkMHFLogManage.
		/// Every call from the thread, the reload button or the settings dialog runs under
		/// logManageLock.
		/// </summary>
		public MHFLogManage mhfLogManage = null;
		/// <summary>
		/// The same instance is handed to MediaManager and SettingWindow, so values changed in the
		/// settings dialog are read here and by the log thread without reloading.
		/// </summary>
		public ConfigManager configManager = null;

		/// <summary>
		/// Loaded from configManager in Window_Loaded and stored back into it in Window_Closing.
		/// The checkbox handlers write the flags on the UI thread, and the log thread reads them
		/// for each parsed line.
		/// </summary>
		public ChatState listChatState;
		public RingtoneState listRingState;
		/// <summary>
		/// true suppresses every ringtone. It is toggled by btnRingtone_Click and copied to
		/// configManager.ringtoneMute only on close.
		/// </summary>
		public bool listRingStateMute;
		/// <summary>
		/// true disables tweeting from chat lines and hides the tweet input area. The settings
		/// dialog can force it back to true when Twitter is left unconfigured.
		/// </summary>
		public bool listTwitterMute;

		//-------------------------------------------
		// 個別フィールド
		//-------------------------------------------
		private Thread threadInstance = null;
		/// <summary>
		/// Goes false after any failure to find or read the log file. The log thread then waits and
		/// calls resetMHFLogManage again, and skips parsing until that succeeds.
		/// </summary>
		private bool logFileExist;
		/// <summary>
		/// Set by Window_Closing. The log thread checks it once per loop, right after its interval
		/// sleep.
		/// </summary>
		private bool threadEnd;
		/// <summary>
		/// Serialises resetMHFLogManage against the thread's parse pass, so targetFilepath and
		/// mhfLogManage are not swapped while lines are being read or parsed.
		/// </summary>
		private object logManageLock = new object();
		/// <summary>
		/// Set only after DataRead returns. processErrorClose clears it, so Window_Closing skips
		/// saving after an error.
		/// </summary>
		private bool configWrite;
		/// <summary>
		/// Full path returned by LogFileAccess.GetTargetFilePath. targetFilename holds its last
		/// backslash-separated segment.
		/// </summary>
		public	string targetFilepath = "";
		public	string targetFilename = "";

        private Quatarex.Twitter.TwitterUtils twitterUtils;

        private bool titleDragState;
		/// <summary>
		/// Cursor position inside the pressed title element, taken at mouse-down.
		/// </summary>
		private Point titleDragOffset;
		private bool resizeDragState;
		/// <summary>
		/// Distance from the cursor to the window's right and bottom edges, taken at mouse-down.
		/// </summary>
		private Point resizeDragOffset;

		/// <summary>
		/// Set by PreviewKeyDown and cleared by KeyUp of the keyword box, so Return can tell
		/// Shift+Enter (remove the last chip) from Enter (add a chip).
		/// </summary>
		private bool tbListChatKeywordLeftShift, tbListChatKeywordRightShift;
		/// <summary>
		/// Chips in the order they were added. Locked because the log thread copies it while the UI
		/// thread adds and removes chips.
		/// </summary>
		private List<KeyInfo> keyInfoList;

        /// <summary>
        /// Trimmed ids split from configManager.myids. A line whose sender id equals one of them
        /// counts as the user's own line.
        /// </summary>
        private string[] myidArray;

		//-------------------------------------------
		// WIS判定用定数
		//-------------------------------------------
		public static string WIS_MYWORD = "自分";
		public static string WIS_SOME2ME = ">";
		/// <summary>
		/// Compared with the single marker byte taken from a whisper's body to decide which side is
		/// the user.
		/// </summary>
		public static string WIS_ME2SOME = "<";
		/// <summary>
		/// Joins the speaker name and WIS_MYWORD into the name shown for whisper lines.
		/// </summary>
		public static string WIS_FROM_SEP = ">";

		//-------------------------------------------
		// コンストラクタ
		//-------------------------------------------
		public MainWindow() {
			this.InitializeComponent();
		}

		//-------------------------------------------
		// イベント処理
		//-------------------------------------------
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// Any exception during start-up shows a dialog and calls processErrorClose. If
			// DataRead itself failed, configWrite is still false, so the close does not write
			// default values over the settings file.
			string strMethodName = "Window_Loaded";
			try {
				// ポインタ設定
				this.btnListAllCheck.Cursor = Cursors.Hand;
				this.btnListAllNonCheck.Cursor = Cursors.Hand;
				this.cbListChatA.Cursor = Cursors.Hand;
				this.cbListChatF.Cursor = Cursors.Hand;
				this.cbListChatG.Cursor = Cursors.Hand;
				this.cbListChatQ.Cursor = Cursors.Hand;
				this.cbListChatP.Cursor = Cursors.Hand;
				this.cbListChatW.Cursor = Cursors.Hand;
				this.btnListAllCheck.Cursor = Cursors.Hand;
				this.btnListAllNonCheck.Cursor = Cursors.Hand;
				this.cbListRingA.Cursor = Cursors.Hand;
				this.cbListRingF.Cursor = Cursors.Hand;
				this.cbListRingG.Cursor = Cursors.Hand;
				this.cbListRingQ.Cursor = Cursors.Hand;
				this.cbListRingP.Cursor = Cursors.Hand;
				this.cbListRingW.Cursor = Cursors.Hand;
				this.btnListRingAllCheck.Cursor = Cursors.Hand;
				this.btnListRingAllNonCheck.Cursor = Cursors.Hand;
				this.resizeLabel.Cursor= Cursors.Hand;

				// システムメッセージ配置キャンバス
				Thickness thTemp1 = new Thickness(0, 0, 0, 0);
				this.SystemCanvas.Margin = thTemp1;


				// 内部リストの初期化
				this.keyInfoList = new List<KeyInfo>();

				// 設定ファイル読み込み
				this.configManager = ConfigManagerAccess.DataRead();
				// Saving on close is allowed only from here on, once a settings object exists to
				// write back.
				this.configWrite = true;

				// ウィンドウの位置、大きさ、透過度の設定
				this.Opacity = configManager.layoutWindowOpacityDefault;
				this.Left = configManager.layoutWindowLeft;
				this.Top = configManager.layoutWindowTop;
				this.Height = configManager.layoutWindowHeight;
				this.Width = configManager.layoutWindowWidth;

				// オプション領域の設定
				this.RowDefinitionOption.Height = new GridLength(configManager.layoutRowDefinitionOption);

				// 着信音状態を設定から読み込む
				this.listRingStateMute = configManager.ringtoneMute;
				// Gray marks muted and White marks active. btnRingtone_Click uses the same colours
				// when toggling.
				if (this.listRingStateMute) {
					titleBtnRingtone.Foreground = Brushes.Gray;
				} else {
					titleBtnRingtone.Foreground = Brushes.White;
				}

				// Twitter状態を設定から読み込む
				this.listTwitterMute = configManager.twitterMute;
				if (this.listTwitterMute) {
					titleBtnTwitter.Foreground = Brushes.Gray;
					// Collapses the tweet input area and shrinks the list's bottom margin to
					// match.
					twitterFieldMode(false);
				} else {
					titleBtnTwitter.Foreground = Brushes.White;
					twitterFieldMode(true);
				}

                // Twitter入力文字数の設定
                this.setTwitterSendLen();


				// チャットリスト状態を設定から読み込む
				this.listChatState = configManager.chatState;
				this.listRingState = configManager.ringtoneState;

				this.cbListChatA.IsChecked = this.listChatState.typeA;
				this.cbListChatF.IsChecked = this.listChatState.typeF;
				this.cbListChatG.IsChecked = this.listChatState.typeG;
				this.cbListChatQ.IsChecked = this.listChatState.typeQ;
				this.cbListChatP.IsChecked = this.listChatState.typeP;
				this.cbListChatW.IsChecked = this.listChatState.typeW;
				this.cbListChatK.IsChecked = this.listChatState.typeK;

				this.cbListRingA.IsChecked = this.listRingState.typeA;
				this.cbListRingF.IsChecked = this.listRingState.typeF;
				this.cbListRingG.IsChecked = this.listRingState.typeG;
				this.cbListRingQ.IsChecked = this.listRingState.typeQ;
				this.cbListRingP.IsChecked = this.listRingState.typeP;
				this.cbListRingW.IsChecked = this.listRingState.typeW;
				this.cbListRingK.IsChecked = this.listRingState.typeK;

                // 監視キャラ名の設定
                this.myidArray = configManager.myids.Split(new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < myidArray.Length; i++) {
                    myidArray[i] = myidArray[i].Trim();
                }

				// キーワードリスト状態を設定から読み込む
				this.cbListChatKeyCheck.IsChecked = this.configManager.checkType;
				this.cbListChatKeyProtect.IsChecked = this.configManager.protectType;
				// Each saved chip is rebuilt through addKeyword, which splits its text into plus
				// and minus words again. A saved text that yields no words is not re-added.
				// addKeyword also clears the keyword box each time.
				foreach (KeyConfigInfo keyConfigInfo in this.configManager.keyList) {
					this.addKeyword(keyConfigInfo.keyword, keyConfigInfo.checkType, keyConfigInfo.protectType);
				}

				// 音声マネージャの実体を生成
				this.soundManager = new MediaManager(configManager, this.titleMediaElement);

                // Twitterマネージャ生成と必要情報設定
                this.twitterUtils = new Quatarex.Twitter.TwitterUtils();
                this.twitterUtils.apiUrl = this.configManager.twitterApiUrl;
                // The access token pair is applied only when twitterStatus is true. The consumer
                // key and secret are passed separately on every UpdateStatusOAuth call.
                if (this.configManager.twitterStatus) {
                    twitterUtils.accessToken = this.configManager.twitterAccessToken;
                    twitterUtils.accessTokenSecret = this.configManager.twitterAccessTokenSecret;
                }


				// ログ取得設定
				this.resetMHFLogManage();
				this.threadEnd = false;
				this.threadInstance = new Thread(this.LogThreadProc);
				// As a background thread it does not keep the process alive after the window
				// closes.
				this.threadInstance.IsBackground = true;
				this.threadInstance.Start();

			} catch (Exception ex) {
				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append(strMethodName + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("初期処理で異常が発生しました。終了します。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

				this.processErrorClose();
			}
		}

		/// <summary>
		/// Selects the log file, reads it into a new MHFLogManage and publishes it. A missing
		/// folder setting or a MessageException from LogFileAccess leaves logFileExist false and
		/// posts an error system message. Any other exception shows a dialog and is rethrown to the
		/// caller.
		/// </summary>
		private void resetMHFLogManage() {
			string strMethodName = "resetMHFLogManage";

			try {

				// Cleared first, so a failure anywhere below leaves the file marked missing.
				this.logFileExist = false;
				try {
					// 対象のファイルパス設定
					if (configManager.targetFolder == null || configManager.targetFolder.Length == 0) {
						throw new MessageException("チャットログフォルダが設定されていません");
					}
					this.targetFilepath = LogFileAccess.GetTargetFilePath(configManager.targetFolder, configManager.targetPattern);

					// The file name is the last backslash-separated part; for example
					// "C:\logs\chat.txt" gives "chat.txt".
					string[] strCuts = this.targetFilepath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
					this.targetFilename = strCuts[strCuts.Length - 1];

					// ログ管理情報の取得
					MHFLogManage logManage = new MHFLogManage();
					logManage.targetAllLines = LogFileAccess.GetTargetFileAllLines(this.targetFilepath, logManage);
					// Published only after the read succeeded, so a failed read keeps the previous
					// mhfLogManage object.
					this.mhfLogManage = logManage;

					this.logFileExist = true;

					this.setSystmMessage(0, "対象のファイルを補足しました");

				} catch (MessageException mex) {
					this.setSystmMessage(1, mex.Message);
					return;
				}

			} catch (Exception ex) {

				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append(strMethodName + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("ログファイルの初期取得時に異常が発生しました。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

				throw;
			}
		}

		/// <summary>
		/// Copies targetAllLastCount into targetAllStartCount, then replaces targetAllLines with
		/// what LogFileAccess returns for the same MHFLogManage. The parse loop walks that list.
		/// Errors are handled in the same two tiers as resetMHFLogManage.
		/// </summary>
		private void checkMHFLogManage() {
			string strMethodName = "checkMHFLogManage";

			try {

				try {
					// ログ管理情報の追加取得
					this.mhfLogManage.targetAllStartCount = this.mhfLogManage.targetAllLastCount;
					this.mhfLogManage.targetAllLines = LogFileAccess.GetTargetFileAllLines(this.targetFilepath, this.mhfLogManage);

				} catch (MessageException mex) {

					// A MessageException marks the file missing. The thread then skips this pass's
					// parsing and goes through the retry path on the next loop.
					this.logFileExist = false;
					this.setSystmMessage(1, mex.Message);
					return;
				}

			} catch (Exception ex) {

				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append(strMethodName + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("ログファイルの追加取得時に異常が発生しました。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

				throw;
			}
		}

		/// <summary>
		/// Endless poll loop of the background thread. Each pass sleeps, recovers a missing file,
		/// and under logManageLock rereads and parses the log only when its last-write time has
		/// changed. It then queues list entries, ringtones and system messages to the UI thread. An
		/// uncaught exception ends the loop, shows a dialog from this thread and queues an error
		/// close that skips saving.
		/// </summary>
		private void LogThreadProc() {
			string strMethodName = "LogThreadProc";

			try {

				Stopwatch stopwatch = new Stopwatch();

				while (true) {

					//----------------------------------
					// 処理スキップ判定
					//----------------------------------

					// スリープ
					Thread.Sleep(this.configManager.targetReadInterval);

					// スレッド終了許可判定
					if (this.threadEnd) {
						break;
					}

					//----------------------------------
					// 各種チェック
					//----------------------------------
					if (logFileExist == false) {
						// 次の判定まで10秒待機
						Thread.Sleep(10 * 1000);

						// スリープ後チェック
						if (logFileExist == false) {
							// 再度ログファイルパス情報を取得
							lock (this.logManageLock) {
								this.resetMHFLogManage();
							}

							// 再取得後チェック
							if (logFileExist == false) {
								continue;
							}
						}
					}

					// 再読込で管理情報が差し替わらないよう、解析を終えるまで排他する
					lock (this.logManageLock) {
					// ファイルの存在を確認
					bool fileExist = System.IO.File.Exists(this.targetFilepath);
					// The file vanished since the last pass. Marking it missing routes the next
					// pass through the retry path.
					if (fileExist == false) {
						this.logFileExist = false;
						this.setSystmMessage(1, "読み込み中のチャットログファイルが存在しません");
						continue;
					}

					// MHFファイル構成情報取得のスキップ判定
					DateTime nowFiledate = System.IO.File.GetLastWriteTime(this.targetFilepath);
					// An unchanged last-write time means the file was not written since the last
					// pass, so the reread and parse are skipped.
					if (this.mhfLogManage.targetFiledate == nowFiledate) {
						continue;
					}

					// クラスの必要情報を更新
					this.mhfLogManage.targetFiledate = nowFiledate;

					// 処理時間計測開始
					stopwatch.Restart();

					// ログ解析と必要情報の設定
					this.checkMHFLogManage();
					if (logFileExist == false) {
						continue;
					}

					// 処理時間計測停止
					stopwatch.Stop();

					if (this.configManager.testMode) {
						TimeSpan ts = stopwatch.Elapsed;
						this.setSystmMessage(0, "ファイル読み込み時間[" + ts + "]");
					}

					// 処理時間計測開始
					stopwatch.Restart();

					//----------------------------------
					// 情報解析
					//----------------------------------
					if (this.mhfLogManage.targetAllLines.Count != 0) {
						for (int i = 0; i < this.mhfLogManage.targetAllLines.Count; i++) {

							// 解析済み情報を格納
                            string strLogFrom = "";
                            string strLogId = "";
                            string strLogTo = "";
                            string strLogName = "";
                            string strLogWIS = "";
                            string strLogMessage = "";
                            string strLogDate = "";
                            int chatType = 0;
							bool myKeyWordFlag = false;
							string logString = "";
							string strLogBody = "";

							// ログ情報開始判定のスキップ
							logString = this.mhfLogManage.targetAllLines[i];
							// Only lines starting with "[" are entries. The empty check must come
							// first because Substring(0, 1) throws on an empty string.
							if (logString.Length == 0 || String.Compare("[", logString.Substring(0, 1)) != 0) {
								continue;
							}
							int byteCount = Encoding.GetEncoding("Shift_JIS").GetByteCount(logString);
							// Lines under 71 bytes in Shift_JIS are skipped before the
							// fixed-position cuts below.
							if (byteCount < 71) {
								continue;
							}

                            // Fixed character positions: date at 1 for 19 characters, sender field
                            // at 33 for 9, target field at 45 for 9, and the body from 55 to the
                            // end. Every field except the date is trimmed.
                            strLogDate = logString.Substring(1, 19);
                            strLogFrom = logString.Substring(33, 9).Trim();
                            strLogTo = logString.Substring(45, 9).Trim();
                            strLogBody = logString.Substring(55).Trim();

                            // The body is cut by Shift_JIS byte offsets, not characters: bytes 0
                            // to 11 are the name, byte 13 the whisper marker, and byte 15 to the
                            // end the message. For example, a 40-byte body yields a 25-byte
                            // message.
                            byte[] byteBuffer = Encoding.GetEncoding("Shift_JIS").GetBytes(strLogBody);
                            strLogName = Encoding.GetEncoding("Shift_JIS").GetString(byteBuffer, 0, 12).Trim();
                            strLogWIS = Encoding.GetEncoding("Shift_JIS").GetString(byteBuffer, 13, 1).Trim();
                            strLogMessage = Encoding.GetEncoding("Shift_JIS").GetString(byteBuffer, 15, (byteBuffer.Length - 15));

							// システム発言は対象外
							if (strLogFrom == ChatTypeFrom.TYPE_SYS) {
								continue;
							}

                            // The id is characters 3 to 8 of the sender field, trimmed. A match
                            // with any configured id marks the line as the user's own.
                            strLogId = strLogFrom.Substring(3, 6).Trim();
                            for (int check = 0; check < this.myidArray.Length; check++) {
                                if (strLogId == this.myidArray[check]) {
                                    myKeyWordFlag = true;
                                }
                            }

							// ログ情報を整形する
                            if (strLogTo == ChatTypeTO.TYPE_A) {
                                // 村
                                chatType = LogInfo.TYPE_A;
                            } else if (strLogTo == ChatTypeTO.TYPE_F) {
                                // 国
                                chatType = LogInfo.TYPE_F;
                            } else if (strLogTo == ChatTypeTO.TYPE_G) {
                                // ギルド
                                chatType = LogInfo.TYPE_G;
                            } else if (strLogTo == ChatTypeTO.TYPE_Q) {
                                // ギルドカード
                                chatType = LogInfo.TYPE_Q;
                            } else if (strLogTo == ChatTypeTO.TYPE_P) {
                                // パーティ
                                chatType = LogInfo.TYPE_P;
                            } else {
                                // その他
                                chatType = LogInfo.TYPE_W;
                                strLogTo.Substring(3, 6).Trim();
                            }

                            // ワードの整形
                            if (chatType == LogInfo.TYPE_W) {
                                // Whisper names show the direction: the marker WIS_ME2SOME gives
                                // WIS_MYWORD + ">" + name, and any other marker gives name + ">" +
                                // WIS_MYWORD.
                                if (strLogWIS == WIS_ME2SOME) {
                                    strLogName = WIS_MYWORD + WIS_FROM_SEP + strLogName;
                                } else {
                                    strLogName = strLogName + WIS_FROM_SEP + WIS_MYWORD;
                                }
                            }

                            LogInfo logInfo = new LogInfo();
                            logInfo.id = strLogId;
                            logInfo.name = strLogName;
                            logInfo.message = strLogMessage;
                            // DateTime.Parse uses the current culture. A date it rejects throws,
                            // which is not caught inside the loop and ends the thread through the
                            // outer catch.
                            logInfo.date = DateTime.Parse(strLogDate);
                            logInfo.type = chatType;
							
							// チャットリスト表示判定
                            bool chatType_bool = false;
                            // chatType_bool is true when the type's chat-list checkbox is on. A
                            // type outside the six falls back to the A flag.
                            switch (chatType) {
                                case LogInfo.TYPE_A:
                                    chatType_bool = this.listChatState.typeA;
                                    break;
                                case LogInfo.TYPE_F:
                                    chatType_bool = this.listChatState.typeF;
                                    break;
                                case LogInfo.TYPE_G:
                                    chatType_bool = this.listChatState.typeG;
                                    break;
                                case LogInfo.TYPE_Q:
                                    chatType_bool = this.listChatState.typeQ;
                                    break;
                                case LogInfo.TYPE_P:
                                    chatType_bool = this.listChatState.typeP;
                                    break;
                                case LogInfo.TYPE_W:
                                    chatType_bool = this.listChatState.typeW;
                                    break;
                                // ありえない値なので村と同等
                                default:
                                    chatType_bool = this.listChatState.typeA;
                                    break;
                            }

	
							// 効果音再生判定
                            bool ringtoneType_bool = false;
                            bool keywordResult = false;
							bool protectResult = false;
							// Only other people's lines get the ringtone and keyword checks. The
							// user's own lines go to the tweet check instead and keep
							// ringtoneType_bool and keywordResult false.
							if (myKeyWordFlag == false) {
                                // 効果音取得状態判定
                                switch (chatType) {
                                    case LogInfo.TYPE_A:
                                        ringtoneType_bool = this.listRingState.typeA;
                                        break;
                                    case LogInfo.TYPE_F:
                                        ringtoneType_bool = this.listRingState.typeF;
                                        break;
                                    case LogInfo.TYPE_G:
                                        ringtoneType_bool = this.listRingState.typeG;
                                        break;
                                    case LogInfo.TYPE_Q:
                                        ringtoneType_bool = this.listRingState.typeQ;
                                        break;
                                    case LogInfo.TYPE_P:
                                        ringtoneType_bool = this.listRingState.typeP;
                                        break;
                                    case LogInfo.TYPE_W:
                                        ringtoneType_bool = this.listRingState.typeW;
                                        break;
                                    // ありえない値なので村と同等
                                    default:
                                        ringtoneType_bool = this.listRingState.typeA;
                                        break;
                                }
								
								// キーワードチェック
								if (this.listChatState.typeK) {
									List<KeyInfo> wkKeyInfoList = null;
									lock (keyInfoList) {
										// The list is copied under the lock so the UI thread can
										// add or remove chips while this loop runs.
										wkKeyInfoList = new List<KeyInfo>(keyInfoList);
									}
									// An or-chip matches if any plus word occurs. An and-chip
									// matches only if every plus word occurs and no minus word
									// does; minus words are checked only for and-chips. The first
									// matching chip ends the loop. Example: the and-chip "a b -c"
									// matches "a b x" but neither "a b c" nor "a". A chip with no
									// plus words never matches, since keywordResult is reset to
									// false per chip.
									foreach (KeyInfo keyInfo in wkKeyInfoList) {
										keywordResult = false;
										if (keyInfo.protectType) {
											protectResult = true;
										} else {
											protectResult = false;
										}
										foreach (string plus in keyInfo.plusList) {
										    int strCount = strLogMessage.IndexOf(plus, StringComparison.Ordinal);
										    if (strCount >= 0) {
												keywordResult = true;
												if (keyInfo.checkType == false) {
													break;
												}
											} else {
												keywordResult = false;
												if (keyInfo.checkType) {
													break;
												}
											}
										}
										if (keywordResult) {
											if (keyInfo.checkType) {
												// マイナスキーワードの判定
												foreach (string minus in keyInfo.minusList) {
										            int strCount = strLogMessage.IndexOf(minus, StringComparison.Ordinal);
										            if (strCount >= 0) {
														keywordResult = false;
														break;
													}
												}
												if (keywordResult) {
													break;
												}
											} else {
												break;
											}
										}
									}
								}
								// ｷｰﾜｰﾄﾞﾁｪｯｸと関連着信音設定
								if (keywordResult && this.listRingState.typeK) {
									ringtoneType_bool = true;
								}
							} else {
								// 自発言のツイート
								if (chatType_bool && (this.listTwitterMute == false)) {
								    int strCount = strLogMessage.IndexOf(configManager.twitterCommand, StringComparison.Ordinal);
								    if (strCount >= 0) {
										// Every occurrence of the command is removed, the rest is
										// trimmed, and twitterHash is appended before the byte
										// count. Example: "!tw hello" becomes "hello #Quatarex",
										// 15 Shift_JIS bytes, which is under 140.
										string tweetString = strLogMessage.Replace(configManager.twitterCommand, "");
										tweetString = tweetString.Trim();
										if (tweetString.Length == 0) {
											this.setSystmMessage(1, "ツイート失敗(0文字)");
										} else {
											// 先頭にコマンド文字を追加がある場合は140byte判定から除外する
											tweetString = tweetString + configManager.twitterHash;
											int tweetStringBytecount = Encoding.GetEncoding("Shift_JIS").GetByteCount(tweetString);
											if (tweetStringBytecount > 140) {
												this.setSystmMessage(1, "ツイート失敗(140文字超過)");
											} else {
												try {
													// Any exception from the call is reported as an API
													// failure. Only on success is the command in the
													// listed message replaced by the tweet marker text.
													twitterUtils.UpdateStatusOAuth(tweetString, configManager.twitterConsumerKey, configManager.twitterConsumerSecret);
													this.setSystmMessage(0, "ツイート成功");
													// 元チャットから命令キーワードを削除
													logInfo.message = logInfo.message.Replace(configManager.twitterCommand, "(ツイート!)");
												} catch (Exception) {
													this.setSystmMessage(1, "ツイート失敗(API不正)");
												}
											}
										}
									}
								}
							}


							//----------------------------------
                            // 本処理
                            //----------------------------------
							// 表示判定が通った時点で処理する
                            if ((chatType_bool == true) || (keywordResult == true)) {

								// リングトーンを鳴らす
								if (this.listRingStateMute == false) {
									// A line is listed when its type is shown or it matched a
									// keyword, so a keyword match is listed even with its type
									// unchecked. It rings only when not muted and
									// ringtoneType_bool is set.
									if (ringtoneType_bool == true) {
										try {
											// メインスレッドからDispatcher経由で設定された関数を開始する
											RingtoneSoundPlayDispatcher();
										} catch (MessageException ex) {
											this.setSystmMessage(1, ex.Message);
										}
									}
								}

								// キーワードリストを更新する
								ListInfo listInfo = new ListInfo();
								listInfo.type = chatType;
								listInfo.logInfo = logInfo;
								listInfo.keyResult = keywordResult;
								// Copied only on a keyword match. A protected match starts
								// highlighted in AddListMessage.
								if (keywordResult) {
									listInfo.protectResult = protectResult;
								}
								// Queued to the UI thread; this thread continues without waiting
								// for the entry to be added.
								AddListMessageDispatcher(listInfo);
							}
						}
					}
					} // lock (this.logManageLock)

					// Runs after the lock is released and reports the parse time since the second
					// restart.
					if (this.configManager.testMode) {
						TimeSpan ts = stopwatch.Elapsed;
						this.setSystmMessage(0, "取得情報解析時間[" + ts + "]");
					}
				}


			} catch (Exception ex) {
				// The dialog is shown from this background thread, and the close is then queued to
				// the UI thread at Send priority without saving settings.
				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append(strMethodName + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("チャットログの解析時にエラーが発生しました。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

				// プロセスを強制終了
				this.processErrorCloseDispatcher();
			}

		}

		//-------------------------------------------
		private void btnReload_Click(object sender, RoutedEventArgs e) {
			// Takes the lock, so it waits for a parse pass in progress. An exception rethrown by
			// resetMHFLogManage shows a second dialog and closes without saving.
			string strMethodName = "btnReload_Click";

			this.setSystmMessage(0, "チャットログファイルのリロードを行います");

			try {
				lock (this.logManageLock) {
					this.resetMHFLogManage();
				}

			} catch (Exception ex) {
				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append(strMethodName + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("ログファイルのリロードで異常が発生しました。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

				this.processErrorClose();
			}
		}

		private void btnRingtone_Click(object sender, RoutedEventArgs e) {
			// Unmuting is refused while no ringtone file is set; muting is always allowed.
			if (this.listRingStateMute == true) {
				if (configManager.ringtoneFile == null || configManager.ringtoneFile.Length == 0) {
					this.setSystmMessage(1, "着信音ファイルが未設定のため使用できません");
					return;
				}
				this.listRingStateMute = false;
				titleBtnRingtone.Foreground = Brushes.White;
			} else {
				this.listRingStateMute = true;
				titleBtnRingtone.Foreground = Brushes.Gray;
			}
		}

		private void btnTwitter_Click(object sender, RoutedEventArgs e) {
			// Unmuting is refused until Twitter is configured (twitterStatus); muting is always
			// allowed.
			if (this.listTwitterMute == true) {
				if (this.configManager.twitterStatus == false) {
					this.setSystmMessage(1, "Twitterの情報が未設定のため使用できません");
					return;
				}
				this.listTwitterMute = false;
				titleBtnTwitter.Foreground = Brushes.White;
				twitterFieldMode(true);
			} else {
				this.listTwitterMute = true;
				titleBtnTwitter.Foreground = Brushes.Gray;
				twitterFieldMode(false);
			}
		}

		/// <summary>
		/// Showing sets the tweet box to height 65 and the list's bottom margin to 90. Hiding sets
		/// 0 and 25, so the list takes the freed space.
		/// </summary>
		private void twitterFieldMode(bool mode) {
			if (mode) {
				this.twitterBorder.Height = 65;
				Thickness thTemp = this.gridListField.Margin;
				thTemp.Bottom = 90.0;
				this.gridListField.Margin = thTemp;
			} else {
				this.twitterBorder.Height = 0;
				Thickness thTemp = this.gridListField.Margin;
				thTemp.Bottom = 25.0;
				this.gridListField.Margin = thTemp;
			}
		}

		private void btnUnprotect_Click(object sender, RoutedEventArgs e) {
			// Clears protection on every listed entry and restores the default background, so
			// SetStackList may remove any of them.
			UIElementCollection listChildren = listStackPanel.Children;
			int cnt = listChildren.Count;
			if (cnt == 0) {
				return;
			}
			for (int i = 0; i < cnt; i++) {
				ListBorder listBorder = (ListBorder)listChildren[i];
				listBorder.protectState = false;
				listBorder.Background = this.configManager.listBGBrushDefault;
			}
		}

		/// <summary>
		/// The modal dialog edits the shared configManager directly. After it closes, its change
		/// flags say which derived state has to be refreshed here.
		/// </summary>
		private void btnSetting_Click(object sender, RoutedEventArgs e) {
            SettingWindow settingWindow = new SettingWindow(configManager, twitterUtils);
			settingWindow.ShowDialog();
			if (settingWindow.chengeTargetFolder) {
				this.setSystmMessage(0, "チャットログファイルのリロードを行います");
				lock (this.logManageLock) {
					// Under the lock so a running parse pass finishes before the log file is
					// switched to the new folder.
					this.resetMHFLogManage();
				}
			}
			if (settingWindow.chengeMyNames) {
                // Same split and trim as in Window_Loaded.
                this.myidArray = configManager.myids.Split(new char[] {',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < myidArray.Length; i++) {
                    myidArray[i] = myidArray[i].Trim();
                }
			}
			// If the dialog left Twitter unconfigured while Twitter was active here, it is forced
			// to muted. The mute is also written into configManager right away.
			if ((settingWindow.chengeTwitter) && (this.configManager.twitterStatus == false) && (this.listTwitterMute == false)) {
				this.listTwitterMute = true;
				this.configManager.twitterMute = true;
				titleBtnTwitter.Foreground = Brushes.Gray;
				twitterFieldMode(false);
			}
		}

		/// <summary>
		/// Callable from any thread. _type 0 uses the info colour and any other value the error
		/// colour. The timestamp is taken at the call, not when the label appears.
		/// </summary>
		public void setSystmMessage(int _type, string _message) {
			SysInfo systemInfo = new SysInfo();
			systemInfo.type = _type;
			systemInfo.message = _message;
			systemInfo.date = DateTime.Now;
			this.AddSystemMessageDispatcher(systemInfo);
		}


		//-------------------------------------------
		private void btnOptionMax_Click(object sender, RoutedEventArgs e) {
			this.RowDefinitionOption.Height = new GridLength(this.RowDefinitionOption.MaxHeight);
		}

		private void btnOptionMin_Click(object sender, RoutedEventArgs e) {
			this.RowDefinitionOption.Height = new GridLength(this.RowDefinitionOption.MinHeight);
		}

		private void btnOpacityUp_Click(object sender, RoutedEventArgs e) {
			// The bound is checked before the 0.1 step is added, not after it.
			if (this.Opacity < 1.0) {
				this.Opacity += 0.1;
			}
		}

		private void btnOpacityDown_Click(object sender, RoutedEventArgs e) {
			// Steps stop once opacity is at or below 0.3, so from 1.0 the lowest value reached is
			// about 0.3.
			if (this.Opacity > 0.3) {
				this.Opacity -= 0.1;
			}
		}

		private void btnMinimized_Click(object sender, RoutedEventArgs e) {
			this.WindowState = WindowState.Minimized;
		}

		//-------------------------------------------
		private void RingtoneSoundPlayDispatcher() {
			// Queues playSound on the UI thread, which owns the media element, and returns at
			// once. Playback errors surface in RingtoneSoundPlay, not in the caller.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(RingtoneSoundPlay));
		}

		/// <summary>
		/// A MessageException from playSound becomes an error system message instead of a dialog.
		/// </summary>
		private void RingtoneSoundPlay() {
			try {
				this.soundManager.playSound();
			} catch (MessageException ex) {
				this.setSystmMessage(1, ex.Message);
			}
		}


		//-------------------------------------------
		private void AddSystemMessageDispatcher(SysInfo _sysInfo) {
			// Queues the label creation on the UI thread; the caller does not wait.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<SysInfo>(AddSystemMessage), _sysInfo);
		}

		/// <summary>
		/// The label is added to the canvas, then UpdateLayout gives it an ActualHeight for the
		/// next message's position. It then fades from the configured opacity to 0 over
		/// systemMessageInterval seconds.
		/// </summary>
		private void AddSystemMessage(SysInfo _sysInfo) {
			Label label = new Label();
			label.Content = _sysInfo.message;
			label.FontSize = this.configManager.systemFontSize;
			label.FontWeight = FontWeights.Bold;
			label.Opacity = this.configManager.systemFontOpacity;
			if (_sysInfo.type == 0) {
				label.Foreground = configManager.systemFontColorBrushInfo;
			} else {
				label.Foreground = configManager.systemFontColorBrushError;
			}
			this.SystemCanvas.Children.Add(label);
			label.UpdateLayout();

			// 表示位置の決定
			Canvas.SetTop(label, GetNewSystemMessageTop(25, label));
			Canvas.SetLeft(label, 10);

			// アニメーションの設定
			DoubleAnimation daTransparency = new DoubleAnimation();
			daTransparency.From = label.Opacity;
			daTransparency.To = 0d;
			daTransparency.Duration = new Duration(TimeSpan.FromSeconds(configManager.systemMessageInterval));
			// The completion handler removes every label that has faded, not only this one.
			daTransparency.Completed += new EventHandler(sysInfoAnimationCompleted);
			label.BeginAnimation(UIElement.OpacityProperty, daTransparency);
		}

		/// <summary>
		/// The first label goes at _initTop, and each later one directly below the label before it.
		/// Example: a previous label at 25 with ActualHeight 26 places the new one at 51. Removing
		/// faded labels does not move the ones still shown.
		/// </summary>
		private double GetNewSystemMessageTop(double _initTop, Label _label) {
			string strMethodName = "GetNewSystemMessageTop";

			double newTop = _initTop;
			try {
				// 新しく表示する文字の位置を、一個前のラベルから計算して取得する
				UIElementCollection uiCollection = this.SystemCanvas.Children;
				// A count above 1 means a label other than the new one exists.
				if (uiCollection.Count > 1) {
					Label oldLabel = (Label)uiCollection[uiCollection.Count - 2];
					double oldTop = Canvas.GetTop(oldLabel);
					newTop = oldTop + oldLabel.ActualHeight;
				}

			} catch (Exception ex) {
				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append(strMethodName + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("表示位置計算で例外が発生しました。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

				this.processErrorClose();
			}

			return newTop;
		}

		/// <summary>
		/// Once a fade finishes, the animation holds its end value, so that label's Opacity reads
		/// 0. Labels still fading are kept.
		/// </summary>
		private void sysInfoAnimationCompleted(Object sender, EventArgs e) {
			// 透明になった文字はCanvasから削除する
			UIElementCollection uiCollection = this.SystemCanvas.Children;
			List<Label> removeLabels = new List<Label>();
			foreach (Label wkLabel in uiCollection) {
				if (wkLabel.Opacity == 0) {
					removeLabels.Add(wkLabel);
				}
			}
			// Removal happens in a second loop because the collection cannot change while it is
			// being enumerated.
			foreach (Label wkLabel in removeLabels) {
				// 透明になっていたらCanvasから削除
				uiCollection.Remove(wkLabel);
			}
		}

		//-------------------------------------------
		private void AddListMessageDispatcher(ListInfo _listInfo) {
			// Queues the list entry to the UI thread, which owns listStackPanel.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<ListInfo>(AddListMessage), _listInfo);
		}

		/// <summary>
		/// Chooses the text colour by type, falling back to the A colour for unknown types. A
		/// protected keyword match starts with the focus background and protectState true. The
		/// hover and click handlers are wired before the entry goes to SetStackList.
		/// </summary>
		private void AddListMessage(ListInfo _listInfo) {
			SolidColorBrush fontColorBrush;
			switch (_listInfo.type) {
				case ListInfo.TYPE_A:
					fontColorBrush = this.configManager.listFontColorBrushA;
					break;
				case ListInfo.TYPE_F:
					fontColorBrush = this.configManager.listFontColorBrushF;
					break;
				case ListInfo.TYPE_G:
					fontColorBrush = this.configManager.listFontColorBrushG;
					break;
				case ListInfo.TYPE_Q:
					fontColorBrush = this.configManager.listFontColorBrushQ;
					break;
				case ListInfo.TYPE_P:
					fontColorBrush = this.configManager.listFontColorBrushP;
					break;
				case ListInfo.TYPE_W:
					fontColorBrush = this.configManager.listFontColorBrushW;
					break;
				default:
					fontColorBrush = this.configManager.listFontColorBrushA;
					break;
			}

			ListBorder listBorder = new ListBorder(_listInfo, fontColorBrush, this.configManager.listFontSize);
			if (_listInfo.protectResult) {
				listBorder.Background = this.configManager.listBGBrushFocus;
				listBorder.protectState = true;
			} else {
				listBorder.Background = this.configManager.listBGBrushDefault;
				listBorder.protectState = false;
			}
			listBorder.MouseEnter += new MouseEventHandler(listBorder_MouseEnter);
			listBorder.MouseLeave += new MouseEventHandler(listBorder_MouseLeave );
			listBorder.MouseDown += new MouseButtonEventHandler(listBorder_MouseDown );

			// リスト追加処理
			this.SetStackList(listBorder);
		}


		/// <summary>
		/// Keeps the list under listMaxCount. When the list is full, it removes at most one entry,
		/// the first unprotected one from the top. The new entry is added only if the count is then
		/// below listMaxCount. Example with the maximum lowered from 100 to 50 while 100 entries
		/// exist: one removal leaves 99, so the new entry is not added.
		/// </summary>
		private void SetStackList(ListBorder _listBorder) {
			string strMethodName = "SetStackList";

			try {

				// 最大サイズは設定値から取る
				int maxListSize = this.configManager.listMaxCount;
				bool jumpFlag = false;

				// 現在のリストサイズ
				UIElementCollection listChildren = listStackPanel.Children;
				int listSize = listChildren.Count;

				// リスト削除が必要かどうか
				if (listSize >= maxListSize) {

					// 削除リストを準備
					List<ListBorder> removeList = new List<ListBorder>();

					// 削除リストを作る
					bool removeFlag = false;
					// Once an unprotected entry is collected, removeFlag makes every later index
					// skip. Example: [protected, unprotected, unprotected] collects only index 1.
					for (int i = 0; i < listSize; i++) {

						ListBorder listBorder = (ListBorder)listChildren[i];
						if (i == 0) {
							if (listBorder.protectState) {
								removeFlag = false;
							} else {
								removeFlag = true;
								removeList.Add(listBorder);
							}
							continue;
						}

						if (removeFlag) {
							removeFlag = true;
							continue;
						}

						if (listBorder.protectState) {
							removeFlag = false;
						} else {
							removeFlag = true;
							removeList.Add(listBorder);
						}
					}

					// 削除対象がなかった場合の対処
					if (removeList.Count == 0) {
						// Every entry is protected, so nothing is removed and the new entry is
						// dropped.
						jumpFlag = true;

						// 削除リストが作られた場合、削除実施
					} else {
						foreach (ListBorder listBorder in removeList) {
							listChildren.Remove(listBorder);
						}
					}
				}

				// スクロール前のスクロールアウトサイズを取得
				listSize = listChildren.Count;
				if (jumpFlag == false && listSize < maxListSize) {

					// Scrollable height and offset are read before and after the add. The view
					// moves down by the height gained, so a view at the bottom stays there.
					// Example: scrollable height 200 to 230 with offset 200 scrolls to 230.
					double oldScrollableHeight = this.listScrollViewer.ScrollableHeight;
					double oldYoffset = this.listScrollViewer.VerticalOffset;

					// スクロール対象の追加
					listStackPanel.Children.Add(_listBorder);

					// 最後まで強制スクロール
					this.listScrollViewer.UpdateLayout();

					// スクロール後のスクロールアウトサイズを取得
					double newScrollableHeight = this.listScrollViewer.ScrollableHeight;
					double newYoffset = this.listScrollViewer.VerticalOffset;

					// スクロール差分計算処理
					if (newScrollableHeight > 0) {
						double defDistance = newScrollableHeight - oldScrollableHeight;
						if (defDistance > 0) {
							this.listScrollViewer.ScrollToVerticalOffset(newYoffset + defDistance);
						}
					}
				}

			} catch (Exception ex) {
				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append(strMethodName + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("リスト追加処理で例外が発生しました。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);

				this.processErrorClose();
			}
		}

		//-------------------------------------------
		private void btnEnd_Click(object sender, RoutedEventArgs e) {
			// A normal close; Window_Closing saves the settings because configWrite is still true.
			this.processClose();
		}

		public void processErrorCloseDispatcher() {
			// Send priority runs the close ahead of other queued dispatcher work. Used from the
			// log thread, which cannot close the window itself.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(processErrorClose));
		}

		public void processClose() {
			this.Close();
		}

		public void processErrorClose() {
			// Cleared before Close so Window_Closing skips saving. The thread is still stopped
			// there.
			this.configWrite = false;
			this.Close();
		}

		//-------------------------------------------
		private void cbListChat_Click(object sender, RoutedEventArgs e) {
			this.cbListChat_Set();
		}
		private void cbListChat_Set() {
			// All seven flags are re-read on any checkbox click, not only the clicked one.
			// IsChecked.Value needs a non-null, two-state value.
			this.listChatState.typeA = this.cbListChatA.IsChecked.Value;
			this.listChatState.typeF = this.cbListChatF.IsChecked.Value;
			this.listChatState.typeG = this.cbListChatG.IsChecked.Value;
			this.listChatState.typeQ = this.cbListChatQ.IsChecked.Value;
			this.listChatState.typeP = this.cbListChatP.IsChecked.Value;
			this.listChatState.typeW = this.cbListChatW.IsChecked.Value;
			this.listChatState.typeK = this.cbListChatK.IsChecked.Value;
		}

		private void cbListRing_Click(object sender, RoutedEventArgs e) {
			this.cbListRing_Set();
		}
		private void cbListRing_Set() {
			// All seven ringtone flags are re-read on any ringtone checkbox click.
			this.listRingState.typeA = this.cbListRingA.IsChecked.Value;
			this.listRingState.typeF = this.cbListRingF.IsChecked.Value;
			this.listRingState.typeG = this.cbListRingG.IsChecked.Value;
			this.listRingState.typeQ = this.cbListRingQ.IsChecked.Value;
			this.listRingState.typeP = this.cbListRingP.IsChecked.Value;
			this.listRingState.typeW = this.cbListRingW.IsChecked.Value;
			this.listRingState.typeK = this.cbListRingK.IsChecked.Value;
		}

		//-------------------------------------------
		void listBorder_MouseDown(object sender, MouseEventArgs e) {
			// Only protectState is toggled here. The background already shows focus while the
			// mouse is over the entry, and MouseLeave keeps it only for protected entries.
			ListBorder listBorder = (ListBorder)sender;

			if (listBorder.protectState) {
				listBorder.protectState = false;
				return;
			} else {
				listBorder.protectState = true;
				return;
			}
		}

		void listBorder_MouseEnter(object sender, MouseEventArgs e) {
			ListBorder listBorder = (ListBorder)sender;
			// Protected entries keep the focus background. Unprotected ones are highlighted only
			// while hovered.
			if (listBorder.protectState) {
			} else {
				listBorder.Background = this.configManager.listBGBrushFocus;
			}
		}

		void listBorder_MouseLeave(object sender, MouseEventArgs e) {
			ListBorder listBorder = (ListBorder)sender;
			if (listBorder.protectState) {
			} else {
				listBorder.Background = this.configManager.listBGBrushDefault;
			}
		}

		private void title_MouseDown(object sender, MouseButtonEventArgs e) {
			UIElement elem = sender as UIElement;
			if (elem != null) {
				// Capturing the mouse keeps move and up events coming while the cursor leaves the
				// title during a fast drag.
				titleDragState = true;
				titleDragOffset = Mouse.GetPosition(elem);
				elem.CaptureMouse();
			}
		}

		private void title_MouseMove(object sender, MouseEventArgs e) {
			if (titleDragState) {
				// The window moves by the cursor's current position in the window minus its press
				// position in the title element.
				Point formOffset = Mouse.GetPosition(this);
				double oldTop = this.Top;
				double oldLeft = this.Left;
				this.Top = oldTop + (formOffset.Y - titleDragOffset.Y);
				this.Left = oldLeft + (formOffset.X - titleDragOffset.X);
			}
		}

		private void title_MouseUp(object sender, MouseButtonEventArgs e) {
			if (titleDragState) {
				UIElement elem = (UIElement)sender;
				elem.ReleaseMouseCapture();
				titleDragState = false;
			}
		}

		private void btnListAllCheck_Click(object sender, RoutedEventArgs e) {
			// Setting IsChecked from code does not raise Click, so the state flags are set here
			// directly as well.
			this.cbListChatA.IsChecked = true;
			this.cbListChatF.IsChecked = true;
			this.cbListChatG.IsChecked = true;
			this.cbListChatQ.IsChecked = true;
			this.cbListChatP.IsChecked = true;
			this.cbListChatW.IsChecked = true;
			this.cbListChatK.IsChecked = true;

			this.listChatState.typeA = true;
			this.listChatState.typeF = true;
			this.listChatState.typeG = true;
			this.listChatState.typeQ = true;
			this.listChatState.typeP = true;
			this.listChatState.typeW = true;
			this.listChatState.typeK = true;
		}

		private void btnListAllNonCheck_Click(object sender, RoutedEventArgs e) {
			this.cbListChatA.IsChecked = false;
			this.cbListChatF.IsChecked = false;
			this.cbListChatG.IsChecked = false;
			this.cbListChatQ.IsChecked = false;
			this.cbListChatP.IsChecked = false;
			this.cbListChatW.IsChecked = false;
			this.cbListChatK.IsChecked = false;

			this.listChatState.typeA = false;
			this.listChatState.typeF = false;
			this.listChatState.typeG = false;
			this.listChatState.typeQ = false;
			this.listChatState.typeP = false;
			this.listChatState.typeW = false;
			this.listChatState.typeK = false;
		}

		private void btnListRingAllCheck_Click(object sender, RoutedEventArgs e) {
			// Same pattern for the ringtone checkboxes and listRingState.
			this.cbListRingA.IsChecked = true;
			this.cbListRingF.IsChecked = true;
			this.cbListRingG.IsChecked = true;
			this.cbListRingQ.IsChecked = true;
			this.cbListRingP.IsChecked = true;
			this.cbListRingW.IsChecked = true;
			this.cbListRingK.IsChecked = true;

			this.listRingState.typeA = true;
			this.listRingState.typeF = true;
			this.listRingState.typeG = true;
			this.listRingState.typeQ = true;
			this.listRingState.typeP = true;
			this.listRingState.typeW = true;
			this.listRingState.typeK = true;
		}

		private void btnListRingAllNonCheck_Click(object sender, RoutedEventArgs e) {
			this.cbListRingA.IsChecked = false;
			this.cbListRingF.IsChecked = false;
			this.cbListRingG.IsChecked = false;
			this.cbListRingQ.IsChecked = false;
			this.cbListRingP.IsChecked = false;
			this.cbListRingW.IsChecked = false;
			this.cbListRingK.IsChecked = false;

			this.listRingState.typeA = false;
			this.listRingState.typeF = false;
			this.listRingState.typeG = false;
			this.listRingState.typeQ = false;
			this.listRingState.typeP = false;
			this.listRingState.typeW = false;
			this.listRingState.typeK = false;
		}

		//-------------------------------------------
		private void addKeyword(string keyString, bool _checkType, bool _protectType) {
			// Builds a chip from the typed text. Text is split on ASCII and ideographic spaces;
			// "+w" and a bare "w" go to plusList, "-w" to minusList, and a lone "+" or "-" is
			// dropped. Example: "a -b +c" gives plus [a, c] and minus [b]. The chip is added only
			// if a word survived, and the box is cleared either way.
			KeyInfo keyInfo = new KeyInfo();
			keyInfo.Padding = new Thickness(3, 5, 3, 5);
			keyInfo.Margin = new Thickness(1);
			keyInfo.CornerRadius = new CornerRadius(10);
			keyInfo.MouseDown += new MouseButtonEventHandler(keyInfo_MouseDown);
			keyInfo.keyword = keyString;
			WrapPanel stackPanel = new WrapPanel();

			// LightCoral marks an and-chip and LightSkyBlue an or-chip.
			if (_checkType) {
				keyInfo.checkType = true;
				keyInfo.Background = Brushes.LightCoral;
			} else {
				keyInfo.checkType = false;
				keyInfo.Background = Brushes.LightSkyBlue;
			}
			if (_protectType) {
				keyInfo.protectType = true;
			} else {
				keyInfo.protectType = false;
			}
			Label typeLabel = new Label();
            typeLabel.FontSize = 12.0;
			typeLabel.FontWeight = FontWeights.Bold;
			if (_checkType) {
                typeLabel.Content = "and";
			} else {
                typeLabel.Content = "or";
			}
			stackPanel.Children.Add(typeLabel);
			Label protectLabel = new Label();
            protectLabel.FontSize = 12.0;
			protectLabel.FontWeight = FontWeights.Bold;
			// Without protect, the label stays empty but is still added to the chip's panel.
			if (_protectType) {
				protectLabel.Content = "protect";
			}
			stackPanel.Children.Add(protectLabel);
			
			// RemoveEmptyEntries guarantees each part is at least one character, so the
			// Substring(0, 1) calls below do not throw.
			string[] keyTextList = keyString.Split(new char[] { ' ', '　' }, StringSplitOptions.RemoveEmptyEntries);
			bool keywodAlert = false;
			for (int i = 0; i < keyTextList.Length; i++) {
				Label wordLabel = new Label();
				wordLabel.FontSize = 12.0;
				wordLabel.FontWeight = FontWeights.Bold;
				wordLabel.Margin = new Thickness(1);
				if (String.Compare("+", keyTextList[i].Substring(0, 1)) == 0) {
					string removePlusKeyText = keyTextList[i].Substring(1);
					if (!String.IsNullOrWhiteSpace(removePlusKeyText)) {
						keywodAlert = true;
						keyInfo.plusList.Add(removePlusKeyText);
						wordLabel.Content = "+ " + removePlusKeyText;
						wordLabel.Background = Brushes.YellowGreen;
						stackPanel.Children.Add(wordLabel);
					}
				} else if (String.Compare("-", keyTextList[i].Substring(0, 1)) == 0) {
					string removeMinusKeyText = keyTextList[i].Substring(1);
					if (!String.IsNullOrWhiteSpace(removeMinusKeyText)) {
						keywodAlert = true;
						keyInfo.minusList.Add(removeMinusKeyText);
						wordLabel.Content = "- " + removeMinusKeyText;
						wordLabel.Background = Brushes.Violet;
						stackPanel.Children.Add(wordLabel);
					}
				} else {
					if (!String.IsNullOrWhiteSpace(keyTextList[i])) {
						keywodAlert = true;
						keyInfo.plusList.Add(keyTextList[i]);
						wordLabel.Content = "+ " + keyTextList[i];
						wordLabel.Background = Brushes.LavenderBlush;
						stackPanel.Children.Add(wordLabel);
					}
				}

			}

			// Set only when a word label was added, so a text of only signs or whitespace adds no
			// chip.
			if (keywodAlert) {
				keyInfo.Child = stackPanel;
				this.wrapPanelKeyword.Children.Add(keyInfo);
				// Locked because the log thread copies this list under the same lock.
				lock (keyInfoList) {
					keyInfoList.Add(keyInfo);
				}
			}

			tbListChatKeyword.Text = "";
		}

		/// <summary>
		/// Removes the newest chip and puts its text back in the box for editing. It does nothing
		/// when there are no chips.
		/// </summary>
		private void removeKeyword() {
			lock (keyInfoList) {
				//ともかくキーワードがあるときだけ
				if (keyInfoList.Count == 0) {
					return;
				}
				int iCnt = keyInfoList.Count - 1;
				KeyInfo keyInfo = keyInfoList[iCnt];
				UIElementCollection uiCollection = this.wrapPanelKeyword.Children;
				uiCollection.Remove(keyInfo);
				keyInfoList.Remove(keyInfo);
				tbListChatKeyword.Text = keyInfo.keyword;
			}
		}

		/// <summary>
		/// Clicking any chip removes it and puts its text in the box. The and/protect checkboxes
		/// are left as they are, so re-adding uses their current state, not the chip's.
		/// </summary>
		void keyInfo_MouseDown(object sender, MouseEventArgs e) {
			lock (keyInfoList) {
				KeyInfo keyInfo = (KeyInfo)sender;
				UIElementCollection uiCollection = this.wrapPanelKeyword.Children;
				uiCollection.Remove(keyInfo);
				keyInfoList.Remove(keyInfo);
				tbListChatKeyword.Text = keyInfo.keyword;
			}
		}

		private void tbListChatKeyword_KeyDown(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.Return:
					// Shift+Enter removes the newest chip instead of adding one.
					if (this.tbListChatKeywordLeftShift || this.tbListChatKeywordRightShift) {
						removeKeyword();
						break;
					}

					string keyword = tbListChatKeyword.Text;
					// An empty box is ignored. Whitespace-only text reaches addKeyword, which adds
					// no chip but clears the box.
					if (keyword != null && keyword.Length > 0) {
						bool checkType = cbListChatKeyCheck.IsChecked.Value;
						bool protectType = cbListChatKeyProtect.IsChecked.Value;
						addKeyword(keyword, checkType, protectType);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// PreviewKeyDown records Shift before KeyDown sees Return; KeyUp clears the flags again.
		/// </summary>
		private void tbListChatKeyword_PreviewKeyDown(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.LeftShift:
					this.tbListChatKeywordLeftShift = true;
					return;
				case Key.RightShift:
					this.tbListChatKeywordRightShift = true;
					return;
			}
		}

		private void tbListChatKeyword_KeyUp(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.LeftShift:
					this.tbListChatKeywordLeftShift = false;
					return;
				case Key.RightShift:
					this.tbListChatKeywordRightShift = false;
					return;
			}
		}

		private void tbListChatKeyword_GotFocus(object sender, RoutedEventArgs e) {
			TextBox textBox = (TextBox)sender;
			if (textBox == null) {
				return;
			}
			// Selecting all lets new typing replace the previous keyword text.
			textBox.SelectAll();
		}

		private void resizeLabel_MouseDown(object sender, MouseButtonEventArgs e) {
			UIElement elem = sender as UIElement;
			if (elem == null) {
				return;
			}
			this.resizeDragState = true;
			Point nowMouse = Mouse.GetPosition(this);
			// Stores how far the window's right and bottom edges are from the cursor. Example:
			// width 420 with the cursor at x 410 gives an offset of 10, so dragging to x 500 sets
			// the width to 510.
			this.resizeDragOffset = new Point(this.Width - nowMouse.X, this.Height - nowMouse.Y);
			elem.CaptureMouse();
		}


		private void resizeLabel_MouseMove(object sender, MouseEventArgs e) {
			UIElement elem = sender as UIElement;
			if (elem == null) {
				return;
			}
			if (!this.resizeDragState) {
				return;
			}
			Point nowMouse = Mouse.GetPosition(this);
			double newHeight = nowMouse.Y + this.resizeDragOffset.Y;
			double newWidth = nowMouse.X + this.resizeDragOffset.X;
			// Each axis is checked separately. A height of 280 or less, or a width of 320 or less,
			// is ignored and that side keeps its size.
			if (newHeight > 280) {
				this.Height = newHeight;
			}
			if (newWidth > 320) {
				this.Width = newWidth;
			}
		}

		private void resizeLabel_MouseUp(object sender, MouseButtonEventArgs e) {
			if (!this.resizeDragState) {
				return;
			}
			UIElement elem = sender as UIElement;
			elem.ReleaseMouseCapture();
			this.resizeDragState = false;
		}

        /// <summary>
        /// Copies the window's state into configManager and saves it unless configWrite is false,
        /// then stops the log thread. The close is not cancelled if either step throws.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			try {
				// 設定の書き出し
				if (this.configWrite) {
					this.configManager.layoutWindowOpacityDefault = this.Opacity;
					this.configManager.layoutWindowLeft = this.Left;
					this.configManager.layoutWindowTop = this.Top;
					this.configManager.layoutWindowHeight = this.Height;
					this.configManager.layoutWindowWidth = this.Width;
					this.configManager.layoutRowDefinitionOption = this.RowDefinitionOption.Height.Value;
					this.configManager.ringtoneMute = this.listRingStateMute;
					this.configManager.chatState = this.listChatState;
					this.configManager.ringtoneState = this.listRingState;
					this.configManager.checkType = this.cbListChatKeyCheck.IsChecked.Value;
					this.configManager.protectType = this.cbListChatKeyProtect.IsChecked.Value;
					this.configManager.twitterMute = this.listTwitterMute;
					// keyList is rebuilt from the chips in the order they were added, keeping
					// text, and/or mode and protect flag.
					this.configManager.keyList = new List<KeyConfigInfo>();
					foreach (KeyInfo wkKeyInfo in this.keyInfoList) {
						this.configManager.keyList.Add(wkKeyInfo.getKeyConfigInfo());
					}
					ConfigManagerAccess.DataWrite(this.configManager);
				}
				// スレッドを終了する
				if (this.threadInstance != null) {
					// The thread sees threadEnd after its current sleep. A sleeping thread reports
					// WaitSleepJoin rather than Running, so Abort is tried only when it is running
					// code, and Join then waits up to 1 s.
					this.threadEnd = true;
					Thread.Sleep(1000);
					if (this.threadInstance.ThreadState == System.Threading.ThreadState.Running) {
						this.threadInstance.Abort();
						Thread.Sleep(1000);
					}
					this.threadInstance.Join(1000);
					this.threadInstance = null;
				}
			} catch (Exception ex) {
				// Any failure in saving or stopping is reported in a dialog only.
				StringBuilder sbMessage = new StringBuilder();
				sbMessage.Append("Window_Closing" + Environment.NewLine);
				sbMessage.Append("[メッセージ]" + Environment.NewLine);
				sbMessage.Append("終了処理で異常が発生しました。設定が保存されていない可能性があります。" + Environment.NewLine);
				sbMessage.Append("[理由]" + Environment.NewLine + ex.Message);
				MessageBox.Show(sbMessage.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
        }

		private void titleMediaElement_MediaEnded(object sender, RoutedEventArgs e) {
		}

		private void titleMediaElement_MediaOpened(object sender, RoutedEventArgs e) {
		}

        private void tbListTwitterSend_TextChanged(object sender, TextChangedEventArgs e) {
            this.setTwitterSendLen();
        }

        /// <summary>
        /// Remaining count = 140 minus the Shift_JIS bytes of the trimmed text, plus twitterHash
        /// when the checkbox is on. Example: "abc" with " #Quatarex" is 13 bytes, leaving 127.
        /// Full-width characters count 2 bytes each, and a negative remainder is shown in red.
        /// </summary>
        private void setTwitterSendLen() {
            string userWord = tbListTwitterSend.Text.Trim();
            if (cbListTwitterMHFHash.IsChecked == true) {
                userWord = userWord + configManager.twitterHash;
            }
            int length = Encoding.GetEncoding("Shift_JIS").GetByteCount(userWord);
            length = 140 - length;
            this.labelTwitterLen.Content = length.ToString();
            if (length >= 0) {
                this.labelTwitterLen.Foreground = Brushes.DarkSlateGray;
            } else {
                this.labelTwitterLen.Foreground = Brushes.Red;
            }
        }

        private void cbListTwitterMHFHash_Click(object sender, RoutedEventArgs e) {
            this.setTwitterSendLen();
        }

        private void btnTwitterSend_Click(object sender, RoutedEventArgs e) {
            string userWord = tbListTwitterSend.Text.Trim();
            // The empty check runs before the hash is appended, so the hash alone is never sent.
            if (userWord.Length == 0) {
                this.setSystmMessage(1, "ツイート失敗(0文字)");
                return;
            }
            if (cbListTwitterMHFHash.IsChecked == true) {
                userWord = userWord + configManager.twitterHash;
            }
            int byteCount = Encoding.GetEncoding("Shift_JIS").GetByteCount(userWord);
            // The same 140 Shift_JIS byte limit as the counter label and the chat-line tweets.
            if (byteCount > 140) {
                this.setSystmMessage(1, "ツイート失敗(140文字超過)");
                return;
            }
            try {
                twitterUtils.UpdateStatusOAuth(userWord, configManager.twitterConsumerKey, configManager.twitterConsumerSecret);
                this.setSystmMessage(0, "ツイート成功");
                // The box is cleared only after a successful post, so failed text stays for
                // another try.
                this.tbListTwitterSend.Text = "";
            } catch (Exception) {
                this.setSystmMessage(1, "ツイート失敗(API不正)");
            }
        }
    }
}
