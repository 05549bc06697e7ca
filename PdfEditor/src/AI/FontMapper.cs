using System;
using System.Collections.Generic;

namespace PdfEditor.AI
{
    /// <summary>
    /// Maps PDF font names (from glyph metadata) to installed Windows font names.
    /// PDF font names look like:
    ///   "ArialMT", "Arial-BoldMT", "TimesNewRomanPSMT", "Helvetica", "Calibri-Bold",
    ///   "CambriaMath", "ABCDEF+Arial-BoldItalicMT" (subset-prefixed).
    /// The resulting Windows name is suitable for WPF TextBlock.FontFamily.
    /// </summary>
    public static class FontMapper
    {
        /// <summary>
        /// Built-in PDF 1.4 base fonts → closest installed Windows fonts.
        /// </summary>
        private static readonly Dictionary<string, string> Pdf14 = new(StringComparer.OrdinalIgnoreCase)
        {
            // PDF 1.4 base-14
            { "Courier",          "Courier New"  },
            { "Courier-Bold",     "Courier New"  },
            { "Courier-Oblique",  "Courier New"  },
            { "Courier-BoldOblique", "Courier New" },
            { "Helvetica",          "Arial" },
            { "Helvetica-Bold",     "Arial" },
            { "Helvetica-Oblique",  "Arial" },
            { "Helvetica-BoldOblique", "Arial" },
            { "Times-Roman",          "Times New Roman" },
            { "Times-Bold",           "Times New Roman" },
            { "Times-Italic",         "Times New Roman" },
            { "Times-BoldItalic",     "Times New Roman" },
            { "Symbol",         "Symbol" },
            { "ZapfDingbats",   "Wingdings" }
        };

        /// <summary>
        /// Common font names (case-insensitive exact match against the PDF font name).
        /// Applied when no exact base-14 entry matches.
        /// </summary>
        private static readonly Dictionary<string, string> CommonMap = new(StringComparer.OrdinalIgnoreCase)
        {
            // Latin sans-serif
            { "Arial",            "Arial"        },
            { "ArialMT",          "Arial"        },
            { "Arial-BoldMT",     "Arial"        },
            { "Arial-ItalicMT",   "Arial"        },
            { "Arial-BoldItalicMT","Arial"      },
            { "ArialNarrow",      "Arial Narrow" },
            { "Calibri",          "Calibri"      },
            { "Calibri-Bold",     "Calibri"      },
            { "Calibri-Italic",   "Calibri"      },
            { "Calibri-Light",    "Calibri"      },
            { "SegoeUI",          "Segoe UI"     },
            { "Segoe UI",         "Segoe UI"     },
            { "Verdana",          "Verdana"      },
            { "Tahoma",           "Tahoma"       },
            { "Trebuchet MS",     "Trebuchet MS" },
            { "TrebuchetMS",      "Trebuchet MS" },
            { "LucidaSans",       "Lucida Sans"  },
            { "Geneva",           "Arial"        },
            { "Futura",           "Century Gothic" },

            // Latin serif
            { "Times New Roman",  "Times New Roman" },
            { "TimesNewRomanPSMT","Times New Roman" },
            { "TimesNewRoman",    "Times New Roman" },
            { "TimesNewRomanPS",  "Times New Roman" },
            { "Cambria",          "Cambria"      },
            { "CambriaMath",      "Cambria Math" },
            { "Georgia",          "Georgia"      },
            { "BookAntiqua",      "Book Antiqua" },
            { "Palatino",         "Palatino Linotype" },
            { "PalatinoLinotype", "Palatino Linotype" },
            { "Garamond",         "Garamond"     },

            // Monospace
            { "Courier New",      "Courier New"  },
            { "CourierNewPSMT",   "Courier New"  },
            { "Consolas",         "Consolas"     },
            { "LucidaConsole",    "Lucida Console" },
            { "Monaco",           "Consolas"     },
            { "Menlo",            "Consolas"     },

            // Display / decorative
            { "Impact",           "Impact"       },
            { "ComicSansMS",      "Comic Sans MS" },
            { "Comic Sans MS",    "Comic Sans MS" },
            { "Rockwell",         "Rockwell"     },

            // CJK
            { "MingLiU",          "MingLiU"      },
            { "SimSun",           "SimSun"       },
            { "MS Gothic",        "MS Gothic"    },
            { "MS Mincho",        "MS Mincho"    },
            { "Batang",           "Batang"       },
            { "Malgun Gothic",    "Malgun Gothic" },

            // Arabic script / Persian (Farsi) / Urdu / Pashto / Sindhi
            // PDFs store Arabic font names with the font's typographic family
            // and a style suffix (e.g. "NotoSansArabic-Regular"); style suffixes
            // are stripped before a second lookup.
            { "NotoSansArabic",       "Noto Sans Arabic"       },
            { "Noto Sans Arabic",     "Noto Sans Arabic"       },
            { "NotoNaskhArabic",      "Noto Naskh Arabic"      },
            { "Noto Naskh Arabic",    "Noto Naskh Arabic"      },
            { "NotoKufiArabic",       "Noto Kufi Arabic"       },
            { "Noto Kufi Arabic",     "Noto Kufi Arabic"       },
            { "Amiri",                "Amiri"                  },
            { "Cairo",                "Cairo"                  },
            { "Tajawal",              "Tajawal"                },
            { "ElMessiri",            "El Messiri"             },
            { "El Messiri",           "El Messiri"             },
            { "ScheherazadeNew",      "Scheherazade New"       },
            { "Scheherazade New",     "Scheherazade New"       },
            { "Scheherazade",         "Scheherazade New"       },
            { "Lateef",               "Lateef"                 },
            { "Harmattan",            "Harmattan"              },
            { "ReemKufi",             "Reem Kufi"              },
            { "Reem Kufi",            "Reem Kufi"              },
            { "Mada",                 "Mada"                   },
            // Microsoft Arabic suite (Word/Office generated PDFs commonly use these)
            { "SimplifiedArabic",     "Noto Sans Arabic"       },
            { "Simplified Arabic",    "Noto Sans Arabic"       },
            { "TraditionalArabic",    "Noto Naskh Arabic"      },
            { "Traditional Arabic",   "Noto Naskh Arabic"      },
            { "Sakkal Majalla",       "Noto Sans Arabic"       },
            { "Aldhabi",              "Amiri"                  },
            { "Andalus",              "Amiri"                  },
        };

