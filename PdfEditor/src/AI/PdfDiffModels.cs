/*
 * Holds the result of a page-by-page comparison of PDF text: a PageDifference per page collects
 * TextDifference entries in separate added, deleted and modified lists, and each entry can be
 * located by a DiffBoundingBox.
 */
using System;
using System.Collections.Generic;

namespace PdfEditor.AI
{
    // ─── Diff Result Models ─────────────────────────────────────────────

    public class PageDifference
    {
        public int PageIndex { get; set; }
        public bool PageAdded { get; set; }
        public bool PageRemoved { get; set; }
        public List<TextDifference> Additions { get; set; } = new();
        public List<TextDifference> Deletions { get; set; } = new();
        public List<TextDifference> Modifications { get; set; } = new();
        /// <summary>
        /// True when the page itself was added or removed, or any of the three lists holds at least
        /// one entry.
        /// </summary>
        public bool HasChanges => PageAdded || PageRemoved || Additions.Count > 0 || Deletions.Count > 0 || Modifications.Count > 0;
    }

    public class TextDifference
    {
        public string OriginalText { get; set; }
        public string Text { get; set; } = "";
        public DifferenceType Type { get; set; }
        public int PageIndex { get; set; }
        public DiffBoundingBox? BoundingBox { get; set; }
        public double Similarity { get; set; }
    }

    public class DiffBoundingBox
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
