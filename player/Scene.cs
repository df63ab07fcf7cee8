using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The scene that joins the scripts, built in code as the scene file built it: the objects, their
/// components and the fields it sets, private serialized ones too. A user's actions reach it as
/// input to a frame of the player loop.
/// </summary>
public class Scene
{
    private readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

    public readonly ElevenlabsAPI api;
    public readonly LocalServer localServer;
    public readonly TestElevenLabsUI panel;
    public readonly OneNoteHelper oneNote;
    public readonly WindowsOneNoteHelper windowsOneNote;

    public Scene(string studentName)
    {
        // A built player runs in its own folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        PlayerLoop.Clear();

        Add("Connection").AddComponent<Connection>().studentName = studentName;

        GameObject speech = Add("ElevenLabs");
        api = speech.AddComponent<ElevenlabsAPI>();
        api.audiosSource = speech.AddComponent<AudioSource>();
        api.url = Environment.GetEnvironmentVariable("ELEVENLABS_URL") ?? api.url;
        api.apiKey = Environment.GetEnvironmentVariable("ELEVENLABS_API_KEY");

        VoiceSelector voices = speech.AddComponent<VoiceSelector>();
        voices.danishButton = AddButton("Danish", out voices.danishCheckmark);
        voices.englishButton = AddButton("English", out voices.englishCheckmark);
        voices.maleButton = AddButton("Male", out voices.maleCheckmark);
        voices.femaleButton = AddButton("Female", out voices.femaleCheckmark);
        voices.maleVoiceButtons = new Button[3];
        voices.maleVoiceCheckmarks = new Image[3];
        voices.femaleVoiceButtons = new Button[3];
        voices.femaleVoiceCheckmarks = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            voices.maleVoiceButtons[i] = AddButton("Male" + (i + 1), out voices.maleVoiceCheckmarks[i]);
            voices.femaleVoiceButtons[i] = AddButton("Female" + (i + 1), out voices.femaleVoiceCheckmarks[i]);
        }

        localServer = Add("LocalServer").AddComponent<LocalServer>();
        localServer.elevenlabsAPI = api;
        localServer.startButton = AddButton("Read", localServer.OnReadAloudClicked);
        localServer.toggleButtonText = AddText("Read Label", "Læs højt", localServer.startButton.transform);
        Add("Read Icon", localServer.startButton.transform).AddComponent<Image>();
        Add("Read Busy", localServer.startButton.transform).AddComponent<Image>().gameObject.SetActive(false);
        localServer.stopButton = AddButton("Stop", localServer.StopPlay).gameObject;
        localServer.stopButton.SetActive(false);

        panel = Add("Panel").AddComponent<TestElevenLabsUI>();
        panel.tts = api;
        panel.sendButton = AddButton("Send");
        panel.tryAgainButton = AddButton("TryAgain");
        panel.studentName = AddText("Student Name", "");
        panel.transcriptionToggle = Add("Transcription").AddComponent<Toggle>();
        panel.transcriptionToggle.onValueChanged.AddListener(on => panel.ToggleTeleprompter());
        panel.transcriptionOnObject = Add("Transcription On");
        panel.transcriptionOnObject.AddComponent<Image>();
        panel.transcriptionOnObject.SetActive(false);
        panel.transcriptionOnTxt = AddText("Transcription Status", "Transskription inaktiv");
        panel.suggestionPopup = Add("Suggestions");
        panel.speekPannel = Add("Speak Panel");
        AddButton("Copy", panel.CopyToClipboard);
        AddButton("Mini", panel.ResizeScreen);
        AddButton("Full", panel.ResizeScreenToActualSize);

        SaveNotes notes = Add("Notes").AddComponent<SaveNotes>();
        notes.testElevenLabsUI = panel;
        AddButton("SaveNote", notes.WriteString);

        Add("Log").AddComponent<LogManager>();

        DropdownSample dropdowns = Add("Dropdowns").AddComponent<DropdownSample>();
        TMP_Dropdown withoutPlaceholder = Add("DropdownA").AddComponent<TMP_Dropdown>();
        TMP_Dropdown withPlaceholder = Add("DropdownB").AddComponent<TMP_Dropdown>();
        withPlaceholder.value = -1;
        SetField(dropdowns, "text", AddText("Dropdown Text", ""));
        SetField(dropdowns, "dropdownWithoutPlaceholder", withoutPlaceholder);
        SetField(dropdowns, "dropdownWithPlaceholder", withPlaceholder);
        AddButton("Show", dropdowns.OnButtonClick);