        /// <summary>
        /// Family-based substring → Windows font name fallbacks (matched anywhere in the PDF name).
        /// Used when exact mapping fails. Order matters — first match wins.
        /// </summary>
        private static readonly (string Pattern, string Windows)[] FamilyPatterns =
        {
            ("Helvetica",      "Arial"),
            ("Arial",          "Arial"),
            ("Times",          "Times New Roman"),
            ("Courier",        "Courier New"),
            ("Calibri",        "Calibri"),
            ("Cambria",        "Cambria"),
            ("Garamond",       "Garamond"),
            ("Georgia",        "Georgia"),
            ("Verdana",        "Verdana"),
            ("Tahoma",         "Tahoma"),
            ("Trebuchet",      "Trebuchet MS"),
            ("Palatino",       "Palatino Linotype"),
            ("Consolas",       "Consolas"),
            ("Lucida",         "Lucida Sans"),
            ("Segoe",          "Segoe UI"),
            ("CenturyGothic",  "Century Gothic"),
            ("Century_Gothic", "Century Gothic"),
            ("Gothic",         "MS Gothic"),
            ("Ming",           "MingLiU"),
            // Arabic script fallbacks — match by writing style
            ("Arab",           "Noto Sans Arabic"),
            ("Naskh",          "Noto Naskh Arabic"),
            ("Kufi",           "Noto Kufi Arabic"),
            ("Diwani",         "Amiri"),
            ("Thuluth",        "Amiri"),
            ("Farsi",          "Noto Sans Arabic"),
            ("Nastaliq",       "Noto Naskh Arabic"),

            // Last-resort catch-all for serif/sans/mono family names hidden behind subset prefixes.
            // "Mono" comes first, so "DejaVuSansMono" is monospaced.
            ("Mono",           "Courier New"),
            ("Sans",           "Arial"),
            ("Serif",          "Times New Roman"),
        };

