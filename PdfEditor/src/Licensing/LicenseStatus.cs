namespace PdfEditor.Licensing
{
    /// <summary>Outcome of a licence check or activation; Error says why when it is not valid.</summary>
    public class LicenseStatus
    {
        public bool IsValid { get; init; }
        public string? Error { get; init; }
    }
}
