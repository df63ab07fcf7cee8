using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

/// <summary>
/// Starts OneNote if needed, focuses it, and types text through SendKeys in PowerShell. The calling
/// thread is blocked throughout.
/// </summary>
public class WindowsOneNoteHelper : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Delay (seconds) after focusing OneNote before typing text.")]
    public float activationDelay = 0.8f;
    [Tooltip("Show debug logs in the Unity console.")]
    public bool enableLogging = true;

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    public static WindowsOneNoteHelper instance;
    private void Awake()
    {
        // The first instance is kept; later ones do not replace it.
        if (instance == null)
        {
            instance = this;
            if (enableLogging) UnityEngine.Debug.Log("[OneNoteHelper] Initialized.");
        }
    }

    // CHECK ONENOTE INSTALLED
    public static bool IsOneNoteInstalled()
    {
        // Only these four paths are checked; OneNote installed anywhere else counts as absent.
        // Keep this list the same as in GetOneNotePath.
        string[] oneNotePaths = {
            @"C:\Program Files\Microsoft Office\root\Office16\ONENOTE.EXE",
            @"C:\Program Files (x86)\Microsoft Office\root\Office16\ONENOTE.EXE",
            @"C:\Program Files\Microsoft Office\Office16\ONENOTE.EXE",
            @"C:\Program Files (x86)\Microsoft Office\Office16\ONENOTE.EXE"
        };

        foreach (string path in oneNotePaths)
        {
            if (System.IO.File.Exists(path))
                return true;
        }
        return false;
    }

    
    // MAIN API
    
    public void AddTextToOneNote(string text)
    {
        if (string.IsNullOrEmpty(text)) { UnityEngine.Debug.LogWarning("[OneNoteHelper] No text provided."); return; }
        if (!IsOneNoteInstalled()) { UnityEngine.Debug.LogError("[OneNoteHelper] OneNote 2016/Desktop not found."); return; }

        try
        {
            var processes = System.Diagnostics.Process.GetProcessesByName("ONENOTE");
            if (processes.Length == 0)
            {
                string oneNotePath = GetOneNotePath();
                if (!string.IsNullOrEmpty(oneNotePath))
                {
                    System.Diagnostics.Process.Start(oneNotePath)?.Dispose();
                    if (enableLogging) UnityEngine.Debug.Log("[OneNoteHelper] Starting OneNote...");
                    // A fixed 2 s wait. If no ONENOTE process exists afterwards, the error branch
                    // below runs.
                    Thread.Sleep(2000);
                    processes = System.Diagnostics.Process.GetProcessesByName("ONENOTE");
                }
            }

            if (processes.Length > 0)
            {
                // Only the first process is used. Its handle is zero while it has no main window,
                // which leads to the warning branch.
                IntPtr oneNoteWindow = processes[0].MainWindowHandle;
                if (oneNoteWindow != IntPtr.Zero)
                {
                    SetForegroundWindow(oneNoteWindow);
                    // activationDelay is in seconds; 0.8 becomes an 800 ms sleep.
                    Thread.Sleep((int)(activationDelay * 1000));
                    if (SendKeysViaPowerShell(text) && enableLogging) UnityEngine.Debug.Log("[OneNoteHelper] Sent text: " + text);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("[OneNoteHelper] Could not get OneNote window handle.");
                }
            }
            else
            {
                UnityEngine.Debug.LogError("[OneNoteHelper] Unable to start or find OneNote.");
            }
            foreach (var process in processes) process.Dispose();
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError("[OneNoteHelper] Error sending text: " + e.Message);
        }
    }

    // CORE HELPERS
    private string GetOneNotePath()
    {
        string[] oneNotePaths = {
            @"C:\Program Files\Microsoft Office\root\Office16\ONENOTE.EXE",
            @"C:\Program Files (x86)\Microsoft Office\root\Office16\ONENOTE.EXE",
            @"C:\Program Files\Microsoft Office\Office16\ONENOTE.EXE",
            @"C:\Program Files (x86)\Microsoft Office\Office16\ONENOTE.EXE"
        };

        foreach (string path in oneNotePaths)
            if (System.IO.File.Exists(path))
                return path;
        return null;
    }

    private bool SendKeysViaPowerShell(string text)
    {
        // SendKeys treats + ^ % ~ ( ) { } [ ] as commands, so each is wrapped in braces to type it
        // literally, e.g. "a+b" becomes "a{+}b". Quotes, ' and the typographic ones PowerShell also
        // reads as ', are doubled afterwards for the PowerShell literal.
        string escapedText = Regex.Replace(Regex.Replace(text, @"[+^%~(){}\[\]]", "{$0}"), "['\u2018\u2019\u201A\u201B]", "$0$0");
        string cmd = "Add-Type -AssemblyName System.Windows.Forms; [System.Windows.Forms.SendKeys]::SendWait('" + escapedText + "')";
        using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = "-NoProfile -ExecutionPolicy Bypass -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(cmd)),
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        }))
        {
            // Blocks until SendWait has typed everything. The using block disposes the process
            // handle. A failed script is logged with its error output and not taken as sent.
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) UnityEngine.Debug.LogError("[OneNoteHelper] Typing failed: " + error);
            return process.ExitCode == 0;
        }
    }
}
