namespace PDFiumSharp.Native
{
    /// <summary>
    /// Static wrappers over the native form-fill entry points. Each wrapper turns a managed handle
    /// object into its raw native pointer and passes it through unchanged. A null managed argument
    /// becomes IntPtr.Zero, so the native side, not this class, decides what a null handle means.
    /// </summary>
    public class fpdf_formfill
    {
        /**
         * @brief Initialize form fill environment.
         *
         * @param[in] document - Handle to document from FPDF_LoadDocument().
         * @param[in] formInfo - Pointer to a FPDF_FORMFILLINFO structure.
         *
         * @return Return handle to the form fill module, or @c NULL on error.
         **/
        public static FpdfFormHandleT FPDFDOC_InitFormFillEnvironment(FpdfDocumentT document, FPDF_FORMFILLINFO formInfo)
        {
            // A null document maps to IntPtr.Zero; per the header comment the native call then
            // returns NULL.
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            var __arg1 = formInfo is null ? global::System.IntPtr.Zero : formInfo.__Instance;
            // The document and the form-info structure are handed to native code as raw pointers.
            // Both managed wrappers must stay alive for as long as the returned handle is in use.
            var __ret = __Internal.FPDFDOC_InitFormFillEnvironment(__arg0, __arg1);
            // The native pointer is wrapped without taking ownership (the trailing false flags).
            // The form handle must still be released with FPDFDOC_ExitFormFillEnvironment. A null
            // native return yields whatever __GetOrCreateInstance produces for IntPtr.Zero, so
            // callers should check for failure before using the handle.
            FpdfFormHandleT __result0 = FpdfFormHandleT.__GetOrCreateInstance(__ret, false, false);
            return __result0;
        }

        /**
        * @brief Exit form fill environment and deallocate the resources.
        *
        * If a document contains XFA fields, the document must outlive the form fill environment.
        *
        * @param[in] hHandle - Handle to the form fill module, as returned by
        *                      FPDFDOC_InitFormFillEnvironment().
        *
        * @see FPDFDOC_InitFormFillEnvironment() and FPDF_LoadDocument().
        **/
        public static void FPDFDOC_ExitFormFillEnvironment(FpdfFormHandleT hHandle)
        {
            // Once this call returns, the native handle is released. Any managed FpdfFormHandleT
            // still pointing at it must not be passed to another call in this class.
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            __Internal.FPDFDOC_ExitFormFillEnvironment(__arg0);
        }

        /**
        * @brief This method is required for implementing all the form related
        * functions. Should be invoked after user successfully loaded a PDF page,
        * and
        * this method should be invoked before any form related functions are called.
        *
        * @param[in] page - Handle to the loaded page.
        * @param[in] handle - Handle to the form fill module, aquired by
        *                     FPDFDOC_InitFormFillEnvironment().
        **/
        public static void FORM_OnAfterLoadPage(FpdfPageT page, FpdfFormHandleT hHandle)
        {
            // Order matters: the page must already be loaded. This call must come before any other
            // page-level form call for the same page and handle.
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg1 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            __Internal.FORM_OnAfterLoadPage(__arg0, __arg1);
        }

        /**
        * @brief This method is required for implementing all the form related
        * functions. Should be invoked before user closes the PDF page.
        *
        * @param[in] page - Handle to the loaded page.
        * @param[in] hHandle - Handle to the form fill module, as returned by
        *                      FPDFDOC_InitFormFillEnvironment().
        **/
        public static void FORM_OnBeforeClosePage(FpdfPageT page, FpdfFormHandleT hHandle)
        {
            // Call this while the page handle is still valid, before the page itself is closed.
            // Otherwise the native form module is left holding a page it can no longer reach.
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg1 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            __Internal.FORM_OnBeforeClosePage(__arg0, __arg1);
        }

        /**
        * @brief This method is required for performing document-level JavaScript
        * actions. It should be invoked after the PDF document has been loaded.
        *
        * @param[in] hHandle - Handle to the form fill module, as returned by
        *                      FPDFDOC_InitFormFillEnvironment().
        *
        * @remarks If there is document-level JavaScript action embedded in the
        * document, this method will execute the JavaScript action. Otherwise,
        * the method will do nothing.
        **/
        public static void FORM_DoDocumentJSAction(FpdfFormHandleT hHandle)
        {
            // Document-level scripts run only when this is called. For XFA documents, FPDF_LoadXFA
            // is documented as needing to follow this call.
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            __Internal.FORM_DoDocumentJSAction(__arg0);
        }

        /**
        * @brief This method is required for performing the document's open
        * action. It should be invoked after the PDF document has been loaded.
        *
        * @param[in] hHandle - Handle to the form fill module, as returned by
        *                      FPDFDOC_InitFormFillEnvironment().
        *
        * @remarks If there is an open action embedded in the document, this
        * method will execute it. Otherwise, the method will do nothing.
        **/
        public static void FORM_DoDocumentOpenAction(FpdfFormHandleT hHandle)
        {
            // Runs the document's open action, if there is one. Otherwise nothing happens.
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            __Internal.FORM_DoDocumentOpenAction(__arg0);
        }

