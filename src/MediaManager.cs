/*
 * Plays the chosen ringtone file through a MediaElement and keeps it from playing again too soon.
 * playSound clears a ready flag and starts a one-shot timer for ringtoneInterval seconds. Until
 * the timer's Elapsed handler sets the flag back, further calls return without sound. The file
 * path, volume and interval are read from ConfigManager on every call, so changed settings apply
 * to the next sound.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Quatarex
{
    public class MediaManager
    {
        private ConfigManager configManager;
        private bool ringtoneFlag;
        private System.Timers.Timer systemTimer;
        /// <summary>
        /// May start as null; playSound then creates its own MediaElement on first use.
        /// </summary>
        private MediaElement player;

        public MediaManager(ConfigManager _configManager, MediaElement _mediaElement)
        {
            this.configManager = _configManager;
            this.player = _mediaElement;

            //タイマーを使って着信音が鳴れるかのフラグを制御する（着信音インターバル処理）
            ringtoneFlag = true;
            systemTimer = new System.Timers.Timer();
            systemTimer.Elapsed += new System.Timers.ElapsedEventHandler(setRingtoneFlag);
            systemTimer.Interval = 1000;
            // With AutoReset off the timer fires once per Start, so the flag is restored once per
            // sound.
            systemTimer.AutoReset = false;
            systemTimer.Enabled = false;
        }

        //フラグを成功側に戻す処理
        private void setRingtoneFlag(object sender, System.Timers.ElapsedEventArgs e)
        {
            ringtoneFlag = true;//成功に戻す
        }

        //止まってなかったら止めて、着信音インターバル秒後にタイマーでフラグを成功に変えるタイマーセット処理
        private void setRingtoneIntervalTimer()
        {
            // Stopping first restarts a running countdown, so the wait always counts from the
            // latest sound.
            if(systemTimer.Enabled)
            {
                systemTimer.Stop();
            }
            ringtoneFlag = false;
            // Seconds become milliseconds: an interval of 3 gives 3000 ms, during which playSound
            // returns at once.
            systemTimer.Interval = configManager.ringtoneInterval *1000;
            systemTimer.Start();
        }

        public void playSound()
        {
            //着信音鳴らさないフラグだったら何もせずreturnする
            if(ringtoneFlag == false)
            {
                // Calls made during the interval are dropped, not queued; with an interval of 0
                // the flag is never cleared, so every call plays.
                return;
            }

            //タイマーインターバルが0秒じゃない場合、着信音インターバルタイマーセット処理
            if(configManager.ringtoneInterval != 0)
            {
                setRingtoneIntervalTimer();
            }

            //まだ動いている場合、停止
            if(player != null) {
                stopSound();
            }

            // The interval timer has already started at this point, so a missing file still blocks
            // sound for the whole interval.
            bool _result = File.Exists(configManager.ringtoneFile);
            if(_result == false)
            {
                throw new MessageException("指定された着信音ファイルが存在しません");
            }

            if(player == null)
            {
                player = new MediaElement();
                // A Manual LoadedBehavior is what lets Play and Stop drive the element from code.
                player.LoadedBehavior = MediaState.Manual;
            }
            // new Uri needs an absolute path; a relative ringtoneFile throws UriFormatException
            // here.
            player.Source = new Uri(configManager.ringtoneFile);
            player.Volume = this.configManager.ringtoneVolume;
            player.Play();
        }

        public void stopSound()
        {
            if(player != null)
            {
                player.Stop();
            }
        }
    }
}
