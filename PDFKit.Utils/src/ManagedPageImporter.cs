/*
 * Imports pages from one PDF document into another at a chosen position, working on Pdfium page
 * dictionaries and then bringing the library's managed page list back in step. ImportPages parses
 * the range string into zero-based source indices. ManagedPageImporterCore then creates each
 * native page and deep-clones the source page dictionary into it, retargeting indirect references
 * through an object-number map. SynchronizeManagedCollection inserts managed page objects and
 * renumbers the shifted ones. The managed side is reached through compiled expression-tree
 * delegates that call non-public members of the page, the collection and the library's exception
 * type. If a native step throws, pages already added natively are deleted again before the
 * exception propagates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;

namespace PDFKit.Utils
{
    internal static class ManagedPageImporter
    {
        /// <summary>
        /// Each Lazy field holds a delegate that is compiled from an expression tree on first use
        /// and reused afterwards. This one calls PdfPage's non-public (PdfDocument, int)
        /// constructor, so a managed page can be built for a native page index.
        /// </summary>
        private static readonly Lazy<Func<PdfDocument, int, PdfPage>> CreatePdfPage =
            new Lazy<Func<PdfDocument, int, PdfPage>>(CompilePdfPageConstructor);
        /// <summary>
        /// Calls the non-public setter of PdfPage.PageIndex, which is used to renumber both new and
        /// shifted pages.
        /// </summary>
        private static readonly Lazy<Action<PdfPage, int>> AssignPageIndex =
            new Lazy<Action<PdfPage, int>>(CompilePageIndexSetter);
        /// <summary>
        /// Reads the _baseList field declared on ReadOnlyList&lt;PdfPage&gt;; new managed pages are
        /// inserted into that list.
        /// </summary>
        private static readonly Lazy<Func<PdfPageCollection, List<PdfPage>>> GetBaseList =
            new Lazy<Func<PdfPageCollection, List<PdfPage>>>(CompileBaseListGetter);
        /// <summary>
        /// These factories bind a collection instance and return handlers that call its non-public
        /// Page_Loaded, Page_Disposed and Page_ProgressiveRender methods, so events from imported
        /// pages reach that collection.
        /// </summary>
        private static readonly Lazy<Func<PdfPageCollection, EventHandler>> CreateLoadedHandler =
            new Lazy<Func<PdfPageCollection, EventHandler>>(() => CompileEventHandlerFactory("Page_Loaded"));
        private static readonly Lazy<Func<PdfPageCollection, EventHandler>> CreateDisposedHandler =
            new Lazy<Func<PdfPageCollection, EventHandler>>(() => CompileEventHandlerFactory("Page_Disposed"));
        /// <summary>
        /// Generic variant for the progressive-render event, whose handler takes
        /// ProgressiveRenderEventArgs.
        /// </summary>
        private static readonly Lazy<Func<PdfPageCollection, EventHandler<Patagames.Pdf.Net.EventArguments.ProgressiveRenderEventArgs>>>
            CreateProgressiveHandler =
                new Lazy<Func<PdfPageCollection, EventHandler<Patagames.Pdf.Net.EventArguments.ProgressiveRenderEventArgs>>>(
                    () => CompileGenericEventHandlerFactory<Patagames.Pdf.Net.EventArguments.ProgressiveRenderEventArgs>("Page_ProgressiveRender"));
        /// <summary>
        /// Invokes the collection's non-public OnPageInserted method. It is called once per import,
        /// after the list has been updated.
        /// </summary>
        private static readonly Lazy<Action<PdfPageCollection, Patagames.Pdf.Net.EventArguments.PageCollectionChangedEventArgs>>
            RaisePageInserted =
                new Lazy<Action<PdfPageCollection, Patagames.Pdf.Net.EventArguments.PageCollectionChangedEventArgs>>(
                    CompilePageInsertedRaiser);
        /// <summary>
        /// Builds the library's PdfiumException from an error code, so range-parsing failures
        /// surface as that type rather than as FormatException or ArgumentOutOfRangeException.
        /// </summary>
        private static readonly Lazy<Func<uint, Exception>> CreatePdfiumException =
            new Lazy<Func<uint, Exception>>(CompilePdfiumExceptionConstructor);

        /// <summary>
        /// Inserts the pages selected by pageRange before position index, in the order the range
        /// lists them; a null range takes every source page. Native import runs first, then the
        /// count is checked, then the managed collection is resynchronized. Example: the
        /// destination has 5 pages, index is 2 and the range is "1-2". Source pages 0 and 1 become
        /// destination pages 2 and 3, and the old pages 2 to 4 move to 4 to 6.
        /// </summary>
        public static void ImportPages(
            PdfDocument destinationDocument,
            PdfDocument sourceDocument,
            string pageRange,
            int index)
        {
            if (destinationDocument == null)
                throw new ArgumentNullException("destinationDocument");

            if (sourceDocument == null)
                throw new ArgumentNullException("sourceDocument");

            PdfPageCollection pages = destinationDocument.Pages;
            int oldCount = pages.Count;

            // An index equal to the current count appends after the last page. A negative index or
            // one beyond the count is rejected before any native change.
            if (index < 0 || index > oldCount)
                throw new IndexOutOfRangeException("Page insertion index is out of range.");

            int[] selectedPages;
            try
            {
                // The range is checked against the native source page count. Parse errors of
                // either kind are rethrown below as the library exception with code 0u.
                selectedPages = ParsePageRangeLikeNative(
                    pageRange,
                    Pdfium.FPDF_GetPageCount(sourceDocument.Handle));
            }
            catch (FormatException)
            {
                throw CreatePdfiumException.Value(0u);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw CreatePdfiumException.Value(0u);
            }

            try
            {
                // A fresh core is created for each call, so the object map lives only for this
                // import. Indirect objects shared by several distinct selected pages are cloned
                // once within this call.
                new ManagedPageImporterCore(destinationDocument, sourceDocument)
                    .ImportPages(selectedPages, index);
            }
            catch
            {
                // Pages inserted before the failure are removed again, so the native pages still
                // line up with the managed list.
                for (int added = Pdfium.FPDF_GetPageCount(destinationDocument.Handle) - oldCount; added > 0; added--)
                    Pdfium.FPDFPage_Delete(destinationDocument.Handle, index);
                throw;
            }

            // The count delta read from the collection is compared with the number of requested
            // pages. On a mismatch the managed list is left unchanged.
            int addedCount = pages.Count - oldCount;
            if (addedCount != selectedPages.Length)
            {
                throw new InvalidOperationException(
                    "Native page count delta does not match requested import count.");
            }

            SynchronizeManagedCollection(pages, destinationDocument, index, oldCount, addedCount);
        }

        /// <summary>
        /// Creates new PdfPage objects for positions index to index+addedCount-1 and inserts them.
        /// Every page from index to the end then gets its PageIndex set to its list position.
        /// Example: oldCount 5, index 2, addedCount 3. Positions 2, 3 and 4 get new pages, and
        /// positions 5 to 7, which now hold the old pages 2 to 4, are renumbered. Pages before
        /// index are not touched.
        /// </summary>
        private static void SynchronizeManagedCollection(
            PdfPageCollection pages,
            PdfDocument document,
            int index,
            int oldCount,
            int addedCount)
        {
            List<PdfPage> basePages = GetBaseList.Value(pages);

            for (int i = index; i < oldCount + addedCount; i++)
            {
                if (i < index + addedCount)
                {
                    // Each new page gets handlers bound to this collection for its Loaded,
                    // Disposed and ProgressiveRender events before it joins the list.
                    PdfPage page = CreatePdfPage.Value(document, i);
                    page.Loaded += CreateLoadedHandler.Value(pages);
                    page.Disposed += CreateDisposedHandler.Value(pages);
                    page.ProgressiveRender += CreateProgressiveHandler.Value(pages);
                    basePages.Insert(i, page);
                }

                // This runs for new and shifted pages alike, because inserting into the list moves
                // each later page up by addedCount.
                AssignPageIndex.Value(basePages[i], i);
            }

            // A single notification is raised with the first inserted position, even when several
            // pages were added.
            RaisePageInserted.Value(
                pages,
                new Patagames.Pdf.Net.EventArguments.PageCollectionChangedEventArgs(index));
        }

        /// <summary>
        /// GetConstructor returns null if no matching constructor exists; Expression.New then
        /// throws when the Lazy value is first read.
        /// </summary>
        private static Func<PdfDocument, int, PdfPage> CompilePdfPageConstructor()
        {
            ConstructorInfo ctor = typeof(PdfPage).GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                new[] { typeof(PdfDocument), typeof(int) },
                null);
            var document = System.Linq.Expressions.Expression.Parameter(typeof(PdfDocument), "document");
            var index = System.Linq.Expressions.Expression.Parameter(typeof(int), "index");
            return System.Linq.Expressions.Expression.Lambda<Func<PdfDocument, int, PdfPage>>(
                System.Linq.Expressions.Expression.New(ctor, document, index),
                document,
                index).Compile();
        }

        /// <summary>
        /// The setter is fetched with nonPublic set to true, so a non-public setter is also found.
        /// </summary>
        private static Action<PdfPage, int> CompilePageIndexSetter()
        {
            MethodInfo setter = typeof(PdfPage).GetProperty("PageIndex").GetSetMethod(true);
            var page = System.Linq.Expressions.Expression.Parameter(typeof(PdfPage), "page");
            var value = System.Linq.Expressions.Expression.Parameter(typeof(int), "index");
            return System.Linq.Expressions.Expression.Lambda<Action<PdfPage, int>>(
                System.Linq.Expressions.Expression.Call(page, setter, value),
                page,
                value).Compile();
        }

        /// <summary>
        /// The field is read through a PdfPageCollection parameter, so inserts made through the
        /// returned list act on the list object that collection holds.
        /// </summary>
        private static Func<PdfPageCollection, List<PdfPage>> CompileBaseListGetter()
        {
            FieldInfo field = typeof(ReadOnlyList<PdfPage>).GetField("_baseList", BindingFlags.Instance | BindingFlags.NonPublic);
            var pages = System.Linq.Expressions.Expression.Parameter(typeof(PdfPageCollection), "pages");
            return System.Linq.Expressions.Expression.Lambda<Func<PdfPageCollection, List<PdfPage>>>(
                System.Linq.Expressions.Expression.Field(pages, field),
                pages).Compile();
        }

        /// <summary>
        /// Builds a nested lambda. The outer lambda takes a collection, and the inner EventHandler
        /// closes over it and forwards sender and args to the named instance method. Each call to
        /// the compiled factory yields a new handler bound to the given collection.
        /// </summary>
        private static Func<PdfPageCollection, EventHandler> CompileEventHandlerFactory(string methodName)
        {
            MethodInfo method = typeof(PdfPageCollection).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            var pages = System.Linq.Expressions.Expression.Parameter(typeof(PdfPageCollection), "pages");
            var sender = System.Linq.Expressions.Expression.Parameter(typeof(object), "sender");
            var args = System.Linq.Expressions.Expression.Parameter(typeof(EventArgs), "args");
            var handler = System.Linq.Expressions.Expression.Lambda<EventHandler>(
                System.Linq.Expressions.Expression.Call(pages, method, sender, args),
                sender,
                args);
            return System.Linq.Expressions.Expression.Lambda<Func<PdfPageCollection, EventHandler>>(
                handler,
                pages).Compile();
        }

        /// <summary>
        /// Same shape as the non-generic factory, for handlers whose arguments are TEventArgs. The
        /// named method must accept that argument type.
        /// </summary>
        private static Func<PdfPageCollection, EventHandler<TEventArgs>> CompileGenericEventHandlerFactory<TEventArgs>(string methodName)
            where TEventArgs : EventArgs
        {
            MethodInfo method = typeof(PdfPageCollection).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            var pages = System.Linq.Expressions.Expression.Parameter(typeof(PdfPageCollection), "pages");
            var sender = System.Linq.Expressions.Expression.Parameter(typeof(object), "sender");
            var args = System.Linq.Expressions.Expression.Parameter(typeof(TEventArgs), "args");
            var handler = System.Linq.Expressions.Expression.Lambda<EventHandler<TEventArgs>>(
                System.Linq.Expressions.Expression.Call(pages, method, sender, args),
                sender,
                args);
            return System.Linq.Expressions.Expression.Lambda<Func<PdfPageCollection, EventHandler<TEventArgs>>>(
                handler,
                pages).Compile();
        }

        /// <summary>
        /// Compiles a call to OnPageInserted that passes along the event arguments built by the
        /// caller.
        /// </summary>
        private static Action<PdfPageCollection, Patagames.Pdf.Net.EventArguments.PageCollectionChangedEventArgs>
            CompilePageInsertedRaiser()
        {
            MethodInfo method = typeof(PdfPageCollection).GetMethod("OnPageInserted", BindingFlags.Instance | BindingFlags.NonPublic);
            var pages = System.Linq.Expressions.Expression.Parameter(typeof(PdfPageCollection), "pages");
            var args = System.Linq.Expressions.Expression.Parameter(
                typeof(Patagames.Pdf.Net.EventArguments.PageCollectionChangedEventArgs),
                "args");
            return System.Linq.Expressions.Expression.Lambda
                <Action<PdfPageCollection, Patagames.Pdf.Net.EventArguments.PageCollectionChangedEventArgs>>(
                    System.Linq.Expressions.Expression.Call(pages, method, args),
                    pages,
                    args).Compile();
        }

        /// <summary>
        /// Looks up the exception type by name in the assembly that holds PdfDocument; passing true
        /// makes GetType throw if the type is absent. It then finds a constructor taking a uint,
        /// whatever its visibility. The result is cast to Exception so callers can throw it
        /// directly.
        /// </summary>
        private static Func<uint, Exception> CompilePdfiumExceptionConstructor()
        {
            Type type = typeof(PdfDocument).Assembly.GetType("Patagames.Pdf.Net.Exceptions.PdfiumException", true);
            ConstructorInfo ctor = type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new[] { typeof(uint) },
                null);
            var error = System.Linq.Expressions.Expression.Parameter(typeof(uint), "errorCode");
            return System.Linq.Expressions.Expression.Lambda<Func<uint, Exception>>(
                System.Linq.Expressions.Expression.Convert(
                    System.Linq.Expressions.Expression.New(ctor, error),
                    typeof(Exception)),
                error).Compile();
        }

        /// <summary>
        /// Turns a comma-separated list of one-based pages and inclusive ranges into zero-based
        /// indices, in the listed order, with duplicates kept. Examples with pageCount 10: "1-3, 5"
        /// becomes "1-3,5" and yields [0, 1, 2, 4]. "2,2" yields [1, 1]. "3-1" throws
        /// ArgumentOutOfRangeException, and "1,,2" or "a" throws FormatException.
        /// </summary>
        internal static int[] ParsePageRangeLikeNative(string pageRange, int pageCount)
        {
            // A negative count is rejected here; ImportPages turns the resulting exception into
            // the library exception.
            if (pageCount < 0)
                throw new ArgumentOutOfRangeException("pageCount");

            // Null selects every page; for example, pageCount 3 gives [0, 1, 2]. A count of zero
            // gives an empty array.
            if (pageRange == null)
                return Enumerable.Range(0, pageCount).ToArray();

            // Only the space character is stripped, wherever it appears. A string made only of
            // spaces selects no pages, and the import then adds nothing.
            string normalized = pageRange.Replace(" ", string.Empty);
            if (normalized.Length == 0)
                return new int[0];

            // Characters are checked before any number is parsed, so a tab, a letter or a dot
            // fails with FormatException.
            foreach (char character in normalized)
            {
                bool valid = (character >= '0' && character <= '9') || character == '-'
                    || character == ',';
                if (!valid)
                    throw new FormatException("Invalid page-range character: " + character);
            }

            List<int> result = new List<int>();
            string[] parts = normalized.Split(',');
            foreach (string part in parts)
            {
                // Rejects leading, trailing or doubled commas, such as ",1" or "1,,2".
                if (part.Length == 0)
                    throw new FormatException("Empty page-range component.");

                int hyphen = part.IndexOf('-');
                if (hyphen < 0)
                {
                    result.Add(ToZeroBased(part, pageCount));
                    continue;
                }

                // A second hyphen, as in "1-2-3", is malformed. A lone leading hyphen such as "-3"
                // passes this check and fails below, because its empty start does not parse.
                if (part.IndexOf('-', hyphen + 1) >= 0)
                    throw new FormatException("Invalid page range: " + part);

                // Both ends must be one-based numbers within 1..pageCount, so "2-4" with pageCount
                // 3 throws rather than being clamped.
                int start = ToOneBased(part.Substring(0, hyphen), pageCount);
                int end = ToOneBased(part.Substring(hyphen + 1), pageCount);

                if (end < start)
                    throw new ArgumentOutOfRangeException("pageRange", "Descending ranges are not supported.");

                // The range is inclusive and converted to zero-based as it is added: "2-4" adds 1,
                // 2 and 3.
                for (int page = start; page <= end; page++)
                    result.Add(page - 1);
            }

            return result.ToArray();
        }

        private static int ToZeroBased(string text, int pageCount)
        {
            return ToOneBased(text, pageCount) - 1;
        }

        /// <summary>
        /// Text that does not parse as int, including empty text and values that overflow int,
        /// raises ArgumentOutOfRangeException, the same as a number below 1 or above pageCount.
        /// </summary>
        private static int ToOneBased(string text, int pageCount)
        {
            int value;
            if (!int.TryParse(text.Trim(), out value) || value < 1 || value > pageCount)
                throw new ArgumentOutOfRangeException("text", "Page number is out of range: " + text);

            return value;
        }

        /// <summary>
        /// Copies source page dictionaries into new destination pages at the Pdfium object level.
        /// Page dictionaries are deep-cloned with their references still pointing at source
        /// objects. UpdateReference then rewrites each reference to a destination object number,
        /// cloning the target object into the destination holder the first time it is reached.
        /// _objectMap records those numbers, so an object reached again reuses its first copy.
        /// </summary>
        private sealed class ManagedPageImporterCore
        {
            private readonly PdfDocument _destination;
            private readonly PdfDocument _source;
            /// <summary>
            /// Indirect-object holder of the destination. References are retargeted to it, and a
            /// reference that already points at it counts as resolved.
            /// </summary>
            private readonly IntPtr _destinationHolder;
            /// <summary>
            /// Object number of the destination catalog's Pages node; a source reference to a Pages
            /// dictionary is redirected to it.
            /// </summary>
            private readonly int _destinationPagesObjectNumber;
            /// <summary>
            /// Maps source object numbers to destination object numbers. It is not readonly because
            /// a repeated source page is imported with a temporary empty map.
            /// </summary>
            private Dictionary<int, int> _objectMap = new Dictionary<int, int>();
            /// <summary>
            /// Source page indices this instance has already imported, used to detect repeats.
            /// </summary>
            private readonly HashSet<int> _importedSourcePages = new HashSet<int>();

            /// <summary>
            /// Resolves the destination holder and the Pages object number up front, and throws
            /// InvalidOperationException if either is missing, so later steps have both available.
            /// </summary>
            public ManagedPageImporterCore(PdfDocument destination, PdfDocument source)
            {
                _destination = destination ?? throw new ArgumentNullException("destination");
                _source = source ?? throw new ArgumentNullException("source");
                _destinationHolder = Pdfium.FPDFHOLDER_FromPdfDocument(destination.Handle);
                if (_destinationHolder == IntPtr.Zero)
                    throw new InvalidOperationException("Unable to get destination indirect-object holder.");

                IntPtr catalog = Pdfium.FPDF_GetRoot(destination.Handle);
                IntPtr pages = catalog == IntPtr.Zero ? IntPtr.Zero
                    : Pdfium.FPDFDICT_GetObjectBy(catalog, "Pages");
                // FPDFOBJ_GetDirect resolves the catalog entry when it is a reference, so the
                // number belongs to the Pages object itself. A number of 0 or below counts as
                // missing.
                _destinationPagesObjectNumber = pages == IntPtr.Zero ? 0
                    : Pdfium.FPDFOBJ_GetObjNum(Pdfium.FPDFOBJ_GetDirect(pages));
                if (_destinationPagesObjectNumber <= 0)
                {
                    throw new InvalidOperationException("Unable to get destination Pages object number.");
                }
            }

            /// <summary>
            /// Imports the given source pages one after another starting at insertIndex, keeping
            /// their listed order. For example, insertIndex 2 with [4, 0] puts source page 4 at
            /// position 2 and source page 0 at position 3.
            /// </summary>
            public void ImportPages(IReadOnlyList<int> sourcePageIndices, int insertIndex)
            {
                if (sourcePageIndices == null) throw new ArgumentNullException("sourcePageIndices");
                if (insertIndex < 0 || insertIndex > Pdfium.FPDF_GetPageCount(_destination.Handle))
                {
                    throw new ArgumentOutOfRangeException("insertIndex");
                }

                for (int i = 0; i < sourcePageIndices.Count; i++)
                {
                    int sourcePageIndex = sourcePageIndices[i];
                    // HashSet.Add returns false for a page already seen, which marks a repeated
                    // import.
                    bool isFirstImportOfSourcePage = _importedSourcePages.Add(sourcePageIndex);

                    if (isFirstImportOfSourcePage)
                    {
                        ImportPage(sourcePageIndex, insertIndex + i);
                    }
                    else
                    {
                        // A repeated page gets an empty map, so every object it references is
                        // cloned again instead of reusing copies from its earlier occurrence. The
                        // finally block restores the shared map, so later first-time pages keep
                        // reusing earlier clones. Objects cloned for the repeat do not enter the
                        // shared map.
                        Dictionary<int, int> previousMap = _objectMap;
                        _objectMap = new Dictionary<int, int>();

                        try
                        {
                            ImportPage(sourcePageIndex, insertIndex + i);
                        }
                        finally
                        {
                            _objectMap = previousMap;
                        }
                    }
                }
            }

            /// <summary>
            /// Creates one native page and turns it into a copy of the source page. Generated
            /// entries are dropped, source entries are cloned in, and inheritable values are filled
            /// from the source's Parent chain. References are then retargeted, the crop box and
            /// widget page links are adjusted, and the page's position is verified. On any failure
            /// the new page is deleted before the exception is rethrown.
            /// </summary>
            private void ImportPage(int sourcePageIndex, int destinationPageIndex)
            {
                IntPtr sourcePage = Pdfium.FPDF_GetPageDictionary(_source.Handle, sourcePageIndex);
                if (sourcePage == IntPtr.Zero)
                    throw new InvalidOperationException("Source page dictionary is unavailable.");

                // The new page is sized from the MediaBox, or else the CropBox, found on the
                // source page or one of its ancestors.
                FS_SIZEF size = GetCreationSize(sourcePage);
                IntPtr createdPage = Pdfium.FPDFPage_New(
                    _destination.Handle,
                    destinationPageIndex,
                    size.Width,
                    size.Height);
                if (createdPage == IntPtr.Zero)
                    throw new InvalidOperationException("Unable to create destination page.");

                try
                {
                    IntPtr destinationPage = Pdfium.FPDF_GetPageDictionary(
                        _destination.Handle,
                        destinationPageIndex);
                    if (destinationPage == IntPtr.Zero)
                        throw new InvalidOperationException("Destination page dictionary is unavailable.");

                    // Mapping the source page's own number to the new page lets references back to
                    // this page, such as those from its annotations, resolve to the new page.
                    // Without it they would be dropped as references to a page that was not
                    // imported.
                    int oldPageObjectNumber = Pdfium.FPDFOBJ_GetObjNum(sourcePage);
                    int newPageObjectNumber = Pdfium.FPDFOBJ_GetObjNum(destinationPage);
                    if (oldPageObjectNumber > 0 && newPageObjectNumber > 0)
                        _objectMap[oldPageObjectNumber] = newPageObjectNumber;

                    // Any of these entries the new page already carries are removed. Otherwise a
                    // value present on the new page would make CopyInheritedIfMissing skip a value
                    // that the source page only inherits.
                    string[] generatedKeys = { "MediaBox", "Resources",
                        "CropBox", "Rotate" };
                    foreach (string key in generatedKeys)
                        Pdfium.FPDFDICT_RemoveAt(destinationPage, key);

                    // Order matters here. Fallbacks only fill keys the clone left empty, and
                    // rotation is then written as a direct integer. References are retargeted only
                    // after every entry exists, so inherited values are rewritten too.
                    ClonePageDictionary(sourcePage, destinationPage);
                    ApplyInheritableFallbacks(sourcePage, destinationPage);
                    MaterializeInheritedRotation(sourcePage, destinationPage);

                    if (!UpdateReference(destinationPage))
                        throw new InvalidOperationException("Unable to update imported page references.");

                    // Runs after retargeting and compares against what the page would inherit from
                    // the destination tree.
                    PreserveEffectiveCropBox(sourcePage, destinationPage);
                    NormalizeWidgetPageReferences(destinationPage, newPageObjectNumber);

                    // Checks that the page dictionary ended up at the requested position in the
                    // destination page tree.
                    int actualIndex = Pdfium.FPDF_GetPageIndexByDict(
                        _destination.Handle,
                        destinationPage,
                        0);
                    if (actualIndex != destinationPageIndex)
                    {
                        throw new InvalidOperationException(
                            "Inserted page dictionary index mismatch. Expected " +
                            destinationPageIndex + ", actual " + actualIndex + ".");
                    }
                }
                catch
                {
                    // Deletes the page created above, so the native page count the outer import
                    // uses for cleanup covers only the pages that succeeded.
                    Pdfium.FPDFPage_Delete(_destination.Handle, destinationPageIndex);
                    throw;
                }
                finally
                {
                    // Runs on both success and failure to release the handle returned by
                    // FPDFPage_New.
                    Pdfium.FPDF_ClosePage(createdPage);
                }
            }

            /// <summary>
            /// Writes the source's effective rotation, either its own or the nearest ancestor's, as
            /// a plain integer, replacing any cloned or referenced Rotate value. With no Rotate
            /// anywhere the page gets 0. Example: if Rotate 90 appears only on the source's parent
            /// Pages node, the new page gets Rotate 90.
            /// </summary>
            private static void MaterializeInheritedRotation(IntPtr sourcePageDictionary, IntPtr destinationPageDictionary)
            {
                IntPtr sourceRotate = FindInherited(sourcePageDictionary, "Rotate");
                int rotation = sourceRotate == IntPtr.Zero ? 0 : Pdfium.FPDFOBJ_GetInteger(Pdfium.FPDFOBJ_GetDirect(sourceRotate));
                Pdfium.FPDFDICT_SetAtInteger(destinationPageDictionary, "Rotate", rotation);
            }

            /// <summary>
            /// Sets the P entry of each Widget annotation dictionary in the page's Annots array to
            /// a reference to the new page object. Other subtypes and non-dictionary entries are
            /// left as they are.
            /// </summary>
            private void NormalizeWidgetPageReferences(IntPtr destinationPageDictionary, int destinationPageObjectNumber)
            {
                IntPtr annots = Pdfium.FPDFDICT_GetDirectObjectBy(destinationPageDictionary, "Annots");
                if (annots == IntPtr.Zero || Pdfium.FPDFOBJ_GetType(annots) != IndirectObjectTypes.Array)
                    return;

                int count = Pdfium.FPDFARRAY_GetCount(annots);
                for (int i = 0; i < count; i++)
                {
                    IntPtr annot = Pdfium.FPDFARRAY_GetDirectObjectAt(annots, i);
                    if (annot == IntPtr.Zero || Pdfium.FPDFOBJ_GetType(annot) != IndirectObjectTypes.Dictionary)
                        continue;

                    string subtype = Pdfium.FPDFDICT_GetStringBy(annot, "Subtype");
                    if (!string.Equals(subtype, "Widget", StringComparison.Ordinal))
                        continue;

                    Pdfium.FPDFDICT_SetAtReference(annot, "P", _destinationHolder, destinationPageObjectNumber);
                }
            }

            /// <summary>
            /// Copies every source entry except Type and Parent, so the new page keeps the Type and
            /// Parent it already has in the destination. Cloned references still point at source
            /// objects until UpdateReference runs.
            /// </summary>
            private void ClonePageDictionary(IntPtr source, IntPtr destination)
            {
                foreach (KeyValuePair<string, IntPtr> item in EnumerateDictionary(source))
                {
                    if (item.Key == "Type" || item.Key == "Parent")
                        continue;
                    IntPtr clone = ClonePreservingReferences(item.Value);
                    Pdfium.FPDFDICT_SetAt(destination, item.Key, clone);
                }
            }

            /// <summary>
            /// Fills inheritable keys the page does not own. MediaBox comes from the source chain,
            /// else from the inherited CropBox, else from the fixed rectangle below, which spans
            /// the same size as the GetCreationSize fallback. Resources comes from the chain or
            /// becomes an empty dictionary, and Rotate is copied only if the chain has one.
            /// </summary>
            private void ApplyInheritableFallbacks(IntPtr sourcePage, IntPtr destinationPage)
            {
                if (!CopyInheritedIfMissing(sourcePage, destinationPage, "MediaBox"))
                {
                    IntPtr cropBox = FindInherited(sourcePage, "CropBox");
                    if (cropBox != IntPtr.Zero)
                        Pdfium.FPDFDICT_SetAt(destinationPage, "MediaBox", ClonePreservingReferences(cropBox));
                    else
                        Pdfium.FPDFDICT_SetAtRect(destinationPage, "MediaBox",
                            new FS_RECTF(0, 792, 612, 0));
                }

                if (!CopyInheritedIfMissing(sourcePage, destinationPage, "Resources"))
                    Pdfium.FPDFDICT_SetAt(destinationPage, "Resources", Pdfium.FPDFDICT_Create());

                CopyInheritedIfMissing(sourcePage, destinationPage, "Rotate");
            }

            /// <summary>
            /// Keeps a valid own CropBox. Otherwise it writes the source's effective box (its
            /// inherited CropBox, else its MediaBox) onto the page whenever that box differs from
            /// what the page would get in the destination tree.
            /// </summary>
            private void PreserveEffectiveCropBox(IntPtr sourcePage, IntPtr destinationPage)
            {
                IntPtr ownCropBox = GetOwnDictionaryValue(destinationPage, "CropBox");
                if (IsValidBox(ownCropBox))
                    return;

                // A CropBox that is not an array of at least four items is removed, so the
                // effective box is worked out again.
                if (ownCropBox != IntPtr.Zero)
                    Pdfium.FPDFDICT_RemoveAt(destinationPage, "CropBox");

                IntPtr effectiveSource = FindInherited(sourcePage, "CropBox");
                if (!IsValidBox(effectiveSource))
                    effectiveSource = FindInherited(sourcePage, "MediaBox");

                // The new page's own entries are skipped here. What counts is what it would
                // inherit from the destination tree, with its own MediaBox as the fallback.
                IntPtr effectiveDestination = FindInheritedFromParent(destinationPage, "CropBox");
                if (!IsValidBox(effectiveDestination))
                    effectiveDestination = Pdfium.FPDFDICT_GetObjectBy(destinationPage, "MediaBox");

                // Example: the source inherits CropBox [0 0 500 700], the new page's MediaBox is
                // [0 0 600 800], and the destination tree has no CropBox. The boxes differ, so [0
                // 0 500 700] is written onto the page. Equal boxes add nothing.
                if (IsValidBox(effectiveSource) && !BoxesEqual(effectiveSource, effectiveDestination))
                {
                    Pdfium.FPDFDICT_SetAt(
                        destinationPage,
                        "CropBox",
                        ClonePreservingReferences(Pdfium.FPDFOBJ_GetDirect(effectiveSource)));
                }
            }

            /// <summary>
            /// Returns true if the destination already has the key or an inherited value was cloned
            /// in. It returns false only when neither the destination nor the source chain has the
            /// key.
            /// </summary>
            private bool CopyInheritedIfMissing(IntPtr sourcePage, IntPtr destinationPage, string key)
            {
                if (Pdfium.FPDFDICT_KeyExist(destinationPage, key))
                    return true;

                IntPtr inherited = FindInherited(sourcePage, key);
                if (inherited == IntPtr.Zero)
                    return false;

                Pdfium.FPDFDICT_SetAt(destinationPage, key, ClonePreservingReferences(inherited));
                return true;
            }

            /// <summary>
            /// Walks from the page up through its Parent dictionaries and returns the first value
            /// stored under key, unresolved, so it may be a reference. The seen set ends the walk
            /// on a Parent loop, and a missing or non-dictionary Parent also ends it; in those
            /// cases IntPtr.Zero is returned.
            /// </summary>
            private static IntPtr FindInherited(IntPtr pageDictionary, string key)
            {
                HashSet<IntPtr> seen = new HashSet<IntPtr>();
                IntPtr current = pageDictionary;
                while (current != IntPtr.Zero && seen.Add(current))
                {
                    IntPtr value = Pdfium.FPDFDICT_GetObjectBy(current, key);
                    if (value != IntPtr.Zero)
                        return value;

                    current = Pdfium.FPDFDICT_GetDirectObjectBy(current, "Parent");
                    if (current == IntPtr.Zero || Pdfium.FPDFOBJ_GetType(current) != IndirectObjectTypes.Dictionary)
                        break;
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Checks only the dictionary's own entries, by enumerating them with an exact,
            /// case-sensitive key match; nothing is inherited.
            /// </summary>
            private static IntPtr GetOwnDictionaryValue(IntPtr dictionary, string key)
            {
                foreach (KeyValuePair<string, IntPtr> item in EnumerateDictionary(dictionary))
                {
                    if (string.Equals(item.Key, key, StringComparison.Ordinal))
                        return item.Value;
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Starts the inherited lookup at the page's Parent, so a value on the page itself is
            /// ignored.
            /// </summary>
            private static IntPtr FindInheritedFromParent(IntPtr pageDictionary, string key)
            {
                IntPtr parent = Pdfium.FPDFDICT_GetDirectObjectBy(pageDictionary, "Parent");
                if (parent == IntPtr.Zero || Pdfium.FPDFOBJ_GetType(parent) != IndirectObjectTypes.Dictionary)
                    return IntPtr.Zero;

                return FindInherited(parent, key);
            }

            /// <summary>
            /// Compares the first four numbers of two boxes after resolving references; if either
            /// is not a valid box, they count as different. Items beyond the fourth are ignored, so
            /// [0 0 10 10] equals [0 0 10 10 5].
            /// </summary>
            private static bool BoxesEqual(IntPtr first, IntPtr second)
            {
                IntPtr firstDirect = Pdfium.FPDFOBJ_GetDirect(first);
                IntPtr secondDirect = Pdfium.FPDFOBJ_GetDirect(second);
                if (!IsValidBox(firstDirect) || !IsValidBox(secondDirect))
                    return false;

                for (int i = 0; i < 4; i++)
                {
                    if (Pdfium.FPDFARRAY_GetNumberAt(firstDirect, i) != Pdfium.FPDFARRAY_GetNumberAt(secondDirect, i))
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Resolves references and accepts an array with at least four items; the items are not
            /// checked to be numbers.
            /// </summary>
            private static bool IsValidBox(IntPtr value)
            {
                IntPtr direct = Pdfium.FPDFOBJ_GetDirect(value);
                return direct != IntPtr.Zero
                    && Pdfium.FPDFOBJ_GetType(direct) == IndirectObjectTypes.Array
                    && Pdfium.FPDFARRAY_GetCount(direct) >= 4;
            }

            /// <summary>
            /// Deep-copies a Pdfium object into new objects. References are recreated with the same
            /// object list and number, so they point at the original object until UpdateReference
            /// rewrites them. Dictionaries and arrays are copied item by item. A stream gets a
            /// cloned dictionary plus the data returned by FPDFSTREAM_ReadRawData. A zero input or
            /// any failed step throws CloneFailureException.
            /// </summary>
            private IntPtr ClonePreservingReferences(IntPtr source)
            {
                if (source == IntPtr.Zero)
                    throw new CloneFailureException();

                switch (Pdfium.FPDFOBJ_GetType(source))
                {
                    case IndirectObjectTypes.Reference:
                    {
                        IntPtr objectList = Pdfium.FPDFREF_GetObjList(source);
                        int objectNumber = Pdfium.FPDFREF_GetRefObjNum(source);
                        IntPtr reference = Pdfium.FPDFREF_Create(objectList, objectNumber);
                        if (reference == IntPtr.Zero)
                            throw new CloneFailureException();
                        return reference;
                    }

                    case IndirectObjectTypes.Dictionary:
                    {
                        IntPtr dictionary = Pdfium.FPDFDICT_Create();
                        foreach (KeyValuePair<string, IntPtr> item in EnumerateDictionary(source))
                            Pdfium.FPDFDICT_SetAt(dictionary, item.Key, ClonePreservingReferences(item.Value));
                        return dictionary;
                    }

                    case IndirectObjectTypes.Array:
                    {
                        IntPtr array = Pdfium.FPDFARRAY_Create();
                        int count = Pdfium.FPDFARRAY_GetCount(source);
                        for (int i = 0; i < count; i++)
                        {
                            IntPtr item = ClonePreservingReferences(Pdfium.FPDFARRAY_GetObjectAt(source, i));
                            Pdfium.FPDFARRAY_Add(array, item, _destinationHolder);
                        }

                        return array;
                    }

                    case IndirectObjectTypes.Stream:
                    {
                        IntPtr stream = Pdfium.FPDFSTREAM_Create();
                        IntPtr sourceDictionary = Pdfium.FPDFOBJ_GetDict(source);
                        IntPtr dictionary = sourceDictionary == IntPtr.Zero
                            ? Pdfium.FPDFDICT_Create()
                            : ClonePreservingReferences(sourceDictionary);
                        // A negative raw size is treated as empty. With size 0 no read is
                        // attempted, and the stream gets zero-length data.
                        int size = Pdfium.FPDFSTREAM_GetRawSize(source);
                        byte[] data = new byte[Math.Max(size, 0)];
                        if (size > 0 && !Pdfium.FPDFSTREAM_ReadRawData(source, 0, size, data))
                            throw new CloneFailureException();
                        Pdfium.FPDFSTREAM_InitStream(stream, data, dictionary);
                        return stream;
                    }

                    // Other object kinds are cloned by Pdfium directly.
                    default:
                    {
                        IntPtr clone = Pdfium.FPDFOBJ_Clone(source, false);
                        if (clone == IntPtr.Zero)
                            throw new CloneFailureException();
                        return clone;
                    }
                }
            }

            /// <summary>
            /// Rewrites the references inside obj to the destination holder and returns false if
            /// one cannot be mapped. A reference already in the destination holder is kept; this
            /// covers the page's own Parent and references rewritten earlier. Arrays stop at their
            /// first failing item, while dictionaries drop failing keys instead. Streams are
            /// handled through their dictionary, and other types need no change.
            /// </summary>
            private bool UpdateReference(IntPtr obj)
            {
                if (obj == IntPtr.Zero)
                    return false;

                switch (Pdfium.FPDFOBJ_GetType(obj))
                {
                    case IndirectObjectTypes.Reference:
                    {
                        if (Pdfium.FPDFREF_GetObjList(obj) == _destinationHolder)
                            return true;

                        // Example: a link's Dest array whose first item refers to a source page
                        // that was not imported gets 0 here. The array then reports false, and the
                        // dictionary that owns it removes its Dest key.
                        int newNumber = GetNewObjectNumber(obj);
                        if (newNumber == 0)
                            return false;
                        Pdfium.FPDFREF_SetRef(obj, _destinationHolder, newNumber);
                        return true;
                    }

                    case IndirectObjectTypes.Dictionary:
                        return UpdateDictionaryReferences(obj);

                    case IndirectObjectTypes.Array:
                    {
                        int count = Pdfium.FPDFARRAY_GetCount(obj);
                        for (int i = 0; i < count; i++)
                        {
                            if (!UpdateReference(Pdfium.FPDFARRAY_GetObjectAt(obj, i)))
                                return false;
                        }

                        return true;
                    }

                    case IndirectObjectTypes.Stream:
                        return UpdateReference(Pdfium.FPDFOBJ_GetDict(obj));

                    default:
                        return true;
                }
            }

            /// <summary>
            /// For Prev and First, and for Parent unless the dictionary is a Widget, only a value
            /// that is itself a reference is retargeted; direct values under these keys are not
            /// walked. All other keys, and a Widget's Parent, are walked fully. Keys whose value
            /// cannot be resolved are collected and removed after the walk, and the rest of the
            /// dictionary is kept.
            /// </summary>
            private bool UpdateDictionaryReferences(IntPtr dictionary)
            {
                bool widget = string.Equals(
                    Pdfium.FPDFDICT_GetStringBy(dictionary, "Subtype"),
                    "Widget",
                    StringComparison.Ordinal);
                List<string> unresolvedKeys = new List<string>();

                foreach (KeyValuePair<string, IntPtr> item in EnumerateDictionary(dictionary))
                {
                    bool page =
                        item.Key == "Prev" ||
                        item.Key == "First" ||
                        (item.Key == "Parent" && !widget);

                    if (page)
                    {
                        if (Pdfium.FPDFOBJ_GetType(item.Value) == IndirectObjectTypes.Reference
                            && !UpdateReference(item.Value))
                        {
                            unresolvedKeys.Add(item.Key);
                        }
                    }
                    else if (!UpdateReference(item.Value))
                    {
                        unresolvedKeys.Add(item.Key);
                    }
                }

                foreach (string key in unresolvedKeys)
                    Pdfium.FPDFDICT_RemoveAt(dictionary, key);

                return true;
            }

            /// <summary>
            /// Returns the destination number for a source reference, or 0 when it cannot be
            /// mapped. A number already mapped is reused, and a Pages dictionary maps to the
            /// destination's Pages node. An unmapped Page dictionary gives 0, which cuts links to
            /// pages not being imported. Anything else is cloned into the destination holder, and
            /// its own references are resolved recursively.
            /// </summary>
            private int GetNewObjectNumber(IntPtr reference)
            {
                int oldNumber = Pdfium.FPDFREF_GetRefObjNum(reference);
                int mapped;
                if (_objectMap.TryGetValue(oldNumber, out mapped) && mapped != 0)
                    return mapped;

                IntPtr oldObject = Pdfium.FPDFOBJ_GetDirect(reference);
                if (oldObject == IntPtr.Zero)
                    return 0;

                string typeName = GetDictionaryTypeName(oldObject);
                if (string.Equals(typeName, "Pages", StringComparison.OrdinalIgnoreCase))
                    return _destinationPagesObjectNumber;
                if (string.Equals(typeName, "Page", StringComparison.OrdinalIgnoreCase))
                    return 0;

                IntPtr clone;
                try { clone = ClonePreservingReferences(oldObject); }
                catch (CloneFailureException) { return 0; }

                int newNumber = Pdfium.FPDFHOLDER_AddIndirectObject(_destinationHolder, clone);
                if (newNumber <= 0)
                    return 0;

                // The mapping is recorded before the clone's references are resolved. A chain that
                // leads back to this object, such as A to B to A, then finds the new number
                // instead of recursing without end.
                _objectMap[oldNumber] = newNumber;
                if (!UpdateReference(clone))
                {
                    // When the clone's own references cannot be resolved, the new indirect object
                    // is released. Its map entry is removed, so later lookups do not reuse that number.
                    Pdfium.FPDFHOLDER_ReleaseIndirectObject(_destinationHolder, newNumber);
                    _objectMap.Remove(oldNumber);
                    return 0;
                }

                return newNumber;
            }

            /// <summary>
            /// Collects the entries through Pdfium's enumeration callback into a list, so callers
            /// iterate a snapshot of the dictionary. A failed enumeration throws
            /// InvalidOperationException.
            /// </summary>
            private static List<KeyValuePair<string, IntPtr>> EnumerateDictionary(IntPtr dictionary)
            {
                List<KeyValuePair<string, IntPtr>> entries = new List<KeyValuePair<string, IntPtr>>();
                var callback = new Pdfium.DictEnumCallback(
                    delegate(IntPtr dict, string key, IntPtr value)
                    {
                        entries.Add(new KeyValuePair<string, IntPtr>(key, value));
                    });
                if (!Pdfium.FPDFDICT_Enum(dictionary, callback))
                    throw new InvalidOperationException("Unable to enumerate PDF dictionary.");
                return entries;
            }

            /// <summary>
            /// Resolves references and returns the Type name of a dictionary, or null for anything
            /// else.
            /// </summary>
            private static string GetDictionaryTypeName(IntPtr obj)
            {
                IntPtr direct = Pdfium.FPDFOBJ_GetDirect(obj);
                if (direct == IntPtr.Zero || Pdfium.FPDFOBJ_GetType(direct) != IndirectObjectTypes.Dictionary)
                    return null;
                return Pdfium.FPDFDICT_GetStringBy(direct, "Type");
            }

            /// <summary>
            /// Derives the width and height passed to FPDFPage_New from the nearest MediaBox, or
            /// CropBox if there is none, on the page or its ancestors. Absolute differences keep
            /// the size positive when corners are reversed: [10 20 110 220] gives 100 by 200, and
            /// [0 792 612 0] gives 612 by 792. A missing or malformed box falls back to the fixed
            /// size below.
            /// </summary>
            private static FS_SIZEF GetCreationSize(IntPtr sourcePageDictionary)
            {
                IntPtr mediaBox = FindInherited(sourcePageDictionary, "MediaBox");
                if (mediaBox == IntPtr.Zero)
                    mediaBox = FindInherited(sourcePageDictionary, "CropBox");

                if (mediaBox == IntPtr.Zero
                    || Pdfium.FPDFOBJ_GetType(Pdfium.FPDFOBJ_GetDirect(mediaBox)) != IndirectObjectTypes.Array
                    || Pdfium.FPDFARRAY_GetCount(Pdfium.FPDFOBJ_GetDirect(mediaBox)) < 4)
                {
                    return new FS_SIZEF(612, 792);
                }

                IntPtr directBox = Pdfium.FPDFOBJ_GetDirect(mediaBox);
                float left = Pdfium.FPDFARRAY_GetNumberAt(directBox, 0);
                float bottom = Pdfium.FPDFARRAY_GetNumberAt(directBox, 1);
                float right = Pdfium.FPDFARRAY_GetNumberAt(directBox, 2);
                float top = Pdfium.FPDFARRAY_GetNumberAt(directBox, 3);
                return new FS_SIZEF(Math.Abs(right - left), Math.Abs(top - bottom));
            }

            /// <summary>
            /// Thrown by ClonePreservingReferences. GetNewObjectNumber catches it and returns 0;
            /// from page-dictionary cloning it propagates out of ImportPage.
            /// </summary>
            private sealed class CloneFailureException : Exception
            {
            }
        }
    }
}