        /**
        * @brief This method is required for performing document-level JavaScript
        * actions. It should be invoked after the PDF document has been loaded.
        *
        * @param[in] hHandle - Handle to the form fill module, as returned by
        *                      FPDFDOC_InitFormFillEnvironment().
        *
        * @remarks If there is an embedded JavaScript related to the auto action
        * @a aaType of the document, this method will execute the JavaScript
        * action. Otherwise, the method will do nothing.
        **/
        public static void FORM_DoDocumentAAction(FpdfFormHandleT hHandle, int aaType)
        {
            // aaType is passed through unchecked. A value that matches no document auto-action
            // leads to the native "do nothing" path described above.
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            __Internal.FORM_DoDocumentAAction(__arg0, aaType);
        }

        /**
        * @brief This method is required for performing page-level auto-action
        * JavaScript. It should be invoked after the PDF page has been loaded.
        *
        * @param[in] hHandle - Handle to the form fill module, as returned by
        *                      FPDFDOC_InitFormFillEnvironment().
        * @param[in] page    - Handle to the page, as returned by FPDF_LoadPage().
        * @param[in] aaType  - One of the FPDFPAGE_AACTION_* values.
        *
        * @remarks If there is embedded JavaScript related to the auto Action @a
        * aaType of the page, this method will execute the JavaScript action.
        * Otherwise, the method will do nothing.
        **/
        public static void FORM_DoPageAAction(FpdfPageT page, FpdfFormHandleT hHandle, int aaType)
        {
            // The argument order here is page first, then handle. This differs from the
            // input-event wrappers below, which take the handle first.
            var __arg0 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __arg1 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            __Internal.FORM_DoPageAAction(__arg0, __arg1, aaType);
        }

        /**
        * @brief Call this member function when the mouse cursor moves.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param modifier - Indicates whether various virtual keys are down.
        * @param page_x   - Specifies the x-coordinate of the cursor in PDF user
        *                   space.
        * @param page_y   - Specifies the y-coordinate of the cursor in PDF user
        *                   space.
        *
        * @return
        * Nonzero indicates that the link or form field under
        * the mouse cursor changes.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnMouseMove(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, double page_x, double page_y)
        {
            // Coordinates are in PDF user space (points, origin at the bottom-left as the page
            // defines it), not device pixels. Convert from screen coordinates before calling. The
            // bool result comes back through default interop marshalling of a 4-byte native BOOL,
            // so any nonzero value reads as true.
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FORM_OnMouseMove(__arg0, __arg1, modifier, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Call this member function when the mouse wheel is being rotated.
        *
        * @param hHandle    - Handle to the form fill module, aquired by
        *                     FPDFDOC_InitFormFillEnvironment().
        * @param page       - Handle to the page, returned by FPDF_LoadPage
        *                     function.
        * @param modifier   - Indicates whether various virtual keys are down.
        * @param page_coord - Specifies the coordinates of the cursor in PDF user
        *                     space.
        * @param delta_x    - Specifies the amount of wheel movement on x-axis,
        *                     in units of WHEEL_DELTA.
        * @param delta_y    - Specifies the amount of wheel movement on y-axis,
        *                     in units of WHEEL_DELTA.
        *
        * @return
        * Nonzero for processed; zero for unhandled by Form.
        *
        * Experimental API.
        **/
        public static bool FORM_OnMouseWheel(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, FS_POINTF_ page_coord, int delta_x, int delta_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Unlike the other mouse events, the cursor position is passed as a pointer to an
            // FS_POINTF_ structure rather than two doubles. A null page_coord is sent as a null
            // pointer.
            var __arg3 = page_coord is null ? global::System.IntPtr.Zero : page_coord.__Instance;
            // The deltas are whole-number multiples of the platform wheel unit (WHEEL_DELTA). For
            // example, one notch on a typical mouse is a single WHEEL_DELTA.
            var __ret = __Internal.FORM_OnMouseWheel(__arg0, __arg1, modifier, __arg3, delta_x, delta_y);
            return __ret;
        }

