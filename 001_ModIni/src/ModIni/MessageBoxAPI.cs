/*
 * Exposes the Win32 MessageBox function from user32.dll as Show, along with modality and icon flag
 * constants. These are combined with bitwise OR to form its type argument.
 */
using System;
using System.Runtime.InteropServices;

namespace ModIni
{
    public class MessageBoxAPI
    {
        [DllImport("user32.dll", EntryPoint = "MessageBox")]
        public static extern int Show(UInt32 HWnd, string text, string caption, UInt32 type);

        public const UInt32 MB_SYSTEMMODAL = 0x00001000;

        public const UInt32 MB_APPLMODAL = 0x00000000;

        public const UInt32 MB_TASKMODAL = 0x00002000;

        public const UInt32 MB_ICONASTERISK = 0x00000040;

        public const UInt32 MB_ICONEXCLAMATION = 0x00000030;

        public const UInt32 MB_ICONHAND = 0x00000010;

        /// <summary>
        /// Covers every icon bit, so ANDing a type value with this mask isolates its icon flag.
        /// </summary>
        public const UInt32 MB_ICONMASK = 0x000000F0;

        public const UInt32 MB_ICONQUESTION = 0x00000020;
    }
}
