// Stand-in for PaddleOCRSharp (the PaddleOCR engine for .NET), which no registry serves.
// It has the members that AI/PaddleOcrService calls: OCRModelConfig, OCRParameter,
// PaddleOCREngine with its three DetectText overloads and Dispose, and OCRResult with its text
// blocks. Recognition is handed on to the `tesseract` program (Debian package tesseract-ocr):
// its TSV output gives the words and their boxes, which are gathered into one text block per
// line, as PaddleOCR gives them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PaddleOCRSharp
{
    /// <summary>
    /// Model files to load; null selects the engine's own models.
    /// </summary>
    public class OCRModelConfig
    {
    }

    /// <summary>
    /// Engine settings. Tesseract has no detector thresholds, so only the thread count is used.
    /// </summary>
    public class OCRParameter
    {
        public bool use_gpu { get; set; }
        public int cpu_math_library_num_threads { get; set; } = 1;
        public bool enable_mkldnn { get; set; }
        public bool det { get; set; } = true;
        public bool rec { get; set; } = true;
        public bool cls { get; set; }
        public bool use_angle_cls { get; set; }
        public float det_db_thresh { get; set; } = 0.3f;
        public float det_db_box_thresh { get; set; } = 0.5f;
        public float det_db_unclip_ratio { get; set; } = 1.6f;
        public int max_side_len { get; set; } = 960;
    }

    public class OCRPoint
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    /// <summary>
    /// One recognised line: its text, confidence (0..1) and corners clockwise from top-left, in pixels.
    /// </summary>
    public class TextBlock
    {
        public string Text { get; set; } = "";
        public float Score { get; set; }
        public List<OCRPoint> BoxPoints { get; set; } = new();
    }

    public class OCRResult
    {
        public string Text { get; set; } = "";
        public List<TextBlock> TextBlocks { get; set; } = new();
    }

    public class PaddleOCREngine : IDisposable
    {
        private readonly OCRParameter _parameter;
        private readonly string _tesseract;

        public PaddleOCREngine(OCRModelConfig? config, OCRParameter parameter)
        {
            _parameter = parameter ?? new OCRParameter();
            _tesseract = FindOnPath("tesseract")
                ?? throw new FileNotFoundException("The tesseract program (package tesseract-ocr) was not found on PATH.");
        }

        public OCRResult DetectText(System.Drawing.Bitmap bitmap)
        {
            var path = Path.Combine(Path.GetTempPath(), "ocr_" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                return Run(path);
            }
            finally { TryDelete(path); }
        }

        public OCRResult DetectText(byte[] imageBytes)
        {
            var path = Path.Combine(Path.GetTempPath(), "ocr_" + Guid.NewGuid().ToString("N") + ".img");
            try
            {
                File.WriteAllBytes(path, imageBytes);
                return Run(path);
            }
            finally { TryDelete(path); }
        }

        public OCRResult DetectText(string imagePath) => Run(imagePath);

        public void Dispose()
        {
        }

        private OCRResult Run(string imagePath)
        {
            var psi = new ProcessStartInfo(_tesseract)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            psi.ArgumentList.Add(imagePath);
            psi.ArgumentList.Add("stdout");
            psi.ArgumentList.Add("tsv");
            psi.Environment["OMP_THREAD_LIMIT"] = Math.Max(1, _parameter.cpu_math_library_num_threads).ToString(CultureInfo.InvariantCulture);

            using var process = Process.Start(psi) ?? throw new InvalidOperationException("tesseract did not start.");
            var stderr = process.StandardError.ReadToEndAsync();
            var tsv = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException("tesseract failed: " + stderr.Result.Trim());

            return ParseTsv(tsv);
        }

        /// <summary>
        /// TSV columns: level, page, block, par, line, word, left, top, width, height, conf, text.
        /// Level 5 rows are words; words of one (block, par, line) make one text block.
        /// </summary>
        private static OCRResult ParseTsv(string tsv)
        {
            var lines = new Dictionary<(int, int, int), List<(int l, int t, int w, int h, float conf, string text)>>();
            var order = new List<(int, int, int)>();
            foreach (var row in tsv.Split('\n').Skip(1))
            {
                var c = row.TrimEnd('\r').Split('\t');
                if (c.Length < 12 || c[0] != "5") continue;
                var text = c[11].Trim();
                if (text.Length == 0) continue;
                var key = (int.Parse(c[2]), int.Parse(c[3]), int.Parse(c[4]));
                if (!lines.TryGetValue(key, out var words))
                {
                    lines[key] = words = new();
                    order.Add(key);
                }
                words.Add((int.Parse(c[6]), int.Parse(c[7]), int.Parse(c[8]), int.Parse(c[9]),
                    float.Parse(c[10], CultureInfo.InvariantCulture), text));
            }

            var result = new OCRResult();
            foreach (var key in order)
            {
                var words = lines[key];
                int x1 = words.Min(w => w.l), y1 = words.Min(w => w.t);
                int x2 = words.Max(w => w.l + w.w), y2 = words.Max(w => w.t + w.h);
                result.TextBlocks.Add(new TextBlock
                {
                    Text = string.Join(" ", words.Select(w => w.text)),
                    Score = Math.Clamp(words.Average(w => w.conf) / 100f, 0f, 1f),
                    BoxPoints = new List<OCRPoint>
                    {
                        new() { X = x1, Y = y1 }, new() { X = x2, Y = y1 },
                        new() { X = x2, Y = y2 }, new() { X = x1, Y = y2 }
                    }
                });
            }
            result.Text = string.Join("\n", result.TextBlocks.Select(b => b.Text));
            return result;
        }

        private static string? FindOnPath(string name)
        {
            var exe = OperatingSystem.IsWindows() ? name + ".exe" : name;
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                if (dir.Length == 0) continue;
                var candidate = Path.Combine(dir, exe);
                if (File.Exists(candidate)) return candidate;
            }
            return null;
        }

        private static void TryDelete(string path)
        {
            try { File.Delete(path); } catch { }
        }
    }
}
