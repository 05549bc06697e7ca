using System.Collections.Generic;
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Track E30 Phase A: write AcroForm widget dictionaries into a
    /// PdfSharpCore document.
    ///
    /// A widget needs:
    ///   /FT        field type (/Tx text, /Btn button, /Ch choice)
    ///   /T         partial field name (the user-visible identifier)
    ///   /Rect      widget rectangle in PDF user space
    ///   /Subtype   /Widget
    ///   /P         page reference
    ///
    /// Adding the widget also has to register it in the document's
    /// /AcroForm /Fields array (so PDF viewers can find it) and on the
    /// target page's /Annots array (so it shows up on the right page).
    ///
    /// We use NeedAppearances = true on the AcroForm so the host viewer
    /// synthesises widget appearance streams on demand; this avoids the
    /// complexity of us drawing per-widget chrome ourselves for any of
    /// the four supported field types.
    /// </summary>
    public class FormDesignerService
    {
        /// <summary>
        /// Each kind maps to one /FT value in BuildMergedFieldAndWidget: Tx, Btn, Ch or Sig.
        /// </summary>
        public enum FieldKind
        {
            Text,
            Checkbox,
            ComboBox,
            Signature,
        }

        /// <summary>
        /// Only Text fields use this; None attaches no format action.
        /// </summary>
        public enum TextFormat
        {
            None,
            Number,
            Date,
            Ssn,
        }

        public sealed class FieldDefinition
        {
            /// <summary>
            /// PageIndex must lie in [0, PageCount), and Width and Height must be positive, or
            /// WriteField refuses the field.
            /// </summary>
            public int       PageIndex     { get; set; }
            /// <summary>
            /// X and Y are the lower-left corner in PDF user space; the rectangle extends up and
            /// right by Width and Height.
            /// </summary>
            public double    X             { get; set; }
            public double    Y             { get; set; }
            public double    Width         { get; set; }
            public double    Height        { get; set; }
            public FieldKind Kind          { get; set; }
            public string    Name          { get; set; } = "";
            public string?   DefaultValue  { get; set; }
            public List<string> Options    { get; } = new();
            public bool      IsRequired    { get; set; }
            public bool      IsReadOnly    { get; set; }
            public TextFormat Format       { get; set; } = TextFormat.None;
            /// <summary>
            /// MaxLength is written as /MaxLen only when it is positive; zero means unlimited.
            /// </summary>
            public int       MaxLength     { get; set; }
        }

        // Acrobat form JavaScript used as the text field's format action.
        //   AFNumber_Format(nDec, sepStyle, negStyle, currStyle, strCurrency, bCurrencyPrepend)
        //   AFDate_FormatEx(cFormat) — our "date" preset uses ISO.
        //   AFSpecial_Format(iType) — 3 = SSN (0 zip, 1 zip+4, 2 phone).
        private const string JsNumberFormat = "AFNumber_Format(2, 0, 0, 0, \"\", true);";
        /// <summary>
        /// Viewers that run form JavaScript call these as the text field's format action.
        /// </summary>
        private const string JsDateFormat   = "AFDate_FormatEx(\"yyyy-mm-dd\");";
        private const string JsSsnFormat    = "AFSpecial_Format(3);";

        /// <summary>
        /// Writes a widget into <paramref name="doc"/> on page
        /// <see cref="FieldDefinition.PageIndex"/>. Returns true on
        /// success. AcroForm is created when absent.
        ///
        /// Idempotent with respect to AcroForm: subsequent calls add
        /// further fields to the same /Fields array.
        /// </summary>
        public bool WriteField(PdfDocument doc, FieldDefinition def)
        {
            // Invalid input returns false before the document is touched.
            if (doc == null || def == null) return false;
            if (def.PageIndex < 0 || def.PageIndex >= doc.PageCount) return false;
            if (string.IsNullOrWhiteSpace(def.Name)) return false;
            if (def.Width <= 0 || def.Height <= 0) return false;

            try
            {
                // The AcroForm and /Fields array are obtained first, so a field is never added to
                // a page without a form dictionary to list it.
                PdfDictionary acroForm = GetOrCreateAcroForm(doc);
                PdfArray fields = GetOrCreateFieldsArray(acroForm, doc);

                PdfPage page = doc.Pages[def.PageIndex];
                PdfDictionary widget = BuildMergedFieldAndWidget(doc, page, def);

                // The widget is registered as an indirect object, so /Fields and /Annots both
                // point to the same object rather than to two copies.
                doc.Internals.AddObject(widget);
                // The field and widget are one merged dictionary, so the same object goes into
                // /Fields and into the page's /Annots.
                fields.Elements.Add(widget);

                PdfArray annots = GetOrCreatePageAnnots(page);
                annots.Elements.Add(widget);

                return true;
            }
            catch (System.Exception)
            {
                // Any exception reports failure, but objects added before it remain in the
                // document.
                return false;
            }
        }

        private static PdfDictionary BuildMergedFieldAndWidget(
            PdfDocument doc,
            PdfPage page,
            FieldDefinition def)
        {
            var d = new PdfDictionary(doc);
            d.Elements.SetName("/Type",    "/Annot");
            d.Elements.SetName("/Subtype", "/Widget");
            d.Elements.SetRectangle(
                "/Rect",
                new PdfRectangle(
                    new XPoint(def.X, def.Y),
                    new XPoint(def.X + def.Width, def.Y + def.Height)));

            // /P is set only when the page already has an indirect reference.
            if (page.Reference != null)
                d.Elements.SetReference("/P", page.Reference);

            // F flag value 4 = Print. Makes the widget render at print
            // time and shows in viewers' appearance layers.
            d.Elements.SetInteger("/F", 4);

            // MK = appearance characteristics. A black 1pt border on a
            // white background gives us a visible field chrome for
            // every field type without needing per-type appearance
            // streams. The host viewer renders these since
            // NeedAppearances is true.
            var mk = new PdfDictionary(doc);
            mk.Elements["/BC"] = BuildGrayArray(doc, 0.0);   // border color (black)
            mk.Elements["/BG"] = BuildGrayArray(doc, 1.0);   // background (white)
            d.Elements["/MK"]  = mk;

            // BS = border style; W = border width, S = solid
            var bs = new PdfDictionary(doc);
            bs.Elements.SetInteger("/W", 1);
            bs.Elements.SetName("/S", "/S");
            d.Elements["/BS"] = bs;

            d.Elements.SetString("/T", def.Name);

            // Ff bits: 1 is ReadOnly, 2 is Required. Each kind can OR in more bits below.
            int ff = 0;
            if (def.IsReadOnly) ff |= 1;
            if (def.IsRequired) ff |= 2;

            switch (def.Kind)
            {
                case FieldKind.Text:
                    d.Elements.SetName("/FT", "/Tx");
                    if (def.MaxLength > 0)
                        d.Elements.SetInteger("/MaxLen", def.MaxLength);
                    if (!string.IsNullOrEmpty(def.DefaultValue))
                    {
                        d.Elements.SetString("/V",  def.DefaultValue);
                        d.Elements.SetString("/DV", def.DefaultValue);
                    }
                    AttachTextFormatHook(doc, d, def.Format);
                    break;

                case FieldKind.Checkbox:
                    d.Elements.SetName("/FT", "/Btn");
                    // The values AcroFormService takes as on ("Yes", "On", "true", "1", in any
                    // case) check the box; anything else, null included, gives /Off.
                    string state = AcroFormService.IsOn(def.DefaultValue ?? "", "/Yes") ? "/Yes" : "/Off";
                    // /V, /DV and /AS are kept equal, so the checkbox's value, reset value and
                    // shown state agree.
                    d.Elements.SetName("/V",  state);
                    d.Elements.SetName("/DV", state);
                    d.Elements.SetName("/AS", state);
                    // Normal caption: ZapfDingbats "4" (check mark).
                    if (d.Elements["/MK"] is PdfDictionary mkDict)
                    {
                        mkDict.Elements.SetString("/CA", "4"); // ZapfDingbats check mark
                    }
                    break;

                case FieldKind.ComboBox:
                    d.Elements.SetName("/FT", "/Ch");
                    // Bit 18 (0x20000) makes the choice field a combo box rather than a list box.
                    ff |= 0x20000;  // Combo flag
                    if (def.Options.Count > 0)
                    {
                        var opt = new PdfArray(doc);
                        foreach (var o in def.Options)
                            opt.Elements.Add(new PdfString(o ?? ""));
                        d.Elements["/Opt"] = opt;
                    }
                    if (!string.IsNullOrEmpty(def.DefaultValue))
                    {
                        d.Elements.SetString("/V",  def.DefaultValue);
                        d.Elements.SetString("/DV", def.DefaultValue);
                    }
                    break;

                case FieldKind.Signature:
                    d.Elements.SetName("/FT", "/Sig");
                    break;
            }

            // /Ff is written only when at least one flag is set.
            if (ff != 0)
                d.Elements.SetInteger("/Ff", ff);

            return d;
        }

        /// <summary>
        /// Attach a format action (/AA /F) that formats the field's
        /// value with Acrobat form JavaScript. Viewers that ignore
        /// JavaScript still get the raw typed value through /V.
        /// </summary>
        private static void AttachTextFormatHook(PdfDocument doc, PdfDictionary fieldDict, TextFormat format)
        {
            string? js = format switch
            {
                TextFormat.Number => JsNumberFormat,
                TextFormat.Date   => JsDateFormat,
                TextFormat.Ssn    => JsSsnFormat,
                _                 => null,
            };
            // A field with TextFormat.None gets no /AA entry at all.
            if (js == null) return;

            var aa = new PdfDictionary(doc);
            var actionF = new PdfDictionary(doc);
            actionF.Elements.SetName("/Type", "/Action");
            actionF.Elements.SetName("/S",    "/JavaScript");
            actionF.Elements.SetString("/JS", js);
            aa.Elements["/F"] = actionF;
            // This replaces any existing /AA on the field dictionary.
            fieldDict.Elements["/AA"] = aa;
        }

        private static PdfDictionary GetOrCreateAcroForm(PdfDocument doc)
        {
            PdfCatalog catalog = doc.Internals.Catalog;
            // /AcroForm may be an indirect reference or a direct dictionary; both are reused, so
            // the existing fields are kept.
            if (catalog.Elements["/AcroForm"] is PdfReference aRef
                && aRef.Value is PdfDictionary existing)
            {
                EnsureAcroFormDefaults(existing);
                return existing;
            }

            if (catalog.Elements["/AcroForm"] is PdfDictionary direct)
            {
                EnsureAcroFormDefaults(direct);
                return direct;
            }

            var fresh = new PdfDictionary(doc);
            // A new AcroForm is made indirect before it is stored in the catalog.
            doc.Internals.AddObject(fresh);
            EnsureAcroFormDefaults(fresh);
            catalog.Elements["/AcroForm"] = fresh;
            return fresh;
        }

        private static void EnsureAcroFormDefaults(PdfDictionary acroForm)
        {
            // NeedAppearances tells viewers to synthesise widget
            // visuals — saves us from drawing per-widget chrome.
            acroForm.Elements.SetBoolean("/NeedAppearances", true);

            // An existing /DA or /DR is left untouched; the Helvetica defaults only fill gaps.
            if (!acroForm.Elements.ContainsKey("/DA"))
            {
                // Default Appearance: Helvetica, auto-sized, black so
                // widgets can render text values when the viewer needs them.
                acroForm.Elements.SetString("/DA", "/Helv 0 Tf 0 g");
            }
            if (!acroForm.Elements.ContainsKey("/DR"))
            {
                // /Helv here matches the font name used in the /DA string above.
                var dr = new PdfDictionary(acroForm.Owner);
                var fonts = new PdfDictionary(acroForm.Owner);
                var helv = new PdfDictionary(acroForm.Owner);
                helv.Elements.SetName("/Type",     "/Font");
                helv.Elements.SetName("/Subtype",  "/Type1");
                helv.Elements.SetName("/BaseFont", "/Helvetica");
                helv.Elements.SetName("/Encoding", "/WinAnsiEncoding");
                fonts.Elements["/Helv"] = helv;
                dr.Elements["/Font"] = fonts;
                acroForm.Elements["/DR"] = dr;
            }
        }

        private static PdfArray GetOrCreateFieldsArray(PdfDictionary acroForm, PdfDocument doc)
        {
            // /Fields may be direct or indirect. A new array is stored direct.
            if (acroForm.Elements["/Fields"] is PdfArray arr)
                return arr;

            if (acroForm.Elements["/Fields"] is PdfReference aRef
                && aRef.Value is PdfArray deref)
                return deref;

            var fresh = new PdfArray(doc);
            acroForm.Elements["/Fields"] = fresh;
            return fresh;
        }

        private static PdfArray GetOrCreatePageAnnots(PdfPage page)
        {
            // /Annots may be direct or indirect. A new array is stored on the page directly.
            if (page.Elements["/Annots"] is PdfArray arr)
                return arr;

            if (page.Elements["/Annots"] is PdfReference aRef
                && aRef.Value is PdfArray deref)
                return deref;

            var fresh = new PdfArray(page.Owner);
            page.Elements["/Annots"] = fresh;
            return fresh;
        }

        private static PdfArray BuildGrayArray(PdfDocument doc, double level)
        {
            var arr = new PdfArray(doc);
            // A one-element array is a DeviceGray color: 0 is black, 1 is white.
            arr.Elements.Add(new PdfReal(level));
            return arr;
        }
    }
}
