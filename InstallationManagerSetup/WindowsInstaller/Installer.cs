/*
 * Declares the Windows Installer automation object, used through IDispatch. OpenDatabase opens a
 * package and returns a Database, CreateRecord builds parameter records, and ProductState and
 * ProductInfo query installed products by product code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller {
    [Guid("000C1090-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Installer {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Database OpenDatabase([In][MarshalAs(UnmanagedType.BStr)] string DatabasePath, [In][MarshalAs(UnmanagedType.Struct)] object OpenMode);
        /// <summary>
        /// The new record has data fields numbered from 1 up to Count.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Record CreateRecord([In] int Count);
        /// <summary>
        /// Returns the product's installation state as a Windows Installer state value, for example
        /// 5 when installed and -1 when unknown.
        /// </summary>
        [DispId(17)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int ProductState([In][MarshalAs(UnmanagedType.BStr)] string Product);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(18)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        string ProductInfo([In][MarshalAs(UnmanagedType.BStr)] string Product, [In][MarshalAs(UnmanagedType.BStr)] string Attribute);
    }
}
