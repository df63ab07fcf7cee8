using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The main panel's own jobs: clipboard, window size, transcription switch, student name, notes,
/// the log file and the dropdown sample.
/// </summary>
[Collection("scene")]
public class PanelTests
{
    private readonly SceneFixture fixture;

    public PanelTests(SceneFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void CopyPutsTheSelectedTextOnTheClipboard()
    {
        Scene scene = fixture.Start();
        scene.Copy("Til udklipsholderen");
        // Clearing the clipboard after the copy means the assert holds only if the panel kept the
        // text and Copy writes it back.
        scene.Input(() => GUIUtility.systemCopyBuffer = "");
        scene.Click("Copy");
        Assert.Equal("Til udklipsholderen", GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void MiniShrinksToAQuarterThenAsksWindowsForTopAndFullRestores()
    {
        Scene scene = fixture.Start();
        scene.Click("Mini");
        // A quarter of each side of 1920 by 1080 gives 480 by 270.
        Assert.Equal((480, 270), (Screen.width, Screen.height));
        // Keeping the window on top needs user32, which cannot load here; the logged failure shows
        // the call was made.
        Assert.True(scene.Wait(2, () => fixture.Logged("Unable to load shared library 'user32.dll'")));

        scene.Click("Full");
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
    }

    [Fact]
    public void TranscriptionToggleSwitchesLabelAndObject()
    {
        Scene scene = fixture.Start();
        GameObject on = scene.Find<Transform>("Transcription On").gameObject;
        scene.Toggle("Transcription");
        Assert.Equal("Transskription aktiv", scene.Find<TMP_Text>("Transcription Status").text);
        Assert.True(on.activeSelf);

        scene.Toggle("Transcription");
        Assert.Equal("Transskription inaktiv", scene.Find<TMP_Text>("Transcription Status").text);
        Assert.False(on.activeSelf);
    }

    [Fact]
    public void PanelShowsTheStudentName()
    {
        Scene scene = fixture.Start("Ole");
        Assert.Equal("Ole", scene.Find<TMP_Text>("Student Name").text);
    }

    [Fact]
    public void NotesAreAppendedAndTheFileIsLoggedAtStart()
    {
        Scene scene = fixture.Start();
        string path = Application.dataPath + "/StreamingAssets/test.txt";
        // The file is read first so the assert does not depend on what earlier runs left in it.
        string before = File.ReadAllText(path);
        scene.Copy("Første note");
        scene.Click("SaveNote");
        // The note is appended with a trailing newline and the whole file is then logged.
        Assert.Equal(before + "Første note\n", File.ReadAllText(path));
        Assert.True(fixture.Logged(before + "Første note\n"));

        // A new start logs the file again, note included.
        fixture.Start();
        Assert.True(fixture.Logged(before + "Første note\n"));
    }

    [Fact]
    public void LogFileHoldsEveryMessageAndIsNewAtEachStart()
    {
        string path = Application.persistentDataPath + "/debug_log.txt";
        fixture.Start();
        Debug.LogWarning("from the first run");
        Assert.Contains("Warning: from the first run", File.ReadAllText(path));

        // Each start must create the log anew, so the first run's message is gone.
        fixture.Start();
        Debug.Log("from the second run");
        string log = File.ReadAllText(path);
        Assert.DoesNotContain("from the first run", log);
        Assert.Contains("Log: from the second run", log);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOnceThePlaceholderOneIsChosen()
    {
        Scene scene = fixture.Start();
        TMP_Text text = scene.Find<TMP_Text>("Dropdown Text");
        // Before any choice is made, Show reports an error instead of values.
        scene.Click("Show");
        Assert.Equal("Error: Please make a selection", text.text);

        scene.Choose("DropdownA", 2);
        scene.Choose("DropdownB", 1);
        scene.Click("Show");
        // The chosen option numbers appear as A - B.
        Assert.Equal("Selected values:\n2 - 1", text.text);
    }
}
