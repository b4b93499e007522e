/*
 * Declares COM interop signatures for the Windows URL security manager and zone manager, plus the
 * registry-location enum that several zone manager calls take as a plain UInt32. No instances are
 * created here: callers obtain a COM object and cast it to one of these interfaces. Every method
 * keeps PreserveSig, so failures come back as HRESULT integers that callers must check rather than
 * as exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace LanleTix
{
    /// <summary>
    /// Chained initialisers give DEFAULT 0, HKLM 1 and HKCU 2, the values passed as urlZoneReg to
    /// choose where zone policy is read or written.
    /// </summary>
    public enum URLZONEREG
    {
        URLZONEREG_DEFAULT = 0,
        URLZONEREG_HKLM = URLZONEREG_DEFAULT + 1,
        URLZONEREG_HKCU = URLZONEREG_HKLM + 1
    }

    /// <summary>
    /// Both interfaces derive only from IUnknown, so calls bind by vtable slot: members must stay
    /// in this exact order, and adding, removing or reordering one shifts every later call onto the
    /// wrong native method.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9EE-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetSecurityManager
    {
        /// <summary>
        /// PreserveSig returns the HRESULT unchanged: zero or positive means success, negative
        /// means failure, and no exception is thrown.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetSecuritySite([In] IntPtr pSite);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetSecuritySite([Out] IntPtr pSite);

        /// <summary>
        /// The URL is marshalled as a UTF-16 string, and pdwZone is meaningful only when the
        /// returned HRESULT signals success.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int MapUrlToZone([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, out UInt32 pdwZone, UInt32 dwFlags);

        /// <summary>
        /// The caller supplies the buffer and passes its capacity in pcbSecurityId, which the call
        /// updates to the number of bytes written.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetSecurityId(
            [MarshalAs(UnmanagedType.LPWStr)] string pwszUrl,
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] pbSecurityId, ref uint pcbSecurityId, UInt32 dwReserved);

        /// <summary>
        /// The resulting policy comes back through a single out byte, with cbPolicy giving its
        /// size.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int ProcessUrlAction(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl,
            UInt32 dwAction, out byte pPolicy, UInt32 cbPolicy, byte pContext, UInt32 cbContext, UInt32 dwFlags,
            UInt32 dwReserved);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryCustomPolicy(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl,
            ref Guid guidKey, ref byte ppPolicy, ref uint pcbPolicy, ref byte pContext, UInt32 cbContext,
            UInt32 dwReserved);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetZoneMapping(UInt32 dwZone, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszPattern, UInt32 dwFlags);

        /// <summary>
        /// On success ppenumString enumerates the URL patterns mapped to the given zone.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetZoneMappings(UInt32 dwZone, out UCOMIEnumString ppenumString, UInt32 dwFlags);
    }

    /// <summary>
    /// Same vtable-order rule as the security manager interface: declaration order must match the
    /// native layout.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79eac9ef-baf9-11ce-8c82-00aa004ba90b")]
    public interface IInternetZoneManager
    {
        [PreserveSig]
        int GetZoneAttributes(UInt32 dwZone, ref ZoneAttributes pZoneAttributes);

        [PreserveSig]
        int SetZoneAttributes(UInt32 dwZone, ref ZoneAttributes pZoneAttributes);

        /// <summary>
        /// On success ppPolicy receives an unmanaged pointer and pcbPolicy its byte length.
        /// </summary>
        [PreserveSig]
        int GetZoneCustomPolicy(
            UInt32 dwZone,
            ref Guid guidKey,
            out IntPtr ppPolicy,
            ref UInt32 pcbPolicy,
            UInt32 urlZoneReg);

        [PreserveSig]
        int SetZoneCustomPolicy(UInt32 dwZone, ref Guid guidKey, IntPtr pPolicy, UInt32 cbPolicy, UInt32 urlZoneReg);

        [PreserveSig]
        int GetZoneActionPolicy(UInt32 dwZone, UInt32 dwAction, IntPtr pPolicy, UInt32 cbPolicy, UInt32 urlZoneReg);

        [PreserveSig]
        int SetZoneActionPolicy(UInt32 dwZone, UInt32 dwAction, IntPtr pPolicy, UInt32 cbPolicy, UInt32 urlZoneReg);

        [PreserveSig]
        int PromptAction(UInt32 dwAction, HandleRef hwndParent, System.Text.StringBuilder pwszUrl,
            System.Text.StringBuilder pwszText, UInt32 dwPromptFlags);

        [PreserveSig]
        int LogAction(UInt32 dwAction, System.Text.StringBuilder pwszUrl, System.Text.StringBuilder pwszText,
            UInt32 dwLogFlags);

        /// <summary>
        /// Returns an enumerator handle and a zone count; read zones with GetZoneAt using indexes 0
        /// to count-1, then release the handle with DestroyZoneEnumerator.
        /// </summary>
        [PreserveSig]
        int CreateZoneEnumerator(ref UInt32 pdwEnum, ref UInt32 pdwCount, UInt32 dwFlags);

        [PreserveSig]
        int GetZoneAt(UInt32 dwEnum, UInt32 dwIndex, ref UInt32 pdwZone);

        [PreserveSig]
        int DestroyZoneEnumerator(UInt32 dwEnum);

        [PreserveSig]
        int CopyTemplatePoliciesToZone(UInt32 dwTemplate, UInt32 dwZone, UInt32 dwReserved);
    }

}
