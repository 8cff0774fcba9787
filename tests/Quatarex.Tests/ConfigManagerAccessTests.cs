/*
 * Round-trip tests for settings persistence. ConfigManagerAccess.DataRead returns a ConfigManager,
 * and DataWrite stores it in CONFIG_FILE under the application base directory. A later DataRead
 * must give the same values back. Each test begins and ends with that file deleted, so DataRead is
 * checked both for first-start defaults and for values it did not write itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quatarex;
using Xunit;

namespace Quatarex.Tests
{
    public class ConfigManagerAccessTests : IDisposable
    {
        /// <summary>
        /// This is the same path DataRead and DataWrite use, so deleting it here controls exactly
        /// which settings each test sees.
        /// </summary>
        private readonly string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigManagerAccess.CONFIG_FILE);

        public ConfigManagerAccessTests()
        {
            // xUnit builds a new instance for every test, so each test starts with no settings
            // file. File.Delete does not throw when the file is absent.
            File.Delete(configPath);
        }

        public void Dispose()
        {
            // This clears the file written by the round-trip test so it cannot feed values into a
            // later test or run.
            File.Delete(configPath);
        }

        // Window_Closing writes the settings back and the next Window_Loaded reads them.
        [Fact]
        public void WrittenSettingsAreReadBackAtTheNextStart()
        {
            // The test reads first instead of constructing, so fields it never touches carry their
            // defaults through the write.
            ConfigManager config = ConfigManagerAccess.DataRead();
            config.layoutWindowLeft = 321.5;
            config.layoutRowDefinitionOption = 80;
            config.chatState.typeG = false;
            config.ringtoneState.typeK = true;
            config.ringtoneMute = false;
            config.myids = "abc123, def456";
            config.targetFolder = "C:\\ログ";
            config.ringtoneInterval = 7;
            config.twitterStatus = true;
            config.twitterAccessToken = "token";
            // The two entries have opposite flags, which checks that list order is kept and that
            // false flags survive as well as true ones.
            config.keyList = new List<KeyConfigInfo> {
                new KeyConfigInfo { keyword = "+募集 -締切", checkType = true, protectType = true },
                new KeyConfigInfo { keyword = "緊急", checkType = false, protectType = false } };
            ConfigManagerAccess.DataWrite(config);

            ConfigManager read = ConfigManagerAccess.DataRead();
            Assert.Equal(321.5, read.layoutWindowLeft);
            Assert.Equal(80, read.layoutRowDefinitionOption);
            Assert.False(read.chatState.typeG);
            // typeA is never set, so it must come back true, showing that untouched defaults
            // survive the round trip.
            Assert.True(read.chatState.typeA);
            Assert.True(read.ringtoneState.typeK);
            Assert.False(read.ringtoneMute);
            Assert.Equal("abc123, def456", read.myids);
            Assert.Equal("C:\\ログ", read.targetFolder);
            Assert.Equal(7, read.ringtoneInterval);
            Assert.True(read.twitterStatus);
            Assert.Equal("token", read.twitterAccessToken);
            Assert.Equal(2, read.keyList.Count);
            Assert.Equal("+募集 -締切", read.keyList[0].keyword);
            Assert.True(read.keyList[0].checkType);
            Assert.True(read.keyList[0].protectType);
            Assert.Equal("緊急", read.keyList[1].keyword);
            Assert.False(read.keyList[1].checkType);
        }

        [Fact]
        public void WithoutAFileTheFirstStartDefaultsAreGiven()
        {
            ConfigManager config = ConfigManagerAccess.DataRead();
            // With no file, the expected folder is an empty string rather than null.
            Assert.Equal("", config.targetFolder);
            Assert.True(config.ringtoneMute);
            Assert.True(config.twitterMute);
            Assert.False(config.twitterStatus);
            Assert.True(config.chatState.typeA && config.chatState.typeW && config.chatState.typeK);
            Assert.Empty(config.keyList);
        }
    }
}
