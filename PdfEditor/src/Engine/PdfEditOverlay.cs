using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfEditor.Engine.Models;
using SkiaSharp;

namespace PdfEditor.Engine;

public class PdfEditOverlay
{
    public event Action? InvalidateRequested;
    public event Action<PdfTextBlock?>? BlockSelected;
    public event Action<PdfTextBlock>? EditStarted;
    public event Action<TextReplaceOperation>? EditCommitted;
    public event Action<PdfTextBlock>? EditCancelled;

    private SKBitmap? _pageBackground;
    private PdfPageContent? _pageContent;
    private PdfTextBlock? _selectedBlock;
    private readonly HashSet<PdfTextBlock> _additionalSelectedBlocks = new();
    private string? _editingText;
    private bool _isEditing;
    private int _cursorPos;
    private PdfTextBlock? _hoverBlock;

    // Rubber-band selection state (drag on blank overlay space).
    private bool _isMarqueeing;
    private PointF _marqueeStartPts;
    private PointF _marqueeEndPts;

    /// <summary>
    /// Text-selection anchor inside the editing block. -1 = no selection
    /// (just a cursor). When set, the range [min(anchor,cursor)..max) is
    /// the active selection for copy/cut/replace ops.
    /// </summary>
    private int _selectionAnchor = -1;

    /// <summary>
    /// Committed height (pts) per text block. Used to compute how much
    /// taller or shorter a block becomes with each committed edit, so the
    /// next commit on the same block measures against the previous one.
    /// Keyed on block reference.
    /// </summary>
    private readonly Dictionary<PdfTextBlock, float> _committedHeights = new();

    /// <summary>
    /// Stores the TRUE original text for each block — the text that was
    /// there when the PDF was loaded, BEFORE any edits. On re-edit,
    /// oldText for new ops = this. Without this, re-editing a committed
    /// block would capture the intermediate text as "original".
    /// </summary>
    private readonly Dictionary<PdfTextBlock, string> _trueOriginalText = new();

    private readonly List<EditOperation> _pendingOps = new();
    private readonly PdfContentParser _hitTestParser = new();

    /// <summary>
    /// When true, <see cref="Draw"/> renders committed text edits directly
    /// on the overlay canvas (background fill + new text baked in) for
    /// operations whose document mutation did not succeed. Default true
    /// so the preview shows the user the edited text.
    /// </summary>
    public bool RenderCommittedTextOps { get; set; } = true;

    public PdfTextBlock? SelectedBlock => _selectedBlock;
    /// <summary>All blocks in the current selection: the primary first, then the rest of the multi-select group.</summary>
    public IEnumerable<PdfTextBlock> AllSelectedBlocks
    {
        get
        {
            if (_selectedBlock != null) yield return _selectedBlock;
            foreach (PdfTextBlock b in _additionalSelectedBlocks)
                if (b != _selectedBlock) yield return b;
        }
    }
    public bool HasSelection => _selectedBlock != null || _additionalSelectedBlocks.Count > 0;
    public bool IsEditing => _isEditing;
    public string? EditingText => _editingText;

    // ─── Image path (background rendering path) ───────────────────────────
    public void LoadPage(SKBitmap background, PdfPageContent content)
    {
        // Loading a page resets all selection, edit and op state. Operations queued for the
        // previous page are dropped, not carried over.
        _pageBackground = background;
        _pageContent = content;
        _selectedBlock = null;
        _additionalSelectedBlocks.Clear();
        _hoverBlock = null;
        _isMarqueeing = false;
        _editingText = null;
        _isEditing = false;
        _pendingOps.Clear();
        _committedHeights.Clear();
        _trueOriginalText.Clear();
        InvalidateRequested?.Invoke();
    }

    // ─── Content-only path ────────────────────────────────────────────────
    public void LoadPageContentOnly(PdfPageContent content)
    {
        _pageBackground = null;
        _pageContent = content;
        _selectedBlock = null;
        _additionalSelectedBlocks.Clear();
        _hoverBlock = null;
        _isMarqueeing = false;
        _editingText = null;
        _isEditing = false;
        _pendingOps.Clear();
        _committedHeights.Clear();
        _trueOriginalText.Clear();
        InvalidateRequested?.Invoke();
    }

    /// <summary>
    /// Renders the page background (if any) plus the overlay and edits.
    ///
    /// <para>IMPORTANT: <paramref name="canvas"/> is expected to already
    /// be at the correct transform. This method does NOT apply a matrix
    /// itself; doing so would double-transform the content.</para>
    /// </summary>
    public void Draw(SKCanvas canvas, float scale = 1f)
    {
        var pg = _pageBackground;
        // The canvas is cleared to white so pages with no background bitmap, on the content-only
        // path, render on white instead of leftover pixels.
        canvas.Clear(SKColors.White);
        if (pg != null)
            canvas.DrawBitmap(pg, 0, 0);

        DrawEditLayers(canvas, scale);
    }

    /// <summary>
    /// Transparent overlay surface — used when the renderer has already
    /// drawn the page bitmap underneath. Committed whiteout/text ops still
    /// paint through, but the page background is skipped to avoid a
    /// double bitmap render.
    /// </summary>
    public void DrawEditLayer(SKCanvas canvas, float scale = 1f)
    {
        // The clear is transparent here so the page bitmap drawn beneath by the caller shows
        // through everything except the edit layers.
        canvas.Clear(SKColors.Transparent);
        DrawEditLayers(canvas, scale);
    }

