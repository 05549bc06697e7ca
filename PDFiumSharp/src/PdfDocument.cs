using System;
using System.Collections.Generic;
using System.IO;
using PDFiumSharp.Native;

namespace PDFiumSharp
{
    /// <summary>
    /// A PDF document opened from a file. Disposing closes its pages, then the document.
    /// </summary>
    public sealed class PdfDocument : IDisposable
    {
        const uint FPDF_ERR_FILE = 2;

        internal FpdfDocumentT NativeObject { get; private set; }

        public PdfPageCollection Pages { get; }

        /// <summary>
        /// Throws FileNotFoundException when the file cannot be opened, IOException for any other
        /// load failure (not a PDF, password, unsupported security).
        /// </summary>
        public PdfDocument(string fileName)
        {
            PDFiumLibrary.EnsureInitialized();
            NativeObject = fpdfview.FPDF_LoadDocument(fileName, null);
            if (NativeObject == null)
            {
                var error = fpdfview.FPDF_GetLastError();
                if (error == FPDF_ERR_FILE)
                    throw new FileNotFoundException("PDFium could not open the file.", fileName);
                throw new IOException($"PDFium could not load the document (error {error}).");
            }
            Pages = new PdfPageCollection(this);
        }

        public void Dispose()
        {
            if (NativeObject == null)
                return;
            Pages.CloseAll();
            fpdfview.FPDF_CloseDocument(NativeObject);
            NativeObject = null;
        }
    }

    /// <summary>
    /// The pages of a document. A page is loaded on first access and kept until the document is
    /// disposed.
    /// </summary>
    public sealed class PdfPageCollection
    {
        readonly PdfDocument document;
        readonly Dictionary<int, PdfPage> pages = new Dictionary<int, PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public int Count => fpdfview.FPDF_GetPageCount(document.NativeObject);

        public PdfPage this[int index]
        {
            get
            {
                if (pages.TryGetValue(index, out var page))
                    return page;
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                var handle = fpdfview.FPDF_LoadPage(document.NativeObject, index);
                if (handle == null)
                    throw new IOException($"PDFium could not load page {index}.");
                page = new PdfPage(handle);
                pages[index] = page;
                return page;
            }
        }

        internal void CloseAll()
        {
            foreach (var page in pages.Values)
                fpdfview.FPDF_ClosePage(page.NativeObject);
            pages.Clear();
        }
    }
}
