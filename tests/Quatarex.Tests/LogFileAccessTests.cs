/*
 * Exercises the chat log reader on a throwaway folder of Shift-JIS files. GetTargetFilePath
 * chooses which file to follow. GetTargetFileAllLines returns that file's lines from
 * MHFLogManage.targetAllStartCount onward and records the total line count in targetAllLastCount.
 * A missing folder, file or log surfaces as a MessageException with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Quatarex;
using Xunit;

namespace Quatarex.Tests
{
    public class LogFileAccessTests : IDisposable
    {
        private static readonly Encoding ShiftJis = Encoding.GetEncoding("shift-jis");
        /// <summary>
        /// A GUID-named temp folder per test instance keeps runs apart. Dispose deletes it
        /// recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "quatarex-" + Guid.NewGuid().ToString("N"));

        public LogFileAccessTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // resetMHFLogManage picks the newest file and reads it whole; checkMHFLogManage then reads
        // from the last count on, so only the lines the game appended come back.
        [Fact]
        public void NewestLogIsPickedAndOnlyAppendedLinesAreReadNext()
        {
            File.WriteAllText(Path.Combine(folder, "chat_20261217.txt"), "古い行\r\n", ShiftJis);
            File.WriteAllText(Path.Combine(folder, "chat_20261218.txt"), "[2026/12/18 12:00:00] 一行目\r\nこんにちは\r\n", ShiftJis);
            // The .log file is ignored because the pattern asks for *.txt. Of the two .txt files,
            // the one for the 18th is expected.
            File.WriteAllText(Path.Combine(folder, "chat_20261219.log"), "別の種類\r\n", ShiftJis);

            string path = LogFileAccess.GetTargetFilePath(folder, "*.txt");
            Assert.Equal(Path.Combine(folder, "chat_20261218.txt"), path);

            MHFLogManage logManage = new MHFLogManage();
            logManage.targetAllLines = LogFileAccess.GetTargetFileAllLines(path, logManage);
            // Lines come back without their CRLF, and there is no empty entry after the final line
            // break.
            Assert.Equal(new List<string> { "[2026/12/18 12:00:00] 一行目", "こんにちは" }, logManage.targetAllLines);

            File.AppendAllText(path, "追加の発言です\r\nもう一行\r\n", ShiftJis);
            // Moving the start to the last count sets up the next read. With 2 lines already read
            // and 2 appended, only those 2 return and the count becomes 4.
            logManage.targetAllStartCount = logManage.targetAllLastCount;
            logManage.targetAllLines = LogFileAccess.GetTargetFileAllLines(path, logManage);
            Assert.Equal(new List<string> { "追加の発言です", "もう一行" }, logManage.targetAllLines);
            Assert.Equal(4, logManage.targetAllLastCount);
        }

        [Fact]
        public void MissingFolderFileOrLogGiveTheirMessages()
        {
            MessageException noFolder = Assert.Throws<MessageException>(() => LogFileAccess.GetTargetFilePath(Path.Combine(folder, "none"), "*.txt"));
            Assert.Equal("指定のチャットログフォルダが存在しません", noFolder.Message);

            // The folder now exists and holds a file, but none matches *.txt.
            File.WriteAllText(Path.Combine(folder, "chat.log"), "x", ShiftJis);
            MessageException noFile = Assert.Throws<MessageException>(() => LogFileAccess.GetTargetFilePath(folder, "*.txt"));
            Assert.Equal("指定のチャットログフォルダに該当ファイルが存在しません", noFile.Message);

            // The file path does not exist, so the read itself must fail with its own message.
            MessageException gone = Assert.Throws<MessageException>(() => LogFileAccess.GetTargetFileAllLines(Path.Combine(folder, "gone.txt"), new MHFLogManage()));
            Assert.Equal("読み込み中のチャットログファイルが存在しません", gone.Message);
        }
    }
}
