/*
 * Declares User32 functions through P/Invoke, for sending window messages, reading window and
 * update rectangles, painting, and getting and setting scroll bar state. The nested structs mirror
 * the native RECT, SCROLLINFO and PAINTSTRUCT layouts, so their field order and sizes must not
 * change.
 */
using System;
using System.Runtime.InteropServices;

namespace Vector.CANalyzer.AssignDB
{
    internal class Win32
    {
        #region inner classes
        /// <summary>
        /// C# structs use sequential layout by default, so this field order must match the native
        /// left, top, right, bottom order.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        public struct SCROLLINFO
        {
            /// <summary>
            /// Per Win32, cbSize must hold the struct's size, for example from Marshal.SizeOf, and
            /// fMask selects which fields are read or written.
            /// </summary>
            public int cbSize;
            public int fMask;
            public int nMin;
            public int nMax;
            public int nPage;
            public int nPos;
            public int nTrackPos;
        }

        /// <summary>
        /// The eight Reserved ints fill the 32 bytes the native struct reserves at its end.
        /// </summary>
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public int fErase;
            public RECT rcPaint;
            public int fRestore;
            public int fIncUpdate;
            public int Reserved1;
            public int Reserved2;
            public int Reserved3;
            public int Reserved4;
            public int Reserved5;
            public int Reserved6;
            public int Reserved7;
            public int Reserved8;
        } 
        #endregion

        #region functions
        // Sends a message to given window 
        [DllImport("User32.dll", EntryPoint = "SendMessage", SetLastError = true)]
        public static extern IntPtr
            SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        // Overloaded function allowing RECT to be used instead of an IntPtr
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr
            SendMessage(IntPtr hWnd, int msg, int wParam, ref RECT r);

        /// <summary>
        /// Returns nonzero when the window has a non-empty update region; the erase flag asks
        /// Windows to erase the background.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetUpdateRect")]
        public static extern int GetUpdateRect(IntPtr hwnd, ref RECT rect, bool erase);

        /// <summary>
        /// With SetLastError enabled, Marshal.GetLastWin32Error gives the reason after a false
        /// return.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetWindowRect", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr handle, ref RECT rect);

        /// <summary>
        /// Each BeginPaint must be paired with an EndPaint on the same PAINTSTRUCT.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "BeginPaint")]
        public static extern IntPtr
            BeginPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

        [DllImport("User32.dll", EntryPoint = "EndPaint")]
        public static extern bool
            EndPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

        /// <summary>
        /// n selects which scroll bar is read, such as horizontal, vertical or a scroll bar
        /// control.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetScrollInfo")]
        public static extern int
            GetScrollInfo(IntPtr hWnd, int n, ref SCROLLINFO scrollInfo);

        /// <summary>
        /// The final bool tells Windows whether to redraw the scroll bar after the change.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetScrollInfo")]
        public static extern int
            SetScrollInfo(IntPtr hWnd, int n, ref SCROLLINFO scrollInfo, bool b); 
        #endregion
    }
}
