/*
 * Wraps a native data-source item number object through ToLogic: the constructor creates it, the
 * properties read and write it through the native pointer, and Dispose frees it. A GCHandle is
 * allocated only when Handle is first read, and FromHandle maps that pointer back to this wrapper
 * until Dispose frees the handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace DALLATIX
{
    class DataSourceItemNum : IDisposable
    {
	private IntPtr itemNum;
        private GCHandle handle;

        public DataSourceItemNum()
        {
            itemNum = ToLogic.CreateDataSourceItemNum();
        }

        public void Dispose()
	{
	    // Zeroing the pointer makes a second Dispose skip the native free, and the IsAllocated
	    // check does the same for the handle.
	    if(!itemNum.Equals(IntPtr.Zero))
	    {
		ToLogic.FreeDataSourceItemNum(itemNum);
		itemNum = IntPtr.Zero;
	    }
	    if(handle.IsAllocated)
	    {
		handle.Free();
	    }
	}

        static public DataSourceItemNum FromHandle(IntPtr handle)
        {
            return (DataSourceItemNum)GCHandle.FromIntPtr(handle).Target;
        }

        public void SetItemNum(int value, IntPtr dataSource)
        {
            ToLogic.SetDataSourceItemNum(itemNum, value, dataSource);
        }

        /// <summary>
        /// Allocates the handle lazily, so a wrapper whose Handle is never read holds no GCHandle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                if (!handle.IsAllocated)
                {
                    handle = GCHandle.Alloc(this);
                }

                return GCHandle.ToIntPtr(handle);
            }
        }

        public int Value
        {
            get
            {
	        return ToLogic.GetDataSourceItemNumValue(itemNum);
            }

            set
            {
                ToLogic.SetDataSourceItemNumValue(itemNum, value);
            }
        }

        public IntPtr DataSource
        {
            get
            {
                return ToLogic.GetDataSourceItemNumDataSource(itemNum);
            }
        }

        public IntPtr Object
        {
            get
            {
                return itemNum;
            }
        }
    }
}
