using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds language, gender and voice choices, saves them in PlayerPrefs, and pushes the chosen voice
/// id to the ElevenlabsAPI on the same GameObject.
/// </summary>
public class VoiceSelector : MonoBehaviour
{
    /// <summary>
    /// Index i of each id list lines up with index i of the matching display-name list and of the
    /// voice buttons. Inspector values replace these defaults.
    /// </summary>
    [Header("Voice Lists")]
    public string[] maleVoiceIdsDanish = { "JacobDK", "MarcoDK", "BobbyDK" };
    public string[] maleVoiceIdsEnglish = { "JacobEN", "MarcoEN", "BobbyEN" };
    public string[] femaleVoiceIdsDanish = { "AnnaDK", "MiaDK", "SophiaDK" };
    public string[] femaleVoiceIdsEnglish = { "AnnaEN", "MiaEN", "SophiaEN" };

    [Header("Male Display Names")]
    public string[] maleDisplayNamesDanish = { "Jacob", "Marco", "Bobby" };
    public string[] maleDisplayNamesEnglish = { "George", "Jack", "Henry" };

    [Header("Female Display Names")]
    public string[] femaleDisplayNamesDanish = { "Anna", "Mia", "Sophia" };
    public string[] femaleDisplayNamesEnglish = { "Jessica", "Olivia", "Isla" };

    [Header("Language Buttons")]
    public Button danishButton;
    public Button englishButton;
    public Image danishCheckmark;
    public Image englishCheckmark;

    [Header("Gender Buttons")]
    public Button maleButton;
    public Button femaleButton;
    public Image maleCheckmark;
    public Image femaleCheckmark;

    /// <summary>
    /// Each checkmark array must have at least as many entries as its button array, because
    /// UpdateUI indexes both with the same i.
    /// </summary>
    [Header("Male Voices")]
    public Button[] maleVoiceButtons;
    public Image[] maleVoiceCheckmarks;

    [Header("Female Voices")]
    public Button[] femaleVoiceButtons;
    public Image[] femaleVoiceCheckmarks;

    /// <summary>
    /// Compared as exact lowercase strings. Any language other than "danish" selects the English
    /// lists.
    /// </summary>
    private string selectedLanguage = "danish";
    private string selectedGender = "male";
    private int selectedVoiceIndex = 0;

    private const string LanguageKey = "SelectedLanguage";
    private const string GenderKey = "SelectedGender";
    /// <summary>
    /// The voice is saved as its id, not its index, so the index is found again against the current
    /// lists on load.
    /// </summary>
    private const string VoiceKey = "SelectedVoice";

    private ElevenlabsAPI elevenLabs;
    private bool isPlaying = false;

    void Start()
    {
        elevenLabs = GetComponent<ElevenlabsAPI>();

        // Set up listeners safely
        danishButton.onClick.AddListener(() => SelectLanguage("danish"));
        englishButton.onClick.AddListener(() => SelectLanguage("english"));
        maleButton.onClick.AddListener(() => SelectGender("male"));
        femaleButton.onClick.AddListener(() => SelectGender("female"));

        // Assign listeners correctly
        for (int i = 0; i < maleVoiceButtons.Length; i++)
        {
            // A for-loop variable is shared by all closures; without this copy every button would
            // pass the final value of i.
            int index = i;
            maleVoiceButtons[i].onClick.AddListener(() => SelectVoice(index));
        }
        for (int i = 0; i < femaleVoiceButtons.Length; i++)
        {
            int index = i;
            femaleVoiceButtons[i].onClick.AddListener(() => SelectVoice(index));
        }

        // Loaded before the first UpdateUI so the saved choice shows at once. Loading pushes the
        // voice id without playing a preview.
        LoadSelection();
        UpdateUI();
    }

    // --- Selection logic ---
    void SelectLanguage(string language)
    {
        selectedLanguage = language;
        // A language change resets to male and the first voice, since index 0 always exists in a
        // non-empty list.
        selectedGender = "male"; // Reset gender to keep voices consistent
        selectedVoiceIndex = 0;
        // Saved before the preview so the service already holds the new id. A preview skipped
        // because one is playing still leaves the selection saved.
        SaveSelection();
        PlayPreview();
        UpdateUI();
    }

    void SelectGender(string gender)
    {
        selectedGender = gender;
        // Keep language, reset voice
        selectedVoiceIndex = 0;
        SaveSelection();
        PlayPreview();
        UpdateUI();
    }

    void SelectVoice(int index)
    {
        selectedVoiceIndex = index;
        SaveSelection();
        PlayPreview();
        UpdateUI();
    }

