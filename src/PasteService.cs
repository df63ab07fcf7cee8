using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Inserts text into Word in this order: find and focus a Word window, a COM insert through
/// PowerShell, clipboard plus WM_PASTE, and typed input last. Every step blocks the calling thread.
/// </summary>
public static class PasteService
{
    private static IntPtr _lastNonUnityHwnd = IntPtr.Zero;
    /// <summary>
    /// Read once when the type initializes, so UpdateForeground can tell this process's own windows
    /// from the user's target window.
    /// </summary>
    private static uint _unityPid = GetCurrentProcessId();
    private static readonly string[] WordBundleIdentifiers = { "com.microsoft.Word", "com.microsoft.Word.standalone.365", "com.microsoft.Office.Word" };
    private static readonly string[] OneNoteBundleIdentifiers = { "com.microsoft.onenote.mac", "com.microsoft.OneNote" };

    // Track the last non‑Unity window
    public static void UpdateForeground()
    {
        IntPtr hwnd = GetForegroundWindow();
        if (hwnd != IntPtr.Zero)
        {
            uint pid;
            GetWindowThreadProcessId(hwnd, out pid);
            // Only windows owned by another process are recorded. While this app has focus, the
            // last outside window stays the paste target.
            if (pid != _unityPid)
                _lastNonUnityHwnd = hwnd;
        }
    }

    // ---------- WINDOWS PowerShell COM insert (OneNote & Word only) ----------
    private static bool InsertWithPowerShell(string app, string text)
    {
        try
        {
            string command = "";
            // The text goes inside a PowerShell single-quoted string, where the only characters
            // needing escape are ' and the typographic quotes PowerShell also reads as ', each doubled.
            if (app == "Word")
                command = "$word = [Runtime.InteropServices.Marshal]::GetActiveObject('Word.Application'); $word.Selection.TypeText('" + System.Text.RegularExpressions.Regex.Replace(text, "['\u2018\u2019\u201A\u201B]", "$0$0") + "')";
            else if (app == "OneNote")
                command = "$onenote = New-Object -ComObject OneNote.Application; $xml = ''; $onenote.GetHierarchy('', [Microsoft.Office.Interop.OneNote.HierarchyScope]::hsPages, [ref]$xml); # NOTE: Here you need pageId where to insert text (OneNote COM requires it)";
            // -EncodedCommand takes Base64 of UTF-16LE (Encoding.Unicode), so the command needs no
            // quoting on the command line.
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-ExecutionPolicy Bypass -EncodedCommand " + Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(command)),
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(psi))
            {
                // The script is awaited: true only when it ran without error, so Insert falls back
                // to pasting and typing otherwise.
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(app + " paste failed: " + ex);
            return false;
        }
    }

    // ---------- WINDOWS Clipboard + WM_PASTE (fallback for any app) ----------
    private static bool SmartPasteWindows(string text)
    {
        // CF_UNICODETEXT needs NUL-terminated UTF-16, so the size is 2 bytes per char including
        // the terminator; "Hi" becomes 3 chars and 6 bytes.
        char[] chars = (text + "\0").ToCharArray();
        uint bytes = (uint)(chars.Length * 2);
        // GMEM_MOVEABLE is the allocation kind clipboard data handles use.
        IntPtr hMem = GlobalAlloc(GMEM_MOVEABLE, (UIntPtr)bytes);
        if (hMem == IntPtr.Zero) return false;
        IntPtr ptr = GlobalLock(hMem);
        // fixed pins the array during the copy. Building this needs unsafe code enabled in Player
        // Settings.
        unsafe { fixed (char* p = chars) Buffer.MemoryCopy(p, (void*)ptr, bytes, bytes); }
        GlobalUnlock(hMem);
        // The clipboard must be opened, owned by this app's window, and emptied before it takes
        // data. Once set, the system owns hMem; otherwise it is freed and typing takes over.
        bool set = OpenClipboard(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle) && EmptyClipboard() && SetClipboardData(CF_UNICODETEXT, hMem) != IntPtr.Zero;
        CloseClipboard();
        if (!set) { GlobalFree(hMem); return false; }
        if (_lastNonUnityHwnd != IntPtr.Zero)
        {
            // WM_PASTE goes to the window UpdateForeground last saw. Returning false when none
            // was recorded lets Insert fall back to typing.
            SendMessage(_lastNonUnityHwnd, WM_PASTE, IntPtr.Zero, IntPtr.Zero);
            return true;
        }
        return false;
    }

    // ---------- WINDOWS Emulated typing (all chars) ----------
    private static void TypeEmulationWindows(string text)
    {
        foreach (char c in text)
        {
            // KEYEVENTF_UNICODE with wVk 0 sends the UTF-16 unit in wScan, independent of the
            // keyboard layout; adding KEYEVENTF_KEYUP releases it.
            INPUT down = new INPUT { type = INPUT_KEYBOARD, U = new InputUnion { ki = new KEYBDINPUT { wVk = 0, wScan = c, dwFlags = KEYEVENTF_UNICODE } } };
            INPUT up = new INPUT { type = INPUT_KEYBOARD, U = new InputUnion { ki = new KEYBDINPUT { wVk = 0, wScan = c, dwFlags = KEYEVENTF_UNICODE | KEYEVENTF_KEYUP } } };
            SendInput(1, new INPUT[] { down }, Marshal.SizeOf(typeof(INPUT)));
            SendInput(1, new INPUT[] { up }, Marshal.SizeOf(typeof(INPUT)));
        }
    }

