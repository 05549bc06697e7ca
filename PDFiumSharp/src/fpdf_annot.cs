namespace PDFiumSharp.Native
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// <para> APIs for annotations</para>
    /// </summary>
    public unsafe class fpdf_annot
    {
        /// <summary>
        /// <para> Function: FPDFAnnot_IsSupportedSubtype</para>
        /// <para> Check if an annotation subtype is currently supported for creation.</para>
        /// <para> Currently supported subtypes:</para>
        /// <para>    - circle</para>
        /// <para>    - highlight</para>
        /// <para>    - ink</para>
        /// <para>    - popup</para>
        /// <para>    - square,</para>
        /// <para>    - squiggly</para>
        /// <para>    - strikeout</para>
        /// <para>    - text</para>
        /// <para>    - underline</para>
        /// <para> Parameters:</para>
        /// <para>    subtype     -   the subtype to be checked.</para>
        /// <para> Return value:</para>
        /// <para>    true if this subtype supported.</para>
        /// </summary>
        public static bool FPDFAnnotIsSupportedSubtype(int subtype)
        {
            // The check is only about creation support. Subtypes missing from the list can still
            // be read from existing pages.
            var __ret = __Internal.FPDFAnnotIsSupportedSubtype(subtype);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFPage_CreateAnnot</para>
        /// <para> Create an annotation in |ed| with |subtype| for |page|.</para>
        /// <para> Currently supported subtypes:</para>
        /// <para>    - circle</para>
        /// <para>    - highlight</para>
        /// <para>    - ink</para>
        /// <para>    - popup</para>
        /// <para>    - square,</para>
        /// <para>    - squiggly</para>
        /// <para>    - strikeout</para>
        /// <para>    - text</para>
        /// <para>    - underline</para>
        /// <para> The page object should be loaded using FORM_OnAfterLoadPage.</para>
        /// <para> Note that an annotation object is identified by the combination of</para>
        /// <para> |page| and |subtype| and current index. So the following code have</para>
        /// <para> different meaning.</para>
        /// <para>   FPDFAnnotation* annot = FPDFPage_CreateAnnot(page, subtype)</para>
        /// <para>   FPDFAnnotation_Method1(..)</para>
        /// <para>   FPDFAnnotation_Method2(..)</para>
        /// <para>   FPDFAnnotation_Method3(..)</para>
        /// <para>   FPDFPage_CloseAnnot(annot)</para>
        /// <para> and</para>
        /// <para>   FPDFPage_CreateAnnot(page, subtype);</para>
        /// <para>   FPDFPage_DoAction(...);</para>
        /// <para>   FPDFPage_CreateAnnot(page, subtype);</para>
        /// <para>   FPDFAnnotation_Method1(..)</para>
        /// <para>   FPDFPage_CreateAnnot(page, subtype)</para>
        /// <para>   FPDFPage_DoSomethingElse(...);</para>
        /// <para>   FPDFAnnotation_Method2(..)</para>
        /// <para> In the first case, the annotation object is definitely the one</para>
        /// <para> created by FPDFPage_CreateAnnot, but in the second case, the</para>
        /// <para> annotation can either being created by this API or by performing</para>
        /// <para> the action, such as launching another program to do image editing.</para>
        /// <para> The second can even lead to crash since the annotation object is not</para>
        /// <para> the one maintained by |pdfium|.</para>
        /// <para> Parameters:</para>
        /// <para>    page        -   handle to the page, returned by FPDF_LoadPage function</para>
        /// <para>    subtype     -   the subtype of the new annotation.</para>
        /// <para> Return value:</para>
        /// <para>    An handle to the new annotation object. NULL on failure.</para>
        /// </summary>
        public static FpdfAnnotationT FPDFPageCreateAnnot(FpdfPageT page, int subtype)
        {
            // A null wrapper is passed on as a zero native handle instead of throwing. Rejecting
            // bad input is therefore left to the native side, which reports it through its own
            // failure result. The same mapping applies to every handle parameter in this class.
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageCreateAnnot(__arg0, subtype);
            // Failure arrives as a zero native handle. Check the wrapped handle before using it.
            // The annotation is supposed to be closed with FPDFPageCloseAnnot once the caller is
            // done with it.
            var __result0 = FpdfAnnotationT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para> Function: FPDFPage_GetAnnotCount</para>
        /// <para> Get total number of annotations in |page|.</para>
        /// <para> Parameters:</para>
        /// <para>    page        -   handle to the page, returned by FPDF_LoadPage function</para>
        /// <para> Return value:</para>
        /// <para>    The total number of annotations in the page</para>
        /// </summary>
        public static int FPDFPageGetAnnotCount(FpdfPageT page)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageGetAnnotCount(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFPage_GetAnnot</para>
        /// <para> Get annotation in |page| at |index|.</para>
        /// <para> Parameters:</para>
        /// <para>    page        -   handle to the page, returned by FPDF_LoadPage function</para>
        /// <para>    index       -   the index of the annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Handle to the annotation object, or NULL on failure.</para>
        /// </summary>
        public static FpdfAnnotationT FPDFPageGetAnnot(FpdfPageT page, int index)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FPDFPageGetAnnot(__arg0, index);
            // index is 0-based and must be below FPDFPageGetAnnotCount. Failure is reported as a
            // zero handle rather than an exception. Every handle obtained here should later go to
            // FPDFPageCloseAnnot.
            var __result0 = FpdfAnnotationT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para> Function: FPDFPage_GetAnnotIndex</para>
        /// <para> Get the index of |annot| in |page|. This is the opposite of</para>
        /// <para> FPDFPage_GetAnnot.</para>
        /// <para> Parameters:</para>
        /// <para>    page        -   handle to the page, returned by FPDF_LoadPage function</para>
        /// <para>    annot       -   handle to an annotation, as returned by e.g.</para>
        /// <para>                    FPDFPage_GetAnnot()</para>
        /// <para> Return value:</para>
        /// <para>    The index of |annot| in |page| (0-based), or -1 on failure.</para>
        /// </summary>
        public static int FPDFPageGetAnnotIndex(FpdfPageT page, FpdfAnnotationT annot)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // -1 marks failure, including an annotation that does not belong to the page, so the
            // result must be checked before use as an index.
            var __ret = __Internal.FPDFPageGetAnnotIndex(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFPage_CloseAnnot</para>
        /// <para> Close an annotation. Generally this API should be called after opening</para>
        /// <para> an annotation using FPDFPage_GetAnnot() API</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// </summary>
        public static void FPDFPageCloseAnnot(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // Close each annotation handle exactly once, after its last use. The wrapper instance
            // still exists afterwards, but its native handle should not be used again.
            __Internal.FPDFPageCloseAnnot(__arg0);
        }

        /// <summary>
        /// <para> Function: FPDFPage_RemoveAnnot</para>
        /// <para> Experimental API.</para>
        /// <para> Remove the annotation in |page| at |index|.</para>
        /// <para> Parameters:</para>
        /// <para>    page        -   handle to the page.</para>
        /// <para>    index       -   the index of the annotation.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFPageRemoveAnnot(FpdfPageT page, int index)
        {
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Removal works by index, not by handle. An index taken before other annotations were
            // added or removed may point at a different annotation. Re-read the index with
            // FPDFPageGetAnnotIndex right before removing.
            var __ret = __Internal.FPDFPageRemoveAnnot(__arg0, index);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_GetSubtype</para>
        /// <para> Get the subtype of an annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation object.</para>
        /// <para> Return value:</para>
        /// <para>    The subtype of the annotation.</para>
        /// </summary>
        public static int FPDFAnnotGetSubtype(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotGetSubtype(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_IsObjectSupportedSubtype</para>
        /// <para> Check if an annotation subtype is currently supported for object extraction,</para>
        /// <para> updating, and removal.</para>
        /// <para> Currently supported subtypes: ink and stamp.</para>
        /// <para> Parameters:</para>
        /// <para>    subtype     -   the subtype to be checked.</para>
        /// <para> Return value:</para>
        /// <para>    true if this subtype supported.</para>
        /// <para> Experimental API.</para>
        /// </summary>
        public static bool FPDFAnnotIsObjectSupportedSubtype(int subtype)
        {
            // This is a separate support list from creation: only ink and stamp annotations allow
            // object extraction, update and removal.
            var __ret = __Internal.FPDFAnnotIsObjectSupportedSubtype(subtype);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_UpdateObject</para>
        /// <para> Experimental API.</para>
        /// <para> Update |obj| in |annot|. |obj| must be in |annot| already and must have</para>
        /// <para> been retrieved by FPDFAnnot_GetObject(). Currently, only ink and stamp</para>
        /// <para> annotations are supported by this API.  Also note that only path, image,</para>
        /// <para> and text objects have APIs for modification; see FPDFPath_*(), FPDFText_*(),</para>
        /// <para> and FPDFImageObj_*().</para>
        /// <para> For ink annotations, this API only updates the ink list that will be</para>
        /// <para> inserted into the annotation's appearance stream.</para>
        /// <para> For stamp annotations, this API replaces the xobject that is inserted</para>
        /// <para> into the annotation's appearance stream.</para>
        /// <para> Parameters:</para>
        /// <para>    annot          -   handle to an annotation.</para>
        /// <para>    obj            -   handle to the object that |annot| needs to update.</para>
        /// </summary>
        public static bool FPDFAnnotUpdateObject(FpdfAnnotationT annot, FpdfPageobjectT obj)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __arg1 = obj is null ? global::System.IntPtr.Zero : obj.__Instance;
            // obj must already belong to annot and must have come from FPDFAnnotGetObject. Only
            // ink and stamp annotations accept this call.
            var __ret = __Internal.FPDFAnnotUpdateObject(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_AddInkStroke</para>
        /// <para> Add a new InkStroke, represented by an array of points, to the InkList of</para>
        /// <para> |annot|. The API creates an InkList array if the |annot| doesn't have one</para>
        /// <para> yet. Note that the added stroke should follow the object coordinate system</para>
        /// <para> on the page.</para>
        /// <para> Parameters:</para>
        /// <para>    annot        -   handle to an annotation.</para>
        /// <para>    points       -   pointer to a FS_POINTF array representing input points.</para>
        /// <para>    point_count  -   number of elements in |points| array. This should not</para>
        /// <para>                     exceed the maximum value that can be represented by an</para>
        /// <para>                     int32_t).</para>
        /// <para> Returns the 0-based index at which the new InkStroke is added in the InkList of</para>
        /// <para> the |annot|. Returns -1 on failure.</para>
        /// </summary>
        public static int FPDFAnnotAddInkStroke(FpdfAnnotationT annot, FS_POINTF_ points, ulong point_count)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // Only the address of the wrapped point is passed. Native code reads point_count
            // consecutive points from there, so the points must be laid out contiguously behind
            // that address. A single wrapped point is enough only for a count of 1.
            var __arg1 = points is null ? global::System.IntPtr.Zero : points.__Instance;
            // The result is the 0-based index of the new stroke, or -1 on failure. A first stroke
            // on an annotation without an ink list therefore returns 0, not 1.
            var __ret = __Internal.FPDFAnnotAddInkStroke(__arg0, __arg1, point_count);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_RemoveInkList</para>
        /// <para> Experimental API.</para>
        /// <para> Removes the entire InkList in |annot|.</para>
        /// <para> Parameters:</para>
        /// <para>    annot        -    handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    true on success.</para>
        /// </summary>
        public static bool FPDFAnnotRemoveInkList(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotRemoveInkList(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_AppendObject</para>
        /// <para> Experimental API.</para>
        /// <para> Add |obj| to |annot|. |obj| must have been created by</para>
        /// <para> FPDFPageObj_CreateNew{Path|Rect}() or FPDFPageObj_New{Text|Image}Obj(), and</para>
        /// <para> will be owned by |annot|. Note that an |obj| cannot belong to more than one</para>
        /// <para> |annot|. Currently, only ink and stamp annotations are supported by this API.</para>
        /// <para> Also note that only path, image, and text objects have APIs for creation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    obj         -   handle to the object that is to be added to |annot|.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotAppendObject(FpdfAnnotationT annot, FpdfPageobjectT obj)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __arg1 = obj is null ? global::System.IntPtr.Zero : obj.__Instance;
            // After a successful append, annot owns obj. The same object must not be appended to a
            // second annotation, and it must not be released separately.
            var __ret = __Internal.FPDFAnnotAppendObject(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_GetObjectCount</para>
        /// <para> Get the total number of objects in |annot|, including path objects, text</para>
        /// <para> objects, external objects, image objects, and shading objects.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    The number of objects in |annot|.</para>
        /// </summary>
        public static int FPDFAnnotGetObjectCount(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotGetObjectCount(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_GetObject</para>
        /// <para> Get the annotation object in |annot| at |index|.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    index       -   the index of the object.</para>
        /// <para> Return value:</para>
        /// <para>    Handle to the object, or NULL on failure.</para>
        /// </summary>
        public static FpdfPageobjectT FPDFAnnotGetObject(FpdfAnnotationT annot, int index)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotGetObject(__arg0, index);
            // index ranges from 0 to FPDFAnnotGetObjectCount minus 1. The returned object belongs
            // to the annotation, so the caller does not release it separately.
            var __result0 = FpdfPageobjectT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para> Function: FPDFAnnot_RemoveObject</para>
        /// <para> Experimental API.</para>
        /// <para> Removes the object in |annot| at |index|.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    index       -   the index of the object to be removed.</para>
        /// <para> Return value:</para>
        /// <para>    true on success.</para>
        /// </summary>
        public static bool FPDFAnnotRemoveObject(FpdfAnnotationT annot, int index)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // Objects after the removed index shift, so indexes read earlier may no longer refer
            // to the same object.
            var __ret = __Internal.FPDFAnnotRemoveObject(__arg0, index);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetColor</para>
        /// <para> Set the color of an annotation. If the annotation has already had a</para>
        /// <para> color associated, this will replace it.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -   handle to an annotation.</para>
        /// <para>    type            -   type of the color to be set.</para>
        /// <para>    R, G, B, A      -   red, green, blue and alpha values of the annotation to be set</para>
        /// <para>                        should between 0 and 255. A should be 255 for FPDFANNOT_COLORTYPE_Color.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotSetColor(FpdfAnnotationT annot, FPDFANNOT_COLORTYPE type, uint R, uint G, uint B, uint A)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // Each channel must be between 0 and 255 even though the parameters are uint. For the
            // plain color type A should be 255. Set the interior color with the other color type
            // value.
            var __ret = __Internal.FPDFAnnotSetColor(__arg0, type, R, G, B, A);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetColor</para>
        /// <para> Get the color of an annotation. If no color is specified, default to yellow</para>
        /// <para> for highlight annotation, black for all else.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -   handle to an annotation.</para>
        /// <para>    type            -   type of the color requested.</para>
        /// <para>    R, G, B, A      -   red, green, blue and alpha values of the annotation.</para>
        /// <para>                        Will be normalized to between 0 and 255.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotGetColor(FpdfAnnotationT annot, FPDFANNOT_COLORTYPE type, ref uint R, ref uint G, ref uint B, ref uint A)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The four channel variables are pinned one inside another so all four addresses stay
            // fixed during the single native call that fills them.
            fixed (uint* __ptr1 = &R)
            {
                fixed (uint* __ptr2 = &G)
                {
                    fixed (uint* __ptr3 = &B)
                    {
                        fixed (uint* __ptr4 = &A)
                        {
                            // On success each channel is written in the range 0 to 255. A missing
                            // color is reported as a default (yellow for highlight, black
                            // otherwise), so success does not prove the dictionary holds a color.
                            var __ret = __Internal.FPDFAnnotGetColor(__arg0, type, __ptr1, __ptr2, __ptr3, __ptr4);
                            return __ret;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_HasAttachmentPoints</para>
        /// <para> Get the number of QuadPoints objects for the annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -   handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    true if annotation has QuadPoints.</para>
        /// </summary>
        public static bool FPDFAnnotHasAttachmentPoints(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotHasAttachmentPoints(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetAttachmentPoints</para>
        /// <para> Replace the attachment point on an annotation at the given index.</para>
        /// <para> Index should be between [0, FPDFAnnot_CountAttachmentPoints(annot)].</para>
        /// <para> If setting one of the existing attachment points, it will replace the</para>
        /// <para> current point on the annotation. If setting an index outside the</para>
        /// <para> existing bounds, this method will return false as this method does</para>
        /// <para> not support leaving gaps in the QuadPoints.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -   handle to an annotation.</para>
        /// <para>    quad_index      -   index into the array of QuadPoints.</para>
        /// <para>    quad_points     -   the QuadPoints object containing attachment points.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotSetAttachmentPoints(FpdfAnnotationT annot, ulong quad_index, FS_QUADPOINTSF quad_points)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // quad_index is 0-based. Replacing works only inside the existing QuadPoints list. An
            // index that would leave a gap returns false; use FPDFAnnotAppendAttachmentPoints to
            // grow the list.
            var __arg2 = quad_points is null ? global::System.IntPtr.Zero : quad_points.__Instance;
            var __ret = __Internal.FPDFAnnotSetAttachmentPoints(__arg0, quad_index, __arg2);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_AppendAttachmentPoints</para>
        /// <para> Add to the list of attachment points for an annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -   handle to an annotation.</para>
        /// <para>    quad_points     -   the quadpoints to be set.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotAppendAttachmentPoints(FpdfAnnotationT annot, FS_QUADPOINTSF quad_points)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // This appends one set of four points at the end. The new set's index equals the count
            // from FPDFAnnotCountAttachmentPoints taken just before the call.
            var __arg1 = quad_points is null ? global::System.IntPtr.Zero : quad_points.__Instance;
            var __ret = __Internal.FPDFAnnotAppendAttachmentPoints(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_CountAttachmentPoints</para>
        /// <para> Get the number of sets of QuadPoints in the annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot            -     handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Number of QuadPoints objects in the annotation, or 0 on failure.</para>
        /// </summary>
        public static ulong FPDFAnnotCountAttachmentPoints(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // 0 is returned both for failure and for an annotation without QuadPoints, so a zero
            // here does not tell the two apart.
            var __ret = __Internal.FPDFAnnotCountAttachmentPoints(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetAttachmentPoints</para>
        /// <para> Get the attachment points (QuadPoints) for the annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot            -     handle to an annotation.</para>
        /// <para>    quad_index       -     index of the set of quad points.</para>
        /// <para>    quad_points      -     receives the quadpoints; must not be NULL.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// <para> Experimental API.</para>
        /// </summary>
        public static bool FPDFAnnotGetAttachmentPoints(FpdfAnnotationT annot, ulong quad_index, FS_QUADPOINTSF quad_points)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The wrapped quad_points receives the result and must not be null. A null wrapper
            // turns into a zero pointer, which the native documentation forbids for this argument.
            var __arg2 = quad_points is null ? global::System.IntPtr.Zero : quad_points.__Instance;
            var __ret = __Internal.FPDFAnnotGetAttachmentPoints(__arg0, quad_index, __arg2);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetRect</para>
        /// <para> Set the annotation rectangle defining the location of the annotation. If the</para>
        /// <para> annotation has already had a rectangle associated, this will replace it.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -   handle to an annotation.</para>
        /// <para>    rect            -   the annotation rectangle to be set.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// <para> Experimental API.</para>
        /// </summary>
        public static bool FPDFAnnotSetRect(FpdfAnnotationT annot, FS_RECTF_ rect)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The rectangle is read from the wrapper's native memory, so its fields must be set
            // before the call. Any previous rectangle is replaced.
            var __arg1 = rect is null ? global::System.IntPtr.Zero : rect.__Instance;
            var __ret = __Internal.FPDFAnnotSetRect(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetRect</para>
        /// <para> Get the annotation rectangle defining the location of the annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -   handle to an annotation.</para>
        /// <para>    rect            -   receives the rectangle; must not be NULL.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotGetRect(FpdfAnnotationT annot, FS_RECTF_ rect)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // rect is an output and must be a non-null wrapper with native storage. Its fields are
            // meaningful only when this returns true.
            var __arg1 = rect is null ? global::System.IntPtr.Zero : rect.__Instance;
            var __ret = __Internal.FPDFAnnotGetRect(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetVertices</para>
        /// <para> Get the vertices of a polygon or polyline annotation. |buffer| is an array of</para>
        /// <para> points of the annotation. If |length| is less than the returned length, or</para>
        /// <para> |annot| or |buffer| is NULL, |buffer| will not be modified.</para>
        /// <para> Parameters:</para>
        /// <para>    annot           -     handle to an annotation, as returned by e.g. FPDFPage_GetAnnot()</para>
        /// <para>    buffer          -     buffer for holding the points.</para>
        /// <para>    length          -     length of the buffer in points.</para>
        /// <para> Returns the number of points if the annotation is of type polygon or polyline, 0 otherwise.</para>
        /// </summary>
        public static uint FPDFAnnotGetVertices(FpdfAnnotationT annot, FS_POINTF_ buffer, uint length)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // A null buffer becomes a zero pointer, which the native side treats as a size query
            // and leaves untouched. For example, a polygon with 4 vertices returns 4. With length
            // 3 nothing is written, so call once with length 0, then again with a buffer of the
            // returned size.
            var __arg1 = buffer is null ? global::System.IntPtr.Zero : buffer.__Instance;
            // length counts points, not bytes or floats. Four vertices need a length of 4 even
            // though they hold eight floats.
            var __ret = __Internal.FPDFAnnotGetVertices(__arg0, __arg1, length);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetInkListCount</para>
        /// <para> Get the number of paths in the ink list of an ink annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation, as returned by e.g. FPDFPage_GetAnnot().</para>
        /// <para> Return value:</para>
        /// <para>    The number of paths in the ink list, or 0 on failure.</para>
        /// </summary>
        public static uint FPDFAnnotGetInkListCount(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotGetInkListCount(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetInkListPath</para>
        /// <para> Get a path in the ink list of an ink annotation. |buffer| is an array of points</para>
        /// <para> of the path. If |length| is less than the returned length, or |annot| or |buffer|</para>
        /// <para> is NULL, |buffer| will not be modified.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation, as returned by e.g. FPDFPage_GetAnnot().</para>
        /// <para>    path_index  -   the index of the path</para>
        /// <para>    buffer      -   buffer for holding the points.</para>
        /// <para>    length      -   length of the buffer in points.</para>
        /// <para> Returns the number of points of the path in the ink list, or 0 on failure.</para>
        /// </summary>
        public static uint FPDFAnnotGetInkListPath(FpdfAnnotationT annot, uint path_index, FS_POINTF_ buffer, uint length)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The point buffer follows the same rule as FPDFAnnotGetVertices. It is counted in
            // points, and it is left unmodified when too small or null. Take the path index from
            // the range 0 to FPDFAnnotGetInkListCount minus 1.
            var __arg2 = buffer is null ? global::System.IntPtr.Zero : buffer.__Instance;
            var __ret = __Internal.FPDFAnnotGetInkListPath(__arg0, path_index, __arg2, length);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetLine</para>
        /// <para> Get the line coordinates of a line annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation, as returned by e.g. FPDFPage_GetAnnot().</para>
        /// <para>    start       -   starting point</para>
        /// <para>    end         -   ending point</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotGetLine(FpdfAnnotationT annot, FS_POINTF_ start, FS_POINTF_ end)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // start and end are both outputs filled in place. They apply only to line annotations,
            // and on other subtypes the result is false.
            var __arg1 = start is null ? global::System.IntPtr.Zero : start.__Instance;
            var __arg2 = end is null ? global::System.IntPtr.Zero : end.__Instance;
            var __ret = __Internal.FPDFAnnotGetLine(__arg0, __arg1, __arg2);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetBorder</para>
        /// <para> Set the characteristics of the annotation's border (rounded rectangle).</para>
        /// <para> Parameters:</para>
        /// <para>    annot               -   handle to an annotation.</para>
        /// <para>    horizontal_radius   -   horizontal corner radius, in default user space units.</para>
        /// <para>    vertical_radius     -   vertical corner radius, in default user space units.</para>
        /// <para>    border_width        -   border width, in default user space units.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotSetBorder(FpdfAnnotationT annot, float horizontal_radius, float vertical_radius, float border_width)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The radii and width are in default user space units. A width of 0 is passed through
            // unchanged; its visual effect is decided by the native side.
            var __ret = __Internal.FPDFAnnotSetBorder(__arg0, horizontal_radius, vertical_radius, border_width);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetBorder</para>
        /// <para> Get the characteristics of the annotation's border (rounded rectangle).</para>
        /// <para> Parameters:</para>
        /// <para>    annot               -   handle to an annotation.</para>
        /// <para>    horizontal_radius   -   horizontal corner radius, in default user space units.</para>
        /// <para>    vertical_radius     -   vertical corner radius, in default user space units.</para>
        /// <para>    border_width        -   border width, in default user space units.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotGetBorder(FpdfAnnotationT annot, ref float horizontal_radius, ref float vertical_radius, ref float border_width)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The three out values are pinned together. Native code writes all three through these
            // pointers in one call, and the values are in default user space units.
            fixed (float* __ptr1 = &horizontal_radius)
            {
                fixed (float* __ptr2 = &vertical_radius)
                {
                    fixed (float* __ptr3 = &border_width)
                    {
                        // On failure the ref arguments may still hold whatever the caller passed
                        // in, so read them only when this returns true.
                        var __ret = __Internal.FPDFAnnotGetBorder(__arg0, __ptr1, __ptr2, __ptr3);
                        return __ret;
                    }
                }
            }
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_HasKey</para>
        /// <para> Check if an annotation dictionary has a value for the given key.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    key         -   the key to look for, encoded in UTF-8.</para>
        /// <para> Return value:</para>
        /// <para>    true if the annotation dictionary has a value for the given key.</para>
        /// </summary>
        public static bool FPDFAnnotHasKey(FpdfAnnotationT annot, string key)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The key is sent as UTF-8 through the custom marshaler, so non-ASCII dictionary keys
            // survive the call. The lookup is exact on the key bytes.
            var __ret = __Internal.FPDFAnnotHasKey(__arg0, key);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetValueType</para>
        /// <para> Get the value type for the given key in the annotation's dictionary.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    key         -   the key to look for, encoded in UTF-8.</para>
        /// <para> Return value:</para>
        /// <para>    Returns the value type if the annotation exists and |key| is found,</para>
        /// <para> FPDF_OBJECT_UNKNOWN otherwise.</para>
        /// </summary>
        public static int FPDFAnnotGetValueType(FpdfAnnotationT annot, string key)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // A missing key and a missing annotation both produce the unknown object type. Test
            // against that value, not against 0 or -1.
            var __ret = __Internal.FPDFAnnotGetValueType(__arg0, key);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetStringValue</para>
        /// <para> Set the string value for the given key in the annotation's dictionary.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    key         -   the key to set, encoded in UTF-8.</para>
        /// <para>    value       -   the string value to be set, encoded in UTF-16LE.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotSetStringValue(FpdfAnnotationT annot, string key, string value)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The key goes out as UTF-8 and the value as a UTF-16 wide string. The two strings of
            // one call use different encodings on purpose, matching the native signature.
            var __ret = __Internal.FPDFAnnotSetStringValue(__arg0, key, value);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetStringValue</para>
        /// <para> Get the string value for the given key in the annotation's dictionary.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    key         -   the key to look for, encoded in UTF-8.</para>
        /// <para>    buffer      -   buffer for holding the value string, encoded in UTF-16LE.</para>
        /// <para>                    If NULL, |buffer| is not modified.</para>
        /// <para>    buflen      -   length of the buffer in bytes. If 0, |buffer| is not modified.</para>
        /// <para> Return value:</para>
        /// <para>    Bytes required to store the value string in |buffer|, including space for a</para>
        /// <para>    2-byte trailing NUL. The string value for |key| from the annotation's</para>
        /// <para>    dictionary will be written to the provided |buffer|. If the annotation</para>
        /// <para>    dictionary does not have a string value for |key|, or if |key| does</para>
        /// <para>    not exist, only a 2-byte NUL terminator is written to buffer.</para>
        /// <para>    Regardless, always returns the number of bytes required to hold the string.</para>
        /// </summary>
        public static uint FPDFAnnotGetStringValue(FpdfAnnotationT annot, string key, char* buffer, uint buflen)
        {
            // The buflen argument counts bytes, not chars. A C# char is two bytes, so a buffer of
            // n chars must be passed with buflen = 2 * n. Passing n instead leaves half the buffer
            // unused and makes a fitting value look too long. For example, the value "Hi" needs 6
            // bytes: 2 chars × 2 bytes plus a 2-byte NUL. Allocate 3 chars and pass 6. The usual
            // pattern takes two calls. First call with buffer null or buflen 0 to learn the size,
            // then allocate size / 2 chars and call again.
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The returned size covers the terminating NUL even when the key is missing. A result
            // of 2 means an empty value, so a returned value must not be read as a char count
            // without dividing by 2 and dropping the terminator.
            var __ret = __Internal.FPDFAnnotGetStringValue(__arg0, key, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetNumberValue</para>
        /// <para> Get the float value for the given key in the annotation's dictionary.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    key         -   the key to look for, encoded in UTF-8.</para>
        /// <para>    value       -   receives the value; must not be NULL.</para>
        /// <para> Return value:</para>
        /// <para>    true if the key maps to a number value, false otherwise.</para>
        /// </summary>
        public static bool FPDFAnnotGetNumberValue(FpdfAnnotationT annot, string key, ref float value)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // Pinning the ref float gives native code a writable address for the result. The
            // documentation says this pointer must not be null, and a ref argument cannot be null.
            fixed (float* __ptr2 = &value)
            {
                // A false result means the key is absent or not a number. value is then not
                // meaningful and should not be used.
                var __ret = __Internal.FPDFAnnotGetNumberValue(__arg0, key, __ptr2);
                return __ret;
            }
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetAP</para>
        /// <para> Set the AP (appearance string) in the dictionary for a given appearance mode.</para>
        /// <para> Parameters:</para>
        /// <para>    annot         -   handle to an annotation.</para>
        /// <para>    appearanceMode -  the appearance mode (normal, rollover or down) for which to get</para>
        /// <para>                      the AP.</para>
        /// <para>    value             -   the string value to be set, encoded in UTF-16LE. If nullptr or</para>
        /// <para>                      empty, the AP is cleared for that mode.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotSetAP(FpdfAnnotationT annot, int appearanceMode, string value)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // A null or empty value clears the appearance stream for that mode rather than storing
            // an empty one. appearanceMode selects normal, rollover or down.
            var __ret = __Internal.FPDFAnnotSetAP(__arg0, appearanceMode, value);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetAP</para>
        /// <para> Get the AP (appearance string) from the annotation's dictionary for a given</para>
        /// <para> appearance mode.</para>
        /// <para> Parameters:</para>
        /// <para>    annot         -   handle to an annotation.</para>
        /// <para>    appearanceMode -  the appearance mode (normal, rollover or down) for which to get</para>
        /// <para>                      the AP.</para>
        /// <para>    buffer        -   buffer for holding the value string, encoded in UTF-16LE.</para>
        /// <para>                      If NULL, |buffer| is not modified.</para>
        /// <para>    buflen        -   length of the buffer in bytes. If 0, |buffer| is not modified.</para>
        /// <para> Return value:</para>
        /// <para>    Bytes required to store the value string in |buffer|, including space for a</para>
        /// <para>    2-byte trailing NUL. The string value for |key| from the annotation's</para>
        /// <para>    dictionary will be written to the provided |buffer|. If the annotation</para>
        /// <para>    dictionary does not have a string value for |key|, or if |key| does</para>
        /// <para>    not exist, only a 2-byte NUL terminator is written to |buffer|.</para>
        /// <para>    Regardless, always returns the number of bytes required for |buffer|.</para>
        /// <para> Experimental API.</para>
        /// </summary>
        public static uint FPDFAnnotGetAP(FpdfAnnotationT annot, int appearanceMode, char* buffer, uint buflen)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // This follows the same byte-count rule as FPDFAnnotGetStringValue. buflen is in
            // bytes, the returned size includes the 2-byte NUL, and an empty or missing appearance
            // stream still reports 2.
            var __ret = __Internal.FPDFAnnotGetAP(__arg0, appearanceMode, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetLinkedAnnot</para>
        /// <para> Get the annotation corresponding to |key| in the annotation's dictionary.</para>
        /// <para> Common keys for linking annotations include "IRT" and "Popup". Must call</para>
        /// <para> FPDFPage_CloseAnnot() when the annotation returned by this function is no</para>
        /// <para> longer needed.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    key         -   the key to look for, encoded in UTF-8.</para>
        /// <para> Return value:</para>
        /// <para>    Linked annotation, or NULL on failure.</para>
        /// </summary>
        public static FpdfAnnotationT FPDFAnnotGetLinkedAnnot(FpdfAnnotationT annot, string key)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotGetLinkedAnnot(__arg0, key);
            // A linked annotation, for example through the IRT or Popup key, is a separate handle
            // that must be closed with FPDFPageCloseAnnot on its own. A zero handle means the key
            // is absent or not an annotation.
            var __result0 = FpdfAnnotationT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFlags</para>
        /// <para> Get the annotation flags of |annot|.</para>
        /// <para> Parameters:</para>
        /// <para>    annot   -   handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Annotation flags.</para>
        /// </summary>
        public static int FPDFAnnotGetFlags(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The flags are a bit field. Update one flag by reading, masking and writing back
            // through FPDFAnnotSetFlags, because that call replaces all bits.
            var __ret = __Internal.FPDFAnnotGetFlags(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetFlags</para>
        /// <para> Set the annotation flags of |annot|.</para>
        /// <para> Parameters:</para>
        /// <para>    annot    -   handle to an annotation.</para>
        /// <para>    flags    -   the annotation flags.</para>
        /// <para> Return value:</para>
        /// <para>    True if successful.</para>
        /// </summary>
        public static bool FPDFAnnotSetFlags(FpdfAnnotationT annot, int flags)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // flags overwrites the full set, so bits not included here are cleared.
            var __ret = __Internal.FPDFAnnotSetFlags(__arg0, flags);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormFieldFlags</para>
        /// <para> Get the form field flags of an annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    handle  -   the handle to the form fill module, returned by</para>
        /// <para>                FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot   -   handle to an interactive form annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Form field flags.</para>
        /// </summary>
        public static int FPDFAnnotGetFormFieldFlags(FpdfFormHandleT handle, FpdfAnnotationT annot)
        {
            var __arg0 = handle is null ? global::System.IntPtr.Zero : handle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // Form calls need the form fill handle as well as the annotation. Without a valid
            // handle the native side cannot resolve the field.
            var __ret = __Internal.FPDFAnnotGetFormFieldFlags(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormFieldAtPoint</para>
        /// <para> Find the annotation pointed to by the given point.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    page        -   handle to the page, returned by FPDF_LoadPage function.</para>
        /// <para>    point       -   position in PDF "user space".</para>
        /// <para> Return value:</para>
        /// <para>    Annotation object, or NULL on failure.</para>
        /// </summary>
        public static FpdfAnnotationT FPDFAnnotGetFormFieldAtPoint(FpdfFormHandleT hHandle, FpdfPageT page, FS_POINTF_ point)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg2 = point is null ? global::System.IntPtr.Zero : point.__Instance;
            // point is in PDF user space, not device pixels, so screen coordinates must be
            // converted first. A hit returns a handle that should be closed like any other
            // annotation handle.
            var __ret = __Internal.FPDFAnnotGetFormFieldAtPoint(__arg0, __arg1, __arg2);
            var __result0 = FpdfAnnotationT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormFieldName</para>
        /// <para> Get the name of |annot|, which is an interactive form annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para>    buffer      -   buffer for holding the name string, encoded in UTF-16LE.</para>
        /// <para>                    If NULL, |buffer| is not modified.</para>
        /// <para>    buflen      -   length of the buffer in bytes. If 0, |buffer| is not modified.</para>
        /// <para> Return value:</para>
        /// <para>    Bytes required to store the field name in |buffer|, including space for a</para>
        /// <para>    2-byte trailing NUL. The string value for |key| from the annotation's</para>
        /// <para>    dictionary will be written to the provided |buffer|. If the annotation</para>
        /// <para>    dictionary does not have a string value for |key|, or if |key| does</para>
        /// <para>    not exist, only a 2-byte NUL terminator is written to buffer.</para>
        /// <para>    Regardless, always returns the number of bytes required to hold the string.</para>
        /// </summary>
        public static uint FPDFAnnotGetFormFieldName(FpdfFormHandleT hHandle, FpdfAnnotationT annot, char* buffer, uint buflen)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The returned field name size is in bytes and includes the 2-byte NUL. Divide by 2
            // and subtract 1 to get the visible character count. For example, 12 bytes means 5
            // characters.
            var __ret = __Internal.FPDFAnnotGetFormFieldName(__arg0, __arg1, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormFieldType</para>
        /// <para> Get the form field type of |annot|, which is an interactive form annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Form field type, or -1 on failure.</para>
        /// </summary>
        public static int FPDFAnnotGetFormFieldType(FpdfFormHandleT hHandle, FpdfAnnotationT annot)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // -1 means failure. Any other value is a form field type constant.
            var __ret = __Internal.FPDFAnnotGetFormFieldType(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormFieldValue</para>
        /// <para> Get the value of |annot|, which is an interactive form annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para>    buffer      -   buffer for holding the value string, encoded in UTF-16LE.</para>
        /// <para>                    If NULL, |buffer| is not modified.</para>
        /// <para>    buflen      -   length of the buffer in bytes. If 0, |buffer| is not modified.</para>
        /// <para> Return value:</para>
        /// <para>    Bytes required to store the field value in |buffer|, including space for a</para>
        /// <para>    2-byte trailing NUL. The string value for |key| from the annotation's</para>
        /// <para>    dictionary will be written to the provided |buffer|. If the annotation</para>
        /// <para>    dictionary does not have a string value for |key|, or if |key| does</para>
        /// <para>    not exist, only a 2-byte NUL terminator is written to |buffer|.</para>
        /// <para>    Regardless, always returns the number of bytes required to hold the string.</para>
        /// </summary>
        public static uint FPDFAnnotGetFormFieldValue(FpdfFormHandleT hHandle, FpdfAnnotationT annot, char* buffer, uint buflen)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The field value uses the same sizing protocol as the other string getters. Size the
            // buffer from a first call with buflen 0, and pass the byte count, not the char count,
            // on the second call.
            var __ret = __Internal.FPDFAnnotGetFormFieldValue(__arg0, __arg1, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetOptionCount</para>
        /// <para> Get the number of options in the |annot|'s "Opt" dictionary. Intended for</para>
        /// <para> use with form fields of form type FPDF_FORMFIELD_COMBOBOX or</para>
        /// <para> FPDF_FORMFIELD_LISTBOX.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Number of options in "Opt" dictionary on success, -1 on error.</para>
        /// </summary>
        public static int FPDFAnnotGetOptionCount(FpdfFormHandleT hHandle, FpdfAnnotationT annot)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // -1 signals an error, for example a field that is not a combo box or list box. An
            // empty option list returns 0, so the two can be told apart.
            var __ret = __Internal.FPDFAnnotGetOptionCount(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetOptionLabel</para>
        /// <para> Get the string value for the label of the option at |index| in |annot|'s</para>
        /// <para> "Opt" dictionary. Intended for use with form fields of form type</para>
        /// <para> FPDF_FORMFIELD_COMBOBOX or FPDF_FORMFIELD_LISTBOX.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para>    index       -   numeric index of the option in the "Opt" array.</para>
        /// <para>    buffer      -   buffer for holding the value string, encoded in UTF-16LE.</para>
        /// <para>                    If NULL, |buffer| is not modified.</para>
        /// <para>    buflen      -   length of the buffer in bytes. If 0, |buffer| is not modified.</para>
        /// <para> Return value:</para>
        /// <para>    Bytes required to store the option label in |buffer|, including space for a</para>
        /// <para>    2-byte trailing NUL. The string value for the label at |index| from the</para>
        /// <para>    annotation's dictionary will be written to the provided |buffer|. If the</para>
        /// <para>    annotation dictionary does not have a string value for the label at |index|</para>
        /// <para>    or if |index| is out of bounds, only a 2-byte NUL terminator is written to</para>
        /// <para>    buffer.  Regardless, always returns the number of bytes required to hold the</para>
        /// <para>    string.</para>
        /// </summary>
        public static uint FPDFAnnotGetOptionLabel(FpdfFormHandleT hHandle, FpdfAnnotationT annot, int index, char* buffer, uint buflen)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // An out-of-range index is not reported through the return value. It still yields 2, a
            // lone NUL, so an empty label and a bad index look the same. Check the index against
            // FPDFAnnotGetOptionCount first when the difference matters.
            var __ret = __Internal.FPDFAnnotGetOptionLabel(__arg0, __arg1, index, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_IsOptionSelected</para>
        /// <para> Determine whether the option at |index| in |annot|'s "Opt" dictionary is</para>
        /// <para> selected. Intended for use with form fields of form type</para>
        /// <para> FPDF_FORMFIELD_COMBOBOX or FPDF_FORMFIELD_LISTBOX.</para>
        /// <para> Parameters:</para>
        /// <para>    handle      -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para>    index       -   numeric index of the option in the "Opt" array.</para>
        /// <para> Return value:</para>
        /// <para>    true if the option at |index| in |annot|'s "Opt" dictionary is selected,</para>
        /// <para>    false if not.</para>
        /// </summary>
        public static bool FPDFAnnotIsOptionSelected(FpdfFormHandleT handle, FpdfAnnotationT annot, int index)
        {
            var __arg0 = handle is null ? global::System.IntPtr.Zero : handle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // index refers to the same 0-based Opt array used by FPDFAnnotGetOptionLabel. An
            // out-of-range index simply reports false.
            var __ret = __Internal.FPDFAnnotIsOptionSelected(__arg0, __arg1, index);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFontSize</para>
        /// <para> Get the float value of the font size for an |annot| with variable text.</para>
        /// <para> If 0, the font is to be auto-sized: its size is computed as a function of</para>
        /// <para> the height of the annotation rectangle.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para>    value       -   Required, float which will be set to font size on success.</para>
        /// <para> Return value:</para>
        /// <para>    True if the font size was set in |value|, false on error or if |value| not</para>
        /// <para>    provided.</para>
        /// </summary>
        public static bool FPDFAnnotGetFontSize(FpdfFormHandleT hHandle, FpdfAnnotationT annot, ref float value)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The font size is written through the pinned pointer. A successful result of 0 means
            // the text is auto-sized from the rectangle height, not that the size is missing.
            fixed (float* __ptr2 = &value)
            {
                var __ret = __Internal.FPDFAnnotGetFontSize(__arg0, __arg1, __ptr2);
                return __ret;
            }
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_IsChecked</para>
        /// <para> Determine if |annot| is a form widget that is checked. Intended for use with</para>
        /// <para> annotations that are form fields of form type FPDF_FORMFIELD_CHECKBOX or</para>
        /// <para> FPDF_FORMFIELD_RADIOBUTTON.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para> Return value:</para>
        /// <para>    true if |annot| is a form widget field and is checked, or false if not.</para>
        /// </summary>
        public static bool FPDFAnnotIsChecked(FpdfFormHandleT hHandle, FpdfAnnotationT annot)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // false covers both an unchecked widget and an annotation that is not a check box or
            // radio button.
            var __ret = __Internal.FPDFAnnotIsChecked(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetFocusableSubtypes</para>
        /// <para> Set the list of focusable annotation subtypes. Annotations of subtype</para>
        /// <para> FPDF_ANNOT_WIDGET are by default focusable. New subtypes set using this API</para>
        /// <para> will override the existing subtypes.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    subtypes    -   list of annotation subtype which can be tabbed over.</para>
        /// <para>    count       -   total number of annotation subtype in list.</para>
        /// <para> Return value:</para>
        /// <para>    true if list of annotation subtype is set successfully, false otherwise.</para>
        /// </summary>
        public static bool FPDFAnnotSetFocusableSubtypes(FpdfFormHandleT hHandle, ref int subtypes, ulong count)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            // Pinning the referenced int hands its address to native code as the start of an int
            // array of length count. A lone local only holds one element, so any count above 1
            // must come from ref array[0]. Pinning an interior element keeps the whole array in
            // place for the duration of the call.
            fixed (int* __ptr1 = &subtypes)
            {
                // Native code reads count ints starting at the pinned address. Those ints replace
                // the whole focusable list rather than adding to it.
                var __ret = __Internal.FPDFAnnotSetFocusableSubtypes(__arg0, __ptr1, count);
                return __ret;
            }
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFocusableSubtypesCount</para>
        /// <para> Get the count of focusable annotation subtypes as set by host</para>
        /// <para> for a |hHandle| using FPDFAnnot_SetFocusableSubtypes.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   handle to the form fill module. Returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para> Return value:</para>
        /// <para>    Count of focusable annotation subtypes or -1 on error.</para>
        /// <para> Note : Annotations of type FPDF_ANNOT_WIDGET are by default focusable.</para>
        /// <para> New subtypes set using FPDFAnnot_SetFocusableSubtypes will override</para>
        /// <para> the earlier settings.</para>
        /// </summary>
        public static int FPDFAnnotGetFocusableSubtypesCount(FpdfFormHandleT hHandle)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            // -1 signals an error. Otherwise the value is the array size needed by
            // FPDFAnnotGetFocusableSubtypes.
            var __ret = __Internal.FPDFAnnotGetFocusableSubtypesCount(__arg0);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFocusableSubtypes</para>
        /// <para> Get the list of focusable annotation subtype as set by host</para>
        /// <para> for a |hHandle| using FPDFAnnot_SetFocusableSubtypes.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    subtypes    -   receives the list of annotation subtype; may be NULL.</para>
        /// <para>    count       -   total number of annotation subtype in list as per</para>
        /// <para>                    FPDFAnnot_GetFocusableSubtypesCount.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// <para> Note : Annotations of type FPDF_ANNOT_WIDGET are by default focusable.</para>
        /// <para> New subtypes set using FPDFAnnot_SetFocusableSubtypes will override</para>
        /// <para> the earlier settings.</para>
        /// </summary>
        public static bool FPDFAnnotGetFocusableSubtypes(FpdfFormHandleT hHandle, ref int subtypes, ulong count)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            // The pinned int is the first slot of the destination array. Native code may write up
            // to count ints from this address. The array behind ref subtypes must therefore hold
            // at least count elements, normally sized from FPDFAnnotGetFocusableSubtypesCount.
            fixed (int* __ptr1 = &subtypes)
            {
                // The pointer is valid only inside this fixed block, which is why the call and
                // return sit inside it. After the block ends the array may move again.
                var __ret = __Internal.FPDFAnnotGetFocusableSubtypes(__arg0, __ptr1, count);
                return __ret;
            }
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetLink</para>
        /// <para> Get FPDF_LINK object for |annot|. Intended to use for link annotations.</para>
        /// <para> Parameters:</para>
        /// <para>    annot      -   handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    FPDF_LINK from the FPDF_ANNOTATION and NULL on failure,</para>
        /// <para>    if the input annot is NULL or input annot's subtype is not link.</para>
        /// </summary>
        public static FpdfLinkT FPDFAnnotGetLink(FpdfAnnotationT annot)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FPDFAnnotGetLink(__arg0);
            // The link belongs to the annotation. A zero handle comes back when the annotation is
            // missing or is not a link.
            var __result0 = FpdfLinkT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormControlCount</para>
        /// <para> Get the count of FPDF_FORMCONTROL objects.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Count of FPDF_FORMCONTROL objects, or -1 on error, if handle or annot argument is NULL,</para>
        /// <para>    or if the annotation's type isn't one that supports form controls (e.g. "Widget").</para>
        /// </summary>
        public static int FPDFAnnotGetFormControlCount(FpdfFormHandleT hHandle, FpdfAnnotationT annot)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // -1 covers a null handle, a null annotation, and an annotation type without form
            // controls.
            var __ret = __Internal.FPDFAnnotGetFormControlCount(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormControlIndex</para>
        /// <para> Get the index of |annot| in the FPDF_FORMCONTROL array.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para> Return value:</para>
        /// <para>    Index of  the FPDF_FORMCONTROL array on success, -1 on error. If handle or annot argument</para>
        /// <para>    is NULL, or if the annotation's type isn't one that supports form controls (e.g. "Widget"),</para>
        /// <para>    return -1.</para>
        /// </summary>
        public static int FPDFAnnotGetFormControlIndex(FpdfFormHandleT hHandle, FpdfAnnotationT annot)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The index is 0-based within the field's controls. The same -1 failure cases as
            // FPDFAnnotGetFormControlCount apply.
            var __ret = __Internal.FPDFAnnotGetFormControlIndex(__arg0, __arg1);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_GetFormFieldExportValue</para>
        /// <para> Get the export value of |annot| which is an interactive form annotation.</para>
        /// <para> Parameters:</para>
        /// <para>    hHandle     -   the handle to the form fill module, returned by</para>
        /// <para>                    FPDFDOC_InitFormFillEnvironment.</para>
        /// <para>    annot       -   handle to an interactive form annotation.</para>
        /// <para>    buffer      -   buffer for holding the value string, encoded in UTF-16LE.</para>
        /// <para>                    If NULL, |buffer| is not modified.</para>
        /// <para>    buflen      -   length of the buffer in bytes. If 0, |buffer| is not modified.</para>
        /// <para> Return value:</para>
        /// <para>    Bytes required to store the field export value in |buffer|, including space for a</para>
        /// <para>    2-byte trailing NUL.  The string value for |key| from the annotation's</para>
        /// <para>    dictionary will be written to the provided |buffer|. If the annotation</para>
        /// <para>    dictionary does not have a string value for |key|, or if |key| does</para>
        /// <para>    not exist, only a 2-byte NUL terminator is written to |buffer|.</para>
        /// <para>    Regardless, always returns the number of bytes required to hold the string.</para>
        /// </summary>
        public static uint FPDFAnnotGetFormFieldExportValue(FpdfFormHandleT hHandle, FpdfAnnotationT annot, char* buffer, uint buflen)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The export value follows the same two-call, byte-counted protocol as
            // FPDFAnnotGetFormFieldValue.
            var __ret = __Internal.FPDFAnnotGetFormFieldExportValue(__arg0, __arg1, buffer, buflen);
            return __ret;
        }

        /// <summary>
        /// <para> Experimental API.</para>
        /// <para> Function: FPDFAnnot_SetURI</para>
        /// <para> Set the |uri| for |annot|.</para>
        /// <para> If |annot| was not a link annotation, then the function return false.</para>
        /// <para> Parameters:</para>
        /// <para>    annot       -   handle to an annotation.</para>
        /// <para>    uri         -   string encoded in 7-bit ASCII.</para>
        /// <para> Return value:</para>
        /// <para>    true if successful.</para>
        /// </summary>
        public static bool FPDFAnnotSetURI(FpdfAnnotationT annot, string uri)
        {
            var __arg0 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The URI is sent through the UTF-8 marshaler, but the native side expects 7-bit
            // ASCII. Characters outside that range should be percent-encoded before the call. The
            // call returns false when the annotation is not a link.
            var __ret = __Internal.FPDFAnnotSetURI(__arg0, uri);
            return __ret;
        }

        /// <summary>
        /// These declarations must match the native exports exactly in name, argument order and
        /// width. A mismatch is not caught at compile time and shows up as corrupted arguments at
        /// run time.
        /// </summary>
        public unsafe struct __Internal
        {
            /// <summary>
            /// This attribute skips the per-call unmanaged code permission check where code access
            /// security is enforced. Every entry below carries it so each call goes straight to
            /// native code.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_IsSupportedSubtype")]
            internal static extern bool FPDFAnnotIsSupportedSubtype(int subtype);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_CreateAnnot")]
            internal static extern global::System.IntPtr FPDFPageCreateAnnot(global::System.IntPtr page, int subtype);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetAnnotCount")]
            internal static extern int FPDFPageGetAnnotCount(global::System.IntPtr page);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetAnnot")]
            internal static extern global::System.IntPtr FPDFPageGetAnnot(global::System.IntPtr page, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_GetAnnotIndex")]
            internal static extern int FPDFPageGetAnnotIndex(global::System.IntPtr page, global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_CloseAnnot")]
            internal static extern void FPDFPageCloseAnnot(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFPage_RemoveAnnot")]
            internal static extern bool FPDFPageRemoveAnnot(global::System.IntPtr page, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetSubtype")]
            internal static extern int FPDFAnnotGetSubtype(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_IsObjectSupportedSubtype")]
            internal static extern bool FPDFAnnotIsObjectSupportedSubtype(int subtype);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_UpdateObject")]
            internal static extern bool FPDFAnnotUpdateObject(global::System.IntPtr annot, global::System.IntPtr obj);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_AddInkStroke")]
            internal static extern int FPDFAnnotAddInkStroke(global::System.IntPtr annot, global::System.IntPtr points, ulong point_count);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_RemoveInkList")]
            internal static extern bool FPDFAnnotRemoveInkList(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_AppendObject")]
            internal static extern bool FPDFAnnotAppendObject(global::System.IntPtr annot, global::System.IntPtr obj);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetObjectCount")]
            internal static extern int FPDFAnnotGetObjectCount(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetObject")]
            internal static extern global::System.IntPtr FPDFAnnotGetObject(global::System.IntPtr annot, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_RemoveObject")]
            internal static extern bool FPDFAnnotRemoveObject(global::System.IntPtr annot, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetColor")]
            internal static extern bool FPDFAnnotSetColor(global::System.IntPtr annot, FPDFANNOT_COLORTYPE type, uint R, uint G, uint B, uint A);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetColor")]
            internal static extern bool FPDFAnnotGetColor(global::System.IntPtr annot, FPDFANNOT_COLORTYPE type, uint* R, uint* G, uint* B, uint* A);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_HasAttachmentPoints")]
            internal static extern bool FPDFAnnotHasAttachmentPoints(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetAttachmentPoints")]
            internal static extern bool FPDFAnnotSetAttachmentPoints(global::System.IntPtr annot, ulong quad_index, global::System.IntPtr quad_points);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_AppendAttachmentPoints")]
            internal static extern bool FPDFAnnotAppendAttachmentPoints(global::System.IntPtr annot, global::System.IntPtr quad_points);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_CountAttachmentPoints")]
            internal static extern ulong FPDFAnnotCountAttachmentPoints(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetAttachmentPoints")]
            internal static extern bool FPDFAnnotGetAttachmentPoints(global::System.IntPtr annot, ulong quad_index, global::System.IntPtr quad_points);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetRect")]
            internal static extern bool FPDFAnnotSetRect(global::System.IntPtr annot, global::System.IntPtr rect);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetRect")]
            internal static extern bool FPDFAnnotGetRect(global::System.IntPtr annot, global::System.IntPtr rect);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetVertices")]
            internal static extern uint FPDFAnnotGetVertices(global::System.IntPtr annot, global::System.IntPtr buffer, uint length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetInkListCount")]
            internal static extern uint FPDFAnnotGetInkListCount(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetInkListPath")]
            internal static extern uint FPDFAnnotGetInkListPath(global::System.IntPtr annot, uint path_index, global::System.IntPtr buffer, uint length);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetLine")]
            internal static extern bool FPDFAnnotGetLine(global::System.IntPtr annot, global::System.IntPtr start, global::System.IntPtr end);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetBorder")]
            internal static extern bool FPDFAnnotSetBorder(global::System.IntPtr annot, float horizontal_radius, float vertical_radius, float border_width);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetBorder")]
            internal static extern bool FPDFAnnotGetBorder(global::System.IntPtr annot, float* horizontal_radius, float* vertical_radius, float* border_width);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_HasKey")]
            internal static extern bool FPDFAnnotHasKey(global::System.IntPtr annot, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string key);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetValueType")]
            internal static extern int FPDFAnnotGetValueType(global::System.IntPtr annot, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string key);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetStringValue")]
            internal static extern bool FPDFAnnotSetStringValue(global::System.IntPtr annot, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string key, [MarshalAs(UnmanagedType.LPWStr)] string value);

            /// <summary>
            /// Both string marshalling styles show up together here. The key goes out as UTF-8
            /// through the CppSharp custom marshaler. The result comes back as raw UTF-16 code
            /// units written into a caller-owned char buffer. Nothing in this declaration converts
            /// the result into a managed string.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetStringValue")]
            internal static extern uint FPDFAnnotGetStringValue(global::System.IntPtr annot, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string key, char* buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetNumberValue")]
            internal static extern bool FPDFAnnotGetNumberValue(global::System.IntPtr annot, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string key, float* value);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetAP")]
            internal static extern bool FPDFAnnotSetAP(global::System.IntPtr annot, int appearanceMode, [MarshalAs(UnmanagedType.LPWStr)] string value);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetAP")]
            internal static extern uint FPDFAnnotGetAP(global::System.IntPtr annot, int appearanceMode, char* buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetLinkedAnnot")]
            internal static extern global::System.IntPtr FPDFAnnotGetLinkedAnnot(global::System.IntPtr annot, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string key);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFlags")]
            internal static extern int FPDFAnnotGetFlags(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetFlags")]
            internal static extern bool FPDFAnnotSetFlags(global::System.IntPtr annot, int flags);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormFieldFlags")]
            internal static extern int FPDFAnnotGetFormFieldFlags(global::System.IntPtr handle, global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormFieldAtPoint")]
            internal static extern global::System.IntPtr FPDFAnnotGetFormFieldAtPoint(global::System.IntPtr hHandle, global::System.IntPtr page, global::System.IntPtr point);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormFieldName")]
            internal static extern uint FPDFAnnotGetFormFieldName(global::System.IntPtr hHandle, global::System.IntPtr annot, char* buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormFieldType")]
            internal static extern int FPDFAnnotGetFormFieldType(global::System.IntPtr hHandle, global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormFieldValue")]
            internal static extern uint FPDFAnnotGetFormFieldValue(global::System.IntPtr hHandle, global::System.IntPtr annot, char* buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetOptionCount")]
            internal static extern int FPDFAnnotGetOptionCount(global::System.IntPtr hHandle, global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetOptionLabel")]
            internal static extern uint FPDFAnnotGetOptionLabel(global::System.IntPtr hHandle, global::System.IntPtr annot, int index, char* buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_IsOptionSelected")]
            internal static extern bool FPDFAnnotIsOptionSelected(global::System.IntPtr handle, global::System.IntPtr annot, int index);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFontSize")]
            internal static extern bool FPDFAnnotGetFontSize(global::System.IntPtr hHandle, global::System.IntPtr annot, float* value);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_IsChecked")]
            internal static extern bool FPDFAnnotIsChecked(global::System.IntPtr hHandle, global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetFocusableSubtypes")]
            internal static extern bool FPDFAnnotSetFocusableSubtypes(global::System.IntPtr hHandle, int* subtypes, ulong count);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFocusableSubtypesCount")]
            internal static extern int FPDFAnnotGetFocusableSubtypesCount(global::System.IntPtr hHandle);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFocusableSubtypes")]
            internal static extern bool FPDFAnnotGetFocusableSubtypes(global::System.IntPtr hHandle, int* subtypes, ulong count);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetLink")]
            internal static extern global::System.IntPtr FPDFAnnotGetLink(global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormControlCount")]
            internal static extern int FPDFAnnotGetFormControlCount(global::System.IntPtr hHandle, global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormControlIndex")]
            internal static extern int FPDFAnnotGetFormControlIndex(global::System.IntPtr hHandle, global::System.IntPtr annot);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_GetFormFieldExportValue")]
            internal static extern uint FPDFAnnotGetFormFieldExportValue(global::System.IntPtr hHandle, global::System.IntPtr annot, char* buffer, uint buflen);

            [SuppressUnmanagedCodeSecurity]
            [DllImport("pdfium.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="FPDFAnnot_SetURI")]
            internal static extern bool FPDFAnnotSetURI(global::System.IntPtr annot, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CppSharp.Runtime.UTF8Marshaller")] string uri);
        }
    }
}
