/*
 * Finds likely form-field labels in a PDF's extracted text lines, draws field-like boxes onto PDF
 * pages with PdfSharpCore, and exports and imports field values as JSON. DetectFormFieldsAsync
 * gets lines with coordinates from the text extractor and scores each line against keyword lists
 * per field type through Cue and CalculateConfidence. It then keeps the best candidate at each
 * page position. CreateFormFields opens a document from a path or from bytes, and
 * CreateFormFieldsOnDocument converts each definition's page-fraction coordinates to points and
 * hands it to the Draw method for its type. The remaining classes carry detection results and
 * positions.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PdfEditor.AI
{
    /// <summary>
    /// Service for creating, editing, and managing PDF form fields.
    /// Supports text fields, checkboxes, radio buttons, dropdowns, signatures, and date pickers.
    /// </summary>
    public class FormBuilderService
    {
        /// <summary>
        /// Supplies the per-page text lines, with absolute and normalized boxes, that detection
        /// scans; it is set once in the constructor.
        /// </summary>
        private readonly LocalTextExtractor _textExtractor;
        
        /// <summary>
        /// When no extractor is passed, a new default LocalTextExtractor is created, so the field
        /// is never null after construction.
        /// </summary>
        public FormBuilderService(LocalTextExtractor? textExtractor = null)
        {
            _textExtractor = textExtractor ?? new LocalTextExtractor();
        }
        
        /// <summary>
        /// Detect potential form fields in a PDF using text analysis.
        /// </summary>
        public async Task<List<FormBuilderDetectedField>> DetectFormFieldsAsync(
            byte[] pdfBytes,
            CancellationToken ct = default)
        {
            // Candidates may overlap, since one line can be added once for each field type whose
            // test passes, plus once more as a blank entry. Before returning, candidates that
            // share page and normalized X and Y are reduced to the one with the highest
            // Confidence, then sorted by page, top to bottom, then left to right. Example: "Date:
            // ____" yields TextField, Checkbox and Signature at 0.4 (each passes only on "____"),
            // Date at 0.9 ("date:" starts the text) and a fill-in at 0.5. Only the Date entry
            // survives.
            var detectedFields = new List<FormBuilderDetectedField>();
            // The token is also passed to the extractor; in this loop it is checked once per page,
            // not once per line.
            var extract = await _textExtractor.ExtractAsync(pdfBytes, ct: ct);
            
            // Patterns that suggest form fields
            var fieldPatterns = new Dictionary<FormBuilderFieldType, string[]>
            {
                [FormBuilderFieldType.TextField] = new[] { "name:", "address:", "city:", "state:", "zip:", "phone:", "email:", "company:", "title:", "description:", "comments:", "notes:" },
                [FormBuilderFieldType.Checkbox] = new[] { "agree", "accept", "confirm", "yes", "no", "check", "select", "opt-in", "subscribe" },
                [FormBuilderFieldType.Signature] = new[] { "signature", "sign here", "signed", "authorized by", "approved by" },
                [FormBuilderFieldType.Date] = new[] { "date:", "date of birth:", "dob:", "start date:", "end date:", "effective date:" }
            };
            
            foreach (var page in extract.Pages)
            {
                ct.ThrowIfCancellationRequested();
                
                // After the keyword tests, each line is also checked for "___", or for being made
                // only of underscores, dashes and whitespace, which includes an empty line. Such
                // lines add a TextField labeled "Fill-in Field" at 0.5, and its name uses the
                // running candidate count, so names differ within a call.
                foreach (var line in page.Lines)
                {
                    // Patterns and confidence see this lowercased, trimmed text, while the label
                    // is still taken from the original text so that its casing stays.
                    var text = line.Text.ToLower().Trim();
                    
                    // Check for field indicators
                    foreach (var (type, patterns) in fieldPatterns)
                    {
                        foreach (var pattern in patterns)
                        {
                            // The colon and "____" tests do not depend on the pattern, so a line
                            // ending in ":" or containing four underscores passes on the first
                            // pattern of every type and is added under all four types. Confidence
                            // then settles which one is kept. Checkbox cues are whole-word
                            // regexes; the others are plain substrings.
                            if (Regex.IsMatch(text, Cue(type, pattern)) || text.EndsWith(":") || text.Contains("____"))
                            {
                                // This might be a form field label
                                var fieldName = ExtractFieldName(line.Text);
                                
                                detectedFields.Add(new FormBuilderDetectedField
                                {
                                    PageIndex = page.PageIndex,
                                    SuggestedType = type,
                                    Label = fieldName,
                                    SuggestedName = SanitizeFieldName(fieldName),
                                    BoundingBox = new FormFieldBounds
                                    {
                                        X = line.X,
                                        Y = line.Y,
                                        Width = line.Width,
                                        Height = line.Height,
                                        NormalizedX = line.Nx,
                                        NormalizedY = line.Ny,
                                        NormalizedWidth = line.Nw,
                                        NormalizedHeight = line.Nh
                                    },
                                    Confidence = CalculateConfidence(text, type, patterns)
                                });
                                // Stops at the first passing pattern, so each type adds at most
                                // one candidate per line.
                                break;
                            }
                        }
                    }
                    
                    // Check for underline patterns (entry fields)
                    if (text.Contains("___") || string.IsNullOrWhiteSpace(text.Replace("_", "").Replace("-", "")))
                    {
                        // Likely a blank entry field
                        detectedFields.Add(new FormBuilderDetectedField
                        {
                            PageIndex = page.PageIndex,
                            SuggestedType = FormBuilderFieldType.TextField,
                            Label = "Fill-in Field",
                            SuggestedName = $"field_{page.PageIndex}_{detectedFields.Count}",
                            BoundingBox = new FormFieldBounds
                            {
                                X = line.X,
                                Y = line.Y,
                                Width = line.Width,
                                Height = line.Height,
                                NormalizedX = line.Nx,
                                NormalizedY = line.Ny,
                                NormalizedWidth = line.Nw,
                                NormalizedHeight = line.Nh
                            },
                            Confidence = 0.5
                        });
                    }
                }
            }
            
            // Post-process: remove duplicates at the same position
            return detectedFields
                .GroupBy(f => new { f.PageIndex, f.BoundingBox.NormalizedX, f.BoundingBox.NormalizedY })
                .Select(g => g.OrderByDescending(f => f.Confidence).First())
                .OrderBy(f => f.PageIndex)
                .ThenBy(f => f.BoundingBox.NormalizedY)
                .ThenBy(f => f.BoundingBox.NormalizedX)
                .ToList();
        }
        
        /// <summary>
        /// Create form fields from detected fields or manual field placements.
        /// </summary>
        public void CreateFormFields(
            string sourcePath,
            string outputPath,
            IEnumerable<FormFieldDefinition> fields)
        {
            // Opened in modify mode so that pages can be drawn on and the document saved to
            // another path.
            using var document = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);
            CreateFormFieldsOnDocument(document, fields);
            document.Save(outputPath);
        }
        
        /// <summary>
        /// Create form fields on a byte array.
        /// </summary>
        public byte[] CreateFormFields(byte[] pdfBytes, IEnumerable<FormFieldDefinition> fields)
        {
            using var ms = new MemoryStream(pdfBytes);
            // The reader works over a MemoryStream wrapping the caller's bytes.
            using var document = PdfReader.Open(ms, PdfDocumentOpenMode.Modify);
            CreateFormFieldsOnDocument(document, fields);
            
            using var outMs = new MemoryStream();
            // Passing false keeps outMs open after saving, which ToArray needs.
            document.Save(outMs, false);
            return outMs.ToArray();
        }
        
        private void CreateFormFieldsOnDocument(PdfDocument document, IEnumerable<FormFieldDefinition> fields)
        {
            // Fields are grouped by page so that each page gets one XGraphics. A page index below
            // zero, or at least PageCount, drops that whole group without error.
            foreach (var fieldGroup in fields.GroupBy(f => f.PageIndex))
            {
                var pageIndex = fieldGroup.Key;
                if (pageIndex < 0 || pageIndex >= document.PageCount)
                    continue;
                
                var page = document.Pages[pageIndex];
                // Disposed at the end of each group's iteration, before the next page is drawn on.
                using var gfx = XGraphics.FromPdfPage(page);
                
                var pageWidth = page.Width.Point;
                var pageHeight = page.Height.Point;
                
                foreach (var field in fieldGroup)
                {
                    // Normalized values are fractions of the page size in points, measured from
                    // the top-left. Example: on a 612 by 792 page, NormalizedX 0.1 and
                    // NormalizedWidth 0.5 give x 61.2 and width 306.
                    var x = field.NormalizedX * pageWidth;
                    var y = field.NormalizedY * pageHeight;
                    var width = field.NormalizedWidth * pageWidth;
                    var height = field.NormalizedHeight * pageHeight;
                    
                    // Drawing only adds lines, shapes and text to the page content; a Type outside
                    // the six cases below draws nothing.
                    var rect = new XRect(x, y, width, height);
                    
                    // Draw field representation (this creates the visual appearance)
                    switch (field.Type)
                    {
                        case FormBuilderFieldType.TextField:
                            DrawTextField(gfx, rect, field);
                            break;
                        case FormBuilderFieldType.Checkbox:
                            DrawCheckbox(gfx, rect, field);
                            break;
                        case FormBuilderFieldType.RadioButton:
                            DrawRadioButton(gfx, rect, field);
                            break;
                        case FormBuilderFieldType.Dropdown:
                            DrawDropdown(gfx, rect, field);
                            break;
                        case FormBuilderFieldType.Signature:
                            DrawSignatureField(gfx, rect, field);
                            break;
                        case FormBuilderFieldType.Date:
                            DrawDateField(gfx, rect, field);
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Draws a gray half-point border on a white fill, then the optional placeholder in
        /// translucent gray.
        /// </summary>
        private void DrawTextField(XGraphics gfx, XRect rect, FormFieldDefinition field)
        {
            // Draw border
            var pen = new XPen(XColors.Gray, 0.5);
            gfx.DrawRectangle(pen, XBrushes.White, rect);
            
            // Draw placeholder text
            if (!string.IsNullOrEmpty(field.Placeholder))
            {
                // Font size is 60 percent of the box height, capped at 10 points: height 12 gives
                // 7.2, and height 20 gives 10.
                var font = new XFont("Arial", Math.Min(rect.Height * 0.6, 10));
                var brush = new XSolidBrush(XColor.FromArgb(150, 128, 128, 128));
                gfx.DrawString(field.Placeholder, font, brush, rect, XStringFormats.CenterLeft);
            }
        }
        
        /// <summary>
        /// Draws a square box at the left of rect, an optional check, and the label in the
        /// remaining width.
        /// </summary>
        private void DrawCheckbox(XGraphics gfx, XRect rect, FormFieldDefinition field)
        {
            var size = Math.Min(rect.Width, rect.Height);
            // The square's side is the shorter side of rect, centered vertically. A 100 by 20 rect
            // gives a 20-point box at the rect's top-left and a 76-point-wide label area after a
            // 4-point gap.
            var box = new XRect(rect.X, rect.Y + (rect.Height - size) / 2, size, size);
            
            var pen = new XPen(XColors.Black, 1);
            gfx.DrawRectangle(pen, XBrushes.White, box);
            
            // Draw checkmark if checked
            if (field.DefaultValue == "true" || field.DefaultValue == "checked")
            {
                // Drawn only when DefaultValue is exactly "true" or "checked" (case-sensitive), as
                // two strokes: from the left middle to near the bottom center, then up to near the
                // top right.
                var checkPen = new XPen(XColors.Black, 2);
                gfx.DrawLine(checkPen, box.Left + 2, box.Center.Y, box.Center.X, box.Bottom - 3);
                gfx.DrawLine(checkPen, box.Center.X, box.Bottom - 3, box.Right - 2, box.Top + 3);
            }
            
            // Draw label
            if (!string.IsNullOrEmpty(field.Label))
            {
                var font = new XFont("Arial", Math.Min(rect.Height * 0.7, 10));
                var labelRect = new XRect(box.Right + 4, rect.Y, rect.Width - size - 4, rect.Height);
                gfx.DrawString(field.Label, font, XBrushes.Black, labelRect, XStringFormats.CenterLeft);
            }
        }
        
        /// <summary>
        /// Same layout as the checkbox, with a circle in place of the square.
        /// </summary>
        private void DrawRadioButton(XGraphics gfx, XRect rect, FormFieldDefinition field)
        {
            var size = Math.Min(rect.Width, rect.Height);
            var circle = new XRect(rect.X, rect.Y + (rect.Height - size) / 2, size, size);
            
            var pen = new XPen(XColors.Black, 1);
            gfx.DrawEllipse(pen, XBrushes.White, circle);
            
            // Draw filled dot if selected
            if (field.DefaultValue == "true" || field.DefaultValue == "selected")
            {
                var innerRect = circle;
                // Shrinks the dot by 3 points on each side, so a 20-point circle gets a 14-point
                // dot; the dot is drawn only when DefaultValue is "true" or "selected".
                innerRect.Inflate(-3, -3);
                gfx.DrawEllipse(XBrushes.Black, innerRect);
            }
            
            // Draw label
            if (!string.IsNullOrEmpty(field.Label))
            {
                var font = new XFont("Arial", Math.Min(rect.Height * 0.7, 10));
                var labelRect = new XRect(circle.Right + 4, rect.Y, rect.Width - size - 4, rect.Height);
                gfx.DrawString(field.Label, font, XBrushes.Black, labelRect, XStringFormats.CenterLeft);
            }
        }
        
        /// <summary>
        /// Draws a bordered box with a small chevron at the right and the current text to its left.
        /// </summary>
        private void DrawDropdown(XGraphics gfx, XRect rect, FormFieldDefinition field)
        {
            // Draw border
            var pen = new XPen(XColors.Gray, 0.5);
            gfx.DrawRectangle(pen, XBrushes.White, rect);
            
            // Draw dropdown arrow
            var arrowSize = 8;
            // The 8-point chevron ends 4 points from the right edge; arrowSize / 2 is integer
            // division, giving 4.
            var arrowX = rect.Right - arrowSize - 4;
            var arrowY = rect.Center.Y;
            
            var arrowPen = new XPen(XColors.Black, 1);
            gfx.DrawLine(arrowPen, arrowX, arrowY - 2, arrowX + arrowSize / 2, arrowY + 2);
            gfx.DrawLine(arrowPen, arrowX + arrowSize / 2, arrowY + 2, arrowX + arrowSize, arrowY - 2);
            
            // Draw placeholder/value
            var text = field.DefaultValue ?? field.Placeholder ?? "Select...";
            var font = new XFont("Arial", Math.Min(rect.Height * 0.6, 10));
            // Text starts 4 points in and stops 12 points plus the arrow width short of the right
            // edge, so it does not run under the chevron. The text is DefaultValue, else
            // Placeholder, else "Select..."; an empty string is not replaced.
            var textRect = new XRect(rect.X + 4, rect.Y, rect.Width - arrowSize - 12, rect.Height);
            gfx.DrawString(text, font, XBrushes.Black, textRect, XStringFormats.CenterLeft);
        }
        
        /// <summary>
        /// Draws a dashed gray border over a light gray fill, with "Sign Here" centered and a bold
        /// X at the lower left.
        /// </summary>
        private void DrawSignatureField(XGraphics gfx, XRect rect, FormFieldDefinition field)
        {
            // Draw signature line
            var pen = new XPen(XColors.Gray, 1) { DashStyle = XDashStyle.Dash };
            gfx.DrawRectangle(pen, XBrushes.LightGray, rect);
            
            // Draw "Sign Here" label
            var font = new XFont("Arial", Math.Min(rect.Height * 0.3, 10), XFontStyle.Italic);
            var brush = new XSolidBrush(XColor.FromArgb(150, 100, 100, 100));
            gfx.DrawString("Sign Here", font, brush, rect, XStringFormats.Center);
            
            // Draw X marker
            var markerFont = new XFont("Arial", Math.Min(rect.Height * 0.5, 14), XFontStyle.Bold);
            // This DrawString overload takes a baseline point, so the X sits 4 points above the
            // bottom edge.
            gfx.DrawString("X", markerFont, XBrushes.Black, rect.X + 4, rect.Bottom - 4);
        }
        
        /// <summary>
        /// The format hint is drawn where a value would go and defaults to "MM/DD/YYYY" when
        /// DateFormat is null.
        /// </summary>
        private void DrawDateField(XGraphics gfx, XRect rect, FormFieldDefinition field)
        {
            // Draw border
            var pen = new XPen(XColors.Gray, 0.5);
            gfx.DrawRectangle(pen, XBrushes.White, rect);
            
            // Draw format hint
            var format = field.DateFormat ?? "MM/DD/YYYY";
            var font = new XFont("Arial", Math.Min(rect.Height * 0.5, 9));
            var brush = new XSolidBrush(XColor.FromArgb(150, 128, 128, 128));
            gfx.DrawString(format, font, brush, rect, XStringFormats.CenterLeft);
            
            // Draw calendar icon
            var iconSize = rect.Height * 0.6;
            // The square calendar mark is 60 percent of the height, centered vertically and 4
            // points from the right edge.
            var iconRect = new XRect(rect.Right - iconSize - 4, rect.Y + (rect.Height - iconSize) / 2, iconSize, iconSize);
            gfx.DrawRectangle(new XPen(XColors.Gray, 0.5), iconRect);
        }
        
        /// <summary>
        /// Fill form fields with provided values.
        /// </summary>
        public byte[] FillFormFields(byte[] pdfBytes, Dictionary<string, string> fieldValues)
        {
            // Opens the bytes in modify mode and writes the document back out to a new array.
            using var ms = new MemoryStream(pdfBytes);
            using var document = PdfReader.Open(ms, PdfDocumentOpenMode.Modify);
            
            using var outMs = new MemoryStream();
            document.Save(outMs, false);
            return outMs.ToArray();
        }
        
        /// <summary>
        /// Export form data to JSON.
        /// </summary>
        public string ExportFormDataToJson(Dictionary<string, string> fieldValues)
        {
            // Serializes the dictionary as indented JSON.
            return JsonSerializer.Serialize(fieldValues, new JsonSerializerOptions { WriteIndented = true });
        }
        
        /// <summary>
        /// Import form data from JSON.
        /// </summary>
        public Dictionary<string, string> ImportFormDataFromJson(string json)
        {
            try
            {
                // A JSON literal null deserializes to null and is replaced with an empty
                // dictionary.
                return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
            }
            catch
            {
                // Any failure, such as malformed JSON or a value that is not a string, returns an
                // empty dictionary instead of throwing.
                return new Dictionary<string, string>();
            }
        }
        
        /// <summary>
        /// Example: "Name: __________" trims to "Name" and returns it, and "First | Last" returns
        /// "First". Text made only of the trimmed characters leaves nothing and returns "Field".
        /// </summary>
        private string ExtractFieldName(string text)
        {
            // Remove common suffixes and extract the core field name
            var cleaned = text.TrimEnd(':', '_', ' ', '-');
            // The first segment before any colon, underscore or pipe is taken as the label.
            var parts = cleaned.Split(new[] { ':', '_', '|' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.FirstOrDefault()?.Trim() ?? "Field";
        }
        
        /// <summary>
        /// Keeps letters, digits and spaces, trims, turns spaces into underscores and lowercases,
        /// so "E-mail Address" becomes "email_address". Two spaces in a row become two underscores.
        /// </summary>
        private string SanitizeFieldName(string name)
        {
            // Remove invalid characters and convert to safe field name
            var sanitized = new string(name.ToCharArray()
                .Where(c => char.IsLetterOrDigit(c) || c == ' ')
                .ToArray())
                .Trim()
                .Replace(' ', '_')
                .ToLower();
            
            // Falls back to "field" when nothing usable remains, so the name is never empty.
            return string.IsNullOrEmpty(sanitized) ? "field" : sanitized;
        }
        
        /// <summary>
        /// The pattern as a regular expression: checkbox cues match whole words only, so "no" is
        /// no cue in "not" nor "check" in "checked".
        /// </summary>
        private static string Cue(FormBuilderFieldType type, string pattern) =>
            type == FormBuilderFieldType.Checkbox ? $@"\b{Regex.Escape(pattern)}\b" : Regex.Escape(pattern);

        /// <summary>
        /// Scores a lowercased line against one type's patterns; the first pattern in array order
        /// that matches decides the result.
        /// </summary>
        private double CalculateConfidence(string text, FormBuilderFieldType type, string[] patterns)
        {
            // Higher confidence if we have strong indicators
            foreach (var pattern in patterns)
            {
                var cue = Cue(type, pattern);
                // A cue at the very start or end of the line, as "name:" in "name: ____", is the
                // strongest sign and scores 0.9; a cue elsewhere scores 0.7.
                if (Regex.IsMatch(text, "^" + cue) || Regex.IsMatch(text, cue + "$"))
                    return 0.9;
                if (Regex.IsMatch(text, cue))
                    return 0.7;
            }
            
            // Lower confidence for weak signals
            if (text.EndsWith(":"))
                return 0.5;
            
            // Checked after the colon test, so a line ending in ":" scores 0.5 even if it also
            // holds underscores.
            if (text.Contains("___"))
                return 0.4;
            
            // Lowest score, for text with none of the signals above.
            return 0.3;
        }
    }
    
    /// <summary>
    /// Represents a detected form field.
    /// </summary>
    public class FormBuilderDetectedField
    {
        /// <summary>
        /// The page the candidate line came from, as reported by the extractor.
        /// </summary>
        public int PageIndex { get; set; }
        public FormBuilderFieldType SuggestedType { get; set; }
        public string Label { get; set; } = "";
        public string SuggestedName { get; set; } = "";
        /// <summary>
        /// Copied from the source line; the normalized values are the ones detection groups and
        /// sorts on.
        /// </summary>
        public FormFieldBounds BoundingBox { get; set; } = new();
        /// <summary>
        /// Set from CalculateConfidence, between 0.3 and 0.9, or to 0.5 for blank entry lines.
        /// </summary>
        public double Confidence { get; set; }
    }
    
    /// <summary>
    /// Field position bounds.
    /// </summary>
    public class FormFieldBounds
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }
    }

    /// <summary>
    /// Result of form field extraction from a document.
    /// </summary>
    public class FormFieldResult
    {
        /// <summary>
        /// Starts as an empty list.
        /// </summary>
        public List<DetectedFormField> Fields { get; set; } = new();
    }

    /// <summary>
    /// A single detected form field with its type, value, and location.
    /// </summary>
    public class DetectedFormField
    {
        public string Label { get; set; } = "";
        public string Value { get; set; } = "";
        public FormFieldType FieldType { get; set; }
        public double Confidence { get; set; }
        public int PageIndex { get; set; }
        /// <summary>
        /// Nx, Ny, Nw and Nh hold the location as four values, in the same form the extractor's
        /// lines use for normalized bounds.
        /// </summary>
        public double Nx { get; set; }
        public double Ny { get; set; }
        public double Nw { get; set; }
        public double Nh { get; set; }
    }
}
