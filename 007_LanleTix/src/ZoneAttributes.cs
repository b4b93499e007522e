/*
 * Mirrors the native ZONEATTRIBUTES layout field by field, so the struct can be marshalled to and
 * from urlmon.
 */
using System.Runtime.InteropServices;

namespace LanleTix
{
    /// <summary>urlmon ZONEATTRIBUTES: the settings of one Internet Explorer security zone.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ZoneAttributes
    {
        public uint cbSize;
        /// <summary>
        /// ByValTStr embeds a fixed buffer of 260 UTF-16 characters in the struct, so longer text
        /// is cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
        public string szDescription;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szIconPath;
        public uint dwTemplateMinLevel;
        public uint dwTemplateRecommended;
        public uint dwTemplateCurrentLevel;
        public uint dwFlags;
    }
}
