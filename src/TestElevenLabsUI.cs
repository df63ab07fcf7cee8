using System;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main panel: sends selected text to speech, replays audio, copies text, and switches between
/// full-size and quarter-size windows.
/// </summary>
public class TestElevenLabsUI : MonoBehaviour
{
    public Button sendButton;
    public Button tryAgainButton;
    public ElevenlabsAPI tts;
    public string selectedText;
    public GameObject suggestionPopup;
    public Toggle transcriptionToggle;
    public GameObject transcriptionOnObject;
    public TextMeshProUGUI transcriptionOnTxt;
    public TextMeshProUGUI studentName;
    public GameObject speekPannel;
    public static TestElevenLabsUI instance;
    // Always on Top
    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy,
                                            uint uFlags);
    [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
    private static extern IntPtr GetActiveWindow();
    private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;

    private static void SetUnityWindowAlwaysOnTop(bool enable)
    {
        // not supported for this platform
        Debug.Log("Always on top only supported on macOS");
    }
    void Awake()
    {
        // The last instance to wake becomes the shared instance.
        instance = this;
    }
    private int originalWidth;
    private int originalHeight;
    void Start()
    {
        // The native monitor size is read once. Mini mode is a quarter of it per side, e.g.
        // 1920×1080 becomes 480×270.
        originalWidth = Display.main.systemWidth;
        originalHeight = Display.main.systemHeight;
        sendButton.onClick.AddListener(() =>
        {
            LocalServer.instance.isDone = false;
            tts.GetAudio(selectedText);
        });

        tryAgainButton.onClick.AddListener(() =>
        {
            tts.playAudio();
        });

        studentName.text = Connection.instance.studentName;
    }

    public void PlayClip(AudioClip clip)
    {
        AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
    }
    public void CopyToClipboard()
    {
        TextEditor textEditor = new TextEditor
        {
            text = selectedText
        };
        textEditor.SelectAll();
        textEditor.Copy();
    }
    public void ResizeScreen()
    {
        //Set Screen Resolution 
        Screen.SetResolution(originalWidth / 4, originalHeight / 4, FullScreenMode.Windowed);
        // The method is named by a string here, so a rename breaks this call without a compile
        // error, unlike the nameof below.
        Invoke("SetWindowAlwaysOnTop", 0.2f);
    }
    public void ResizeScreenToActualSize()
    {
        //Set Screen Resolution 

        Screen.SetResolution(originalWidth, originalHeight, FullScreenMode.Windowed);
        Invoke(nameof(RestoreWindowState), 0.2f);
    }
    private void OnApplicationQuit()
    {
        // Runs on exit so the window is left at full size.
        RestoreWindowState();
        Screen.SetResolution(originalWidth, originalHeight, FullScreenMode.Windowed);
    }
    private void RestoreWindowState()
    {
        // Skipped in the editor, where the active window is the editor itself.
        if (!Application.isEditor)
        {
            IntPtr hWnd = GetActiveWindow();
            if (hWnd != IntPtr.Zero)
            {
                SetWindowPos(hWnd, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
                Debug.Log("Window state restored (Windows).");
            }
        }
    }
    private void SetWindowAlwaysOnTop()
    {
        if (!Application.isEditor)
        {
            IntPtr hWnd = GetActiveWindow();
            if (hWnd != IntPtr.Zero)
            {
                // NOMOVE | NOSIZE ignore the zero position and size arguments, so only the z-order
                // changes.
                SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
                Debug.Log("Window set to always on top (Windows).");
            }
        }
    }
    public void ToggleTeleprompter()
    {
        if (transcriptionToggle.isOn)
        {
            transcriptionOnObject.SetActive(true);
            // The status label follows the toggle on every call.
            transcriptionOnTxt.text = "Transskription aktiv";
        }
        else
        {
            transcriptionOnObject.SetActive(false);
            transcriptionOnTxt.text = "Transskription inaktiv";
        }
    }
    public string perviousText = string.Empty;
}