    void UpdateUI()
    {
        string[] currentMaleNames = GetMaleDisplayNames();
        string[] currentFemaleNames = GetFemaleDisplayNames();

        danishCheckmark.gameObject.SetActive(selectedLanguage == "danish");
        englishCheckmark.gameObject.SetActive(selectedLanguage == "english");
        maleCheckmark.gameObject.SetActive(selectedGender == "male");
        femaleCheckmark.gameObject.SetActive(selectedGender == "female");

        // Voice buttons: update names, active state, and prevent clicks while playing
        string[] maleVoiceArr = GetMaleVoiceArray();
        for (int i = 0; i < maleVoiceButtons.Length; i++)
        {
            // Buttons beyond the id list, or with an empty id, are hidden, so a list may hold
            // fewer ids than there are buttons.
            bool voiceAvailable = (i < maleVoiceArr.Length && !string.IsNullOrEmpty(maleVoiceArr[i]));
            bool visible = (selectedGender == "male" && voiceAvailable);
            maleVoiceButtons[i].gameObject.SetActive(visible);
            maleVoiceCheckmarks[i].gameObject.SetActive(visible && i == selectedVoiceIndex);
            // Voice buttons lock while a preview plays. The language and gender buttons are not
            // locked here.
            maleVoiceButtons[i].interactable = visible && !isPlaying;
            // The label changes only when a name exists for that index; otherwise it keeps its
            // previous text.
            if (visible && i < currentMaleNames.Length)
                maleVoiceButtons[i].GetComponentInChildren<TMP_Text>().text = currentMaleNames[i];
        }

        string[] femaleVoiceArr = GetFemaleVoiceArray();
        for (int i = 0; i < femaleVoiceButtons.Length; i++)
        {
            bool voiceAvailable = (i < femaleVoiceArr.Length && !string.IsNullOrEmpty(femaleVoiceArr[i]));
            bool visible = (selectedGender == "female" && voiceAvailable);
            femaleVoiceButtons[i].gameObject.SetActive(visible);
            femaleVoiceCheckmarks[i].gameObject.SetActive(visible && i == selectedVoiceIndex);
            femaleVoiceButtons[i].interactable = visible && !isPlaying;
            if (visible && i < currentFemaleNames.Length)
                femaleVoiceButtons[i].GetComponentInChildren<TMP_Text>().text = currentFemaleNames[i];
        }
    }

    void SaveSelection()
    {
        PlayerPrefs.SetString(LanguageKey, selectedLanguage);
        PlayerPrefs.SetString(GenderKey, selectedGender);
        PlayerPrefs.SetString(VoiceKey, GetSelectedVoiceId());
        PlayerPrefs.Save();

        if (elevenLabs)
        {
            elevenLabs._voiceId = GetSelectedVoiceId();
        }
    }

    void LoadSelection()
    {
        // All three keys must exist; otherwise the field defaults stay.
        if (PlayerPrefs.HasKey(LanguageKey) && PlayerPrefs.HasKey(GenderKey) && PlayerPrefs.HasKey(VoiceKey))
        {
            selectedLanguage = PlayerPrefs.GetString(LanguageKey);
            selectedGender = PlayerPrefs.GetString(GenderKey);
            string savedVoiceId = PlayerPrefs.GetString(VoiceKey);

            if (selectedGender == "male")
                selectedVoiceIndex = Array.IndexOf(GetMaleVoiceArray(), savedVoiceId);
            else
                selectedVoiceIndex = Array.IndexOf(GetFemaleVoiceArray(), savedVoiceId);

            if (selectedVoiceIndex < 0) selectedVoiceIndex = 0;
        }

        if (elevenLabs)
            elevenLabs._voiceId = GetSelectedVoiceId();
    }

    public string GetSelectedVoiceId()
    {
        // Expects selectedVoiceIndex to be within the current list; an empty list throws.
        if (selectedGender == "male")
            return GetMaleVoiceArray()[selectedVoiceIndex];
        else
            return GetFemaleVoiceArray()[selectedVoiceIndex];
    }

    string[] GetMaleVoiceArray()
    {
        return selectedLanguage == "danish" ? maleVoiceIdsDanish : maleVoiceIdsEnglish;
    }

    string[] GetFemaleVoiceArray()
    {
        return selectedLanguage == "danish" ? femaleVoiceIdsDanish : femaleVoiceIdsEnglish;
    }

    void PlayPreview()
    {
        // One preview at a time. The flag is cleared only when OnPreviewFinished runs.
        if (isPlaying) return;

        string text = selectedLanguage == "danish"
            ? (selectedGender == "male" ? "dette er mand" : "dette er kvinde")
            : (selectedGender == "male" ? "this is man" : "this is woman");

        string voiceId = GetSelectedVoiceId();
        // An empty id returns before isPlaying is set, so the buttons stay enabled.
        if (string.IsNullOrEmpty(voiceId)) return;

        isPlaying = true;
        // Redrawn before the request so the voice buttons are already locked.
        UpdateUI();

        elevenLabs.PlayVoicePreview(text, voiceId, OnPreviewFinished);
    }

    void OnPreviewFinished()
    {
        isPlaying = false;
        UpdateUI();
    }

    string[] GetMaleDisplayNames()
    {
        return selectedLanguage == "danish" ? maleDisplayNamesDanish : maleDisplayNamesEnglish;
    }

    string[] GetFemaleDisplayNames()
    {
        return selectedLanguage == "danish" ? femaleDisplayNamesDanish : femaleDisplayNamesEnglish;
    }
}