    /// <summary>
    /// Paints whiteout rectangles, committed text replacements, add
    /// operations, hover and selection highlights, marquee, and the
    /// active editing block.
    /// </summary>
    private void DrawEditLayers(SKCanvas canvas, float scale)
    {
        if (_pageContent == null) return;
        // ─── 1. Pending whiteout ops — fill area with background color ──
        foreach (var op in _pendingOps)
        {
            if (op is WhiteoutOperation wOp)
            {
                var area = wOp.Area;
                using var fillPaint = new SKPaint { Color = wOp.Fill, Style = SKPaintStyle.Fill };
                canvas.DrawRect(area.X * scale, area.Y * scale,
                    area.Width * scale, area.Height * scale, fillPaint);
            }
        }

        // ─── 2. Committed text edits — preview final content on canvas ──
        //
        // Only for replace ops whose document mutation did not succeed:
        // the background bitmap still contains the pre-edit content, so a
        // background-colored rect the size of the block's bounding box is
        // drawn first to obscure the old glyphs, then the new text on top.
        if (RenderCommittedTextOps)
        {
            foreach (var op in _pendingOps)
            {
                // Operations whose mutation succeeded are skipped because the background already
                // shows their result; drawing them again would double the text.
                if (op is TextReplaceOperation trOp && !trOp.MutationSucceeded)
                {
                    var bbox = trOp.Original.BoundingBox;
                    using var bg = new SKPaint
                    {
                        Color = trOp.Original.BackgroundColor,
                        Style = SKPaintStyle.Fill
                    };
                    canvas.DrawRect(
                        bbox.X * scale, bbox.Y * scale,
                        bbox.Width * scale, bbox.Height * scale,
                        bg);

                    using var paint = new SKPaint
                    {
                        Color = trOp.NewColor ?? trOp.Original.Color,
                        IsAntialias = true
                    };
                    // ComputeBaselineY turns the top of the box into a baseline, because
                    // DrawTextRun expects a baseline y.
                    float baselineY = ComputeBaselineY(trOp.Original, scale);
                    DrawTextRun(
                        canvas,
                        trOp.NewText,
                        bbox.X * scale,
                        baselineY,
                        scale,
                        trOp.Original,
                        paint);
                }
            }
        }

        // ─── 3. TextAdd ops — new user-placed text ──────────────────────
        foreach (var op in _pendingOps)
        {
            if (op is TextAddOperation addOp)
            {
                using var paint = new SKPaint
                {
                    Color = addOp.Color,
                    IsAntialias = true
                };
                // Add ops use the fixed FontSize rather than a TextBlock
                // (there is no original block to resample), so we bypass
                // DrawWrappedText and paint the typed text directly.
                using var font = new SKFont(
                    ResolveTypeface(addOp.FontName, false, false),
                    addOp.FontSize * scale, 1f, 0f);
                // The position y is passed straight as the baseline, so Position marks where the
                // text sits, not its top edge.
                canvas.DrawText(addOp.Text, addOp.Position.X * scale,
                    addOp.Position.Y * scale, SKTextAlign.Left, font, paint);
            }
        }

        // && binds tighter than ||, so this is true when the hovered block is either the primary
        // or in the extra set, that is, it already carries the selection highlight.
        bool hasHoverOverlay = _hoverBlock != null && _hoverBlock == _selectedBlock
            || (_hoverBlock != null && _additionalSelectedBlocks.Contains(_hoverBlock));

        // ─── 4. Hover indicator (faint fill + dashed border — subtle
        //        "this text is editable" cue) ──────────────────────────
        // Skipped for blocks that already carry the selection highlight.
        if (_hoverBlock != null && !_isEditing && !hasHoverOverlay)
        {
            var hb = _hoverBlock.BoundingBox;
            // The padding grows with the font size but never goes below 1.5 px. Example: 10 pt
            // text at scale 2 gives 2.4 px horizontally and 2.0 px vertically.
            float hPad = Math.Max(1.5f, _hoverBlock.FontSize * scale * 0.12f);
            float hVPad = Math.Max(1.5f, _hoverBlock.FontSize * scale * 0.10f);
            float hCx = hb.X * scale - hPad;
            float hCy = hb.Y * scale - hVPad;
            float hCw = hb.Width * scale + hPad * 2f;
            float hCh = hb.Height * scale + hVPad * 2f;

            using var hoverGlow = new SKPaint
            {
                Color = new SKColor(59, 130, 246, 22),
                Style = SKPaintStyle.Fill,
            };
            using var hoverBorder = new SKPaint
            {
                Color = new SKColor(59, 130, 246, 150),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1f,
                IsAntialias = true,
                PathEffect = SKPathEffect.CreateDash(new float[] { 4, 3 }, 0),
            };
            canvas.DrawRect(hCx, hCy, hCw, hCh, hoverGlow);
            canvas.DrawRect(hCx, hCy, hCw, hCh, hoverBorder);
        }

        // ─── 5. Selected block(s) — subtle filled background ───────────
        // Uses a semi-transparent blue fill over the block's own bounding
        // box so we don't hide the underlying text glyphs, plus a strong
        // blue outline around the same box.
        using (var selectedFill = new SKPaint
        {
            Color = new SKColor(59, 130, 246, 50),
            Style = SKPaintStyle.Fill
        })
        using (var cornerRing = new SKPaint
        {
            Color = new SKColor(59, 130, 246, 200),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2f
        })
        {
            // The primary block is drawn first; all highlights use the same paint.
            foreach (var selBlock in AllSelectedBlocks)
            {
                var bb = selBlock.BoundingBox;
                canvas.DrawRect(bb.X * scale, bb.Y * scale,
                    bb.Width * scale, bb.Height * scale, selectedFill);
                canvas.DrawRect(bb.X * scale, bb.Y * scale,
                    bb.Width * scale, bb.Height * scale, cornerRing);
            }
        }

        // ─── 6b. Rubber-band marquee ────────────────────────────────────
        if (_isMarqueeing)
        {
            float mx = Math.Min(_marqueeStartPts.X, _marqueeEndPts.X) * scale;
            float my = Math.Min(_marqueeStartPts.Y, _marqueeEndPts.Y) * scale;
            // These start as max corners and become width and height after the subtraction below.
            float mw = Math.Max(_marqueeStartPts.X, _marqueeEndPts.X) * scale;
            float mh = Math.Max(_marqueeStartPts.Y, _marqueeEndPts.Y) * scale;
            mw -= mx; mh -= my;
            using var marqFill = new SKPaint
            {
                Color = new SKColor(59, 130, 246, 30),
                Style = SKPaintStyle.Fill
            };
            using var marqBorder = new SKPaint
            {
                Color = new SKColor(59, 130, 246, 180),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1f,
                PathEffect = SKPathEffect.CreateDash(new float[] { 4, 3 }, 0)
            };
            canvas.DrawRect(mx, my, mw, mh, marqFill);
            canvas.DrawRect(mx, my, mw, mh, marqBorder);
        }

        // ─── 7. Active editing — white rect + text preview ──────────────
        // Uses the same DrawTextRun path as the committed preview (step 2
        // above) via DrawWrappedText. The block's own typeface is
        // respected so text looks the same while typing as after commit.
        if (_isEditing && _selectedBlock != null && _editingText != null)
        {
            var bb = _selectedBlock.BoundingBox;

            // Compute how far text will extend once wrapped so the
            // whiteout rect can grow beyond the original block bounds.
            float editMaxWidth = Math.Max(bb.Width, 8f);
            var editLayout = LayoutEditingText(_editingText, editMaxWidth, _selectedBlock);
            float editLineHeight = ComputeLineHeight(_selectedBlock);
            float editVisibleHeight = Math.Max(editLayout.Count, 1) * editLineHeight;
            // The box grows only downward and never shrinks below the original bbox. The +2 pts
            // keeps descenders of the last row inside the whiteout.
            float editGrownH = Math.Max(bb.Height, editVisibleHeight) + 2f;

            // Push siblings below the editing block down by the amount
            // the block grows while editing: its extra wrapped rows.
            float editDeltaCommitted = editVisibleHeight - editLineHeight;
            // Changes under half a point are ignored to avoid redrawing siblings for rounding
            // noise. Blocks with a negative ParagraphId have no siblings.
            if (editDeltaCommitted > 0.5f && _selectedBlock.ParagraphId >= 0)
                DrawShiftedSiblings(canvas, scale, _selectedBlock, editDeltaCommitted);

            // Whiteout rect expands to the right too, covering the wider of
            // the original text and the edited text on a single line.
            float wrapPadX = Math.Max(2f, _selectedBlock.FontSize * scale * 0.5f);
            float wrapPadY = Math.Max(2f, _selectedBlock.FontSize * scale * 0.35f);
            float oneLineW = MeasureTextRun(_selectedBlock.Text ?? "", scale, _selectedBlock);
            float editingW = MeasureTextRun(_editingText, scale, _selectedBlock);
            // This width is in pixels (already scaled), while bb.Width is in points, hence the
            // multiply.
            float grownW = Math.Max(bb.Width * scale, Math.Max(oneLineW, editingW));

            // The whiteout paints over the page bitmap's original glyphs so only the edited text
            // is visible while typing.
            using var whiteRect = new SKPaint { Color = _selectedBlock.BackgroundColor, Style = SKPaintStyle.Fill };
            canvas.DrawRect(
                bb.X * scale - wrapPadX, bb.Y * scale - wrapPadY,
                grownW + wrapPadX * 2, editGrownH * scale + wrapPadY * 2, whiteRect);

            using var border = new SKPaint
            {
                Color = new SKColor(59, 130, 246, 160),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1f,
                IsAntialias = true
            };
            canvas.DrawRect(
                bb.X * scale - wrapPadX, bb.Y * scale - wrapPadY,
                grownW + wrapPadX * 2, editGrownH * scale + wrapPadY * 2, border);

            // Editing text: use the same wrapping layout as the hit-test
            // and caret code so what the user sees while typing matches
            // where clicks and the caret land.
            //
            // DrawWrappedText uses the block's actual font (italic/bold
            // preserved) so the style does not flip on commit.
            using var editTextPaint = new SKPaint
            {
                Color = _selectedBlock.Color,
                IsAntialias = true,
                Style = SKPaintStyle.Fill
            };
            float editDrawX = bb.X * scale;
            float editFirstBaselineY = ComputeBaselineY(_selectedBlock, scale);
            // The highlight is drawn before the text so the glyphs stay readable on top of it.
            if (HasTextSelection)
                DrawTextSelectionHighlight(canvas, _editingText, editLayout,
                    editDrawX, editFirstBaselineY, editLineHeight * scale, scale,
                    _selectedBlock);
            DrawWrappedText(canvas, _editingText, editLayout,
                editDrawX, editFirstBaselineY, editLineHeight * scale, scale,
                _selectedBlock, editTextPaint);

            // ── Text cursor ──
            LocateCursor(_editingText, _cursorPos, editLayout,
                editDrawX, editFirstBaselineY, editLineHeight * scale, scale,
                _selectedBlock, out float cursorX, out float cursorTopY, out float cursorBottomY);
            using var cursorPaint = new SKPaint
            {
                Color = SKColors.Black,
                StrokeWidth = 1.5f
            };
            canvas.DrawLine(cursorX, cursorTopY, cursorX, cursorBottomY, cursorPaint);
        }
    }

