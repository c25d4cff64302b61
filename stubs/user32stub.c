/*
 * user32stub.c - a stand-in of the Windows user32 calls for Mono.
 *
 * The plug-in declares a few user32.dll functions with DllImport (MainControl.cs, Win32.cs,
 * used by BufferedTreeView.cs). On Linux there is no user32.dll, so AssignDB.dll.config maps
 * user32.dll to this library (libuser32stub.so), built by Stubs.csproj with
 *     gcc -shared -fPIC -o libuser32stub.so user32stub.c
 * Every function does the plainest harmless thing: nothing, and returns 0 / NULL / FALSE
 * (EndPaint returns TRUE). Signatures follow the managed declarations.
 */
#include <stdint.h>

/* Win32.RECT, Win32.SCROLLINFO and Win32.PAINTSTRUCT are only passed through; never touched. */

/* MainControl.GetScrollPos(int hWnd, int nBar): no scroll position, so 0. */
int GetScrollPos(int hWnd, int nBar) { (void)hWnd; (void)nBar; return 0; }

/* MainControl.SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw): the previous position, 0. */
int SetScrollPos(void *hWnd, int nBar, int nPos, int bRedraw)
{ (void)hWnd; (void)nBar; (void)nPos; (void)bRedraw; return 0; }

/* Win32.SendMessage(IntPtr, int, IntPtr, IntPtr) and (IntPtr, int, int, ref RECT): 0. */
intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{ (void)hWnd; (void)msg; (void)wParam; (void)lParam; return 0; }

/* Win32.GetUpdateRect: 0 means "no update region", so the caller skips its own painting. */
int GetUpdateRect(void *hWnd, void *rect, int erase) { (void)hWnd; (void)rect; (void)erase; return 0; }

/* Win32.GetWindowRect: FALSE (failed); the rect is left as it is. */
int GetWindowRect(void *hWnd, void *rect) { (void)hWnd; (void)rect; return 0; }

/* Win32.BeginPaint: does nothing, returns a NULL device context. */
void *BeginPaint(void *hWnd, void *paintStruct) { (void)hWnd; (void)paintStruct; return 0; }

/* Win32.EndPaint: does nothing, returns TRUE. */
int EndPaint(void *hWnd, void *paintStruct) { (void)hWnd; (void)paintStruct; return 1; }

/* Win32.GetScrollInfo: FALSE (no scroll bar); the struct is left as it is. */
int GetScrollInfo(void *hWnd, int n, void *scrollInfo) { (void)hWnd; (void)n; (void)scrollInfo; return 0; }

/* Win32.SetScrollInfo: the current position, 0. */
int SetScrollInfo(void *hWnd, int n, void *scrollInfo, int redraw)
{ (void)hWnd; (void)n; (void)scrollInfo; (void)redraw; return 0; }
