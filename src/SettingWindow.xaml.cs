/*
 * Edits a shared ConfigManager through a tabbed dialog. Window_Loaded copies the settings into the
 * controls, and Save copies them back and closes the window, while Cancel closes it and leaves
 * ConfigManager untouched. Twitter sign-in takes three steps: the PIN button opens the
 * authorization page, the user types the PIN, and the authorize button trades the PIN for tokens
 * held in TwitterUtils. Those tokens reach ConfigManager only on Save. Public flags show what
 * changed after the window closes, and the numeric boxes reset to their stored value whenever
 * their text is not an integer.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WForms = System.Windows.Forms;
using MBox = System.Windows.MessageBox;
using Quatarex.Twitter;

namespace Quatarex
{
    /// <summary>
    /// Interaction logic for SettingWindow.xaml
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Save writes straight into the instance passed in, so the caller sees the new values
        /// without reading them back.
        /// </summary>
        public ConfigManager configManager;
        /// <summary>
        /// Keeps the Twitter tokens across button clicks; Save reads accessToken and
        /// accessTokenSecret from it.
        /// </summary>
        public TwitterUtils twitterUtils;

        /// <summary>
        /// Set only when a folder is picked in the browse dialog; typing into the folder box does
        /// not set it.
        /// </summary>
        public bool chengeTargetFolder = false;
        /// <summary>
        /// Set by any text change in the ID box, including the change Window_Loaded causes when it
        /// fills the box.
        /// </summary>
        public bool chengeMyNames = false;
        /// <summary>
        /// chengeTwitter marks that a sign-in or sign-out happened while the window was open;
        /// chengeTwitterResult tells which one, true meaning signed in.
        /// </summary>
        public bool chengeTwitter = false;
        public bool chengeTwitterResult;

        public SettingWindow(ConfigManager _configManager, TwitterUtils _twitterUtils)
        {
            configManager = _configManager;
            twitterUtils = _twitterUtils;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBoxMyIds.Text = configManager.myids;
            this.textBoxChatLogFolder.Text = configManager.targetFolder;
            this.textBoxRingtoneFile.Text = configManager.ringtoneFile;
            // Filling the numeric boxes fires their TextChanged checks, which accept these values
            // because they come from integers.
            this.textBoxRingtoneInterval.Text = configManager.ringtoneInterval.ToString();
            this.textBoxListMaxCount.Text = configManager.listMaxCount.ToString();

            // The slider runs from 0 to 1, the same range as ringtoneVolume, which MediaManager
            // passes straight to MediaElement.Volume.
            this.sliderRingtoneVolume.Value = configManager.ringtoneVolume;
            
            // Shows the stored sign-in state; the remove button is enabled only when a sign-in is
            // stored.
            if(configManager.twitterStatus)
            {
                this.labelTwitterStatus.Content = "認証済です";
                this.buttonTwitterPin.Content = "PINコード取得";
                this.buttonTwitterRemove.IsEnabled = true;
            }
            else
            {
                this.labelTwitterStatus.Content = "未認証です";
                this.buttonTwitterPin.Content = "PINコード取得";
                this.buttonTwitterRemove.IsEnabled = false;
            }
        }

        //キャンセル
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything, so edits and any Twitter sign-in from this session
            // are discarded.
            this.Close();
        }

        //OKボタン
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            //データ保存して内部の値を変更する
            configManager.myids = textBoxMyIds.Text;
            configManager.targetFolder = textBoxChatLogFolder.Text;
            configManager.ringtoneFile = textBoxRingtoneFile.Text;
            // int.Parse cannot fail here, because textBoxListMaxCount_TextChanged puts the stored
            // value back whenever the text is not an integer; zero or negative counts still get
            // through.
            configManager.listMaxCount = int.Parse(textBoxListMaxCount.Text);
            configManager.ringtoneInterval = int.Parse(textBoxRingtoneInterval.Text);
            configManager.ringtoneVolume = sliderRingtoneVolume.Value;

            //Twitter認証が変更されていた場合
            if(chengeTwitter)
            {
                // If nothing changed in this session, the stored Twitter status and tokens stay as
                // they are, whatever twitterUtils holds.
                if(chengeTwitterResult)
                {
                    //認証済みの時は、ConfigManager内部に認証情報をセット
                    configManager.twitterStatus = true;
                    configManager.twitterAccessToken = twitterUtils.accessToken;
                    configManager.twitterAccessTokenSecret = twitterUtils.accessTokenSecret;
                }
                else
                {
                    // Signing out sets both stored tokens to empty strings, not null.
                    configManager.twitterStatus = false;
                    configManager.twitterAccessToken = "";
                    configManager.twitterAccessTokenSecret = "";
                }
            }

            //現在の設定画面を閉じる
            this.Close();
        }



        private void buttonChatLogFolder_Click(object sender, RoutedEventArgs e)
        {
            WForms.FolderBrowserDialog fbd = new WForms.FolderBrowserDialog();
            //上部に表示する説明テキストを指定する
            fbd.Description = "フォルダを指定してください。";
            //ルートフォルダを指定する
            fbd.RootFolder = Environment.SpecialFolder.Desktop;
            //最初に選択するフォルダを指定する
            //RootFolder以下にあるフォルダである必要がある
            fbd.SelectedPath = configManager.targetFolder;
            //ユーザーが新しいフォルダを作成できるようにする
            fbd.ShowNewFolderButton = true;

            //ダイアログを表示する
            WForms.DialogResult _result = fbd.ShowDialog();

            //OKボタンがクリックされたとき、選択されたフォルダを表示する
            if(_result == WForms.DialogResult.OK)
            {
                // Only an OK result changes the box and sets chengeTargetFolder; a cancelled
                // dialog leaves both alone.
                this.textBoxChatLogFolder.Text = fbd.SelectedPath;
                this.chengeTargetFolder = true;
            }
        }

        /// <summary>
        /// Only .wav files are offered; the chosen path reaches ConfigManager only when Save is
        /// pressed.
        /// </summary>
        private void buttonRingtoneFile_Click(object sender, RoutedEventArgs e)
        {
            //OpenFileDialogクラスのインスタンスを作成
            WForms.OpenFileDialog ofd = new WForms.OpenFileDialog();

            //ダイアログのタイトル
            ofd.Title = "着信音に設定するファイルを選択してください";
            
            //フィルタ
            ofd.Filter = "wavファイル(*.wav)|*.wav";

            //直前に開いていたフォルダを記憶するように設定する
            ofd.RestoreDirectory = true;

            //ダイアログを表示する
            WForms.DialogResult _result = ofd.ShowDialog();

            //戻り値がOKだったら画面にファイルパスを入れる
            if(_result == WForms.DialogResult.OK)
            {
                this.textBoxRingtoneFile.Text = ofd.FileName;
            }
        }

        private void textBoxMyIds_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.chengeMyNames = true;
        }

        private void textBoxRingtoneInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            string _valuestring = this.textBoxRingtoneInterval.Text;
            int _value;
            bool _check = int.TryParse(_valuestring, out _value);
            if(!_check)
            {
                // Writing the stored value back fires TextChanged again, which then parses and
                // stops; an empty box also fails TryParse, so clearing the field snaps back at
                // once.
                this.textBoxRingtoneInterval.Text = configManager.ringtoneInterval.ToString();
            }
        }

        private void textBoxListMaxCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            string _valuestring = this.textBoxListMaxCount.Text;
            int _value;
            bool _check = int.TryParse(_valuestring, out _value);
            if(!_check)
            {
                // Same reset rule as the interval box: typing 50a, for example, turns straight
                // back into the stored count.
                this.textBoxListMaxCount.Text = configManager.listMaxCount.ToString();
            }
        }

        private void sliderRingtoneVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// Step one of sign-in: asks TwitterUtils for an authorization URL built from the consumer
        /// key and secret, then opens it with the shell so the default browser shows the PIN.
        /// </summary>
        private void buttonTwitterPin_Click(object sender, RoutedEventArgs e)
        {
            string _method = "buttonTwitterPin_Click";
            try {
                string _url = twitterUtils.GetOAuthToken(configManager.twitterConsumerKey, configManager.twitterConsumerSecret);
                System.Diagnostics.Process.Start(_url);
            } catch (Exception e1)
            {
                // Errors are shown in a dialog with the method name and the exception text, and
                // are not rethrown.
                System.Text.StringBuilder _message = new System.Text.StringBuilder();
                _message.Append(_method + Environment.NewLine);
                _message.Append("[メッセージ]" + Environment.NewLine);
                _message.Append("TwitterのPINコード取得で異常が発生しました。" + Environment.NewLine);
                _message.Append("[理由]" + Environment.NewLine + e1.Message);
                MBox.Show(this, _message.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void buttonTwitterOAuth_Click(object sender, RoutedEventArgs e)
        {
            string _method = "buttonTwitterOAuth_Click";

            // Step two: surrounding spaces are trimmed first, so a pasted PIN with extra blanks
            // still works.
            string _pin = this.textBoxTwitterPIN.Text.Trim();

            try {
                // A blank PIN stops here, before TwitterUtils is called.
                if (string.IsNullOrWhiteSpace(_pin))
                {
                    MBox.Show("PINコードを入力してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // On success only this window's state changes; the tokens stay in twitterUtils
                // until Save copies them.
                string _accessToken = twitterUtils.GetOAuthAccessTokenWithPIN(_pin, configManager.twitterConsumerKey, configManager.twitterConsumerSecret);
                this.labelTwitterStatus.Content = "認証済です(保存ボタンを選択して設定画面を閉じてください。)";
                this.chengeTwitter = true;
                // Marks the session as signed in, so Save copies twitterUtils.accessToken and
                // accessTokenSecret into ConfigManager.
                this.chengeTwitterResult = true;
                this.buttonTwitterRemove.IsEnabled = true;
                MBox.Show(this, "認証に成功しました。" + Environment.NewLine + "保存ボタンを選択して設定画面を閉じてください。", "OAuth認証", MessageBoxButton.OK);
            } catch (Exception e1)
            {
                System.Text.StringBuilder _message = new System.Text.StringBuilder();
                _message.Append(_method + Environment.NewLine);
                _message.Append("[メッセージ]" + Environment.NewLine);
                _message.Append("TwitterのOAuth認証で異常が発生しました。" + Environment.NewLine);
                _message.Append("[理由]" + Environment.NewLine + e1.Message);
                MBox.Show(this, _message.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void buttonTwitterRemove_Click(object sender, RoutedEventArgs e)
        {
            string _method = "buttonTwitterRemove_Click";
            try {
                this.labelTwitterStatus.Content = "未認証です(保存ボタンを選択して設定画面を閉じてください。)";
                this.buttonTwitterRemove.IsEnabled = false;

                // The flags are set before RemakeOAuth runs, so even if it throws, Save still
                // clears the stored tokens.
                this.chengeTwitter = true;
                this.chengeTwitterResult = false;
                this.twitterUtils.RemakeOAuth();
            }
            catch (Exception e1)
            {
                System.Text.StringBuilder _message = new System.Text.StringBuilder();
                _message.Append(_method + Environment.NewLine);
                _message.Append("[メッセージ]" + Environment.NewLine);
                _message.Append("TwitterのOAuth認証で異常が発生しました。" + Environment.NewLine);
                _message.Append("[理由]" + Environment.NewLine + e1.Message);
                MBox.Show(this, _message.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void buttonTwitterTest_Click(object sender, RoutedEventArgs e)
        {
            string _method = "buttonTwitterTest_Click";

            // Posts the trimmed text through UpdateStatusOAuth with the stored consumer key and
            // secret; a blank message is refused before any call.
            string _message = this.textBoxTwitterTest.Text.Trim();

            try {
                if (string.IsNullOrWhiteSpace(_message))
                {
                    MBox.Show("メッセージを入力してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                twitterUtils.UpdateStatusOAuth(_message, configManager.twitterConsumerKey, configManager.twitterConsumerSecret);
                MBox.Show(this, "投稿に成功しました。", "テストツイート", MessageBoxButton.OK);
            }
            catch (Exception e1)
            {
                System.Text.StringBuilder _message2 = new System.Text.StringBuilder();
                _message2.Append(_method + Environment.NewLine);
                _message2.Append("[メッセージ]" + Environment.NewLine);
                _message2.Append("TwitterのOAuth認証で異常が発生しました。" + Environment.NewLine);
                _message2.Append("[理由]" + Environment.NewLine + e1.Message);
                MBox.Show(this, _message2.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



    }
}
