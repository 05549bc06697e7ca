namespace PdfEditor.AI
{
    /// <summary>
    /// Settings for a batch run; each operation reads only its own settings.
    /// </summary>
    public class BatchOptions
    {
        public string? WatermarkText { get; set; }
        public double WatermarkOpacity { get; set; } = 0.3;
        public double WatermarkRotation { get; set; } = -45;
        public bool IncludeImages { get; set; } = true;
        public bool GenerateReports { get; set; }
        public AccessibilityStandard AccessibilityStandard { get; set; } = AccessibilityStandard.WCAG21_AA;
        public int RotationDegrees { get; set; } = 90;
        /// <summary>Null selects the default patterns (email, phone, social security number).</summary>
        public List<RedactionPattern>? RedactionPatterns { get; set; }
        public RedactionStyle RedactionStyle { get; set; } = RedactionStyle.BlackBox;
        /// <summary>{0} is the page number and {1} the page count; null gives "Page {0} of {1}".</summary>
        public string? PageNumberFormat { get; set; }
        public PageNumberPosition PageNumberPosition { get; set; } = PageNumberPosition.BottomCenter;
        /// <summary>Null writes next to each input.</summary>
        public string? OutputDirectory { get; set; }
        /// <summary>Null uses the operation's default suffix.</summary>
        public string? OutputSuffix { get; set; }
    }

    /// <summary>
    /// Outcome of a whole batch run.
    /// </summary>
    public class BatchResult
    {
        public BatchOperation Operation { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime CompletedAt { get; set; }
        public int TotalFiles { get; set; }
        public bool WasCancelled { get; set; }
        public List<FileResult> FileResults { get; set; } = new();
        public int SuccessCount { get; set; }
        public int FailureCount { get; set; }
    }

    /// <summary>
    /// Outcome for one input file of a batch.
    /// </summary>
    public class FileResult
    {
        public string InputPath { get; set; } = "";
        public string FileName { get; set; } = "";
        public string? OutputPath { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime CompletedAt { get; set; }
        public bool Success { get; set; }
        public string? Error { get; set; }
        public AccessibilityReport? AccessibilityReport { get; set; }
    }

    /// <summary>
    /// Raised after each file of a batch finishes.
    /// </summary>
    public class BatchProgressEventArgs : EventArgs
    {
        public string CurrentFile { get; set; } = "";
        public int ProcessedCount { get; set; }
        public int TotalCount { get; set; }
        public double PercentComplete { get; set; }
        public FileResult LastResult { get; set; } = null!;
    }
}
