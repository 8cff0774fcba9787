/*
 * Builds one row of the chat list from a ListInfo as a rounded Border that holds a DockPanel. The
 * constructor adds a time label, a fixed-width name label and a wrapping message block, left to
 * right in that order. All three parts share the foreground brush, font size and bold face given
 * to the constructor. The controls are kept in public fields, so a row's parts can be reached
 * after construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Quatarex
{
    public class ListBorder : Border
    {
        public bool protectState;
        public ListInfo listInfo;
        public SolidColorBrush foreBrush;
        public double fontsize;

        public DockPanel listDock;
        public Label dateLabel;
        public Label nameLabel;
        public Label messageLabel;
        public TextBlock messageTextBlock;

        /// <summary>
        /// listInfo and its logInfo must not be null, because every field builder reads the date,
        /// name and message through them.
        /// </summary>
        public ListBorder(ListInfo _listInfo, SolidColorBrush _foreBrush, double _fontsize)
        {
            listInfo = _listInfo;
            foreBrush = _foreBrush;
            fontsize = _fontsize;

            //列の要素
            this.BorderBrush = Brushes.LightGray;
            this.BorderThickness = new Thickness(0.2);
            this.CornerRadius = new CornerRadius(10);

            //列の中身を入れてる
            listDock = new DockPanel();
            this.Child = listDock;

            //一列の中身
            makeDateField("HH:mm:ss".Length + 1, "HH:mm:ss");
            makeNameField(12);
            // The message goes last because a DockPanel by default stretches its last child over
            // the width left after the time and name.
            makeMessageField2();
            
        }

        //発言時間
        private void makeDateField(int _maxLen, string _format)
        {
            int _len;
            string _setvalue = listInfo.logInfo.date.ToString(_format);

            //文字数を揃えるパディング
            _len = System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(_setvalue);
            if(_maxLen - _len > 0)
            {
                _setvalue = _setvalue.PadRight(_setvalue.Length + _maxLen - _len);
            }

            //表示
            Label _dateLabel = new Label();
            _dateLabel.Content = _setvalue;
            _dateLabel.FontSize = fontsize;
            _dateLabel.FontFamily = new FontFamily("MS Gothic");
            _dateLabel.FontWeight = FontWeights.Bold;
            _dateLabel.Foreground = foreBrush;
            // NaN is WPF's Auto width, so the time label sizes to its text.
            _dateLabel.Width = double.NaN;
            this.listDock.Children.Add(_dateLabel);
            this.dateLabel = _dateLabel;
        }

        //名前欄
        private void makeNameField(int _maxLen)
        {
            int _len;
            string _setvalue = listInfo.logInfo.name;

            //文字数を揃えるパディング
            _len = System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(listInfo.logInfo.name);
            if(_maxLen - _len > 0)
            {
                _setvalue = _setvalue.PadRight(_setvalue.Length + _maxLen - _len);
            }

            //表示
            Label _nameLabel = new Label();
            _nameLabel.Content = _setvalue;
            _nameLabel.FontSize = fontsize;
            _nameLabel.FontFamily = new FontFamily("MS Gothic");
            _nameLabel.FontWeight = FontWeights.Bold;
            _nameLabel.Foreground = foreBrush;
            // A fixed width of 100 keeps the names in one column across rows, whatever their
            // length.
            _nameLabel.Width = 100;
            // Top alignment keeps the name level with the first line when the message beside it
            // wraps.
            _nameLabel.VerticalAlignment = VerticalAlignment.Top;
            this.listDock.Children.Add(_nameLabel);
            this.nameLabel = _nameLabel;
        }



        //発言内容
        private void makeMessageField()
        {
            Label _messageLabel = new Label();
            _messageLabel.Content = listInfo.logInfo.message;
            _messageLabel.FontSize = fontsize;
            _messageLabel.FontFamily = new FontFamily("MS Gothic");
            _messageLabel.FontWeight = FontWeights.Bold;
            _messageLabel.Foreground = foreBrush;
            _messageLabel.VerticalAlignment = VerticalAlignment.Top;
            this.listDock.Children.Add(_messageLabel);
            this.messageLabel = _messageLabel;
        }

        //メッセージ解消2
        private void makeMessageField2()
        {
            TextBlock _messageTextBlock = new TextBlock();
            _messageTextBlock.Text = listInfo.logInfo.message;
            // Wrapping makes a long message add to the row's height instead of its width.
            _messageTextBlock.TextWrapping = TextWrapping.Wrap;
            _messageTextBlock.FontSize = fontsize;
            _messageTextBlock.FontFamily = new FontFamily("MS Gothic");
            _messageTextBlock.FontWeight = FontWeights.Bold;
            _messageTextBlock.Padding = new Thickness(0, 2, 2, 2);
            _messageTextBlock.Foreground = foreBrush;
            _messageTextBlock.VerticalAlignment = VerticalAlignment.Center;
            this.listDock.Children.Add(_messageTextBlock);
            this.messageTextBlock = _messageTextBlock;
        }
    }

    
}
