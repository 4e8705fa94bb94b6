/*
 * Declares the Windows Installer Database interface, used through IDispatch. OpenView prepares an
 * SQL query on an opened package and returns a View to execute and fetch rows from.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller {
    [Guid("000C109D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CompilerGenerated]
    [ComImport]
    public interface Database {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        View OpenView([In][MarshalAs(UnmanagedType.BStr)] string Sql);
    }
}
