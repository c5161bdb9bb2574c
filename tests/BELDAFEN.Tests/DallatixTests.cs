/*
 * Tests for DALLATIX's UIString slot stack and its tag-name rules. Each UIString test pushes
 * slots, fills them through Write the way the native callback would, and pops the strings back in
 * last-in, first-out order. The tag tests check Tags.IsValid and Tags.IsReserved against fixed
 * names.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DALLATIX;
using Xunit;

namespace BELDAFEN.Tests
{
    public class DallatixTests
    {
        // What x1lib does with a pushed slot: it calls back SetUIString (FromLogic), which resolves
        // the GCHandle and hands the native buffer to SetString.
        static void Write(IntPtr handle, byte[] bytes, int length)
        {
            // The bytes are copied to unmanaged memory so SetString reads a native pointer. The
            // memory is freed right after, so SetString must have taken what it needs by then.
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            ((UIString)GCHandle.FromIntPtr(handle).Target).SetString(p, length);
            Marshal.FreeHGlobal(p);
        }

        [Fact]
        public void SlotsDecodeAnsiUtf8AndUtf16AndPopInReverse()
        {
            IntPtr ansi = UIString.Push().Handle;
            UIString u = UIString.Push(); u.Utf8 = true;
            IntPtr utf8 = u.Handle;
            UIString w = UIString.Push(); w.Unicode = true;
            IntPtr wide = w.Handle;

            // Length 0 is passed for the ANSI and UTF-16 slots. Their bytes end in a zero, and the
            // test expects them to be read up to it.
            Write(ansi, Encoding.ASCII.GetBytes("name\0"), 0);
            // UTF-8 reads exactly length bytes: the "!" after them is not taken.
            Write(utf8, Encoding.UTF8.GetBytes("Grüße!"), Encoding.UTF8.GetByteCount("Grüße"));
            Write(wide, Encoding.Unicode.GetBytes("Ωmega\0"), 0);

            Assert.Equal("Ωmega", UIString.Pop());
            Assert.Equal("Grüße", UIString.Pop());
            Assert.Equal("name", UIString.Pop());
        }

        [Fact]
        public void ReusedSlotIsAnsiAgainAndKeepsItsOldStringUntilWritten()
        {
            UIString s = UIString.Push(); s.Unicode = true;
            Write(s.Handle, Encoding.Unicode.GetBytes("old\0"), 0);
            Assert.Equal("old", UIString.Pop());

            // Push is expected to hand back the very object just popped, with its Unicode flag
            // cleared but its old string kept.
            Assert.Same(s, UIString.Push());
            IntPtr unused = s.Handle;
            Assert.Equal("old", UIString.Pop());

            // The reused slot must now decode single-byte text, or "ab" would not come back.
            Write(UIString.Push().Handle, Encoding.ASCII.GetBytes("ab\0"), 0);
            Assert.Equal("ab", UIString.Pop());
        }

        [Theory]
        [InlineData("Tag42", true)]
        [InlineData("abcdefghijklmnopqrstuvwx", true)]
        [InlineData("abcdefghijklmnopqrstuvwxy", false)]
        [InlineData("", false)]
        [InlineData("my-tag", false)]
        [InlineData("café", false)]
        public void TagNameIsOneTo24AsciiLettersOrDigits(string tag, bool valid)
        {
            // The cases mark the bounds: 24 characters pass and 25 fail. An empty name, a hyphen
            // and the non-ASCII é also fail.
            Assert.Equal(valid, Tags.IsValid(tag));
        }

        [Fact]
        public void ReservedTagNamesPassIsValidButAreReservedInAnyCase()
        {
            // "NoContent" passes the syntax check, so reserved names are caught only by
            // IsReserved. That match ignores case ("DUPLICATE") but not extra letters
            // ("duplicates").
            Assert.True(Tags.IsValid("NoContent"));
            Assert.True(Tags.IsReserved("NoContent"));
            Assert.True(Tags.IsReserved("DUPLICATE"));
            Assert.False(Tags.IsReserved("duplicates"));
        }
    }
}
