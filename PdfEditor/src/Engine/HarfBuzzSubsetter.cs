using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Track E50 Tier 2a: P/Invoke wrapper around HarfBuzz.
    ///
    /// Loads the native <c>libHarfBuzzSharp.so</c> / <c>libHarfBuzzSharp.dll</c>
    /// and exposes only the subset of HarfBuzz needed for "keep these
    /// codepoints, drop the rest" font-subsetting. Lets the editor extend
    /// a host PDF's character coverage with a few extra codepoints without
    /// losing the original font's advance widths / kerning / hinting.
    ///
    /// Lifecycle for the typical caller:
    ///   1. Read the donor TrueType bytes (from SkiaSharp's FontManager,
    ///      or from disk for built-in donors).
    ///   2. <see cref="Subset"/> the donor against a codepoint set ->
    ///      subset bytes.
    ///   3. Embed the subset bytes as the font in a new Type0 + Identity-H
    ///      PDF font dict (caller's job), with /W widths built via lookup
    ///      mapping codepoint -> glyph_id in the subset's cmap table.
    ///   4. The replacement string renders with the new Tf and the
    ///      host's existing glyphs are untouched.
    /// </summary>
    public static class HarfBuzzSubsetter
    {
        const string HB = "libHarfBuzzSharp";

        /// <summary>
        /// Mode 0 makes HarfBuzz copy the bytes, so the blob does not depend on the unmanaged
        /// buffer after creation.
        /// </summary>
        const int HB_MEMORY_MODE_DUPLICATE = 0;

        /// <summary>
        /// Values mirror HarfBuzz's subset flag bits; only RETAIN_GIDS is used.
        /// </summary>
        [Flags]
        enum HbSubsetFlags : uint
        {
            DEFAULT                  = 0,
            NO_HINTING               = 1u << 0,
            RETAIN_GIDS              = 1u << 1,
            DESUBROUTINIZE           = 1u << 2,
            NAME_LEGACY              = 1u << 3,
            SET_OVERLAPS_FLAG        = 1u << 4,
            PASSTHROUGH_UNRECOGNIZED = 1u << 5,
            NOTDEF_OUTLINE           = 1u << 6,
            GLYPH_NAMES              = 1u << 7,
            NO_PRUNE_UNICODE_RANGES  = 1u << 8,
        }

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_blob_create(IntPtr data, uint length, int mode, IntPtr userData, IntPtr destroy);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern void hb_blob_destroy(IntPtr blob);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_blob_get_data(IntPtr blob, out uint length);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_face_create(IntPtr blob, uint index);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern void hb_face_destroy(IntPtr face);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_face_reference_blob(IntPtr face);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_set_create();

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern void hb_set_add(IntPtr set, uint codepoint);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern void hb_set_destroy(IntPtr set);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_subset_input_create_or_fail();

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern void hb_subset_input_destroy(IntPtr input);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_subset_input_unicode_set(IntPtr input);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern void hb_subset_input_set_flags(IntPtr input, uint flags);

        [DllImport(HB, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr hb_subset_or_fail(IntPtr face, IntPtr input);

        /// <summary>
        /// The probe runs once per process. A failed load is cached, so it is never retried.
        /// </summary>
        static bool _availabilityChecked;
        static bool _available;

        /// <summary>
        /// True once we've successfully loaded the native HarfBuzz lib
        /// AND it answered our subset-input create probe. False when
        /// the lib is missing on the host, in which case callers must
        /// fall back cleanly.
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                // This check is not synchronized; concurrent first calls may each run the probe,
                // and all store the same result.
                if (_availabilityChecked) return _available;
                _availabilityChecked = true;
                try
                {
                    // Creating and freeing a subset input checks that both the library and its
                    // entry points load.
                    IntPtr input = hb_subset_input_create_or_fail();
                    if (input != IntPtr.Zero) hb_subset_input_destroy(input);
                    _available = input != IntPtr.Zero;
                }
                catch (DllNotFoundException) { _available = false; }
                catch (EntryPointNotFoundException) { _available = false; }
                catch (Exception) { _available = false; }
                return _available;
            }
        }

        /// <summary>
        /// Subset <paramref name="donorFont"/> to contain only the
        /// glyphs needed for the given codepoint set. Returns the
        /// subset font bytes, or null on any failure.
        ///
        /// <paramref name="retainGids"/> defaults to true: keeping
        /// original glyph ids lets the caller simply look up
        /// codepoint -> gid in the donor's existing cmap and write Tj
        /// operators in that gid space, without having to remap on
        /// the fly.
        ///
        /// The caller is responsible for embedding the returned bytes
        /// as an OpenType/TrueType font dict and for mapping
        /// codepoints to gids when it composes Tj operator strings.
        /// </summary>
        public static byte[]? Subset(
            byte[] donorFont,
            IEnumerable<int> codepoints,
            bool retainGids = true)
        {
            // The capability check comes after the cheap argument check, so a missing library
            // costs nothing for empty input.
            if (donorFont == null || donorFont.Length == 0) return null;
            if (!IsAvailable)                                return null;

            IntPtr blobPtr  = IntPtr.Zero;
            IntPtr facePtr  = IntPtr.Zero;
            IntPtr inputPtr = IntPtr.Zero;
            IntPtr newFace  = IntPtr.Zero;
            IntPtr outBlob  = IntPtr.Zero;
            IntPtr dataPtr  = IntPtr.Zero;

            try
            {
                // The bytes are copied to unmanaged memory so HarfBuzz gets a stable pointer that
                // the GC will not move.
                dataPtr = Marshal.AllocHGlobal(donorFont.Length);
                Marshal.Copy(donorFont, 0, dataPtr, donorFont.Length);

                blobPtr = hb_blob_create(
                    dataPtr, (uint)donorFont.Length,
                    HB_MEMORY_MODE_DUPLICATE,
                    IntPtr.Zero, IntPtr.Zero);

                if (blobPtr == IntPtr.Zero) return null;

                facePtr = hb_face_create(blobPtr, 0);
                if (facePtr == IntPtr.Zero) return null;

                inputPtr = hb_subset_input_create_or_fail();
                if (inputPtr == IntPtr.Zero) return null;

                // This set is owned by the input and is freed with it, so it is not destroyed
                // separately.
                IntPtr unicodeSet = hb_subset_input_unicode_set(inputPtr);
                if (unicodeSet == IntPtr.Zero) return null;

                bool anyAdded = false;
                foreach (var cp in codepoints)
                {
                    // Negative codepoints are skipped. If none remain, null is returned instead of
                    // an empty font.
                    if (cp < 0) continue;
                    hb_set_add(unicodeSet, (uint)cp);
                    anyAdded = true;
                }
                if (!anyAdded) return null;

                // Without this flag HarfBuzz compacts and renumbers gids.
                if (retainGids)
                    hb_subset_input_set_flags(inputPtr, (uint)HbSubsetFlags.RETAIN_GIDS);

                // This fails, returning null, when HarfBuzz cannot produce a subset.
                newFace = hb_subset_or_fail(facePtr, inputPtr);
                if (newFace == IntPtr.Zero) return null;

                outBlob = hb_face_reference_blob(newFace);
                if (outBlob == IntPtr.Zero) return null;

                IntPtr outPtr = hb_blob_get_data(outBlob, out uint outLen);
                if (outPtr == IntPtr.Zero || outLen == 0) return null;

                var result = new byte[outLen];
                // The data is copied out before the finally block destroys the blob that owns it.
                Marshal.Copy(outPtr, result, 0, (int)outLen);
                return result;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Release runs in reverse order of creation. Each handle is freed only if it was
                // obtained, so an early return leaks nothing.
                if (outBlob  != IntPtr.Zero) hb_blob_destroy(outBlob);
                if (newFace  != IntPtr.Zero) hb_face_destroy(newFace);
                if (inputPtr != IntPtr.Zero) hb_subset_input_destroy(inputPtr);
                if (facePtr  != IntPtr.Zero) hb_face_destroy(facePtr);
                if (blobPtr  != IntPtr.Zero) hb_blob_destroy(blobPtr);
                if (dataPtr  != IntPtr.Zero) Marshal.FreeHGlobal(dataPtr);
            }
        }
    }
}