    // ─── Text rendering at arbitrary position with custom paint ──────────
    /// <summary>
    /// Draws a single text run either via embedded glyph outlines (for the
    /// block's original font — preserves letterforms that can't be matched
    /// by system fonts) or via a resolved system typeface (when the block
    /// has no extractable embedded font).
    ///
    /// <para><paramref name="baselineY"/> is the BASELINE (text bottom
    /// line), NOT the top of the text box. Callers that think in
    /// top-of-text-box terms must call <see cref="ComputeBaselineY"/>
    /// first and pass that result in.</para>
    /// </summary>
    private void DrawTextRun(SKCanvas canvas, string text,
        float drawX, float baselineY, float scale,
        PdfTextBlock block, SKPaint paint)
    {
        if (string.IsNullOrEmpty(text)) return;

        EmbeddedFont? origFont = block.Font;
        // The embedded-glyph path is used only when the font has outlines and a positive size;
        // otherwise a system typeface stands in.
        if (origFont != null && origFont.IsExtractable && origFont.FontSize > 0f)
        {
            canvas.Save();
            // Glyph paths are in unscaled font units around the baseline, so the origin moves to
            // the pen position and is then scaled. Each Translate below advances the pen in those
            // unscaled units.
            canvas.Translate(drawX, baselineY);
            canvas.Scale(scale, scale);

            float advance = 0f;
            foreach (char c in text)
            {
                uint code = c;
                var path = origFont.GetGlyphPath(code);
                // A glyph without an outline (a space, or one missing from the font) draws nothing
                // but still advances by the font's width, falling back to half an em, the same as
                // MeasureTextRun and GetCharWidthPts, so the caret and highlight stay aligned with
                // the drawn text.
                if (path != null)
                    canvas.DrawPath(path, paint);
                float gw = origFont.GetGlyphWidth(code);
                if (gw <= 0f)
                    gw = origFont.FontSize * 0.5f; // monospace-ish fallback
                canvas.Translate(gw, 0f);
                advance += gw;
            }
            // Restore undoes the Translate, Scale and per-glyph translates so later drawing on the
            // canvas is not shifted.
            canvas.Restore();
        }
        else
        {
            using var font = new SKFont(ResolveTypeface(block.FontName, block.IsBold, block.IsItalic),
                block.FontSize * scale, 1f, 0f);
            canvas.DrawText(text, drawX, baselineY, SKTextAlign.Left, font, paint);
        }
    }

    /// <summary>
    /// Measures the width of a text run at block font metrics (embedded
    /// glyph widths for extractable fonts, system-font measurement
    /// otherwise). Used for text-selection highlight rectangles and
    /// caret positioning so those match the same glyph advances
    /// DrawTextRun uses when actually drawing.
    /// </summary>
    private float MeasureTextRun(string text, float scale, PdfTextBlock block)
    {
        if (string.IsNullOrEmpty(text)) return 0f;
        EmbeddedFont? origFont = block.Font;
        if (origFont != null && origFont.IsExtractable && origFont.FontSize > 0f)
        {
            float adv = 0f;
            foreach (char c in text)
            {
                // The per-char widths here must match DrawTextRun's advances, or the caret and
                // highlight will drift from the drawn glyphs.
                float gw = origFont.GetGlyphWidth(c);
                if (gw <= 0f)
                    gw = origFont.FontSize * 0.5f;
                adv += gw;
            }
            return adv * scale;
        }
        using var font = new SKFont(
            ResolveTypeface(block.FontName, block.IsBold, block.IsItalic),
            block.FontSize * scale, 1f, 0f);
        return font.MeasureText(text);
    }

    /// <summary>Returns the baseline y (scaled) for the block.</summary>
    private float ComputeBaselineY(PdfTextBlock block, float scale)
    {
        var bb = block.BoundingBox;
        if (block.Font != null && block.Font.IsExtractable && block.Font.Ascent > 0f)
            return (bb.Y + block.Font.Ascent) * scale;
        // With no usable ascent, the baseline sits 2 pts above the bbox bottom to leave room for
        // descenders.
        return (bb.Y + bb.Height - 2f) * scale;
    }

    /// <summary>
    /// Draws siblings (same ParagraphId, Y &gt; activeBlock.Y) shifted down by
    /// <paramref name="deltaPts"/>. Each sibling is whited out at its
    /// original position, then its text is redrawn at the shifted baseline.
    /// Used by the overlay's edit preview so siblings below a growing block
    /// move with the block instead of being overlaid.
    /// </summary>
    private void DrawShiftedSiblings(SKCanvas canvas, float scale,
        PdfTextBlock activeBlock, float deltaPts)
    {
        if (_pageContent == null) return;
        if (activeBlock.ParagraphId < 0) return;

        var siblings = new List<PdfTextBlock>();
        foreach (var b in _pageContent.TextBlocks)
        {
            if (ReferenceEquals(b, activeBlock)) continue;
            if (b.ParagraphId != activeBlock.ParagraphId) continue;
            // Only blocks strictly lower on the page in the same paragraph move. Blocks on the
            // same row stay put.
            if (b.BoundingBox.Y <= activeBlock.BoundingBox.Y) continue;
            siblings.Add(b);
        }
        if (siblings.Count == 0) return;

        // Pass 1: white-out each sibling at its original position so no
        // ghost of the old position shows through.
        foreach (var b in siblings)
        {
            var bb = b.BoundingBox;
            using var white = new SKPaint
            {
                Color = b.BackgroundColor,
                Style = SKPaintStyle.Fill,
            };
            canvas.DrawRect(
                bb.X * scale,
                bb.Y * scale,
                bb.Width * scale,
                bb.Height * scale,
                white);
        }

        // Pass 2: draw each sibling's text at its shifted baseline.
        foreach (var b in siblings)
        {
            if (string.IsNullOrEmpty(b.Text)) continue;
            using var paint = new SKPaint
            {
                Color = b.Color,
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
            };
            var bb = b.BoundingBox;
            float origBaselineY = ComputeBaselineY(b, scale);
            float baselineY = origBaselineY + deltaPts * scale;
            DrawTextRun(canvas, b.Text, bb.X * scale, baselineY, scale, b, paint);
        }
    }

    /// <summary>
    /// Computes the visual line height for a laid-out text block. Prefers
    /// the embedded font's own metric (ascent+descent); falls back to
    /// the larger of 1.2 × font size and the bbox height.
    /// </summary>
    private float ComputeLineHeight(PdfTextBlock block)
    {
        EmbeddedFont? f = block.Font;
        if (f != null && f.IsExtractable)
        {
            float lh = f.Ascent + Math.Abs(f.Descent);
            // A 5% gap is added to ascent+descent. Example: 9 + 3 gives 12.6 pts.
            if (lh > 0f) return lh * 1.05f;
        }
        // Without font metrics the bbox height is the floor, so a one-line block never reports
        // less than its own height.
        return Math.Max(block.FontSize * 1.2f, block.BoundingBox.Height);
    }

    /// <summary>
    /// A wrapped line ready for rendering or cursor positioning. CharStart
    /// and CharLength address the string-buffer index range of the wrapped
    /// line so the renderer (and its caret) lines up with exactly what the
    /// user sees.
    /// </summary>
    private struct TextLineLayout
    {
        public int CharStart;      // inclusive start in the editing buffer
        public int CharLength;     // total characters consumed by this line,
                                   // INCLUDING the space/tab it was broken at
        public int RenderLength;   // characters on this line that should be
                                   // DRAWN (excludes the break space/tab)
        public float WidthInPts;
    }

    /// <summary>
    /// Wraps the editing buffer into lines that fit within
    /// <paramref name="maxWidthPts"/> at the block's font, breaking at the
    /// last space/tab or mid-word when no break fits. Used by:
    ///   • Runtime draw (DrawWrappedText)
    ///   • Cursor positioning (LocateCursor)
    ///   • Hit-test (OnMouseClick — find the row under the mouse)
    /// Each shares CharStart/RenderLength semantics so the caret glyph
    /// and the rendered text stay pinned to exactly the same X/Y as the
    /// user sees them on screen.
    /// </summary>
    private List<TextLineLayout> LayoutEditingText(string text, float maxWidthPts,
        PdfTextBlock block)
    {
        var lines = new List<TextLineLayout>();
        if (string.IsNullOrEmpty(text))
        {
            // An empty buffer still yields one empty line so callers can index layout[0] for the
            // caret and the row count is at least 1.
            lines.Add(new TextLineLayout { CharStart = 0, CharLength = 0,
                                          RenderLength = 0, WidthInPts = 0f });
            return lines;
        }

        int len = text.Length;
        int p = 0;
        while (p < len)
        {
            float lineW = 0f;
            int lastBreakIdx = -1;
            float lastBreakW = 0f;

            int i = p;
            for (; i < len; i++)
            {
                char c = text[i];
                float adv = GetCharWidthPts(c, block);
                // Break only once the line already holds a character (i > p), so a single glyph
                // wider than maxWidthPts still takes a line of its own and the loop always
                // advances p; without this guard the loop would never end.
                if (lineW + adv > maxWidthPts && i > p)
                {
                    // A space or tab seen on this line wins over a mid-word break. Example: "ab
                    // cd" with room for four characters breaks after the space, giving a first
                    // line with CharLength 3 and RenderLength 2, so "cd" starts the next line.
                    if (lastBreakIdx >= p)
                    {
                        int render = lastBreakIdx;              // up to (not incl) the space
                        // The break space is consumed by this line but not drawn, so the next line
                        // never starts with a leading blank.
                        int consumed = lastBreakIdx + 1;        // include the space
                        lines.Add(new TextLineLayout
                        {
                            CharStart = p,
                            CharLength = consumed - p,
                            RenderLength = render - p,
                            WidthInPts = lastBreakW,
                        });
                        p = consumed;
                        break;
                    }
                    lines.Add(new TextLineLayout
                    {
                        CharStart = p,
                        CharLength = i - p,
                        RenderLength = i - p,
                        WidthInPts = lineW,
                    });
                    p = i;
                    break;
                }
                lineW += adv;
                if (c == ' ' || c == '\t')
                {
                    lastBreakIdx = i;
                    // The break width excludes the space itself, so WidthInPts is the width of the
                    // drawn text only.
                    lastBreakW = lineW - adv;
                }
            }
            // Reached only when the inner loop ran out of characters without breaking; the
            // remainder becomes the last line, which may be a lone trailing space.
            if (i >= len)
            {
                int rem = len - p;
                lines.Add(new TextLineLayout
                {
                    CharStart = p,
                    CharLength = rem,
                    RenderLength = rem,
                    WidthInPts = lineW,
                });
                break;
            }
        }
        return lines;
    }

