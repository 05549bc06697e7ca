namespace PDFiumSharp.Native
{
    /// <summary>
    /// Which colour of an annotation FPDFAnnot_SetColor / FPDFAnnot_GetColor address.
    /// </summary>
    public enum FPDFANNOT_COLORTYPE
    {
        FPDFANNOT_COLORTYPE_Color = 0,
        FPDFANNOT_COLORTYPE_InteriorColor = 1
    }
}
