namespace PdfEditor.AI
{
    /// <summary>
    /// Outcome of an accessibility check: the issues found and a score out of 100.
    /// </summary>
    public class AccessibilityReport
    {
        public string DocumentName { get; set; } = "";
        public AccessibilityStandard Standard { get; set; }
        public DateTime CheckedAt { get; set; }
        public List<AccessibilityIssue> Issues { get; set; } = new();
        public int TotalChecks { get; set; }
        public int PassedChecks { get; set; }
        public double Score { get; set; }
        public bool IsCompliant { get; set; }
        /// <summary>Set when the check could not run to the end.</summary>
        public string? Error { get; set; }
    }

    /// <summary>
    /// One finding of an accessibility check; PageNumber is 1-based and null for the whole document.
    /// </summary>
    public class AccessibilityIssue
    {
        public string CheckName { get; set; } = "";
        public string Code { get; set; } = "";
        public IssueSeverity Severity { get; set; }
        public string Description { get; set; } = "";
        public string Recommendation { get; set; } = "";
        public string? WcagCriteria { get; set; }
        public int? PageNumber { get; set; }
    }
}