    /// <summary>
    /// Moves the cursor up or down by one wrapped line. Preserves the
    /// horizontal position where possible — when the line directly
    /// above/below is shorter, we snap to its end.
    /// </summary>
    private void MoveCursorByLine(int delta)
    {
        if (_editingText == null || _selectedBlock == null) return;
        float editMaxWidth = Math.Max(_selectedBlock.BoundingBox.Width, 8f);
        var layout = LayoutEditingText(_editingText, editMaxWidth, _selectedBlock);

        // Identify current line index and in-line offset for the cursor.
        int curLineIndex = 0;
        int curOffset = _cursorPos;
        for (int li = 0; li < layout.Count; li++)
        {
            var l = layout[li];
            int absEnd = l.CharStart + l.CharLength;
            // A caret equal to a line's end (CharStart + CharLength) is matched to the earlier
            // line, so after a break space it stays at the end of that row. The last line takes
            // any overflow.
            if (_cursorPos >= l.CharStart && (_cursorPos <= absEnd || li == layout.Count - 1))
            {
                curLineIndex = li;
                // The offset is capped at RenderLength so a caret sitting after the break space is
                // measured at the drawn end of the row.
                curOffset = Math.Min(_cursorPos - l.CharStart, l.RenderLength);
                if (curOffset < 0) curOffset = 0;
                break;
            }
        }

        // Horizontal X within the current line (pts).
        float curLineWidth = MeasurePrefixWidthPts(_editingText,
            layout[curLineIndex].CharStart, curOffset, _selectedBlock);

        // Clamping to the first or last row makes Up on the top row and Down on the bottom row a
        // no-op, because the method returns when the index does not change.
        int nextLineIndex = Math.Clamp(curLineIndex + delta, 0, layout.Count - 1);
        if (nextLineIndex == curLineIndex) return;

        // Find an offset in the next line whose width is closest to curLineWidth.
        var nextLine = layout[nextLineIndex];
        int bestOffset = 0;
        float bestDist = float.MaxValue;
        float acc = 0f;
        // cc runs up to RenderLength inclusive, so the caret can land after the last drawn
        // character of the target row.
        for (int cc = 0; cc <= nextLine.RenderLength; cc++)
        {
            float d = Math.Abs(acc - curLineWidth);
            if (d < bestDist) { bestDist = d; bestOffset = cc; }
            if (cc < nextLine.RenderLength)
                acc += GetCharWidthPts(_editingText[nextLine.CharStart + cc], _selectedBlock);
        }
        _cursorPos = nextLine.CharStart + bestOffset;
    }

    /// <summary>
    /// Sums advance widths from the line's start up to
    /// <paramref name="offsetInLine"/> characters — used by up/down cursor
    /// navigation to preserve horizontal position across line changes.
    /// </summary>
    private float MeasurePrefixWidthPts(string text, int lineStart, int offsetInLine,
        PdfTextBlock block)
    {
        float w = 0f;
        int n = Math.Min(lineStart + offsetInLine, text.Length);
        for (int i = lineStart; i < n; i++)
            w += GetCharWidthPts(text[i], block);
        return w;
    }

    private float GetCharWidthPts(char c, PdfTextBlock block)
    {
        var f = block.Font;
        if (f != null && f.IsExtractable && f.FontSize > 0f)
        {
            float w = f.GetGlyphWidth(c);
            if (w > 0f) return w;
            return f.FontSize * 0.5f; // monospace fallback
        }
        // The system font is measured at FontSize without scaling, so the result is in points,
        // matching the embedded-font branch.
        using var font = new SKFont(
            ResolveTypeface(block.FontName, block.IsBold, block.IsItalic),
            block.FontSize, 1f, 0f);
        return font.MeasureText(c.ToString());
    }

    /// <summary>
    /// Paints a translucent highlight behind the selected character range,
    /// one rectangle per wrapped line that the range touches.
    /// </summary>
    private void DrawTextSelectionHighlight(SKCanvas canvas, string text,
        List<TextLineLayout> layout, float drawX, float firstBaselineY,
        float lineHeightPx, float scale, PdfTextBlock block)
    {
        var (selStart, selLength) = GetTextSelection();
        if (selLength <= 0) return;
        int selEnd = selStart + selLength;

        float ascent = block.Font != null && block.Font.IsExtractable && block.Font.Ascent > 0f
            ? block.Font.Ascent * scale
            : block.FontSize * scale * 0.85f;
        float descent = block.Font != null && block.Font.IsExtractable
            ? Math.Abs(block.Font.Descent) * scale
            : block.FontSize * scale * 0.2f;

        using var highlight = new SKPaint
        {
            Color = new SKColor(59, 130, 246, 90),
            Style = SKPaintStyle.Fill
        };
        for (int lineIdx = 0; lineIdx < layout.Count; lineIdx++)
        {
            var line = layout[lineIdx];
            int lineEnd = line.CharStart + line.RenderLength;
            int from = Math.Max(selStart, line.CharStart);
            int to = Math.Min(selEnd, lineEnd);
            if (from >= to) continue;

            // Widths come from substrings starting at the line start, so kerning-free sums match
            // LocateCursor's prefix measurement.
            string before = text.Substring(line.CharStart, from - line.CharStart);
            string through = text.Substring(line.CharStart, to - line.CharStart);
            float x0 = drawX + MeasureTextRun(before, scale, block);
            float x1 = drawX + MeasureTextRun(through, scale, block);
            float lineBaselineY = firstBaselineY + lineIdx * lineHeightPx;
            // The rectangle spans ascent above to descent below this row's baseline, the same span
            // the caret uses.
            canvas.DrawRect(x0, lineBaselineY - ascent, x1 - x0, ascent + descent, highlight);
        }
    }

    /// <summary>
    /// Renders a pre-wrapped layout row-by-row. Each row is advanced by a
    /// uniform <paramref name="lineHeightPx"/>.
    ///
    /// <para>Row content is drawn via the same <see cref="DrawTextRun"/>
    /// used for committed (non-editing) cells — glyph outline path for
    /// extractable embedded fonts, or typeface fallback otherwise.</para>
    /// </summary>
    private void DrawWrappedText(SKCanvas canvas, string text,
        List<TextLineLayout> layout, float drawX, float firstBaselineY,
        float lineHeightPx, float scale, PdfTextBlock block, SKPaint paint)
    {
        for (int lineIdx = 0; lineIdx < layout.Count; lineIdx++)
        {
            var line = layout[lineIdx];
            // An empty row, such as the empty-buffer row, draws nothing, but it still advances
            // later rows by one line height.
            if (line.RenderLength <= 0) continue;

            string lineText = text.Substring(line.CharStart, line.RenderLength);
            float lineBaselineY = firstBaselineY + lineIdx * lineHeightPx;

            DrawTextRun(canvas, lineText, drawX, lineBaselineY, scale,
                block, paint);
        }
    }

