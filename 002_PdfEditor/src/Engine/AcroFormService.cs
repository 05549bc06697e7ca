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
                        text.Text = value ?? "";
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

        private static bool IsOn(string value, string onName)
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
