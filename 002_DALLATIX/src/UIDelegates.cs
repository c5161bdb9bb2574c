/*
 * Declares delegate types for native callbacks. One passes a handle, a pointer and a length and
 * returns nothing. The others pass an int id plus zero to seven raw pointers and return an int.
 */
using System;

namespace DALLATIX
{
    // The callbacks handed to x1lib by RegisterUICallbacks, in the form of the FromLogic methods
    // they wrap.
    public delegate void SetUIStringDelegate(IntPtr handle, IntPtr p, int length);
    /// <summary>
    /// Pointer arguments arrive unmarshalled, so the receiving method must read them itself.
    /// </summary>
    public delegate int UIMethodNoArgsDelegate(int id);
    public delegate int UIMethodOneArgDelegate(int id, IntPtr arg1);
    public delegate int UIMethodTwoArgsDelegate(int id, IntPtr arg1, IntPtr arg2);
    public delegate int UIMethodThreeArgsDelegate(int id, IntPtr arg1, IntPtr arg2, IntPtr arg3);
    public delegate int UIMethodFourArgsDelegate(int id, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4);
    public delegate int UIMethodFiveArgsDelegate(int id, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, IntPtr arg5);
    public delegate int UIMethodSixArgsDelegate(int id, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, IntPtr arg5, IntPtr arg6);
    public delegate int UIMethodSevenArgsDelegate(int id, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, IntPtr arg5, IntPtr arg6, IntPtr arg7);
}