        /**
        * @brief Call this member function when the user causes the form to lose
        * the input focus.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param modifier - Indicates whether various virtual keys are down.
        * @param page_x   - Specifies the x-coordinate of the cursor in PDF user
        *                   space.
        * @param page_y   - Specifies the y-coordinate of the cursor in PDF user
        *                   space.
        *
        * @return
        * Nonzero indicates that the user would like to kill the focus because of
        * the event happens,
        * otherwise zero.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnFocus(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // A true result means the engine wants focus killed because of this event.
            var __ret = __Internal.FORM_OnFocus(__arg0, __arg1, modifier, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Call this member function when the user presses the left mouse
        * button.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param modifier - Indicates whether various virtual keys are down.
        * @param page_x   - Specifies the x-coordinate of the cursor in PDF user
        *                   space.
        * @param page_y   - Specifies the y-coordinate of the cursor in PDF user
        *                   space.
        *
        * @return
        * Nonzero indicates that the link or form field under
        * the mouse cursor gets focus because of left button down.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnLButtonDown(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Returns true when the field or link under the cursor took focus. Hosts usually pair
            // this with FORM_OnLButtonUp at the same page coordinates.
            var __ret = __Internal.FORM_OnLButtonDown(__arg0, __arg1, modifier, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Call this member function when the user presses the right mouse
        * button.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param modifier - Indicates whether various virtual keys are down.
        * @param page_x   - Specifies the x-coordinate of the cursor in PDF user
        *                   space.
        * @param page_y   - Specifies the y-coordinate of the cursor in PDF user
        *                   space.
        *
        * @return
        * Nonzero indicates that the link or form field under
        * the mouse cursor receives right button down event.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        *
        * Experimental API
        **/
        public static bool FORM_OnRButtonDown(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Right-button events are experimental in the native API, so their results may change
            // between engine builds.
            var __ret = __Internal.FORM_OnRButtonDown(__arg0, __arg1, modifier, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Call this member function when the user releases the left mouse
        * button.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param modifier - Indicates whether various virtual keys are down.
        * @param page_x   - Specifies the x-coordinate of the cursor in PDF user
        *                   space.
        * @param page_y   - Specifies the y-coordinate of the cursor in PDF user
        *                   space.
        *
        * @return
        * Nonzero indicates that the link or form field under the mouse cursor
        * processes the left mouse button up event.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnLButtonUp(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FORM_OnLButtonUp(__arg0, __arg1, modifier, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Call this member function when the user releases the right mouse
        * button.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param modifier - Indicates whether various virtual keys are down.
        * @param page_x   - Specifies the x-coordinate of the cursor in PDF user
        *                   space.
        * @param page_y   - Specifies the y-coordinate of the cursor in PDF user
        *                   space.
        *
        * @return
        * Nonzero indicates that the link or form field under the mouse cursor
        * processes the right mouse button up event.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        *
        * Experimental API
        **/
        public static bool FORM_OnRButtonUp(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FORM_OnRButtonUp(__arg0, __arg1, modifier, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Call this member function when the user double clicks the left
        * mouse button.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param modifier - Indicates whether various virtual keys are down.
        * @param page_x   - Specifies the x-coordinate of the cursor in PDF user
        *                   space.
        * @param page_y   - Specifies the y-coordinate of the cursor in PDF user
        *                   space.
        *
        * @return
        * Nonzero indicates that the link or form field under the mouse cursor
        * processes the left mouse button double click event.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnLButtonDoubleClick(FpdfFormHandleT hHandle, FpdfPageT page, int modifier, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // A double click is delivered on its own. The host still sends the down and up events
            // for each click.
            var __ret = __Internal.FORM_OnLButtonDoubleClick(__arg0, __arg1, modifier, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Call this member function when a nonsystem key is pressed.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param nKeyCode - The virtual-key code of the given key (see
        *                   fpdf_fwlevent.h for virtual key codes).
        * @param modifier - Mask of key flags (see fpdf_fwlevent.h for key flag
        *                   values).
        *
        * @return
        * Nonzero indicates that the key handler is invoked by focused annotation
        * successfully.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnKeyDown(FpdfFormHandleT hHandle, FpdfPageT page, int nKeyCode, int modifier)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // nKeyCode is a virtual-key code, and modifier is a key-flag mask from the engine's
            // event header. Neither is validated here.
            var __ret = __Internal.FORM_OnKeyDown(__arg0, __arg1, nKeyCode, modifier);
            return __ret;
        }

        /**
        * @brief Call this member function when a nonsystem key is released.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param nKeyCode - The virtual-key code of the given key (see
        *                   fpdf_fwlevent.h for virtual key codes).
        * @param modifier - Mask of key flags (see fpdf_fwlevent.h for key flag
        *                   values).
        *
        * @return
        * Nonzero indicates that the key handler is invoked by focused annotation
        * successfully.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnKeyUp(FpdfFormHandleT hHandle, FpdfPageT page, int nKeyCode, int modifier)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Send key-up to the same page that got the matching key-down, so the focused
            // annotation sees both.
            var __ret = __Internal.FORM_OnKeyUp(__arg0, __arg1, nKeyCode, modifier);
            return __ret;
        }

        /**
        * @brief Call this member function when a keystroke translates to a
        * nonsystem character.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param nChar    - The character code value that corresponds to the
        *                   keystroke.
        * @param modifier - Mask of key flags (see fpdf_fwlevent.h for key flag
        *                   values).
        *
        * @return
        * Nonzero indicates that the key handler is invoked by focused annotation
        * successfully.
        *
        * Assume @a hHandle is already aquired by FPDFDOC_InitFormFillEnvironment().
        **/
        public static bool FORM_OnChar(FpdfFormHandleT hHandle, FpdfPageT page, int nChar, int modifier)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // nChar is the character produced by the keystroke, not a virtual-key code. Text
            // fields are edited through this call, not through FORM_OnKeyDown.
            var __ret = __Internal.FORM_OnChar(__arg0, __arg1, nChar, modifier);
            return __ret;
        }

        /**
        * @brief Get the text in the currently focused form field.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param buffer   - Buffer for holding the UTF-16LE formatted text.
        * @param buflen   - Length of the buffer.
        *
        * @return
        * - Number of characters written into the buffer on success.
        * - If the buffer pointer is NULL, this function will return the size of
        *   the text, in bytes.
        * - On error, this function returns 0.
        *
        * Regardless of the platform, the @a buffer is always in UTF-16LE
        * encoding. The string is terminated by a UTF16 NUL character. If
        * @a buflen is less than the required length, or @a buffer is NULL,
        * @a buffer will not be modified.
        **/
        public static uint FORM_GetFocusedText(FpdfFormHandleT hHandle, FpdfPageT page, global::System.IntPtr buffer, uint buflen)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // This is a two-call protocol. First call with buffer = IntPtr.Zero to get the size in
            // bytes, which includes the UTF-16 NUL terminator. Then allocate that many bytes and
            // call again. For example, "abc" needs 8 bytes: three 2-byte units plus 2 for the NUL.
            // If buflen is too small, the buffer is left untouched. A return of 0 means either an
            // error or no text.
            var __ret = __Internal.FORM_GetFocusedText(__arg0, __arg1, buffer, buflen);
            return __ret;
        }

        /**
        * @brief Get the selected text in the currently focused form field.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param buffer   - Buffer for holding the UTF-16LE formatted text.
        * @param buflen   - Length of the buffer.
        *
        * @return
        * - Number of characters written into the buffer on success.
        * - If the buffer pointer is NULL, this function will return the size of
        *   the selected text, in bytes.
        * - On error, this function returns 0. This function also returns 0 if
        *   there is no selected text.
        *
        * Regardless of the platform, the @a buffer is always in UTF-16LE
        * encoding. The string is terminated by a UTF16 NUL character. If
        * @a buflen is less than the required length, or @a buffer is NULL,
        * @a buffer will not be modified.
        **/
        public static uint FORM_GetSelectedText(FpdfFormHandleT hHandle, FpdfPageT page, global::System.IntPtr buffer, uint buflen)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // This follows the same size-query protocol as FORM_GetFocusedText. Here 0 also covers
            // the case of no selection, so it cannot tell an error apart from an empty selection.
            var __ret = __Internal.FORM_GetSelectedText(__arg0, __arg1, buffer, buflen);
            return __ret;
        }

        /**
        * @brief Replace the selected text in a form field with replacement text.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        * @param wsText   - Text to be inserted, in UTF-16LE format.
        *
        * Experimental API.
        **/
        public static void FORM_ReplaceSelection(FpdfFormHandleT hHandle, FpdfPageT page, string wsText)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // The string is marshalled as LPWStr, a NUL-terminated UTF-16 copy made for the
            // duration of the call. The caller keeps no pointer to it. An embedded NUL ends the
            // text that native code sees.
            __Internal.FORM_ReplaceSelection(__arg0, __arg1, wsText);
        }

        /**
        * @brief Select all of the text in the currently focused form field.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        *
        *@return
        * True if the text was selected, false otherwise.
        *
        * @remark
        * A subsequent call to FORM_GetSelectedText() will return the selected
        * text.
        *
        * Experimental API.
        **/
        public static bool FORM_SelectAllText(FpdfFormHandleT hHandle, FpdfPageT page)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // A following FORM_GetSelectedText call returns the whole field text selected here.
            var __ret = __Internal.FORM_SelectAllText(__arg0, __arg1);
            return __ret;
        }

        /**
        * @brief Determine if the currently focused form field can generate ``undo''
        * events.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        *
        * @return
        * True if the focused form field can generate ``undo'' events, false
        * otherwise.
        *
        * Experimental API.
        **/
        public static bool FORM_CanUndo(FpdfFormHandleT hHandle, FpdfPageT page)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // This reflects only the currently focused field. If focus moves, the answer can
            // change without any edit taking place.
            var __ret = __Internal.FORM_CanUndo(__arg0, __arg1);
            return __ret;
        }

        /**
        * @brief Determine if the currently focused form field can generate ``redo''
        * events.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        *
        * @return
        * True if the focused form field can generate ``redo'' events, false
        * otherwise.
        *
        * Experimental API.
        **/
        public static bool FORM_CanRedo(FpdfFormHandleT hHandle, FpdfPageT page)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            var __ret = __Internal.FORM_CanRedo(__arg0, __arg1);
            return __ret;
        }

