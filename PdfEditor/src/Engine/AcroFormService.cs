using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.AcroForms;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Fills the interactive form (AcroForm) fields of a PDF. Values are given by the field's
    /// full name; a check box takes "true"/"yes"/"on"/"1" (or its own on-state name) as checked.
    /// </summary>
    public class AcroFormService
    {
        /// <summary>A form field of the document, known by its full name.</summary>
        public sealed class AcroFormField
        {
            public string Name { get; set; } = "";
            /// <summary>Text, Checkbox or ComboBox (a list box is read as a ComboBox).</summary>
            public FormDesignerService.FieldKind Kind { get; set; }
            public int PageIndex { get; set; }
            /// <summary>The widget's lower-left corner and size in PDF points, y from the page's bottom.</summary>
            public double X { get; set; }
            public double Y { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            /// <summary>The text, the chosen option, or "Yes"/"Off" for a check box.</summary>
            public string Value { get; set; } = "";
            public List<string> Options { get; } = new();
        }

        /// <summary>
        /// The text, check box and choice fields of <paramref name="path"/> that have a widget on
        /// a page, in page order; a field with several widgets is read at its first one.
        /// </summary>
        public List<AcroFormField> ReadFields(string path)
        {
            var fields = new List<AcroFormField>();
            using var doc = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
            var form = doc.AcroForm;
            if (form == null) return fields;

            for (int i = 0; i < doc.PageCount; i++)
            {
                var annots = doc.Pages[i].Elements.GetArray("/Annots");
                if (annots == null) continue;
                foreach (var item in annots.Elements)
                {
                    if ((item as PdfReference)?.Value is not PdfDictionary widget
                        || widget.Elements.GetName("/Subtype") != "/Widget") continue;
                    string name = FullName(widget);
                    if (fields.Exists(f => f.Name == name)) continue;

                    var rect = widget.Elements.GetRectangle("/Rect");
                    var field = new AcroFormField { Name = name, PageIndex = i, X = rect.X1, Y = rect.Y1, Width = rect.Width, Height = rect.Height };
                    switch (form.Fields[name])
                    {
                        case PdfTextField text:
                            field.Kind = FormDesignerService.FieldKind.Text;
                            field.Value = text.Text;
                            break;
                        case PdfCheckBoxField box:
                            field.Kind = FormDesignerService.FieldKind.Checkbox;
                            string state = box.Elements.GetName("/V");
                            field.Value = state != "" && state != "/Off" ? "Yes" : "Off";
                            break;
                        case PdfChoiceField choice:
                            field.Kind = FormDesignerService.FieldKind.ComboBox;
                            // A list that allows several choices holds them in an array; its first is read.
                            field.Value = choice.Elements["/V"] is PdfArray chosen
                                ? (chosen.Elements.Count > 0 ? chosen.Elements.GetString(0) : "")
                                : choice.Elements.GetString("/V");
                            // An option is a string, or an [export value, display text] pair.
                            var options = choice.Elements.GetArray("/Opt");
                            if (options != null)
                                foreach (var opt in options.Elements)
                                    field.Options.Add(opt is PdfArray pair ? pair.Elements.GetString(0) : ((PdfString)opt).Value);
                            break;
                        default:
                            continue;
                    }
                    fields.Add(field);
                }
            }
            return fields;
        }

        /// <summary>The field's full name: the /T of the widget and of its parents, joined by dots.</summary>
        private static string FullName(PdfDictionary widget)
        {
            var parts = new List<string>();
            for (var d = widget; d != null; d = d.Elements.GetDictionary("/Parent"))
            {
                string t = d.Elements.GetString("/T");
                if (t != "") parts.Insert(0, t);
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Writes the values into the fields of <paramref name="srcPath"/> and saves the result to
        /// <paramref name="dstPath"/> (which may be the same file). Names that match no field are
        /// ignored. Viewers are asked to redraw the field appearances.
        /// </summary>
        public void WriteValues(string srcPath, string dstPath, Dictionary<string, string> values)
        {
            // Read into memory first so the source can also be the destination.
            using var input = new MemoryStream(File.ReadAllBytes(srcPath));
            using var doc = PdfReader.Open(input, PdfDocumentOpenMode.Modify);
            var form = doc.AcroForm;
            if (form == null) return;

            foreach (var (name, value) in values)
            {
                var field = form.Fields[name];
                if (field == null) continue;
                switch (field)
                {
                    case PdfCheckBoxField box:
                        // Set by hand: the check box need not have appearance streams (the form
                        // designer writes none), and PdfSharpCore's Checked needs them.
                        string onState = OnStateName(box);
                        string state = IsOn(value, onState) ? onState : "/Off";
                        box.Elements.SetName("/V", state);
                        box.Elements.SetName("/AS", state);
                        if (box.HasKids)
                            foreach (var kid in box.Elements.GetArray("/Kids").Elements)
                                if ((kid as PdfReference)?.Value is PdfDictionary widget)
                                    widget.Elements.SetName("/AS", state);
                        break;
                    case PdfTextField text:
                        // A field shown in several places has no /Rect of its own for the Text
                        // setter to draw in; its value is set by hand.
                        if (text.HasKids) text.Elements.SetString("/V", value ?? "");
                        else text.Text = value ?? "";
                        break;
                    case PdfComboBoxField combo:
                        // Set by hand: PdfSharpCore's Value setter also appends the value to the
                        // widget's /Rect.
                        combo.Elements.SetString("/V", value ?? "");
                        break;
                    default:
                        field.Value = new PdfString(value ?? "");
                        break;
                }
            }

            // NeedAppearances makes viewers regenerate the fields' look from the new values.
            form.Elements.SetBoolean("/NeedAppearances", true);
            doc.Save(dstPath);
        }

        /// <summary>The name of the check box's "on" appearance, /Yes when it has none.</summary>
        private static string OnStateName(PdfAcroField box)
        {
            PdfDictionary widget = box;
            if (box.HasKids && (box.Elements.GetArray("/Kids").Elements[0] as PdfReference)?.Value is PdfDictionary kid)
                widget = kid;
            var normal = widget.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N");
            if (normal != null)
                foreach (var name in normal.Elements.Keys)
                    if (name != "/Off") return name;
            return "/Yes";
        }

        internal static bool IsOn(string value, string onName)
        {
            var v = (value ?? "").Trim().TrimStart('/');
            return v.Equals("true", StringComparison.OrdinalIgnoreCase)
                || v.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || v.Equals("on", StringComparison.OrdinalIgnoreCase)
                || v == "1"
                || (!string.IsNullOrEmpty(onName) && v.Equals(onName.TrimStart('/'), StringComparison.Ordinal));
        }
    }
}