    /// <summary>
    /// Locates the character index closest to the given PDF point across
    /// the wrapped layout, so a click lands correctly on any wrapped line.
    /// </summary>
    private int LocateCharIndex(string text, System.Drawing.PointF clickPdfPts,
        List<TextLineLayout> layout, float drawXPts, float firstBaselineYPts,
        float lineHeightPts, PdfTextBlock block)
    {
        if (string.IsNullOrEmpty(text) || layout.Count == 0) return 0;

        // Estimate the top of the first wrapped line by subtracting the
        // block's ascent from its baseline.
        float topOfFirst;
        if (block.Font != null && block.Font.IsExtractable && block.Font.Ascent > 0f)
            topOfFirst = firstBaselineYPts - block.Font.Ascent;
        else
            topOfFirst = firstBaselineYPts - block.FontSize * 0.85f;

        int row;
        // A click above the first row's top maps to row 0. The divisor is kept at least 0.5 pts so
        // a zero or tiny line height cannot divide by zero.
        if (clickPdfPts.Y < topOfFirst)
            row = 0;
        else
            row = (int)((clickPdfPts.Y - topOfFirst) / Math.Max(lineHeightPts, 0.5f));
        // Clicks below the last row choose the last row instead of running off the end of the
        // layout.
        row = Math.Clamp(row, 0, layout.Count - 1);

        var chosen = layout[row];
        float relX = clickPdfPts.X - drawXPts;
        float acc = 0f;
        int bestIdx = 0;

        // Starting with the distance to x = 0 lets a click left of the text, or on the left half
        // of the first glyph, put the caret at the start of the row.
        float bestDx = Math.Abs(relX - 0f);
        for (int i = 0; i < chosen.RenderLength; i++)
        {
            acc += GetCharWidthPts(text[chosen.CharStart + i], block);
            float dx = Math.Abs(relX - acc);
            // The caret goes to the glyph edge nearest the click. With glyphs 5 pts wide, a click
            // at relX 7 is closer to 5 (index 1) than to 10.
            if (dx < bestDx) { bestDx = dx; bestIdx = i + 1; }
        }

        return chosen.CharStart + bestIdx;
    }

    /// <summary>
    /// Relaxed containment check for an in-edit click: keep editing as long
    /// as the click is anywhere over the text's visible rows, even if it's
    /// below the original bbox (wrapped text grows downward). Used by
    /// callers to decide "stay & set cursor" vs "commit and re-hit-test".
    /// </summary>
    public bool IsClickInsideEditingAreaPdfPts(System.Drawing.PointF pdfPt) =>
        IsInEditingArea(pdfPt);

    private bool IsInEditingArea(System.Drawing.PointF pdfPt)
    {
        if (!_isEditing || _selectedBlock == null || _editingText == null) return false;
        var bb = _selectedBlock.BoundingBox;
        var layout = LayoutEditingText(
            _editingText, Math.Max(bb.Width, 8f), _selectedBlock);
        float lineHeight = ComputeLineHeight(_selectedBlock);
        float editVisibleH = Math.Max(layout.Count, 1) * lineHeight;
        float editTotalH = Math.Max(bb.Height, editVisibleH) + 2f;
        // The area allows 2 pts on each side but extends downward by the grown height, so clicks
        // on wrapped rows below the original bbox still count.
        return pdfPt.X >= bb.X - 2 && pdfPt.X <= bb.X + bb.Width + 2
            && pdfPt.Y >= bb.Y - 2 && pdfPt.Y <= bb.Y + editTotalH;
    }

    /// <summary>
    /// Returns true when a non-empty text-range selection is active. Range
    /// is defined by _selectionAnchor and _cursorPos (anchor = "fixed" end,
    /// cursor = the end that moves with drag).
    /// </summary>
    public bool HasTextSelection => _isEditing && _selectionAnchor >= 0
                                                && _selectionAnchor != _cursorPos;

    /// <summary>
    /// Returns the current selection range as (start, length). start = min,
    /// length = |anchor - cursorPos|. Empty (length 0) when no selection.
    /// </summary>
    public (int start, int length) GetTextSelection()
    {
        // With no selection the range is empty at the caret, so callers can treat insert and
        // replace the same way.
        if (!HasTextSelection) return (_cursorPos, 0);
        int a = Math.Min(_cursorPos, _selectionAnchor);
        int b = Math.Max(_cursorPos, _selectionAnchor);
        return (a, b - a);
    }

    /// <summary>
    /// Replaces the current text selection with the inserted string,
    /// or inserts at the cursor when no selection. Drops the selection
    /// and advances the cursor past the inserted content.
    /// </summary>
    private void ReplaceSelectionWith(string s)
    {
        if (_editingText == null) return;
        if (HasTextSelection)
        {
            var (start, len) = GetTextSelection();
            _editingText = _editingText.Remove(start, len);
            _cursorPos = start;
            _selectionAnchor = -1;
        }
        // With no selection this is a plain insert at the caret.
        _editingText = _editingText.Insert(_cursorPos, s);
        _cursorPos += s.Length;
    }

    /// <summary>
    /// Deletes the selected text and moves the cursor to its start. Returns
    /// true when there was a selection to delete (caller should not also
    /// do a single-char delete in that case).
    /// </summary>
    private bool DeleteTextSelection()
    {
        if (!HasTextSelection || _editingText == null) return false;
        var (start, len) = GetTextSelection();
        _editingText = _editingText.Remove(start, len);
        _cursorPos = start;
        _selectionAnchor = -1;
        return true;
    }

    /// <summary>
    /// Finds the caret's X/Y position in the wrapped layout by walking
    /// to the line that contains <paramref name="cursorPos"/> and
    /// measuring the prefix width, so the cursor always lands in the
    /// correct row/column.
    /// </summary>
    private void LocateCursor(string text, int cursorPos, List<TextLineLayout> layout,
        float drawX, float firstBaselineY, float lineHeightPx,
        float scale, PdfTextBlock block,
        out float cursorX, out float cursorTopY, out float cursorBottomY)
    {
        // The clamp protects the Substring calls below from a cursor left past the end of a buffer
        // that has since become shorter.
        cursorPos = Math.Clamp(cursorPos, 0, text.Length);
        int curLine = 0;
        int curOffset = cursorPos;
        for (int li = 0; li < layout.Count; li++)
        {
            var line = layout[li];
            int absEnd = line.CharStart + line.CharLength;
            // Lines are in increasing CharStart order, so once the cursor is before a line's start
            // no later line can hold it.
            if (cursorPos < line.CharStart) break;
            if (cursorPos <= absEnd || li == layout.Count - 1)
            {
                curLine = li;
                curOffset = Math.Min(cursorPos - line.CharStart, line.RenderLength);
                if (curOffset < 0) curOffset = 0;
                // This branch cannot be taken, because a cursor past absEnd only matches on the
                // last line; curLine therefore stays li.
                if (cursorPos > absEnd && li < layout.Count - 1)
                {
                    curLine = li + 1;
                    curOffset = 0;
                }
                break;
            }
        }
        var l = layout[curLine];
        string prefix = text.Substring(l.CharStart, Math.Min(curOffset, l.RenderLength));
        float prefixW = MeasureTextRun(prefix, scale, block);
        cursorX = drawX + prefixW;
        float baselineY = firstBaselineY + curLine * lineHeightPx;
        float ascent = block.Font != null && block.Font.IsExtractable && block.Font.Ascent > 0f
            ? block.Font.Ascent * scale
            : block.FontSize * scale * 0.85f;
        float descent = block.Font != null && block.Font.IsExtractable
            ? Math.Abs(block.Font.Descent) * scale
            : block.FontSize * scale * 0.2f;
        cursorTopY = baselineY - ascent;
        cursorBottomY = baselineY + descent;
    }

