/*
 * Starts or attaches to the OneNote desktop program, connects to it through the OneNote COM
 * interop, and appends text to the page currently shown. CallOneNote chooses between attaching,
 * waiting for a leftover process, killing and restarting, or launching the executable.
 * InitializeOneNote then creates the COM object and, through CreatePageAtRuntime, detects the XML
 * namespace and adds a page when the first section is empty. AddTextToPage initializes first when
 * no COM object exists, then relies on the namespace that step detected. Static flags keep
 * concurrent calls from launching twice, and process polling runs on worker threads so the Unity
 * main thread keeps going.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using UnityEngine.UI;
using TMPro;
using Application = UnityEngine.Application;
using Microsoft.Office.Interop.OneNote;
using System.Diagnostics;
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Process = System.Diagnostics.Process;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

public class OneNoteHelper : MonoBehaviour
{
    /// <summary>
    /// Bound to the prefix one in every XPath query. CreatePageAtRuntime overwrites it with the
    /// detected namespace, which is null when detection fails.
    /// </summary>
    string currentNamespace = "http://schemas.microsoft.com/office/onenote/2013/onenote";

    /// <summary>
    /// Created by InitializeOneNote; ForceRestartOneNote releases it and sets it to null. A null
    /// value is what makes CallOneNote and AddTextToPage initialize again.
    /// </summary>
    private Microsoft.Office.Interop.OneNote.Application oneNoteApp;

    /// <summary>
    /// PlayerPrefs key under which CreatePageAtRuntime stores the id of a page it creates.
    /// </summary>
    private string pageIdKey = "PageID";

    public static OneNoteHelper instance;
    /// <summary>
    /// Static, so they are shared by every instance. isLaunchingOneNote is held for one launch in
    /// CallOneNote, and isWaitingForCleanup is held while WaitForOneNoteCleanup polls.
    /// </summary>
    private static bool isLaunchingOneNote = false;
    private static bool isWaitingForCleanup = false;

    /// <summary>
    /// user32.dll window functions. RestoreWindowFocus and InsertIntoOneNote use them to find the
    /// OneNote frame, restore it when minimized and bring it to the front.
    /// </summary>
    [DllImport("user32.dll")]
    static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

    [DllImport("user32.dll")]
    static extern bool IsWindowVisible(IntPtr hWnd);

    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
    [DllImport("user32.dll")]
    static extern IntPtr FindWindow(string className, string windowName);

    [DllImport("user32.dll")]
    static extern bool IsIconic(IntPtr hWnd);

    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// ShowWindow command that restores a minimized window to its previous size and position.
    /// </summary>
    const int SW_RESTORE = 9;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
    }

    /// <summary>
    /// Closes every process with one of four OneNote process names, then sweeps all processes for
    /// leftover OneNote-like names. Each process gets CloseMainWindow, a 500 ms wait and, if still
    /// alive, Kill; failures are logged per process and the loop continues. Because it is async
    /// void it cannot be awaited, so callers go on before the kill finishes; its continuations run
    /// on the calling context.
    /// </summary>
    public async void ForceKillOneNote()
    {
        try
        {
            UnityEngine.Debug.Log("Force killing all OneNote processes...");

            string[] oneNoteProcesses = { "ONENOTE", "ONENOTEM", "ONENOTEMIME", "ONENOTEIM" };
            bool killedAny = false;

            foreach (string processName in oneNoteProcesses)
            {
                try
                {
                    Process[] processes = Process.GetProcessesByName(processName);
                    foreach (Process process in processes)
                    {
                        try
                        {
                            UnityEngine.Debug.Log($"Killing process: {process.ProcessName} (ID: {process.Id})");

                            if (!process.HasExited)
                            {
                                // 先尝试优雅关闭
                                try
                                {
                                    process.CloseMainWindow();
                                }
                                catch
                                {
                                    // 忽略错误
                                }

                                // Task.Delay yields during the grace period instead of blocking
                                // the thread as WaitForExit would.
                                await Task.Delay(500);

                                // 强制杀死
                                if (!process.HasExited)
                                {
                                    try
                                    {
                                        process.Kill();
                                    }
                                    catch (Exception ex)
                                    {
                                        UnityEngine.Debug.LogWarning($"Failed to Kill process {process.ProcessName}: {ex.Message}");
                                    }

                                    await Task.Delay(100);
                                    UnityEngine.Debug.Log($"Force killed: {process.ProcessName}");
                                }
                                else
                                {
                                    UnityEngine.Debug.Log($"Gracefully closed: {process.ProcessName}");
                                }
                            }

                            // Set after the close attempt whether or not the process had already
                            // exited, which decides whether the 2-second pause below is taken.
                            killedAny = true;
                        }
                        catch (Exception ex)
                        {
                            UnityEngine.Debug.LogWarning($"Failed to kill {process.ProcessName}: {ex.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning($"Error getting processes for {processName}: {ex.Message}");
                }
            }

            // 额外的清理步骤：杀死任何可能残留的 OneNote 相关进程
            await KillAllOneNoteProcesses();

            if (killedAny)
            {
                UnityEngine.Debug.Log("OneNote processes force killed successfully");
                await Task.Delay(2000); // 给系统时间完全清理
            }
            else
            {
                UnityEngine.Debug.Log("No OneNote processes found to kill");
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Error in ForceKillOneNote: " + ex.Message);
        }
    }

    /// <summary>
    /// 杀死所有可能的 OneNote 相关进程
    /// </summary>
    private async Task KillAllOneNoteProcesses()
    {
        try
        {
            // 获取所有进程，查找名称中包含 OneNote 的进程
            Process[] allProcesses = Process.GetProcesses();

            foreach (Process process in allProcesses)
            {
                try
                {
                    string processName = process.ProcessName.ToUpper();

                    // 检查是否是 OneNote 相关进程
                    if (processName.Contains("ONENOTE") ||
                        processName.Contains("ONENOTEM") ||
                        (processName.Contains("NOTE") && processName.Contains("ONE")))
                    {
                        if (!process.HasExited)
                        {
                            UnityEngine.Debug.Log($"Killing leftover process: {process.ProcessName}");

                            try
                            {
                                process.Kill();
                                // Waits up to 1 s for the exit on a pool thread, so the awaiting
                                // thread is not blocked.
                                await Task.Run(() => process.WaitForExit(1000));
                            }
                            catch
                            {
                                // 忽略无法杀死的进程
                            }
                        }
                    }
                }
                catch
                {
                    // 忽略无法访问的进程
                }
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning($"Error in KillAllOneNoteProcesses: {ex.Message}");
        }
    }

    /// <summary>
    /// Clean kill than Call OneNote
    /// </summary>
    public async void ForceRestartOneNote()
    {
        try
        {
            UnityEngine.Debug.Log("Force restarting OneNote...");

            await Task.Run(() => ForceKillOneNoteInternal());

            await Task.Delay(3000);

            if (oneNoteApp != null)
            {
                try
                {
                    // Drops the runtime callable wrapper's reference count to zero, so the proxy
                    // to the killed process is not reused. Failures are ignored because the field
                    // is cleared either way.
                    Marshal.FinalReleaseComObject(oneNoteApp);
                }
                catch
                {

                }
                oneNoteApp = null;
            }

            CallOneNote(false);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Error in ForceRestartOneNote: " + ex.Message);
        }
    }

    /// <summary>
    /// Blocking counterpart of ForceKillOneNote, run on a worker thread by ForceRestartOneNote. It
    /// makes the same two passes, with WaitForExit(500) as the grace period and WaitForExit(1000)
    /// after each sweep kill. Errors are swallowed or logged, so it returns normally whatever is
    /// left running.
    /// </summary>
    private void ForceKillOneNoteInternal()
    {
        try
        {
            UnityEngine.Debug.Log("ForceKillOneNoteInternal (sync) running...");
            string[] names = { "ONENOTE", "ONENOTEM", "ONENOTEMIME", "ONENOTEIM" };

            foreach (var name in names)
            {
                try
                {
                    var procs = Process.GetProcessesByName(name);
                    foreach (var p in procs)
                    {
                        try
                        {
                            UnityEngine.Debug.Log($"(Internal) Killing process: {p.ProcessName} (ID: {p.Id})");
                            if (!p.HasExited)
                            {
                                try { p.CloseMainWindow(); } catch { }

                                // WaitForExit returns false when the process is still alive after
                                // 500 ms, which is the case that escalates to Kill.
                                if (!p.WaitForExit(500))
                                {
                                    try { p.Kill(); } catch { }
                                    p.WaitForExit(100);
                                    UnityEngine.Debug.Log($"(Internal) Force killed: {p.ProcessName}");
                                }
                                else
                                {
                                    UnityEngine.Debug.Log($"(Internal) Gracefully closed: {p.ProcessName}");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogWarning($"(Internal) Failed to kill {p.ProcessName}: {e.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning($"(Internal) Error getting processes for {name}: {ex.Message}");
                }
            }

            try
            {
                var all = Process.GetProcesses();
                foreach (var p in all)
                {
                    try
                    {
                        string proc = p.ProcessName.ToUpper();
                        if (proc.Contains("ONENOTE") || proc.Contains("ONENOTEM") || (proc.Contains("NOTE") && proc.Contains("ONE")))
                        {
                            if (!p.HasExited)
                            {
                                try { p.Kill(); } catch { }
                                p.WaitForExit(1000);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("ForceKillOneNoteInternal error: " + ex.Message);
        }
    }

    /// <summary>
    /// Chooses one action per call, in this order: force restart when asked; attach when a OneNote
    /// process is already alive; return when a launch or cleanup wait is under way; start a cleanup
    /// wait when a windowless OneNote process exists; otherwise launch the executable. Launching
    /// waits on a worker thread and then initializes the COM object on the calling context.
    /// </summary>
    public async void CallOneNote(bool forceKillFirst = false)
    {
        bool launching = false;
        try
        {
            if (forceKillFirst)
            {
                // Not awaited. ForceRestartOneNote comes back to CallOneNote(false) by itself once
                // the kill and the delay are done.
                ForceRestartOneNote();
                return;
            }

            if (IsOneNoteRunning())
            {
                UnityEngine.Debug.Log("OneNote is already running.");
                // A COM object that already exists is kept, so page creation runs only on the
                // first attach.
                if (oneNoteApp == null)
                {
                    InitializeOneNote();
                }
                return;
            }

            if (isLaunchingOneNote || isWaitingForCleanup)
            {
                UnityEngine.Debug.Log("OneNote is already launching or cleaning up. Please wait...");
                return;
            }

            if (IsOneNoteInCleanup())
            {
                UnityEngine.Debug.Log("OneNote is cleaning up. Waiting for completion...");
                isWaitingForCleanup = true;

                // Fire-and-forget: the returned Task is discarded and CallOneNote returns at once.
                // The wait catches its own exceptions.
                WaitForOneNoteCleanup();
                return;
            }

            isLaunchingOneNote = launching = true;

            UnityEngine.Debug.Log("OneNote is not running. Launching...");

            string executablePath = GetOneNotePath();

            if (!string.IsNullOrEmpty(executablePath) && File.Exists(executablePath))
            {

                try
                {
                    // Dispose only frees the Process handle; the started program keeps running.
                    // Process.Start can return null, which the null-conditional call covers.
                    Process.Start(executablePath)?.Dispose();
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogError($"Failed to start OneNote: {ex.Message}");
                    return;
                }

                // Polling can block for about 22 s, so it runs on a pool thread; the await resumes
                // on the calling context before InitializeOneNote.
                await Task.Run(() => WaitForOneNoteStartInternal());

                InitializeOneNote();
            }
            else
            {
                UnityEngine.Debug.LogError("OneNote executable not found.");
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError("Error in CallOneNote: " + ex.Message);
        }
        finally
        {
            // Runs on every exit path, so the flag cannot stay set after a failed launch. Only the
            // call that set it clears it, so a call turned away does not free a launch in progress.
            if (launching) isLaunchingOneNote = false;
        }
    }

    /// <summary>
    /// 检查 OneNote 是否在清理过程中
    /// </summary>
    private bool IsOneNoteInCleanup()
    {
        try
        {
            Process[] processes = Process.GetProcesses();

            foreach (Process process in processes)
            {
                if (process.ProcessName.ToUpper().Contains("ONENOTE"))
                {
                    // 如果进程存在但没有主窗口，可能正在清理
                    if (process.MainWindowHandle == IntPtr.Zero && !process.HasExited)
                    {
                        return true;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogWarning($"Error checking cleanup state: {ex.Message}");
        }

        return false;
    }

    /// <summary>
    /// Polls once per second for up to 5 s. If cleanup persists, elapsed runs 1000, 2000 and so on
    /// up to 5000, the loop ends on the time test without checking again, and a forced restart
    /// follows. If cleanup ends after two checks, elapsed is 2000 and OneNote is launched.
    /// </summary>
    private async Task WaitForOneNoteCleanup()
    {
        try
        {
            int maxWaitTime = 5000;
            int waitInterval = 1000;
            int elapsed = 0;

            while (elapsed < maxWaitTime && IsOneNoteInCleanup())
            {
                await Task.Delay(waitInterval);
                elapsed += waitInterval;
            }

            if (elapsed >= maxWaitTime)
            {
                UnityEngine.Debug.Log("Cleanup timeout - forcing kill");
                ForceRestartOneNote();
            }
            else
            {
                // Cleared first, or CallOneNote would see the wait still running and not launch.
                isWaitingForCleanup = false;
                CallOneNote(false);
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"Error waiting for cleanup: {ex.Message}");
        }
        finally
        {
            // Also clears the flag on the timeout and exception paths, so a later CallOneNote is
            // not turned away.
            isWaitingForCleanup = false;
        }
    }

    /// <summary>
    /// True when any live process has one of the four exact names. A lookup that throws for one
    /// name is skipped and the next name is tried.
    /// </summary>
    private bool IsOneNoteRunning()
    {
        string[] processNames = { "ONENOTE", "ONENOTEM", "ONENOTEMIME", "ONENOTEIM" };

        foreach (string processName in processNames)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);

                foreach (Process process in processes)
                {
                    if (!process.HasExited)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first ONENOTE.EXE that exists among four Office16 locations, checking the 32-bit
    /// Program Files under root first, or null when none exists.
    /// </summary>
    private string GetOneNotePath()
    {
        string[] possiblePaths = {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft Office", "root", "Office16", "ONENOTE.EXE"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft Office", "root", "Office16", "ONENOTE.EXE"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft Office", "Office16", "ONENOTE.EXE"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft Office", "Office16", "ONENOTE.EXE")
        };

        foreach (string path in possiblePaths)
        {
            if (File.Exists(path))
            {
                return path;
            }
        }

        return null;
    }

    /// <summary>
    /// Blocking wait of up to 40 polls 500 ms apart, about 20 s, until a OneNote window appears,
    /// then a fixed 2 s more. It does not report a timeout, so the caller initializes either way.
    /// </summary>
    private void WaitForOneNoteStartInternal()
    {
        int maxWait = 40;
        int wait = 0;

        while (!IsOneNoteFullyRunning() && wait < maxWait)
        {
            Thread.Sleep(500);
            wait++;
        }

        Thread.Sleep(2000);
    }

    /// <summary>
    /// Counts only a process named exactly ONENOTE that has a main window handle; a process still
    /// starting without a window gives false.
    /// </summary>
    private bool IsOneNoteFullyRunning()
    {
        try
        {
            Process[] processes = Process.GetProcessesByName("ONENOTE");

            foreach (Process process in processes)
            {
                if (process.MainWindowHandle != IntPtr.Zero && !process.HasExited)
                {
                    return true;
                }
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Creates the COM application object and then runs CreatePageAtRuntime. If creation throws,
    /// the error is logged and oneNoteApp keeps its previous value.
    /// </summary>
    private void InitializeOneNote()
    {
        try
        {
            oneNoteApp = new Microsoft.Office.Interop.OneNote.ApplicationClass();

            UnityEngine.Debug.Log("OneNote Application started successfully!");

            CreatePageAtRuntime();
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"Failed to initialize OneNote COM API: {ex.Message}");
        }
    }

    /// <summary>
    /// Creates a new page in the first section of the first notebook at runtime.
    /// </summary>
    private void CreatePageAtRuntime()
    {
        try
        {
            // The namespace is picked from the executable's major version; it must match the
            // hierarchy XML or every XPath below finds nothing. XML asked for in the xs2010 schema
            // is in the 2010 namespace, so major version 16 maps to it.
            currentNamespace = DetectOneNoteNamespace();

            if (string.IsNullOrEmpty(currentNamespace))
            {
                UnityEngine.Debug.LogError("Unable to detect OneNote namespace.");
                return;
            }

            string hierarchyXml;
            oneNoteApp.GetHierarchy(null, HierarchyScope.hsNotebooks, out hierarchyXml, XMLSchema.xs2010);

            if (string.IsNullOrEmpty(hierarchyXml))
            {
                UnityEngine.Debug.LogError("Hierarchy XML is empty or null.");
                return;
            }

            // With no resolver set, the parser does not fetch external resources referenced by the
            // XML.
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(hierarchyXml);

            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            // The manager is tied to the name table of doc. doc is reloaded for each level, so the
            // same manager serves all three queries.
            nsManager.AddNamespace("one", currentNamespace);

            XmlNodeList notebookNodes = doc.SelectNodes("//one:Notebook", nsManager);
            if (notebookNodes.Count == 0)
            {
                UnityEngine.Debug.LogError("No OneNote notebooks found in the hierarchy XML.");
                return;
            }

            // Document order decides which notebook is first. A missing ID attribute throws and
            // ends in the catch below.
            string firstNotebookId = notebookNodes[0].Attributes["ID"].Value;
            oneNoteApp.GetHierarchy(firstNotebookId, HierarchyScope.hsSections, out hierarchyXml, XMLSchema.xs2010);

            if (string.IsNullOrEmpty(hierarchyXml))
            {
                UnityEngine.Debug.LogError("Sections hierarchy XML is empty or null.");
                return;
            }

            doc.LoadXml(hierarchyXml);
            XmlNodeList sectionNodes = doc.SelectNodes("//one:Section", nsManager);
            if (sectionNodes.Count == 0)
            {
                UnityEngine.Debug.LogError("No OneNote sections found in the notebook.");
                return;
            }

            string firstSectionId = sectionNodes[0].Attributes["ID"].Value;
            oneNoteApp.GetHierarchy(firstSectionId, HierarchyScope.hsPages, out hierarchyXml, XMLSchema.xs2010);

            if (string.IsNullOrEmpty(hierarchyXml))
            {
                UnityEngine.Debug.LogError("Pages hierarchy XML is empty or null.");
                return;
            }

            doc.LoadXml(hierarchyXml);
            XmlNodeList pageNodes = doc.SelectNodes("//one:Page", nsManager);
            if (pageNodes.Count == 0)
            {
                string newPageId;
                oneNoteApp.CreateNewPage(firstSectionId, out newPageId, NewPageStyle.npsDefault);

                // Save writes PlayerPrefs out now rather than waiting for a normal application
                // quit.
                PlayerPrefs.SetString(pageIdKey, newPageId);
                PlayerPrefs.Save();

                UnityEngine.Debug.Log($"Created new page with ID: {newPageId}");
            }
            else UnityEngine.Debug.Log("Pages already exist in the section. No new page created.");
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"Error creating page at runtime: {ex.Message}");
        }
    }

    /// <summary>
    /// 检测 OneNote 的命名空间
    /// </summary>
    private string DetectOneNoteNamespace()
    {
        try
        {
            string executablePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "Microsoft Office", "root", "Office16", "ONENOTE.EXE");

            if (!File.Exists(executablePath))
            {
                executablePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "Microsoft Office", "root", "Office16", "ONENOTE.EXE");
            }

            if (!File.Exists(executablePath))
            {
                UnityEngine.Debug.LogError("OneNote is not installed or could not be found.");
                return null;
            }

            var versionInfo = FileVersionInfo.GetVersionInfo(executablePath);
            string version = versionInfo.FileMajorPart.ToString();

            UnityEngine.Debug.Log($"Detected OneNote version: {version}");

            switch (version)
            {
                // Versions 14 to 16 share the same namespace.
                case "14":
                case "15":
                case "16":
                    return "http://schemas.microsoft.com/office/onenote/2010/onenote";
                case "17":
                    return "http://schemas.microsoft.com/office/onenote/2025/onenote";
                default:
                    UnityEngine.Debug.LogError($"Unsupported OneNote version: {version}");
                    return null;
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"Error detecting OneNote version: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Brings the OneNote window forward and finds the page marked as currently viewed across all
    /// notebooks. It appends the text onto the last text run when one exists, separated by a space,
    /// or as a new outline otherwise. The whole edited page XML is then written back with
    /// UpdatePageContent.
    /// </summary>
    public void AddTextToPage(string text)
    {
        try
        {
            if (oneNoteApp == null)
            {
                InitializeOneNote();
            }


            // method is a local constant "auto", so the check below always holds and
            // InsertIntoOneNote runs on every call; its result is not checked.
            string method = "auto"; // 自动选择最佳方法

            if (method == "onenote" || method == "auto")
            {
                InsertIntoOneNote(text);
            }

            // OneNote API 插入方式
            string hierarchyXml;
            // A null start id with hsPages lists every notebook down to page level.
            oneNoteApp.GetHierarchy(null, HierarchyScope.hsPages, out hierarchyXml, XMLSchema.xs2010);

            if (string.IsNullOrEmpty(hierarchyXml))
            {
                UnityEngine.Debug.LogError("No pages found in the hierarchy XML.");
                return;
            }

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(hierarchyXml);

            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            nsManager.AddNamespace("one", currentNamespace);

            XmlNodeList pageNodes = doc.SelectNodes("//one:Page", nsManager);
            if (pageNodes.Count == 0)
            {
                UnityEngine.Debug.LogError("No pages found in the hierarchy.");
                return;
            }

            string currentPageId = null;
            foreach (XmlNode page in pageNodes)
            {
                // The attribute is absent on pages not in view, which the null-conditional covers;
                // the first page marked true wins.
                var isCurrentlyViewed = page.Attributes["isCurrentlyViewed"]?.Value;
                if (isCurrentlyViewed == "true")
                {
                    currentPageId = page.Attributes["ID"].Value;
                    break;
                }
            }

            if (string.IsNullOrEmpty(currentPageId))
            {
                UnityEngine.Debug.LogError("No currently selected page found.");
                return;
            }

            string pageContent;
            oneNoteApp.GetPageContent(currentPageId, out pageContent, PageInfo.piAll, XMLSchema.xs2010);

            XmlDocument pageDoc = new XmlDocument { XmlResolver = null };
            pageDoc.LoadXml(pageContent);

            XmlNamespaceManager pageNsManager = new XmlNamespaceManager(pageDoc.NameTable);
            pageNsManager.AddNamespace("one", currentNamespace);

            XmlNode pageNode = pageDoc.SelectSingleNode("//one:Page", pageNsManager);
            if (pageNode == null)
            {
                UnityEngine.Debug.LogError("Page node not found in the page content.");
                return;
            }

            // SelectSingleNode returns the first T, in document order, under an OE that is the
            // last OE among its siblings. That OE must sit inside an Outline that is the last
            // Outline under its parent.
            XmlNode lastTextNode = pageDoc.SelectSingleNode("//one:Outline[last()]//one:OE[last()]//one:T", pageNsManager);

            if (lastTextNode == null)
            {
                // A page with no matching T gets a fresh Outline holding OEChildren, holding OE,
                // holding T, all in the detected namespace.
                XmlElement outlineElement = pageDoc.CreateElement("one", "Outline", pageNsManager.LookupNamespace("one"));
                XmlElement childrenElement = pageDoc.CreateElement("one", "OEChildren", pageNsManager.LookupNamespace("one"));
                XmlElement oeElement = pageDoc.CreateElement("one", "OE", pageNsManager.LookupNamespace("one"));
                XmlElement textElement = pageDoc.CreateElement("one", "T", pageNsManager.LookupNamespace("one"));

                textElement.InnerText = text;

                oeElement.AppendChild(textElement);
                childrenElement.AppendChild(oeElement);
                outlineElement.AppendChild(childrenElement);

                pageNode.AppendChild(outlineElement);
            }
            else lastTextNode.InnerText += " " + text;

            // In the append case, an existing run "Hello" plus the text "world" becomes "Hello
            // world". The full page XML is then sent back in one update.
            oneNoteApp.UpdatePageContent(pageDoc.OuterXml, DateTime.MinValue, XMLSchema.xs2010, false);
            UnityEngine.Debug.Log("Text successfully appended as paragraph!");
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"Error adding text: {ex.Message}");
        }
    }

    /// <summary>
    /// 查找 OneNote 窗口并将其置于前台
    /// </summary>
    private static bool InsertIntoOneNote(string text)
    {
        try
        {
            // 查找 OneNote 窗口
            IntPtr hwnd = FindWindow("Framework::CFrame", null);
            if (hwnd == IntPtr.Zero)
            {
                hwnd = FindWindow("OneNote::Frame", null);
            }

            if (hwnd == IntPtr.Zero)
            {
                UnityEngine.Debug.LogWarning("OneNote window not found");
                return false;
            }

            // 激活窗口
            if (!RestoreWindowFocus(hwnd))
            {
                UnityEngine.Debug.LogWarning("Failed to focus OneNote window");
                return false;
            }

            return true;
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"OneNote insertion failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Restores a minimized window, then makes up to three foreground attempts, each confirmed with
    /// GetForegroundWindow. It sleeps on the calling thread: at most 100 ms for the restore plus
    /// 150 ms per failed attempt, 550 ms in all.
    /// </summary>
    private static bool RestoreWindowFocus(IntPtr hwnd)
    {
        if (hwnd == IntPtr.Zero) return false;

        if (IsIconic(hwnd))
        {
            ShowWindow(hwnd, SW_RESTORE);
            Thread.Sleep(100);
        }

        for (int i = 0; i < 3; i++)
        {
            if (SetForegroundWindow(hwnd))
            {
                Thread.Sleep(50);
                if (GetForegroundWindow() == hwnd)
                {
                    return true;
                }
            }
            Thread.Sleep(100);
        }

        return false;
    }
}