    // ---------- WINDOWS imports ----------
    [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
    private static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId")]
    private static extern uint GetCurrentProcessId();
    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll", EntryPoint = "SetClipboardData")]
    private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);
    [DllImport("user32.dll", EntryPoint = "OpenClipboard")]
    private static extern bool OpenClipboard(IntPtr hWndNewOwner);
    [DllImport("user32.dll", EntryPoint = "EmptyClipboard")]
    private static extern bool EmptyClipboard();
    [DllImport("user32.dll", EntryPoint = "CloseClipboard")]
    private static extern bool CloseClipboard();
    [DllImport("kernel32.dll", EntryPoint = "GlobalFree")]
    private static extern IntPtr GlobalFree(IntPtr hMem);
    [DllImport("kernel32.dll", EntryPoint = "GlobalAlloc")]
    private static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);
    [DllImport("kernel32.dll", EntryPoint = "GlobalLock")]
    private static extern IntPtr GlobalLock(IntPtr hMem);
    [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock")]
    private static extern bool GlobalUnlock(IntPtr hMem);
    [DllImport("user32.dll", EntryPoint = "FindWindow")]
    private static extern IntPtr FindWindow(string className, string windowName);
    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll", EntryPoint = "IsIconic")]
    private static extern bool IsIconic(IntPtr hWnd);
    [DllImport("user32.dll", EntryPoint = "SendInput", SetLastError = true)]
    private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

    private const int SW_RESTORE = 9;
    private const uint CF_UNICODETEXT = 13;
    private const uint GMEM_MOVEABLE = 0x0002;
    private const int WM_PASTE = 0x0302;
    private const uint INPUT_KEYBOARD = 1, KEYEVENTF_UNICODE = 0x0004, KEYEVENTF_KEYUP = 0x0002;

    private static IntPtr FindWordWindow()
    {
        IntPtr hwnd = GetForegroundWindow();
        uint pid; GetWindowThreadProcessId(hwnd, out pid);
        // If Word already has focus, its window is used as is. Otherwise two window class names
        // are searched in order.
        if (System.Diagnostics.Process.GetProcessById((int)pid).ProcessName.Contains("WINWORD"))
            return hwnd;
        IntPtr wordWin = FindWindow("OpusApp", null);
        if (wordWin == IntPtr.Zero) wordWin = FindWindow("Framework::CFrame", null);
        return wordWin;
    }

    /// <summary>
    /// Un-minimizes first, then makes up to 3 focus attempts. Worst case it blocks about 100 + 3 ×
    /// (50 + 100) = 550 ms.
    /// </summary>
    private static bool RestoreWindowFocus(IntPtr hwnd)
    {
        if (hwnd == IntPtr.Zero) return false;
        if (IsIconic(hwnd)) { ShowWindow(hwnd, SW_RESTORE); System.Threading.Thread.Sleep(100); }
        for (int i = 0; i < 3; i++)
        {
            if (SetForegroundWindow(hwnd))
            {
                System.Threading.Thread.Sleep(50);
                // A true result from SetForegroundWindow is not taken as proof, so the foreground
                // window is read back.
                if (GetForegroundWindow() == hwnd) return true;
            }
            System.Threading.Thread.Sleep(100);
        }
        return false;
    }

    // ---------- WINDOWS INPUT structs ----------
    [StructLayout(LayoutKind.Sequential)]
    struct INPUT { public uint type; public InputUnion U; }

    /// <summary>
    /// Explicit layout with the members at offset 0 mirrors the native union. The mouse member, its
    /// largest, is declared only so INPUT has the native size that SendInput checks.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct InputUnion { [FieldOffset(0)] public MOUSEINPUT mi; [FieldOffset(0)] public KEYBDINPUT ki; }

    [StructLayout(LayoutKind.Sequential)]
    struct MOUSEINPUT { public int dx, dy; public uint mouseData, dwFlags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    struct KEYBDINPUT { public ushort wVk, wScan; public uint dwFlags, time; public IntPtr dwExtraInfo; }

    // ---------- PUBLIC API ----------
    public static void Insert(string text, bool fallbackType = true)
    {
        // A missing or unfocusable Word window aborts with a warning before any insert is tried.
        IntPtr target = FindWordWindow();
        if (target == IntPtr.Zero)
        {
            Debug.LogWarning("Word window not found.");
            return;
        }

        if (!RestoreWindowFocus(target))
        {
            Debug.LogWarning("Failed to focus Word window.");
            return;
        }

        // PowerShell COM insert for word and onenote
        if (InsertWithPowerShell("Word", text)) return;
        // Reached when the Word script failed or could not be launched.
        if (InsertWithPowerShell("OneNote", text)) return;

        // && means paste is always tried first. Typing runs only when paste returned false and
        // fallbackType is set.
        if (!SmartPasteWindows(text) && fallbackType)
            TypeEmulationWindows(text);
    }
}