        /// <summary>
        /// Map a PDF font name to a Windows font name with sensible fallbacks.
        /// </summary>
        public static string Map(string pdfFontName)
        {
            // Null, empty or whitespace-only names get the same default family used by
            // EditableTextBlock and the event args.
            if (string.IsNullOrWhiteSpace(pdfFontName)) return "Segoe UI";

            // Strip subset prefix ("ABCDEF+ArialMT")
            string name = pdfFontName.Trim();
            // Only a '+' within the first eight characters counts as a subset prefix, e.g.
            // "ABCDEF+ArialMT" has '+' at index 6 and becomes "ArialMT". A '+' further into the
            // name is left in place.
            int plus = name.IndexOf('+');
            if (plus >= 0 && plus < 8)
                name = name[(plus + 1)..];

            // Exact base-14
            if (Pdf14.TryGetValue(name, out var base14)) return base14;

            // Common map exact (after subset-strip)
            if (CommonMap.TryGetValue(name, out var common)) return common;

            // Strip style suffix from the PDF name and retry
            string stripped = StripStyleSuffix(name);
            // Second lookup after one style suffix is removed, e.g. "NotoSansArabic-Regular"
            // becomes "NotoSansArabic" and is found.
            if (CommonMap.TryGetValue(stripped, out var commonStripped)) return commonStripped;

            // Family pattern
            foreach (var (pattern, win) in FamilyPatterns)
                if (name.Contains(pattern, StringComparison.OrdinalIgnoreCase)) return win;

            // Any name with no exact or substring match falls back to Arial, so an unknown font is
            // never returned unchanged.
            return "Arial";
        }

        /// <summary>Detect bold/italic from the original PDF font name.</summary>
        public static (bool IsBold, bool IsItalic) DetectStyle(string pdfFontName)
        {
            if (string.IsNullOrWhiteSpace(pdfFontName)) return (false, false);
            string n = pdfFontName.ToLowerInvariant();
            // Tested against the raw name for the style suffixes themselves ("-Bd", "-BdIt",
            // "-It"), so "-Book", "-Black" or "-Identity-H" sets no style; a subset prefix or
            // family name containing "bold" marks the style bold.
            bool bold   = n.Contains("bold")   || n.Contains("-bd") || n.EndsWith("bd");
            // A trailing "it" also counts, as in "MinionPro-SemiboldIt".
            bool italic = n.Contains("italic") || n.Contains("oblique") || n.Contains("-it") || n.EndsWith("it");
            return (bold, italic);
        }

        /// <summary>Return the font class (serif / sans / mono) for layout decisions.</summary>
        public static FontClass Classify(string pdfFontName)
        {
            // Classifies the mapped Windows name, so unknown names mapped to Arial become
            // SansSerif. Names mapping to fonts not listed here, such as Symbol or the Arabic
            // families, also land in SansSerif.
            string f = Map(pdfFontName).ToLowerInvariant();
            // The mapped names are lowercased before matching, so these labels must stay lowercase
            // to match.
            return f switch
            {
                "times new roman" or "cambria" or "georgia" or "garamond"
                    or "rockwell" or "palatino linotype" or "book antiqua" => FontClass.Serif,
                "consolas" or "courier new" or "lucida console" => FontClass.Monospace,
                _ => FontClass.SansSerif
            };
        }

        // ---- Helpers ----

        private static string StripStyleSuffix(string name)
        {
            // Checked in array order and only the first matching suffix is removed, so
            // "Arial-BoldMT" loses only "MT". "PSMT" also ends in "MT", so "TimesNewRomanPSMT"
            // becomes "TimesNewRomanPS", not "TimesNewRoman".
            string[] suffixes = { "MT", "PSMT", "PS", "-Regular", "-Bold", "-Italic", "-BoldItalic",
                                  "-BoldOblique", "-Oblique", "-Light", "-Semibold", "-Medium", ",Bold", ",Italic" };
            // Returns the input unchanged when no suffix matches. A name that is nothing but a
            // suffix, such as "MT", becomes an empty string.
            foreach (var s in suffixes)
                if (name.EndsWith(s, StringComparison.OrdinalIgnoreCase))
                    return name[..^s.Length];
            return name;
        }
    }
}
