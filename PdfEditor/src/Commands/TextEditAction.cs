using System;

namespace PdfEditor.Commands
{
    /// <summary>
    /// A change of one text from <c>oldText</c> to <c>newText</c>; the given delegate puts a
    /// text in place, so Execute applies the new text and Undo the old one.
    /// </summary>
    public class TextEditAction : IUndoableAction
    {
        private readonly Action<string> _applyText;
        private readonly string _oldText;
        private readonly string _newText;
        private readonly int _pageIndex;

        public TextEditAction(Action<string> applyText, string oldText, string newText, int pageIndex)
        {
            _applyText = applyText;
            _oldText = oldText;
            _newText = newText;
            _pageIndex = pageIndex;
        }

        public string Description => $"Edit text on page {_pageIndex + 1}";

        public void Execute() => _applyText(_newText);

        public void Undo() => _applyText(_oldText);
    }
}