        GameObject oneNoteObject = Add("OneNote Helper");
        oneNote = oneNoteObject.AddComponent<OneNoteHelper>();
        windowsOneNote = oneNoteObject.AddComponent<WindowsOneNoteHelper>();
        AddButton("OneNote", () => oneNote.CallOneNote(false));
        AddButton("OneNoteRestart", oneNote.ForceRestartOneNote);
        AddButton("OneNoteKill", oneNote.ForceKillOneNote);

        Add("Main Camera").AddComponent<Camera>();
        Add("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>
    /// Component T of the object with that name, or null.
    /// </summary>
    public T Find<T>(string name)
    {
        return objects.TryGetValue(name, out GameObject found) ? found.GetComponent<T>() : default;
    }

    /// <summary>
    /// A user's action, taken in by one frame of the loop, as the event system takes input.
    /// </summary>
    public void Input(Action action)
    {
        PlayerLoop.Frame(action);
    }

    /// <summary>
    /// A copy in another program.
    /// </summary>
    public void Copy(string text)
    {
        Input(() => GUIUtility.systemCopyBuffer = text);
    }

    /// <summary>
    /// Clicks the button, as the event system does: only while it is shown and interactable. False
    /// when there is no such button.
    /// </summary>
    public bool Click(string name)
    {
        Button button = Find<Button>(name);
        if (button == null)
            return false;
        Input(() =>
        {
            if (button.gameObject.activeInHierarchy && button.interactable)
                button.onClick.Invoke();
        });
        return true;
    }

    public bool Toggle(string name)
    {
        Toggle toggle = Find<Toggle>(name);
        if (toggle == null)
            return false;
        Input(() => toggle.isOn = !toggle.isOn);
        return true;
    }

    public bool Choose(string name, int option)
    {
        TMP_Dropdown dropdown = Find<TMP_Dropdown>(name);
        if (dropdown == null)
            return false;
        Input(() => dropdown.value = option);
        return true;
    }

    /// <summary>
    /// Runs the loop about 60 frames a second, at least one frame, for that many seconds or until
    /// the condition holds. True unless the condition was given and never held.
    /// </summary>
    public bool Wait(double seconds, Func<bool> until = null)
    {
        Stopwatch clock = Stopwatch.StartNew();
        do
        {
            PlayerLoop.Frame();
            if (until != null && until())
                return true;
            Thread.Sleep(16);
        }
        while (clock.Elapsed.TotalSeconds < seconds);
        return until == null;
    }

    /// <summary>
    /// The window's size, then each shown object that shows something, a line each.
    /// </summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("window " + UnityEngine.Screen.width + "x" + UnityEngine.Screen.height);
        foreach (GameObject shown in PlayerLoop.ActiveObjects())
        {
            if (shown.GetComponent<TMP_Text>() is TMP_Text text)
                screen.AppendLine(shown.name + ": \"" + text.text + "\"");
            else if (shown.GetComponent<Button>() is Button button)
                screen.AppendLine(shown.name + ": button, " + (button.interactable ? "interactable" : "locked"));
            else if (shown.GetComponent<Toggle>() is Toggle toggle)
                screen.AppendLine(shown.name + ": toggle " + (toggle.isOn ? "on" : "off"));
            else if (shown.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
                screen.AppendLine(shown.name + ": dropdown " + dropdown.value);
            else if (shown.GetComponent<Image>() != null)
                screen.AppendLine(shown.name);
        }
        return screen.ToString();
    }

    private GameObject Add(string name, Transform parent = null)
    {
        GameObject made = new GameObject(name);
        made.transform.SetParent(parent);
        objects[name] = made;
        return made;
    }

    private TextMeshProUGUI AddText(string name, string text, Transform parent = null)
    {
        TextMeshProUGUI label = Add(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// A button whose click calls onClick when given.
    /// </summary>
    private Button AddButton(string name, UnityEngine.Events.UnityAction onClick = null)
    {
        Button button = Add(name).AddComponent<Button>();
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// A button with a label child and a checkmark child.
    /// </summary>
    private Button AddButton(string name, out Image checkmark)
    {
        Button button = AddButton(name);
        AddText(name + " Label", name, button.transform);
        checkmark = Add(name + " Checkmark", button.transform).AddComponent<Image>();
        return button;
    }

    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
