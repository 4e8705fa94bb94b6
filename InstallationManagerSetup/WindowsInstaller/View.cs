/*
 * Declares the Windows Installer View interface. A view from Database.OpenView is executed, read
 * row by row with Fetch and then closed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller {
    [CompilerGenerated]
    [Guid("000C109C-0000-0000-C000-000000000046")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface View {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Execute([In][Optional][MarshalAs(UnmanagedType.Interface)] Record Params);
        /// <summary>
        /// Returns the next row as a Record, or null once all rows have been read, so callers loop
        /// until null.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        Record Fetch();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        void Close();
    }
}