        /**
        * @brief Undo the last operation for the currently focused widget.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        *
        * @return
        * True if the undo operation was performed,
        * false otherwise. Also returns false if we are tracking but
        * do not have any undo operations.
        *
        * Experimental API.
        **/
        public static bool FORM_Undo(FpdfFormHandleT hHandle, FpdfPageT page)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // A false result can also mean that undo tracking is on but the history is empty, not
            // only that an error occurred.
            var __ret = __Internal.FORM_Undo(__arg0, __arg1);
            return __ret;
        }

        /**
        * @brief Redo the last operation for the currently focused widget.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to the page, returned by FPDF_LoadPage function.
        *
        * @return
        * True if the redo operation was performed,
        * false otherwise. Also returns false if we are tracking but
        * do not have any redo operations.
        *
        * Experimental API.
        **/
        public static bool FORM_Redo(FpdfFormHandleT hHandle, FpdfPageT page)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Same semantics as FORM_Undo, applied to the redo history.
            var __ret = __Internal.FORM_Redo(__arg0, __arg1);
            return __ret;
        }

        /**
        * @brief Make the currently focused widget lose focus.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        *
        * @return
        * True if there is a focused widget, false if there isn't.
        *
        * Experimental API.
        **/
        public static bool FORM_ForceToKillFocus(FpdfFormHandleT hHandle)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            // Needs only the form handle, not a page. A false result just means nothing had focus.
            var __ret = __Internal.FORM_ForceToKillFocus(__arg0);
            return __ret;
        }

        /**
        * @brief Get the currently focused form field and its associated page index.
        *
        * @param[in] hHandle    - Handle to the form fill module, aquired by
        *                    FPDFDOC_InitFormFillEnvironment().
        * @param[out] page_index - Buffer to hold the index of the page containing
        *                         the focused form field.
        * @param[out] focused_annot_handle - Buffer to hold the handle to the focused annotation.
        *
        * @return
        *  Upon successfully finding a focused annotation and page index True is returned.
        *
        * @remark
        *  In the case of XFA forms, the return value will always be null and the
        *  page index will always be `-1` as XFA form fields are XML elements which
        *  are all dynamically rendered and are unrelated to PDF pages.
        **/
        public static unsafe bool FORM_GetFocusedAnnot(FpdfFormHandleT handle, ref int page_index, ref FpdfAnnotationT annot)
        {
            var __arg0 = handle is null ? global::System.IntPtr.Zero : handle.__Instance;
            // page_index is pinned so the native side can write the focused page index straight
            // into the caller's variable. For XFA documents it comes back as -1.
            fixed (int* __arg1 = &page_index)
            {
            var __arg2 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            // The annotation argument is sent as the address of a local holding the handle
            // pointer; the handle the native side writes there is handed back through annot.
            var __ret = __Internal.FORM_GetFocusedAnnot(__arg0, __arg1, new global::System.IntPtr(&__arg2));
            annot = FpdfAnnotationT.__GetOrCreateInstance(__arg2, false, false);
            return __ret;
            }
        }

        /**
        * @brief Set the currently focused form annotation.
        *
        * @param[in] handle   - Handle to the form fill module, as returned by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param[in] annot  - Handle to an annotation.
        *
        * @return
        *  True if @a annot was given the focus.
        *
        * @remark
        *  In the case of XFA forms, this will always return False as there is no 
        *  FPDF_ANNOTATION layer to work with.
        **/
        public static bool FORM_SetFocusedAnnot(FpdfFormHandleT handle, FpdfAnnotationT annot)
        {
            var __arg0 = handle is null ? global::System.IntPtr.Zero : handle.__Instance;
            // For XFA forms this always returns false, because there is no annotation layer to
            // focus.
            var __arg1 = annot is null ? global::System.IntPtr.Zero : annot.__Instance;
            var __ret = __Internal.FORM_SetFocusedAnnot(__arg0, __arg1);
            return __ret;
        }


        /**
        * @brief Check if the page has a form field at a given point.
        *
        * @param[in] hHandle      - Handle to the form fill module, aquired by
        *                    FPDFDOC_InitFormFillEnvironment().
        * @param[in] page         - Handle to page, returned by FPDF_LoadPage().
        * @param[in] page_x       - X position in PDF coordinates.
        * @param[in] page_y       - Y position in PDF coordinates.
        *
        * @retval
        * 1 if the position is on form field.
        * 0 if otherwise.
        *
        * Experimental API.
        **/
        public static int FPDFPageHasFormFieldAtPoint(FpdfFormHandleT hHandle, FpdfPageT page, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // The managed name drops the underscore. The native entry point is
            // FPDFPage_HasFormFieldAtPoint, set in the DllImport. The native header documents a
            // result of 1 when on a field and 0 otherwise. Coordinates are in PDF user space.
            var __ret = __Internal.FPDFPageHasFormFieldAtPoint(__arg0, __arg1, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Check if the form field has a Z-order at a given point.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param page     - Handle to page, returned by FPDF_LoadPage
        * @param page_x   - X position in PDF coordinates.
        * @param page_y   - Y position in PDF coordinates.
        *
        * @return
        * Greater than or equal to 0: if the position is on the underlined Form
        * field.
        * The return value is the Z-order of Form field annotation. A higher
        * value indicates
        * the field is higher in z-order.
        * -1 means no Form field at the given point.
        *
        * Experimental API.
        **/
        public static int FPDFPageFormFieldZOrderAtPoint(FpdfFormHandleT hHandle, FpdfPageT page, double page_x, double page_y)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // A result of -1 means no field at that point. Zero or more is the field's z-order,
            // and a larger value means the field sits higher. The native entry point uses the
            // underscored name.
            var __ret = __Internal.FPDFPageFormFieldZOrderAtPoint(__arg0, __arg1, page_x, page_y);
            return __ret;
        }

        /**
        * @brief Set the highlight color of a specific form field type.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param fieldType - A 32-bit representation that defines the form field type.
        *                    All high bits must be set to with the lower 3 bits as one of the following (see fpdf_formutil.h for bit defines):
        *                        - FPDF_FORMFIELD_UNKNOWN
        *                        - FPDF_FORMFIELD_PUSHBUTTON
        *                        - FPDF_FORMFIELD_CHECKBOX
        *                        - FPDF_FORMFIELD_RADIOBUTTON
        *                        - FPDF_FORMFIELD_COMBOBOX
        *                        - FPDF_FORMFIELD_TEXTFIELD
        *                        - FPDF_FORMFIELD_SIGNATURE
        * @param color  - Highlight color to set for the field type (COLORREF value).
        *
        * @remark See FPDF_SetFormFieldHighlightAlpha() to modify the alpha component
        * for the supplied color.
        *
        * Experimental API.
        **/
        public static void FPDF_SetFormFieldHighlightColor(FpdfFormHandleT hHandle, int fieldType, uint color)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            // fieldType selects which field kind is recoloured, as described above. color is a
            // COLORREF value; its alpha is set separately with FPDF_SetFormFieldHighlightAlpha.
            __Internal.FPDF_SetFormFieldHighlightColor(__arg0, fieldType, color);
        }

        /**
        * @brief Sets the transparency of the fill color in form fields.
        *
        * Fill color is used to highlight form fields and the alpha controls the
        * opacity of the color.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        * @param alpha  - the transparency in the range of [0, 255].
        *
        * Experimental API.
        **/
        public static void FPDF_SetFormFieldHighlightAlpha(FpdfFormHandleT hHandle, byte alpha)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            // The byte type limits alpha to 0 through 255, with 0 fully transparent and 255
            // opaque. This value applies to the highlight fill of every field type.
            __Internal.FPDF_SetFormFieldHighlightAlpha(__arg0, alpha);
        }

        /**
        * @brief Remove the form field highlight color in the document.
        *
        * @param hHandle  - Handle to the form fill module, aquired by
        *                   FPDFDOC_InitFormFillEnvironment().
        *
        * Please refresh the client window to remove the highlight immediately.
        *
        * Experimental API.
        **/
        public static void FPDF_RemoveFormFieldHighlight(FpdfFormHandleT hHandle)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            // This clears the highlight state only. Already-rendered bitmaps keep the old
            // highlight until they are drawn again.
            __Internal.FPDF_RemoveFormFieldHighlight(__arg0);
        }

        /**
        * @brief Render FormFields and popup window on a page to a device independent
        * bitmap.
        *
        * @param hHandle  -  Handle to the form fill module, aquired by
        *                    FPDFDOC_InitFormFillEnvironment().
        * @param bitmap   -  Handle to the device independent bitmap (as the
        *                    output buffer). Bitmap handles can be created by
        *                    FPDFBitmap_Create().
        * @param page     -  Handle to the page, as returned by FPDF_LoadPage().
        * @param start_x  -  Left pixel position of the display are in the device
        *                    coordinates.
        * @param start_y  -  Top pixel position of the display area in device
        *                    coordinates.
        * @param size_x   -  Horizontal size (in pixels) for displaying the page.
        * @param size_y   -  Vertical size (in pixels) for displaying the page.
        * @param rotate   -  Page orientation: 0 (normal), 1 (rotated 90 degrees
        *                    clockwise), 2 (rotated 180 degrees), 3 (rotated 90
        *                    degrees counter-clockwise).
        * @param flags    -  0 for normal display, or combination of the Page Render
        *                    flags. With the FPDF_ANNOT flag, it
        *                    renders all annotations that do not require
        *                    user-interaction, which are all annotations except
        *                    widget and popup annotations.
        *
        * Note: FPDFBitmap_FillRect() must be called before this function to set
        * the background to white if the only thing you want to render is the form
        * fields because this function does not set the background. If the document
        * is a XFA document, FPDFBitmap_FillRect() must not called as it will break
        * the rendering and cause the background of XFA form to be a blank page
        * instead of a white page.
        *
        * Experimental API.
        **/
        public static void FPDF_FFLDraw(FpdfFormHandleT hHandle, FpdfBitmapT bitmap, FpdfPageT page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags)
        {
            // Draws only form fields and popups, not the page content. For AcroForm documents,
            // fill the bitmap background first because this call leaves it alone. For XFA
            // documents, do not fill it first. start and size are device pixels within the bitmap.
            // rotate must be 0 to 3, in quarter turns, so 1 means 90 degrees clockwise.
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = bitmap is null ? global::System.IntPtr.Zero : bitmap.__Instance;
            var __arg2 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            __Internal.FPDF_FFLDraw(__arg0, __arg1, __arg2, start_x, start_y, size_x, size_y, rotate, flags);
        }

        /**
        * @brief Get the form field type by document.
        *
        * @param document -  Handle to document from FPDF_LoadDocument().
        *
        * @retval
        * One of the existing form types.
        **/
        public static int FPDF_GetFormType(FpdfDocumentT document)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            // Returns the native form-type code as an int. This works on a document without any
            // form-fill environment.
            var __ret = __Internal.FPDF_GetFormType(__arg0);
            return __ret;
        }

        /**
        * @brief Specify the selected option in the list box form field.
        *
        * Only used when the focused widget is an option in a list box.
        *
        * @param hHandle  -  Handle to the form fill module, aquired by
        *                    FPDFDOC_InitFormFillEnvironment().
        * @param page     -  Handle to the page, as returned by FPDF_LoadPage().
        * @param index    -  0-based index of the option to select.
        * @param selected -  Whether to select or unselect the option at @a index.
        *
        * @retval
        * Whether the operation succeeded.
        **/
        public static bool FORM_SetIndexSelected(FpdfFormHandleT hHandle, FpdfPageT page, int index, bool selected)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Only meaningful when the focused widget is a list-box option. index is 0-based, and
            // selected is marshalled as a 4-byte native BOOL.
            var __ret = __Internal.FORM_SetIndexSelected(__arg0, __arg1, index, selected);
            return __ret;
        }

        /**
        * @brief Determines if the list box form field option at specified index is
        * selected.
        *
        * Only used when the focused widget is an option in a list box.
        *
        * @param hHandle  -  Handle to the form fill module, aquired by
        *                    FPDFDOC_InitFormFillEnvironment().
        * @param page     -  Handle to the page, as returned by FPDF_LoadPage().
        * @param index    -  0-based index of the option to select.
        *
        * @retval
        * true if the option at @a index is selected. false otherwise,
        * or if an error occurred.
        **/
        public static bool FORM_IsIndexSelected(FpdfFormHandleT hHandle, FpdfPageT page, int index)
        {
            var __arg0 = hHandle is null ? global::System.IntPtr.Zero : hHandle.__Instance;
            var __arg1 = page is null ? global::System.IntPtr.Zero : page.__Instance;
            // Returns false both for an unselected option and for an error, including when the
            // focused widget is not a list box.
            var __ret = __Internal.FORM_IsIndexSelected(__arg0, __arg1, index);
            return __ret;
        }

        /**
        * @brief Loads XFA FormFields.
        *
        * If a document contains XFA fields, this method is necessary to be called
        * after FORM_DoDocumentJSAction() is called.
        *
        * @param[in] document - Handle to document from FPDF_LoadDocument().
        *
        * @return true on success
        *
        * @see FPDF_LoadDocument().
        **/
        public static bool FPDF_LoadXFA(FpdfDocumentT document)
        {
            var __arg0 = document is null ? global::System.IntPtr.Zero : document.__Instance;
            // If the document has XFA fields, call this after FORM_DoDocumentJSAction.
            var __ret = __Internal.FPDF_LoadXFA(__arg0);
            return __ret;
        }

        /// <summary>
        /// Raw P/Invoke signatures. All use the cdecl convention against pdfium.dll, and all
        /// handles cross the boundary as IntPtr. SuppressUnmanagedCodeSecurity skips the per-call
        /// stack walk for security demands.
        /// </summary>
        public unsafe struct __Internal
        {
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDFDOC_InitFormFillEnvironment", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern global::System.IntPtr FPDFDOC_InitFormFillEnvironment(global::System.IntPtr document, global::System.IntPtr formInfo);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDFDOC_ExitFormFillEnvironment", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FPDFDOC_ExitFormFillEnvironment(global::System.IntPtr hHandle);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnAfterLoadPage", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FORM_OnAfterLoadPage(global::System.IntPtr page, global::System.IntPtr hHandle);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnBeforeClosePage", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FORM_OnBeforeClosePage(global::System.IntPtr page, global::System.IntPtr hHandle);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_DoDocumentJSAction", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FORM_DoDocumentJSAction(global::System.IntPtr hHandle);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_DoDocumentOpenAction", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FORM_DoDocumentOpenAction(global::System.IntPtr hHandle);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_DoDocumentAAction", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FORM_DoDocumentAAction(global::System.IntPtr hHandle, int aaType);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_DoPageAAction", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FORM_DoPageAAction(global::System.IntPtr page, global::System.IntPtr hHandle, int aaType);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnMouseMove", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnMouseMove(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnMouseWheel", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnMouseWheel(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, global::System.IntPtr page_coord, int delta_x, int delta_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnFocus", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnFocus(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnLButtonDown", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnLButtonDown(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnRButtonDown", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnRButtonDown(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnLButtonUp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnLButtonUp(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnRButtonUp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnRButtonUp(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnLButtonDoubleClick", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnLButtonDoubleClick(global::System.IntPtr hHandle, global::System.IntPtr page, int modifier, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnKeyDown", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnKeyDown(global::System.IntPtr hHandle, global::System.IntPtr page, int nKeyCode, int modifier);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnKeyUp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnKeyUp(global::System.IntPtr hHandle, global::System.IntPtr page, int nKeyCode, int modifier);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_OnChar", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_OnChar(global::System.IntPtr hHandle, global::System.IntPtr page, int nChar, int modifier);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_GetFocusedText", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern uint FORM_GetFocusedText(global::System.IntPtr hHandle, global::System.IntPtr page, global::System.IntPtr buffer, uint buflen);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_GetSelectedText", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern uint FORM_GetSelectedText(global::System.IntPtr hHandle, global::System.IntPtr page, global::System.IntPtr buffer, uint buflen);
            
            /// <summary>
            /// Marshalling as LPWStr matches the engine's UTF-16LE text argument on the
            /// little-endian platforms .NET runs on.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_ReplaceSelection", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FORM_ReplaceSelection(global::System.IntPtr hHandle, global::System.IntPtr page, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string wsText);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_SelectAllText", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_SelectAllText(global::System.IntPtr hHandle, global::System.IntPtr page);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_CanUndo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_CanUndo(global::System.IntPtr hHandle, global::System.IntPtr page);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_CanRedo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_CanRedo(global::System.IntPtr hHandle, global::System.IntPtr page);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_Undo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_Undo(global::System.IntPtr hHandle, global::System.IntPtr page);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_Redo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_Redo(global::System.IntPtr hHandle, global::System.IntPtr page);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_ForceToKillFocus", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_ForceToKillFocus(global::System.IntPtr hHandle);
            
            /// <summary>
            /// The annot parameter is a pointer to a pointer slot, which the native side fills with
            /// the focused annotation handle.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_GetFocusedAnnot", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_GetFocusedAnnot(global::System.IntPtr handle, int* page_index, global::System.IntPtr annot);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_SetFocusedAnnot", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_SetFocusedAnnot(global::System.IntPtr handle, global::System.IntPtr annot);
            
            /// <summary>
            /// The EntryPoint carries the underscored native name that the managed method name
            /// lacks. If the managed name changes, this entry point must stay as it is.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDFPage_HasFormFieldAtPoint", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern int FPDFPageHasFormFieldAtPoint(global::System.IntPtr hHandle, global::System.IntPtr page, double page_x, double page_y);
            
            /// <summary>
            /// The EntryPoint carries the underscored native name that the managed method name
            /// lacks. If the managed name changes, this entry point must stay as it is.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDFPage_FormFieldZOrderAtPoint", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern int FPDFPageFormFieldZOrderAtPoint(global::System.IntPtr hHandle, global::System.IntPtr page, double page_x, double page_y);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDF_SetFormFieldHighlightColor", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FPDF_SetFormFieldHighlightColor(global::System.IntPtr hHandle, int fieldType, uint color);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDF_SetFormFieldHighlightAlpha", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FPDF_SetFormFieldHighlightAlpha(global::System.IntPtr hHandle, byte alpha);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDF_RemoveFormFieldHighlight", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FPDF_RemoveFormFieldHighlight(global::System.IntPtr hHandle);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDF_FFLDraw", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern void FPDF_FFLDraw(global::System.IntPtr hHandle, global::System.IntPtr bitmap, global::System.IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDF_GetFormType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern int FPDF_GetFormType(global::System.IntPtr document);
            
            /// <summary>
            /// bool parameters and returns use default marshalling as a 4-byte BOOL, which matches
            /// the engine's FPDF_BOOL.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_SetIndexSelected", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_SetIndexSelected(global::System.IntPtr hHandle, global::System.IntPtr page, int index, bool selected);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FORM_IsIndexSelected", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FORM_IsIndexSelected(global::System.IntPtr hHandle, global::System.IntPtr page, int index);
            
            [System.Runtime.InteropServices.DllImport("pdfium.dll", EntryPoint="FPDF_LoadXFA", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern bool FPDF_LoadXFA(global::System.IntPtr document);
        }
    }

}
