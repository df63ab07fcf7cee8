/*
 * Watches the system clipboard every frame and, when new text appears, makes it the text to read
 * aloud and relabels a toggle button. Clicking read-aloud does one of two things. When the text
 * matches what was last played and a clip is cached, it replays that clip through the
 * ElevenlabsAPI audio source. Otherwise it asks ElevenlabsAPI for new audio. PlayClipCoroutine and
 * StopPlay share the isPlaying flag, the stop button and the start button state, and the coroutine
 * records the clip and its text once playback ends.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Microsoft.Office.Interop.OneNote;
using Application = UnityEngine.Application;

public class LocalServer : MonoBehaviour
{
    public ElevenlabsAPI elevenlabsAPI;
    public TextMeshProUGUI toggleButtonText;
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches.
    /// </summary>
    public static LocalServer instance;
    public AudioClip lastClip;
    public GameObject stopButton; 

    private string lastClipboard = "";
    public string textToRead = "";
    public string lastPlayedText = "";
    public bool isDone = true;

    public Button startButton; 
     
    private bool isPlaying = false;

    private ColorBlock originalColors; 


    void Awake()
    {
        instance = this;

        if (startButton != null)
        {
            originalColors = startButton.colors;
        }
    }

    void Update()
    {
        string clipboardText = GUIUtility.systemCopyBuffer;

        if (!string.IsNullOrEmpty(clipboardText) && clipboardText != lastClipboard)
        {
            // Handled only when the app is unfocused or no legacy InputField is selected.
            // Otherwise lastClipboard is left unchanged, so text copied while typing is picked up
            // on the first frame after the field loses selection.
            if (!Application.isFocused || !IsUnityUIFocused())
            {
                lastClipboard = clipboardText;
                HandleNewClipboard(clipboardText);
            }
        }
    }

    void HandleNewClipboard(string current)
    {
        if (string.IsNullOrEmpty(current))
            return;

        textToRead = current;
        if (TestElevenLabsUI.instance != null)
            TestElevenLabsUI.instance.selectedText = current;

        // Compare the copied text to the actual last played text
        if (textToRead == lastPlayedText && lastClip != null)
        {
            UpdateButtonLabel("Hear Again");
        }
        else
        {
            UpdateButtonLabel("Læs højt");
        }
    }

    bool IsUnityUIFocused()
    {
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            if (EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.InputField>() != null)
                return true;
        }
        return false;
    }

    public void OnReadAloudClicked()
    {
        if (string.IsNullOrEmpty(textToRead)) return;
        // Blocks a second request or overlapping playback until StopPlay or the end of the
        // coroutine clears isPlaying.
        if (isPlaying) return;

        isPlaying = true;

        if (textToRead == lastPlayedText && lastClip != null)
        {
            isDone = false;
            StartCoroutine(PlayClipCoroutine(lastClip));
        }
        else
        {
            isDone = true;
            UpdateButtonLabel("Hear Again");
            elevenlabsAPI.GetAudio(textToRead);
        }

        stopButton.SetActive(true);
    }

    public void StopPlay()
    {
        // Stopping the source also ends the coroutine's WaitWhile. A replay that is stopped
        // therefore still goes on to record its clip and text, reset the label and restore the
        // start button.
        isPlaying = false;
        elevenlabsAPI.audiosSource.Stop();
        stopButton.SetActive(false);

        RestoreStartButton();
    }

    private IEnumerator PlayClipCoroutine(AudioClip clip)
    {
        if (clip == null) yield break;

        UpdateStartButton();

        if (elevenlabsAPI.audiosSource.isPlaying)
        {
            elevenlabsAPI.audiosSource.Stop();
        }

        elevenlabsAPI.audiosSource.clip = clip;
        elevenlabsAPI.audiosSource.Play();

        // Polls isPlaying each frame until the clip finishes or StopPlay stops the source.
        yield return new WaitWhile(() => elevenlabsAPI.audiosSource.isPlaying);

        stopButton.SetActive(false);
        isPlaying = false;

        lastClip = clip;
        lastPlayedText = textToRead;
        UpdateButtonLabel("Hear Again");

        RestoreStartButton();
    }

    public void UpdateStartButton()
    {
        if (startButton == null)
            return;

        startButton.interactable = false;

        // Child index 2, the third child, is shown only when it exists; RestoreStartButton hides
        // the same child.
        if (startButton.transform.childCount > 2)
        {
            startButton.transform.GetChild(2).gameObject.SetActive(true);
        }
    }

    public void RestoreStartButton()
    {
        if (startButton == null)
            return;

        startButton.interactable = true;

        if (startButton.transform.childCount > 2)
        {
            startButton.transform.GetChild(2).gameObject.SetActive(false);
        }
    }


    void UpdateButtonLabel(string text)
    {
        if (toggleButtonText != null)
            toggleButtonText.text = text;
    }
}
