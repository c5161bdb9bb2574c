/*
 * Lets items be passed through native code as opaque pointers. Handle pins the object on first use
 * with a GCHandle and returns it as an IntPtr, FromHandle turns such a pointer back into the item,
 * and Destroy frees the handle. Name, Tag and BeginGroup hold plain data, and subclasses supply
 * IsEnabled.
 */
using System;

namespace DALLATIX
{
    public abstract class PSAItem
    {
        public static PSAItem FromHandle(IntPtr handle)
        {
            // A zero pointer maps to null.
            if (IntPtr.Zero.Equals(handle))
                return null;
            else
            {
                Object o = System.Runtime.InteropServices.GCHandle.FromIntPtr(handle).Target;
                // A target of any other type also yields null, so callers get null rather than a
                // cast exception.
                if (o is PSAItem)
                    return o as PSAItem;
                else
                    return null;
            }
        }

        public PSAItem(string name)
        {
            beginGroup = false;
            tag = 0;
            Name = name;
        }

        public void Destroy()
        {
            handle.Free();
        }

        public IntPtr Handle
        {
            get 
            {
                // The handle is allocated only on the first read, so later reads return the same
                // pointer value and keep the item reachable until Destroy frees it.
                if (!handle.IsAllocated)
                    handle = System.Runtime.InteropServices.GCHandle.Alloc(this);
                return System.Runtime.InteropServices.GCHandle.ToIntPtr(handle);
            }
        }

        private System.Runtime.InteropServices.GCHandle handle;

        public bool BeginGroup
        {
            set { beginGroup = value; }
            get { return beginGroup; }
        }

        public abstract bool IsEnabled
        {
            get;
            set;
        }

        public int Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private bool beginGroup;
        private int tag;
        private string name;
    }
}
