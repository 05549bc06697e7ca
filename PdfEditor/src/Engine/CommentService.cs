/*
 * Saves comment threads from the app's Annotation model into an open PdfDocument as /Text
 * annotations, and reads them back from a PDF file. WriteComments filters threads and groups them
 * by page. For each thread it appends a root annotation, one annotation per reply linked back by
 * /IRT, and a Review/Completed state annotation if the thread is resolved; the caller then saves.
 * LoadComments opens a file and indexes each page's /Text annotations by object number. It follows
 * /IRT chains to sort them into roots, replies and state markers, then rebuilds threads with
 * replies in date order. PageRectFromAnnotation and BuildAnnotationFromRoot convert page-fraction
 * coordinates in opposite directions, so a thread's position survives the round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfEditor.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.Engine;

/// <summary>
/// Round-trips comment threads to/from the document's own PDF annotation
/// dictionaries so comments survive close/reopen and are viewable in other PDF viewers.
///
/// Mapping of your model onto PDF primitives:
/// <para>
/// Comments are stored only as /Text pop-up ("sticky note") annotations.
/// Other annotation subtypes on a page are ignored when loading.
/// </para>
///   comment thread root:  /Subtype /Text
///       /Rect          the page rect stored on <see cref="Annotation"/>
///                      (at least 8pt wide and high)
///       /Contents      Comment
///       /T             Author
///       /CreationDate /M   Created / Modified
///       /NM Id             stable thread id (survives round-trips)
///       /Name /Comment     the standard comment icon
///       /Open false
///
///   each reply:           /Subtype /Text
///       /Contents        Text
///       /T, /CreationDate
///       /IRT --> root    marks it as a reply in the same thread
///       /RT /R
///
///   resolved thread gets one extra state annotation:
///       /IRT --> root
///       /StateModel /Review
///       /State /Completed
/// </summary>
public class CommentService
{
    /// <summary>
    /// Model types that count as comments on their own, matched case-insensitively; IsCommentThread
    /// lets other types qualify too.
    /// </summary>
    static readonly HashSet<string> CommentTypeNames =
        new(System.StringComparer.OrdinalIgnoreCase) { "note", "comment", "sticky", "stickynote" };

    /// <summary>Write all comment annotations. Updates the open PdfDocument
    /// in place; call doc.Save(filePath) afterwards.</summary>
    /// <returns>number of comment threads written</returns>
    public int WriteComments(PdfDocument doc, IEnumerable<Annotation> annotations)
    {
        // Counts threads only; reply and state annotations written for a thread don't add to it.
        int written = 0;

        // group by page so each page keeps its own /Annots array
        foreach (var pageGroup in annotations
                     .Where(IsCommentThread)
                     .Where(a => a.PageIndex >= 0 && a.PageIndex < doc.PageCount)
                     .GroupBy(a => a.PageIndex))
        {
            // Out-of-range page indexes were filtered above, so this lookup is in range; GroupBy
            // keeps pages in the order their first thread appears.
            var page = doc.Pages[pageGroup.Key];
            double pw = page.Width.Point;
            double ph = page.Height.Point;
            // New annotations are appended after whatever the page's /Annots already holds;
            // nothing already there is removed or replaced.
            var annots = GetOrCreateAnnotsArray(page);

            foreach (var thread in pageGroup)
            {
                // The root must be written first because its reference is the /IRT target of every
                // reply and of the state annotation.
                var rootRef = WriteOneCommentAnnotation(doc, thread, pw, ph, parentRef: null, isReply: false);
                annots.Elements.Add(rootRef);

                // A null Replies list is treated as empty.
                foreach (var reply in thread.Replies ?? new List<CommentReply>())
                {
                    var replyRef = WriteOneReplyAnnotation(doc, thread, reply, pw, ph, rootRef);
                    annots.Elements.Add(replyRef);
                }

                // Only resolved threads get a state annotation; an unresolved thread writes none,
                // and LoadComments then leaves IsResolved untouched.
                if (thread.IsResolved)
                {
                    var stateRef = WriteStateAnnotation(doc, thread, rootRef, pw, ph);
                    annots.Elements.Add(stateRef);
                }

                written++;
            }
        }

        return written;
    }

    /// <summary>Load comments from a saved PDF, in page order.</summary>
    public List<Annotation> LoadComments(string filePath)
    {
        var results = new List<Annotation>();
        // A missing file yields an empty list rather than an exception.
        if (!File.Exists(filePath)) return results;

        try
        {
            // The document is disposed when the try block ends; threads already added to results
            // are kept even if a later page throws.
            using var doc = PdfReader.Open(filePath, PdfDocumentOpenMode.Import);
            for (int p = 0; p < doc.PageCount; p++)
            {
                var page = doc.Pages[p];
                double pw = page.Width.Point;
                double ph = page.Height.Point;

                // Pages without /Annots, or whose /Annots doesn't resolve to an array, contribute
                // nothing.
                if (!page.Elements.ContainsKey("/Annots")) continue;
                var annots = ResolveArray(page.Elements["/Annots"]);
                if (annots == null) continue;

                // Every /Text annotation starts as a candidate root; replies and state markers are
                // removed from the candidates below, and other subtypes are skipped entirely.
                var roots = new List<PdfDictionary>();
                var byObjId = new Dictionary<int, PdfDictionary>();
                foreach (var item in annots.Elements)
                {
                    var dict = ResolveDict(item);
                    if (dict == null || dict.Elements.GetName("/Subtype") != "/Text") continue;
                    roots.Add(dict);
                    // Indexed by object number so /IRT references match the same dictionary
                    // instances; an item without an object number can still be a root but can't be
                    // found through the index.
                    int? objNum = ResolveObjectNumber(item);
                    if (objNum.HasValue)
                        byObjId[objNum.Value] = dict;
                }

                var replyDictsByRoot = new Dictionary<PdfDictionary, List<PdfDictionary>>();
                var stateByTarget = new Dictionary<PdfDictionary, PdfDictionary>();
                foreach (var dict in roots)
                    replyDictsByRoot[dict] = new List<PdfDictionary>();

                foreach (var dict in roots)
                {
                    // Annotations without /IRT remain thread roots.
                    if (!dict.Elements.ContainsKey("/IRT")) continue;
                    var target = ResolveIrtTarget(dict.Elements["/IRT"], byObjId);
                    if (target == null) continue;

                    // Walks the /IRT chain to the top so a reply to a reply still lands on the
                    // thread root; the seen set stops the walk at a cycle, leaving root at the
                    // last annotation reached before the repeat.
                    var root = target;
                    var seen = new HashSet<PdfDictionary> { root };
                    while (root.Elements.ContainsKey("/IRT"))
                    {
                        var next = ResolveIrtTarget(root.Elements["/IRT"], byObjId);
                        if (next == null || !seen.Add(next)) break;
                        root = next;
                    }

                    // Review-model annotations with one of these four states are status markers,
                    // not replies; only the last one met for a root is kept, and the marker is
                    // dropped from the candidate roots.
                    string model = ReadStringValue(dict, "/StateModel");
                    string state = ReadStringValue(dict, "/State");
                    if (model == "Review" && (state == "Completed" || state == "Accepted"
                        || state == "Rejected" || state == "Cancelled"))
                    {
                        stateByTarget[root] = dict;
                        replyDictsByRoot[dict].Clear();
                        replyDictsByRoot.Remove(dict);
                        continue;
                    }

                    // A reply is attached only when its top target is still a candidate root,
                    // otherwise it is dropped; either way it stops being a root itself.
                    if (replyDictsByRoot.TryGetValue(root, out var list))
                        list.Add(dict);
                    replyDictsByRoot.Remove(dict);
                }

                // The entries left in the map are the roots, each with its collected replies, in
                // the map's enumeration order.
                foreach (var (rootDict, replyRoots) in replyDictsByRoot)
                {
                    var thread = BuildAnnotationFromRoot(rootDict, p, pw, ph);
                    // Roots without a usable /Rect are skipped together with their replies and
                    // state.
                    if (thread == null) continue;

                    // Replies are ordered by /CreationDate, falling back to /M; Compare puts
                    // undated replies before dated ones.
                    replyRoots.Sort((a, b) => Compare(
                        ReadDate(a, "/CreationDate") ?? ReadDate(a, "/M"),
                        ReadDate(b, "/CreationDate") ?? ReadDate(b, "/M")));

                    foreach (var replyDict in replyRoots)
                    {
                        // The reply Id comes straight from /NM and may be empty; unlike the root,
                        // no new id is generated here.
                        thread.Replies.Add(new CommentReply
                        {
                            Id = ReadStringValue(replyDict, "/NM"),
                            Author = ReadStringValue(replyDict, "/T"),
                            Text = ReadStringValue(replyDict, "/Contents"),
                            Created = ReadDate(replyDict, "/CreationDate") ?? ReadDate(replyDict, "/M") ?? System.DateTime.Now
                        });
                    }

                    // Only Completed and Accepted count as resolved; a Rejected or Cancelled
                    // marker sets IsResolved to false.
                    if (stateByTarget.TryGetValue(rootDict, out var stateDict))
                    {
                        string state = ReadStringValue(stateDict, "/State");
                        thread.IsResolved = state == "Completed" || state == "Accepted";
                    }

                    results.Add(thread);
                }
            }
        }
        catch (System.Exception)
        {
            // corrupt file / unsupported encryption — just return what we have
        }

        return results;
    }

    // ---------------------------------------------------------------
    // write helpers
    // ---------------------------------------------------------------

    static PdfReference WriteOneCommentAnnotation(PdfDocument doc, Annotation a,
        double pw, double ph, PdfReference parentRef, bool isReply)
    {
        var dict = new PdfDictionary(doc);
        // Registering the dictionary as an indirect object gives it the Reference that goes into
        // /Annots and serves as /IRT for replies.
        doc.Internals.AddObject(dict);

        dict.Elements.SetName("/Type", "/Annot");
        dict.Elements.SetName("/Subtype", "/Text");      // the standard "sticky note"
        dict.Elements.SetRectangle("/Rect", PageRectFromAnnotation(a, pw, ph));
        dict.Elements.SetString("/Contents", a.Comment ?? "");

        if (!string.IsNullOrEmpty(a.Author))
            dict.Elements.SetString("/T", a.Author);
        dict.Elements.SetString("/NM", a.Id);            // stable thread id
        dict.Elements.SetString("/CreationDate", FormatPdfDate(a.Created));
        // /M records the time of writing, not a modified time from the model, so it changes on
        // every save.
        dict.Elements.SetString("/M", FormatPdfDate(System.DateTime.Now));
        dict.Elements.SetName("/Name", "/Comment");      // show the comment icon
        dict.Elements.SetBoolean("/Open", false);

        if (parentRef != null && isReply)
        {
            dict.Elements.SetReference("/IRT", parentRef);            // in-reply-to
            dict.Elements.SetName("/RT", "/R");                       // reply type
        }

        return dict.Reference;
    }

    static PdfReference WriteOneReplyAnnotation(PdfDocument doc, Annotation parent,
        CommentReply reply, double pw, double ph, PdfReference rootRef)
    {
        var dict = new PdfDictionary(doc);
        // Registered as an indirect object so its Reference can be added to the page's /Annots
        // array.
        doc.Internals.AddObject(dict);

        dict.Elements.SetName("/Type", "/Annot");
        dict.Elements.SetName("/Subtype", "/Text");
        // Replies reuse the parent thread's rectangle so they sit on the same spot; LoadComments
        // doesn't read reply rectangles.
        dict.Elements.SetRectangle("/Rect", PageRectFromAnnotation(parent, pw, ph));
        dict.Elements.SetString("/Contents", reply.Text ?? "");

        if (!string.IsNullOrEmpty(reply.Author))
            dict.Elements.SetString("/T", reply.Author);
        dict.Elements.SetString("/NM", reply.Id);
        dict.Elements.SetString("/CreationDate", FormatPdfDate(reply.Created));
        dict.Elements.SetString("/M", FormatPdfDate(System.DateTime.Now));

        // /IRT always points at the root, not at an earlier reply, so written threads stay flat;
        // the reader also handles deeper chains.
        dict.Elements.SetReference("/IRT", rootRef);
        dict.Elements.SetName("/RT", "/R");

        return dict.Reference;
    }

    /// <summary>Adds a /State annotation marking the thread as completed/resolved.</summary>
    static PdfReference WriteStateAnnotation(PdfDocument doc, Annotation thread,
        PdfReference rootRef, double pw, double ph)
    {
        var dict = new PdfDictionary(doc);
        doc.Internals.AddObject(dict);

        dict.Elements.SetName("/Type", "/Annot");
        dict.Elements.SetName("/Subtype", "/Text");
        dict.Elements.SetRectangle("/Rect", PageRectFromAnnotation(thread, pw, ph));
        dict.Elements.SetString("/Contents", "");
        dict.Elements.SetReference("/IRT", rootRef);
        // StateModel and State are written as strings, matching the plain-string comparisons
        // LoadComments makes through ReadStringValue.
        dict.Elements.SetString("/StateModel", "Review");
        dict.Elements.SetString("/State", "Completed");
        dict.Elements.SetString("/M", FormatPdfDate(System.DateTime.Now));

        if (!string.IsNullOrEmpty(thread.Author))
            dict.Elements.SetString("/T", thread.Author);

        return dict.Reference;
    }

    // ---------------------------------------------------------------
    // read helpers
    // ---------------------------------------------------------------

    static Annotation BuildAnnotationFromRoot(PdfDictionary dict, int pageIndex, double pw, double ph)
    {
        if (!dict.Elements.ContainsKey("/Rect")) return null;

        var rect = dict.Elements.GetRectangle("/Rect");
        // A zero or negative page size would make the fraction division below meaningless, so such
        // pages yield no thread.
        if (rect == null || pw <= 0 || ph <= 0) return null;

        double x1 = rect.X1, y1 = rect.Y1, x2 = rect.X2, y2 = rect.Y2;

        // An inverted rectangle clamps to zero size instead of giving a negative width or height.
        double w = System.Math.Max(0, x2 - x1);
        double h = System.Math.Max(0, y2 - y1);

        var thread = new Annotation
        {
            Type = "note",
            PageIndex = pageIndex,
            Comment = ReadStringValue(dict, "/Contents"),
            Author = ReadStringValue(dict, "/T"),
            Id = ReadStringValue(dict, "/NM"),
            Created = ReadDate(dict, "/CreationDate") ?? ReadDate(dict, "/M") ?? System.DateTime.Now
        };
        // PageY is the gap from the page top to the upper edge, as a fraction of page height.
        // Example on a 612x792 page: /Rect (61.2, 594)-(69.2, 633.6) gives PageX 0.1, PageY (792 -
        // 633.6) / 792 = 0.2, PageW 8/612 and PageH 39.6/792 = 0.05.
        thread.PageX = x1 / pw;
        thread.PageY = (ph - y2) / ph;
        thread.PageW = w / pw;
        thread.PageH = h / ph;

        // Annotations lacking /NM get a fresh id here; it reaches the file only if the thread is
        // written again.
        if (string.IsNullOrEmpty(thread.Id))
            thread.Id = System.Guid.NewGuid().ToString();

        return thread;
    }

    static bool IsCommentThread(Annotation a)
    {
        // Types in CommentTypeNames need non-blank comment text; any other type, including null,
        // qualifies only with non-blank text and at least one reply.
        if (CommentTypeNames.Contains(a.Type ?? "")) return !string.IsNullOrWhiteSpace(a.Comment);
        if (!string.IsNullOrWhiteSpace(a.Comment)) return (a.Replies?.Count ?? 0) > 0;
        return false;
    }

    static PdfRectangle PageRectFromAnnotation(Annotation a, double pw, double ph)
    {
        double left, bottom, w, h;
        // With page fractions, PageY * ph is the distance from the page top to the upper edge; top
        // below turns it into PDF's lower-left y.
        if (a.HasPageCoords)
        {
            left = a.PageX * pw;
            bottom = a.PageY * ph;
            // Sides under 8pt are raised to 8pt, so even a zero-size note gets a real rectangle.
            w = System.Math.Max(8, a.PageW * pw);
            h = System.Math.Max(8, a.PageH * ph);
        }
        else
        {
            // Without page fractions, the rectangle spans the normalized start and end points in
            // either order.
            double x1 = a.NormalizedStartPoint.X * pw;
            double y1 = a.NormalizedStartPoint.Y * ph;
            double x2 = a.NormalizedEndPoint.X * pw;
            double y2 = a.NormalizedEndPoint.Y * ph;
            left = System.Math.Min(x1, x2);
            bottom = System.Math.Min(y1, y2);
            w = System.Math.Max(8, System.Math.Abs(x2 - x1));
            h = System.Math.Max(8, System.Math.Abs(y2 - y1));
        }
        // Flips to PDF's bottom-up y axis. Example on 612x792 with PageX 0.1, PageY 0.2, PageW
        // 0.005, PageH 0.05: left 61.2, width max(8, 3.06) = 8, bottom 158.4, h 39.6, top 792 -
        // 158.4 - 39.6 = 594, giving (61.2, 594)-(69.2, 633.6).
        double top = ph - bottom - h;
        return new PdfRectangle(new XPoint(left, top), new XPoint(left + w, top + h));
    }

    static PdfArray GetOrCreateAnnotsArray(PdfPage page)
    {
        // An /Annots entry that doesn't resolve to an array is replaced by a new empty array.
        if (page.Elements.ContainsKey("/Annots"))
        {
            var existing = ResolveArray(page.Elements["/Annots"]);
            if (existing != null) return existing;
        }
        // The new array is stored directly in the page dictionary rather than as an indirect
        // object.
        var arr = new PdfArray(((PdfObject)page).Owner);
        page.Elements["/Annots"] = arr;
        return arr;
    }

    /// <summary>Resolves an item to a dictionary, following indirect references.</summary>
    static PdfDictionary ResolveDict(PdfItem item) => item switch
    {
        PdfDictionary d => d,
        PdfReference { Value: PdfDictionary d } => d,
        _ => null
    };

    /// <summary>Resolves a value to an array, following indirect references.</summary>
    static PdfArray ResolveArray(PdfItem item) => item switch
    {
        PdfArray a => a,
        PdfReference { Value: PdfArray a } => a,
        _ => null
    };

    /// <summary>The PDF object number of an annotation item, taken from the
    /// reference itself or from the dictionary's own reference.</summary>
    static int? ResolveObjectNumber(PdfItem item)
    {
        // A reference carries its object number; a direct dictionary has one only if it is also
        // registered as an indirect object.
        if (item is PdfReference r) return r.ObjectID.ObjectNumber;
        if (item is PdfDictionary d)
        {
            var dictRef = d.Reference;
            if (dictRef == null) return null;
            return dictRef.ObjectID.ObjectNumber;
        }
        return null;
    }

    static PdfDictionary ResolveIrtTarget(PdfItem item, Dictionary<int, PdfDictionary> byObjId)
    {
        if (item is PdfReference r)
        {
            // Prefers the dictionary already collected from /Annots, so the seen set and map keys
            // in LoadComments compare the same instances; the fallback may reach an annotation
            // outside the candidate roots.
            if (byObjId.TryGetValue(r.ObjectID.ObjectNumber, out var indexed))
                return indexed;
            return r.Value as PdfDictionary;
        }
        return item as PdfDictionary;
    }

    /// <summary>Reads a string-typed dictionary entry as its raw string content
    /// (not the "(...)" escaped form, which is what ToString returns).</summary>
    static string ReadStringValue(PdfDictionary dict, string key)
    {
        // Missing keys read as empty strings, which callers treat as absent.
        if (!dict.Elements.ContainsKey(key)) return "";
        var item = dict.Elements[key];
        return item switch
        {
            PdfString s => s.Value ?? "",
            PdfName n => n.Value ?? "",
            _ => item?.ToString() ?? ""
        };
    }

    /// <summary>Reads a D:YYYYMMDDHHmmSSOHH'mm' string into a DateTime, tolerating
    /// shorter forms such as D:YYYYMMDD.</summary>
    static System.DateTime? ReadDate(PdfDictionary dict, string key)
    {
        var s = ReadStringValue(dict, key);
        if (string.IsNullOrEmpty(s)) return null;
        // An optional D: prefix is stripped; fewer than four characters cannot hold a year.
        if (s.StartsWith("D:", System.StringComparison.Ordinal)) s = s.Substring(2);
        if (s.Length < 4) return null;

        // Everything from the first +, - or Z is treated as a time-zone suffix and cut off, so the
        // result keeps the written clock time without applying the offset.
        int tzIdx = s.IndexOfAny(new[] { '+', '-', 'Z' });
        if (tzIdx > 0) s = s.Substring(0, tzIdx);

        // TryParseExact must match the whole string, so only the format of the right length
        // succeeds: a 14-digit stamp followed by +HH'mm' is cut to 14 digits and matched by the
        // first format, and an 8-digit one by yyyyMMdd.
        foreach (var fmt in new[] { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHH", "yyyyMMdd", "yyyyMM", "yyyy" })
        {
            if (System.DateTime.TryParseExact(s, fmt, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var dt))
                return dt;
        }
        // Unparseable values give null, and callers fall back to /M or the current time.
        return null;
    }

    static int Compare(System.DateTime? a, System.DateTime? b)
    {
        // Null sorts before any date, which puts undated replies first.
        if (a == null && b == null) return 0;
        if (a == null) return -1;
        if (b == null) return 1;
        return System.DateTime.Compare(a.Value, b.Value);
    }

    /// <summary>Formats a DateTime into PDF date syntax: D:YYYYMMDDHHmmSS+HH'mm'</summary>
    static string FormatPdfDate(System.DateTime dt)
    {
        // The offset is the local time zone's offset at dt.
        var offset = System.TimeZoneInfo.Local.GetUtcOffset(dt);
        var sb = new System.Text.StringBuilder("D:");
        sb.Append(dt.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture));
        // The sign is written once and hours and minutes are made absolute, so an offset of -5:30
        // becomes -05'30'.
        sb.Append(offset.Ticks >= 0 ? '+' : '-');
        sb.Append(System.Math.Abs(offset.Hours).ToString("D2"));
        sb.Append('\'');
        sb.Append(System.Math.Abs(offset.Minutes).ToString("D2"));
        sb.Append('\'');
        return sb.ToString();
    }
}