    /// <summary>
    /// Handles a click on the overlay. Returns true when a block is
    /// selected (or the caret was repositioned inside the live edit)
    /// after the click.
    ///
    /// Behavior:
    ///  • Click inside the live editing block → move the caret; with
    ///    <paramref name="extendRange"/> the selection anchor is kept.
    ///  • Click outside the editing block → commit the pending edit, then
    ///    hit-test the clicked point.
    ///  • <paramref name="extendRange"/> → select every block between the
    ///    primary block and the clicked one in reading order.
    ///  • <paramref name="addToSelection"/> → toggle the clicked block in
    ///    the multi-selection.
    ///  • Plain click on a block → start editing it with the caret at the
    ///    clicked character.
    /// </summary>
    public bool OnMouseClick(System.Drawing.PointF pointInPdfPts, bool addToSelection = false, bool extendRange = false)
    {
        // In-editing mode: clicking inside or near the text area keeps
        // editing and moves the caret. The click-region is deliberately
        // generous — text wrapping pushes additional rows beyond the
        // original BoundingBox. See IsInEditingArea().
        if (_isEditing && _selectedBlock != null && _editingText != null)
        {
            if (IsInEditingArea(pointInPdfPts))
            {
                var editLayout = LayoutEditingText(
                    _editingText,
                    Math.Max(_selectedBlock.BoundingBox.Width, 8f),
                    _selectedBlock);
                float editLineHeight = ComputeLineHeight(_selectedBlock);
                // These are unscaled PDF points.
                float baselineX = _selectedBlock.BoundingBox.X;
                float baselineYPts;
                if (_selectedBlock.Font != null
                    && _selectedBlock.Font.IsExtractable
                    && _selectedBlock.Font.Ascent > 0f)
                {
                    // This repeats ComputeBaselineY with a scale of 1. It must stay in step with
                    // that method, or clicks and drawn rows will fall on different lines.
                    baselineYPts = _selectedBlock.BoundingBox.Y + _selectedBlock.Font.Ascent;
                }
                else
                {
                    baselineYPts = _selectedBlock.BoundingBox.Y
                                 + _selectedBlock.BoundingBox.Height - 2f;
                }
                int idx = LocateCharIndex(_editingText, pointInPdfPts,
                    editLayout,
                    baselineX, baselineYPts, editLineHeight,
                    _selectedBlock);
                // A shift-click keeps the existing anchor, so the selection runs from it to the
                // new caret. With no anchor yet, the caret before the click becomes the anchor.
                if (extendRange && _selectionAnchor < 0)
                    _selectionAnchor = _cursorPos;
                _cursorPos = Math.Clamp(idx, 0, _editingText.Length);
                _selectionAnchor = extendRange ? _selectionAnchor : -1;
                InvalidateRequested?.Invoke();
                return true;
            }
            // Click outside the editing region — commit before re-hit-testing
            // so undo / redo see a settled state.
            var editedBlock = _selectedBlock;
            CommitEdit();
            if (addToSelection || extendRange)
                _selectedBlock = editedBlock;
        }

        PdfTextBlock? hit = null;
        if (_pageContent != null)
            hit = _hitTestParser.HitTest(_pageContent, pointInPdfPts);
        if (hit == null) {
            // A modifier click on empty space keeps the current selection, so a slip while
            // extending does not lose it.
            if (!addToSelection && !extendRange)
            {
                _selectedBlock = null;
                _additionalSelectedBlocks.Clear();
            }
            InvalidateRequested?.Invoke();
            return false;
        }

        if (extendRange && _selectedBlock != null && _pageContent != null)
        {
            // Reading order is top-to-bottom, then left-to-right. The same ordering is used by
            // SelectAll and copy, so the range matches what the user sees as consecutive.
            var ordered = _pageContent.TextBlocks
                .OrderBy(b => b.BoundingBox.Y)
                .ThenBy(b => b.BoundingBox.X)
                .ToList();
            int fromIdx = ordered.IndexOf(_selectedBlock);
            int toIdx = ordered.IndexOf(hit);
            // If either block is not in this page's list, the range is left unchanged.
            if (fromIdx >= 0 && toIdx >= 0)
            {
                int lo = Math.Min(fromIdx, toIdx);
                int hi = Math.Max(fromIdx, toIdx);
                _additionalSelectedBlocks.Clear();
                for (int i = lo; i <= hi; i++)
                {
                    if (ordered[i] != _selectedBlock)
                        _additionalSelectedBlocks.Add(ordered[i]);
                }
            }
        }
        else if (addToSelection)
        {
            if (hit == _selectedBlock)
            {
                // Removing the primary from the selection promotes an arbitrary member of the
                // HashSet. The order of First() on a HashSet is not defined, so the new primary
                // may be any of them.
                _selectedBlock = _additionalSelectedBlocks.Count > 0
                    ? _additionalSelectedBlocks.First()
                    : null;
                if (_selectedBlock != null)
                    _additionalSelectedBlocks.Remove(_selectedBlock);
            }
            else if (_additionalSelectedBlocks.Contains(hit))
                _additionalSelectedBlocks.Remove(hit);
            else if (_selectedBlock == null)
                _selectedBlock = hit;
            else
                _additionalSelectedBlocks.Add(hit);
        }
        else
        {
            _selectedBlock = hit;
            _additionalSelectedBlocks.Clear();
            // A plain click always starts editing straight away; a null Text becomes an empty
            // buffer so the caret code can index it.
            _editingText = hit.Text ?? "";
            _isEditing = true;
            _selectionAnchor = -1;
            var initLayout = LayoutEditingText(
                _editingText,
                Math.Max(hit.BoundingBox.Width, 8f),
                hit);
            float initLineHeight = ComputeLineHeight(hit);
            float initBaselineY;
            if (hit.Font != null
                && hit.Font.IsExtractable
                && hit.Font.Ascent > 0f)
            {
                initBaselineY = hit.BoundingBox.Y + hit.Font.Ascent;
            }
            else
            {
                initBaselineY = hit.BoundingBox.Y + hit.BoundingBox.Height - 2f;
            }
            int clickedIdx = LocateCharIndex(_editingText,
                pointInPdfPts,
                initLayout,
                hit.BoundingBox.X, initBaselineY, initLineHeight,
                hit);
            _cursorPos = Math.Clamp(clickedIdx, 0, _editingText.Length);
            EditStarted?.Invoke(hit);
        }

        if (_selectedBlock != null)
            BlockSelected?.Invoke(_selectedBlock);
        InvalidateRequested?.Invoke();
        // Returns true only when a primary block remains; a multi-select toggle that empties the
        // selection returns false.
        return _selectedBlock != null;
    }

    // ─── Rubber-band (marquee) selection ────────────────────────────────
    public void BeginRectSelect(PointF anchorPdfPts)
    {
        _isMarqueeing = true;
        _marqueeStartPts = anchorPdfPts;
        _marqueeEndPts = anchorPdfPts;
        InvalidateRequested?.Invoke();
    }

    public void UpdateRectSelect(PointF currentPdfPts)
    {
        if (!_isMarqueeing) return;
        _marqueeEndPts = currentPdfPts;
        InvalidateRequested?.Invoke();
    }

    public void EndRectSelect(PointF endPdfPts, bool addToSelection = false)
    {
        if (!_isMarqueeing) return;
        _marqueeEndPts = endPdfPts;
        _isMarqueeing = false;
        // An open edit is committed first, as a click elsewhere does, so the typed text stays
        // with its block; an additive drag keeps that block selected.
        if (_isEditing)
        {
            var editedBlock = _selectedBlock;
            CommitEdit();
            if (addToSelection)
                _selectedBlock = editedBlock;
        }

        if (_pageContent == null)
        {
            InvalidateRequested?.Invoke();
            return;
        }

        float minX = Math.Min(_marqueeStartPts.X, _marqueeEndPts.X);
        float minY = Math.Min(_marqueeStartPts.Y, _marqueeEndPts.Y);
        float maxX = Math.Max(_marqueeStartPts.X, _marqueeEndPts.X);
        float maxY = Math.Max(_marqueeStartPts.Y, _marqueeEndPts.Y);
        var marqueeRect = new RectangleF(minX, minY, maxX - minX, maxY - minY);

        // A drag smaller than 3 pts in both directions is taken as a click on blank space and
        // clears the selection, unless the selection is being extended.
        if (marqueeRect.Width < 3f && marqueeRect.Height < 3f)
        {
            if (!addToSelection)
            {
                _selectedBlock = null;
                _additionalSelectedBlocks.Clear();
            }
            InvalidateRequested?.Invoke();
            return;
        }

        var hits = new List<PdfTextBlock>();
        foreach (var block in _pageContent.TextBlocks)
        {
            // Any overlap is enough; a block does not have to lie wholly inside the marquee.
            if (!RectangleF.Intersect(block.BoundingBox, marqueeRect).IsEmpty)
                hits.Add(block);
        }

        hits.Sort((a, b) => {
            int yc = a.BoundingBox.Y.CompareTo(b.BoundingBox.Y);
            return yc != 0 ? yc : a.BoundingBox.X.CompareTo(b.BoundingBox.X);
        });
        if (!addToSelection)
        {
            _selectedBlock = null;
            _additionalSelectedBlocks.Clear();
        }
        // The first hit in reading order becomes primary only when no primary is left from an
        // additive selection.
        foreach (var hit in hits)
        {
            if (_selectedBlock == null)
                _selectedBlock = hit;
            else if (hit != _selectedBlock)
                _additionalSelectedBlocks.Add(hit);
        }

        InvalidateRequested?.Invoke();
    }

    public void CancelRectSelect()
    {
        if (!_isMarqueeing) return;
        _isMarqueeing = false;
        InvalidateRequested?.Invoke();
    }

    public void SelectAll()
    {
        if (_pageContent == null || _pageContent.TextBlocks.Count == 0)
            return;
        // Committing first ends editing so the new selection is not drawn beneath a live edit box.
        if (_isEditing)
            CommitEdit();

        var sorted = _pageContent.TextBlocks
            .OrderBy(b => b.BoundingBox.Y)
            .ThenBy(b => b.BoundingBox.X)
            .ToList();
        // The first block in reading order becomes primary, so shift-click ranges extend from the
        // top of the page.
        _selectedBlock = sorted[0];
        _additionalSelectedBlocks.Clear();
        for (int i = 1; i < sorted.Count; i++)
            _additionalSelectedBlocks.Add(sorted[i]);
        InvalidateRequested?.Invoke();
    }

    /// <summary>Deletes all selected text blocks via whiteout ops. Returns count deleted.</summary>
    public int DeleteSelectedBlocks()
    {
        int count = 0;
        // A snapshot is taken because the selection is cleared below while the ops are being
        // queued.
        var all = AllSelectedBlocks.ToList();
        foreach (var block in all)
        {
            // Deleting adds a whiteout over the block's bbox; the block stays in the page content
            // and can still be hit-tested.
            _pendingOps.Add(new WhiteoutOperation
            {
                PageIndex = block.PageIndex,
                Area = block.BoundingBox,
                Fill = block.BackgroundColor,
            });
            count++;
        }
        _selectedBlock = null;
        _additionalSelectedBlocks.Clear();
        if (count > 0)
            InvalidateRequested?.Invoke();
        return count;
    }

