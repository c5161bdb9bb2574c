/*
 * Keeps a pool of reusable string holders used as a stack. Push takes the next pooled holder and
 * resets it to ANSI; a caller reads its Handle, SetString decodes the text at a pointer, and Pop
 * frees the handle and returns that text. Pushes and pops must nest last-in first-out, because
 * currentString is the only record of depth.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DALLATIX
{
    // This class converts one or more incoming strings to C#
    // strings.
    class UIString
    {
        private string s;
        public bool Utf8 { set { if (value) encoding = Encoding.UTF8; } }
        public bool Unicode { set { if (value) encoding = Encoding.UNICODE; } }
        private GCHandle h;
        private Encoding encoding;
        static UTF8Encoding encode;

        /// <summary>
        /// Grows only when Push finds every pooled holder in use; popped holders stay in the list
        /// for reuse.
        /// </summary>
        static List<UIString> UIStrings;
        static int currentString;

        public static UIString Push()
        {
            if (UIStrings == null)
            {
                UIStrings = new List<UIString>();
            }
            UIString s;
            if (currentString == UIStrings.Count)
            {
                s = new UIString();
                UIStrings.Add(s);
            }
            else
            {
                s = UIStrings[currentString];
            }
            // Each Push resets the encoding to ANSI, so Utf8 or Unicode has to be set after Push,
            // for each use; setting either one to false changes nothing.
            s.encoding = Encoding.ANSI;

            currentString++;

            return s;
        }

        public static string Pop()
        {
            // A Pop without a matching Push indexes -1 and throws.
            var s = UIStrings[--currentString];
            if (s.h.IsAllocated)
            {
                s.h.Free();
            }

            return s.s;
        }

        public IntPtr Handle
        {
            get
            {
                // Each read allocates a new GCHandle to this object and replaces h; Pop frees the
                // one held in h.
                h = GCHandle.Alloc(this);
                return GCHandle.ToIntPtr(h);
            }
        }

        public void SetString(IntPtr p, int length)
        {
            unsafe
            {
                // ANSI and UNICODE read up to the first null and ignore length, while only UTF8
                // uses length: for example, length 3 copies bytes 0, 1 and 2.
                switch (encoding)
                {
                    case Encoding.ANSI:
                        s = Marshal.PtrToStringAnsi(p);
                        break;
                    case Encoding.UTF8:
                        byte[] bytes = new byte[length];
                        for (int i = 0; i < length; i++)
                        {
                            bytes[i] = Marshal.ReadByte(p,i);
                        }
                        if (encode == null)
                        {
                            encode = new UTF8Encoding();
                        }
                        s = encode.GetString(bytes);
                        break;
                    case Encoding.UNICODE:
                        s = Marshal.PtrToStringUni(p);
                        break;
                }
            }
        }

        /// <summary>
        /// Inside UIString this enum hides System.Text.Encoding, so the UTF-8 decoder is created
        /// under its own name, UTF8Encoding.
        /// </summary>
        enum Encoding
        {
            ANSI,
            UTF8,
            UNICODE
        }
    }
}
