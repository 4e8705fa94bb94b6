/*
 * Declares the Windows Installer Record interface, which carries query parameters into a View and
 * rows back out of it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller {
    [Guid("000C1093-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CompilerGenerated]
    [ComImport]
    public interface Record {
        /// <summary>
        /// StringData reads or writes one field as text. Data fields start at index 1, and field 0
        /// is used by Windows Installer for a format string. FieldCount gives the highest data
        /// index.
        /// </summary>
        [IndexerName("StringData")]
        [DispId(1)]
        string this[[In] int Field] {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0)]
        int FieldCount {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(0)]
            get;
        }
    }
}