    /// <summary>Returns block texts (newline-separated, Y→X sorted) for clipboard copy.</summary>
    public string GetSelectedTextForCopy()
    {
        var sorted = AllSelectedBlocks
            .OrderBy(b => b.BoundingBox.Y)
            .ThenBy(b => b.BoundingBox.X)
            .ToList();
        // A null Text becomes an empty line in the copied text.
        return string.Join("\n", sorted.Select(b => b.Text));
    }

    public void OnMouseDoubleClick(PointF pointInPdfPts)
    {
        if (_pageContent == null) return;

        // Within an active edit — select the word at the click point
        // inside the editing buffer (rather than re-hit-testing blocks
        // from scratch, which would drop the edit buffer entirely).
        if (_isEditing && _selectedBlock != null && _editingText != null &&
            IsInEditingArea(pointInPdfPts))
        {
            var editLayout = LayoutEditingText(
                _editingText,
                Math.Max(_selectedBlock.BoundingBox.Width, 8f),
                _selectedBlock);
            float editLineHeight = ComputeLineHeight(_selectedBlock);
            float editBaselineY;
            if (_selectedBlock.Font != null && _selectedBlock.Font.IsExtractable
                && _selectedBlock.Font.Ascent > 0f)
                editBaselineY = _selectedBlock.BoundingBox.Y + _selectedBlock.Font.Ascent;
            else
                editBaselineY = _selectedBlock.BoundingBox.Y
                              + _selectedBlock.BoundingBox.Height - 2f;
            int clickedIdx = LocateCharIndex(_editingText,
                pointInPdfPts,
                editLayout,
                _selectedBlock.BoundingBox.X, editBaselineY, editLineHeight,
                _selectedBlock);
            SelectWordAt(clickedIdx);
            InvalidateRequested?.Invoke();
            return;
        }

        var hit = _hitTestParser.HitTest(_pageContent, pointInPdfPts);
        if (hit == null) return;

        _selectedBlock = hit;
        _additionalSelectedBlocks.Clear();
        // Unlike the single-click path, Text is not coalesced to an empty string here. A null
        // block text would reach the Clamp below through .Length.
        _editingText = hit.Text;
        _isEditing = true;

        var ddLayout = LayoutEditingText(
            _editingText,
            Math.Max(hit.BoundingBox.Width, 8f),
            hit);
        float ddLineHeight = ComputeLineHeight(hit);
        float ddBaselineY;
        if (hit.Font != null && hit.Font.IsExtractable && hit.Font.Ascent > 0f)
            ddBaselineY = hit.BoundingBox.Y + hit.Font.Ascent;
        else
            ddBaselineY = hit.BoundingBox.Y + hit.BoundingBox.Height - 2f;
        int ddIdx = LocateCharIndex(_editingText,
            pointInPdfPts,
            ddLayout,
            hit.BoundingBox.X, ddBaselineY, ddLineHeight,
            hit);
        _cursorPos = Math.Clamp(ddIdx, 0, _editingText.Length);
        SelectWordAt(_cursorPos);
        EditStarted?.Invoke(hit);
        InvalidateRequested?.Invoke();
    }

    /// <summary>
    /// Selects the word boundaries around <paramref name="idx"/> in the
    /// editing buffer. Word = run of letter-or-digit-or-underscore. If the
    /// character at idx isn't a word char (e.g. double-click on a space),
    /// no selection is set and the cursor just moves to idx.
    /// </summary>
    private void SelectWordAt(int idx)
    {
        if (string.IsNullOrEmpty(_editingText)) { _selectionAnchor = -1; return; }
        int len = _editingText.Length;
        idx = Math.Clamp(idx, 0, len);
        // A double-click after the last character looks at the character before it, so the final
        // word of the buffer can still be chosen.
        int anchor = idx < len ? idx : Math.Max(0, idx - 1);
        // Clicking a non-word character just places the caret without selecting anything.
        if (!IsWordChar(_editingText[anchor])) { _selectionAnchor = -1; _cursorPos = idx; return; }
        int s = anchor;
        while (s > 0 && IsWordChar(_editingText[s - 1])) s--;
        int e = anchor;
        while (e < len && IsWordChar(_editingText[e])) e++;
        // The anchor sits at the word start and the caret at its end. Example: "foo bar" clicked
        // in "bar" gives anchor 4 and cursor 7.
        _selectionAnchor = s;
        _cursorPos = e;
    }

    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

    public bool BeginTextSelectDrag(PointF pdfPt)
    {
        if (!_isEditing || _selectedBlock == null || _editingText == null) return false;
        if (!IsInEditingArea(pdfPt)) return false;
        int idx = LocateCharIndexInBlock(pdfPt);
        _selectionAnchor = idx;
        _cursorPos = idx;
        InvalidateRequested?.Invoke();
        return true;
    }

    public void UpdateTextSelectDrag(PointF pdfPt)
    {
        if (!_isEditing || _selectedBlock == null || _editingText == null) return;
        // A drag extends only a selection started by BeginTextSelectDrag. An anchor of -1 means no
        // drag is in progress.
        if (_selectionAnchor < 0) return;
        int idx = LocateCharIndexInBlock(pdfPt);
        _cursorPos = idx;
        InvalidateRequested?.Invoke();
    }

    public void EndTextSelectDrag()
    {
        // If anchor and cursor coincide the selection is empty — collapse
        // back to "no selection" (-1).
        if (_selectionAnchor == _cursorPos) _selectionAnchor = -1;
        InvalidateRequested?.Invoke();
    }

    private int LocateCharIndexInBlock(PointF pdfPt)
    {
        if (_selectedBlock == null || _editingText == null) return 0;
        var layout = LayoutEditingText(_editingText,
            Math.Max(_selectedBlock.BoundingBox.Width, 8f), _selectedBlock);
        float lineHeight = ComputeLineHeight(_selectedBlock);
        float baselineY;
        if (_selectedBlock.Font != null && _selectedBlock.Font.IsExtractable
            && _selectedBlock.Font.Ascent > 0f)
            baselineY = _selectedBlock.BoundingBox.Y + _selectedBlock.Font.Ascent;
        else
            baselineY = _selectedBlock.BoundingBox.Y + _selectedBlock.BoundingBox.Height - 2f;
        return LocateCharIndex(_editingText, pdfPt, layout,
            _selectedBlock.BoundingBox.X, baselineY, lineHeight,
            _selectedBlock);
    }

    public void OnKeyInput(System.Windows.Input.Key key, char character)
    {
        if (!_isEditing || _editingText == null) return;

        if (key == System.Windows.Input.Key.Escape)
        {
            // Esc: cancel edit without applying changes
            var cancelledBlock = _selectedBlock;
            // Cancelling keeps the block selected and leaves its Text as it was. Only the buffer
            // is thrown away and no operation is queued.
            _isEditing = false;
            _editingText = null;
            _selectionAnchor = -1;
            if (cancelledBlock != null)
                EditCancelled?.Invoke(cancelledBlock);
            InvalidateRequested?.Invoke();
            return;
        }
        if (key == System.Windows.Input.Key.Enter)
        {
            // Enter: commit the edit
            CommitEdit();
            return;
        }

        if (key == System.Windows.Input.Key.Back)
        {
            // Backspace: selection > single-char > no-op.
            if (!DeleteTextSelection())
            {
                // With no selection, Backspace at position 0 does nothing.
                if (_cursorPos > 0)
                {
                    _editingText = _editingText.Remove(_cursorPos - 1, 1);
                    _cursorPos--;
                }
            }
        }
        else if (key == System.Windows.Input.Key.Delete)
        {
            // Delete: selection > forward-char > no-op.
            if (!DeleteTextSelection())
            {
                if (_cursorPos < _editingText.Length)
                    _editingText = _editingText.Remove(_cursorPos, 1);
            }
        }
        else if (key == System.Windows.Input.Key.Left)
        {
            if (HasTextSelection)
            {
                // Collapse selection to its start without moving further.
                var (start, _) = GetTextSelection();
                _cursorPos = start;
                _selectionAnchor = -1;
            }
            else if (_cursorPos > 0) _cursorPos--;
        }
        else if (key == System.Windows.Input.Key.Right)
        {
            if (HasTextSelection)
            {
                // Collapse selection to its end without moving further.
                var (start, len) = GetTextSelection();
                _cursorPos = start + len;
                _selectionAnchor = -1;
            }
            else if (_cursorPos < _editingText.Length) _cursorPos++;
        }
        else if (key == System.Windows.Input.Key.Up)
        {
            // Vertical arrow keys move the caret by one displayed (wrapped)
            // row, to the char index in the target row whose horizontal
            // position is closest to where the caret currently is. If the
            // caret is already on the first row, Up is a no-op.
            _selectionAnchor = -1;
            MoveCursorByLine(-1);
        }
        else if (key == System.Windows.Input.Key.Down)
        {
            _selectionAnchor = -1;
            MoveCursorByLine(1);
        }
        else if (key == System.Windows.Input.Key.Home)
        {
            _selectionAnchor = -1;
            _cursorPos = 0;
        }
        else if (key == System.Windows.Input.Key.End)
        {
            _selectionAnchor = -1;
            _cursorPos = _editingText.Length;
        }
        else if (character >= ' ') // printable (no control chars)
        {
            // Typing with an active selection: replace it first. The
            // helper handles insert-at-selection-start and moves the
            // cursor past the inserted content.
            ReplaceSelectionWith(character.ToString());
        }

        InvalidateRequested?.Invoke();
    }

