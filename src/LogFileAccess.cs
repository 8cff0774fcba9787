/*
 * Finds the newest chat log file in a folder and reads the lines added to it since the last read.
 * GetTargetFilePath picks the file whose path sorts last. GetTargetFileAllLines then reads that
 * file and skips as many lines as MHFLogManage.targetAllStartCount holds. It writes the file's
 * last-write time and total line count back into that same MHFLogManage. Every failure reaches the
 * caller as a MessageException with a fixed display text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Quatarex
{
    internal class LogFileAccess
    {
        public static string GetTargetFilePath(string _folderpath, string _searchPattern)
        {
            bool _exist;
            string _targetFilepath;

            _exist = Directory.Exists(_folderpath);
            if(_exist == false)
            {
                throw new MessageException("指定のチャットログフォルダが存在しません");
            }
            
            string[] _filepaths = Directory.GetFiles(_folderpath, _searchPattern);
            if(_filepaths.Length == 0)
            {
                throw new MessageException("指定のチャットログフォルダに該当ファイルが存在しません");
            }

            //最新ファイルを取得
            List<string> _paths = new List<string>();
            _paths.AddRange(_filepaths);
            // Paths are compared as plain strings, so the last one is the newest only if the file
            // names sort by date; file times are not checked.
            _paths.Sort();
            _targetFilepath = _paths[_paths.Count - 1];
            return _targetFilepath;
        }



        public static List<string> GetTargetFileAllLines(string _targetFilepath, MHFLogManage _mhfLogManage)
        {
            bool _exist;
            List<string> _lines;

            _exist = File.Exists(_targetFilepath);
            if(_exist == false)
            {
                throw new MessageException("読み込み中のチャットログファイルが存在しません");
            }
            
            _lines = new List<string>();

            int _count = 0;
            int _readcount = _mhfLogManage.targetAllStartCount;
            string _line;
            try
            {
                DateTime _filedate = File.GetLastWriteTime(_targetFilepath);
                _mhfLogManage.targetFiledate = _filedate;

                // FileShare.ReadWrite lets the file open while another process still holds it open
                // for writing.
                using(FileStream fs = new FileStream(_targetFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using(TextReader tr = new StreamReader(fs, System.Text.Encoding.GetEncoding("shift-jis")))
                    {
                        while((_line = tr.ReadLine()) != null)
                        {
                            _count ++;
                            if(_readcount < _count)
                            {
                                _lines.Add(_line);
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Any failure, including the last-write lookup or decoding, is replaced by one
                // fixed message, and the original exception is dropped.
                throw new MessageException("チャットログファイル読み込み時にエラーが発生しました");
            }
            // Stores the file's total line count, not the number of lines returned.
            _mhfLogManage.targetAllLastCount = _count;
            return _lines;
        }

    }
}
