/*
 * Plain data types for editing text on a page. EditableTextBlock holds one block's text, position,
 * formatting and the WPF elements that show it. Three EventArgs classes report an edit, a move or
 * a formatting change; each names its block by BlockId rather than holding a reference to it. No
 * methods are defined, so nothing here keeps these values consistent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PdfEditor.AI
{
    public class EditableTextBlock
    {
        public string Id { get; set; } = "";
        public string OriginalText { get; set; } = "";
        /// <summary>
        /// Both texts start empty and are separate properties, so setting one never changes the
        /// other.
        /// </summary>
        public string CurrentText { get; set; } = "";

        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }

        /// <summary>
        /// This start position is kept apart from NormalizedX/NormalizedY, so moving the block can
        /// leave it unchanged.
        /// </summary>
        public double OriginalNormalizedX { get; set; }
        public double OriginalNormalizedY { get; set; }

        public int PageIndex { get; set; }

        public double FontSize { get; set; } = 12;
        public string FontFamily { get; set; } = "Segoe UI";
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public FontStyle FontStyle { get; set; } = FontStyles.Normal;
        public Color TextColor { get; set; } = Colors.Black;
        public bool IsEditing { get; set; }
        public bool IsTableCell { get; set; }
        /// <summary>
        /// Both default to 0, the same as a real first row or column, so check IsTableCell before
        /// using them.
        /// </summary>
        public int TableRow { get; set; }
        public int TableCol { get; set; }

        /// <summary>
        /// These element references have no initializer and stay null until assigned.
        /// </summary>
        public Border UIElement { get; set; }
        public TextBlock DisplayElement { get; set; }
        public TextBox EditElement { get; set; }
        public Rectangle MoveHandle { get; set; }
    }

    public class TextEditedEventArgs : EventArgs
    {
        public string BlockId { get; set; } = "";
        public string OldText { get; set; } = "";
        public string NewText { get; set; } = "";
        public int PageIndex { get; set; }
        public string FontFamily { get; set; } = "Segoe UI";
        public double FontSize { get; set; } = 12;
        public Color TextColor { get; set; } = Colors.Black;
        /// <summary>
        /// Bold and italic are flags here, while EditableTextBlock stores FontWeight and FontStyle.
        /// </summary>
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
    }

    public class TextBlockMovedEventArgs : EventArgs
    {
        public string BlockId { get; set; } = "";
        /// <summary>
        /// Only the new position is carried.
        /// </summary>
        public double NewNormalizedX { get; set; }
        public double NewNormalizedY { get; set; }
    }

    public class TextFormattingChangedEventArgs : EventArgs
    {
        public string BlockId { get; set; } = "";
        public string FontFamily { get; set; } = "Segoe UI";
        public double FontSize { get; set; } = 12;
        public Color TextColor { get; set; } = Colors.Black;
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
    }
}