    public void CommitEdit()
    {
        if (!_isEditing || _selectedBlock == null || _editingText == null) return;

        // An unchanged buffer queues no operation, but editing still ends below.
        if (_editingText != _selectedBlock.Text)
        {
            // Calculate line count: use the same LayoutEditingText logic
            // as rendering so the height matches the actual text extent.
            float editMaxWidth = Math.Max(_selectedBlock.BoundingBox.Width, 8f);
            var editLayout = LayoutEditingText(_editingText, editMaxWidth, _selectedBlock);
            float lineHeight = ComputeLineHeight(_selectedBlock);
            // The height is the row count times the line height, without the +2 pad used by the
            // on-screen whiteout.
            float newTotalHeight = Math.Max(editLayout.Count, 1) * lineHeight;

            // How much taller (negative if shorter) is this commit vs.
            // the block's height after the previous commit (or the
            // original height, for the first commit)?
            float previousHeight;
            if (_committedHeights.TryGetValue(_selectedBlock, out float stored))
                previousHeight = stored;
            else
                previousHeight = _selectedBlock.BoundingBox.Height;
            // The delta is measured against the last committed height. Example: a 12 pt block
            // grown to 24 commits +12; editing it again to 36 commits +12, not +24.
            float heightDelta = newTotalHeight - previousHeight;

            // Record this commit's new height so that the NEXT commit
            // on the same block measures against it rather than double-
            // counting the shift this commit introduced.
            _committedHeights[_selectedBlock] = newTotalHeight;

            // On re-edit, reuse the stored true original instead of
            // _selectedBlock.Text (which is the intermediate post-first-
            // commit text).
            if (!_trueOriginalText.ContainsKey(_selectedBlock))
            {
                _trueOriginalText[_selectedBlock] = _selectedBlock.Text ?? "";
            }
            string oldText = _trueOriginalText[_selectedBlock];

            var op = new TextReplaceOperation
            {
                PageIndex = _selectedBlock.PageIndex,
                Original = _selectedBlock,
                OriginalText = oldText,
                NewText = _editingText,
                HeightDelta = heightDelta
            };
            _pendingOps.Add(op);
            EditCommitted?.Invoke(op);

            // The block's Text is overwritten, so a later hover, copy or re-edit shows the new
            // text. OriginalText is the only record of the first text.
            _selectedBlock.Text = _editingText;
        }

        _isEditing = false;
        _editingText = null;
        _selectedBlock = null;
        _selectionAnchor = -1;
        InvalidateRequested?.Invoke();
    }

    public void AddOperation(EditOperation op)
    {
        _pendingOps.Add(op);
        InvalidateRequested?.Invoke();
    }

    /// <summary>
    /// Hovering over a text block lights a translucent blue fill with a
    /// dashed border, so the user immediately knows which blocks are
    /// editable. Skipped while editing.
    ///
    /// Returns true when the hover block changed so the overlay can be
    /// redrawn; false when the hit-test returned the same block and no
    /// repaint is needed.
    /// </summary>
    public bool SetHoverPoint(PointF pointInPdfPts)
    {
        // While editing, or with no page loaded, hover is cleared so the faint hover cue never
        // overlaps the edit box.
        if (_pageContent == null) return ClearHover();
        if (_isEditing) return ClearHover();
        var hit = _hitTestParser.HitTest(_pageContent, pointInPdfPts);
        // Comparing by reference avoids a repaint while the mouse moves inside the same block.
        if (ReferenceEquals(hit, _hoverBlock)) return false;
        _hoverBlock = hit;
        InvalidateRequested?.Invoke();
        return true;
    }

    /// <summary>True when a text block is currently under the mouse
    /// cursor and can be clicked for editing.</summary>
    public bool HasHoverTarget => _hoverBlock != null;

    public bool ClearHover()
    {
        if (_hoverBlock == null) return false;
        _hoverBlock = null;
        InvalidateRequested?.Invoke();
        return true;
    }

    /// <summary>
    /// A copy is returned so callers cannot change the queue the overlay draws from.
    /// </summary>
    public List<EditOperation> GetPendingOperations() => new List<EditOperation>(_pendingOps);

    /// <summary>
    /// Clears all pending edit operations, e.g. once they have been
    /// written to the document — redrawing already-applied operations on
    /// the overlay would show the edit twice.
    /// </summary>
    public void ClearPendingOperations()
    {
        _pendingOps.Clear();
        InvalidateRequested?.Invoke();
    }

    /// <summary>
    /// Removes the most recently queued pending operation and returns it
    /// so the caller can mirror it in a redo stack. For text replacements
    /// the block's text is restored and its recorded height is forgotten too.
    /// </summary>
    public EditOperation? UndoLast()
    {
        if (_pendingOps.Count == 0) return null;
        var op = _pendingOps[^1];
        _pendingOps.RemoveAt(_pendingOps.Count - 1);
        // Undo forgets the recorded height for the block even if earlier replace operations on
        // the same block remain queued. The original is forgotten only when none remain, and the
        // block's Text goes back to the text before the undone operation.
        if (op is TextReplaceOperation tro && tro.Original != null)
        {
            var prev = _pendingOps.OfType<TextReplaceOperation>()
                .LastOrDefault(p => p.Original == tro.Original);
            tro.Original.Text = prev != null ? prev.NewText : tro.OriginalText;
            _committedHeights.Remove(tro.Original);
            if (prev == null)
                _trueOriginalText.Remove(tro.Original);
        }
        InvalidateRequested?.Invoke();
        return op;
    }

    public void Deselect()
    {
        _selectedBlock = null;
        _additionalSelectedBlocks.Clear();
        _isMarqueeing = false;
        // Deselect drops the edit buffer without committing or raising EditCancelled. The
        // selection anchor is left as it was, but HasTextSelection still reports false because
        // editing has ended.
        _isEditing = false;
        _editingText = null;
        InvalidateRequested?.Invoke();
    }

    /// <summary>
    /// Maps a PDF font name to a system-installed typeface.
    /// Replaces the original font (possibly subsetted/embedded) for rendering.
    /// </summary>
    private static SKTypeface ResolveTypeface(string fontName, bool bold, bool italic)
    {
        string baseName = fontName;
        // Strip subset prefix: "ABCDEF+Arial" → "Arial"
        if (baseName.Length > 7 && baseName[6] == '+')
            baseName = baseName.Substring(7);

        // Normalize for comparison
        string normalized = baseName.ToLowerInvariant().Replace("-", "").Replace(" ", "");

        string family;
        // Order matters because matching is by substring; the first family that matches wins.
        if (normalized.Contains("arial") || normalized.Contains("helvetica"))
            family = "Arial";
        else if (normalized.Contains("timesnewroman") || normalized.Contains("times"))
            family = "Times New Roman";
        else if (normalized.Contains("courier"))
            family = "Courier New";
        else if (normalized.Contains("calibri"))
            family = "Calibri";
        else if (normalized.Contains("cambria"))
            family = "Cambria";
        else if (normalized.Contains("georgia"))
            family = "Georgia";
        else if (normalized.Contains("verdana"))
            family = "Verdana";
        else if (normalized.Contains("tahoma"))
            family = "Tahoma";
        else if (normalized.Contains("segoe"))
            family = "Segoe UI";
        else if (normalized.Contains("consolas"))
            family = "Consolas";
        else
            family = "Arial"; // Safe default

        // Apply bold/italic style
        SKFontStyle style = SKFontStyle.Normal;
        if (bold && italic)
            style = SKFontStyle.BoldItalic;
        else if (bold)
            style = SKFontStyle.Bold;
        else if (italic)
            style = SKFontStyle.Italic;

        var typeface = SKTypeface.FromFamilyName(family, style);
        // FromFamilyName can return null when no match is found; falling back to Default keeps
        // SKFont from receiving null.
        return typeface ?? SKTypeface.Default;
    }
}
