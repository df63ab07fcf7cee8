using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Reading copied text aloud, the panel's Send and Try Again, and the voice choice.
/// </summary>
[Collection("scene")]
public class SpeechTests
{
    private readonly SceneFixture fixture;

    public SpeechTests(SceneFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void ReadPlaysCopiedTextAndStopStopsIt()
    {
        Scene scene = fixture.Start();
        AudioSource speaker = scene.api.audiosSource;
        scene.Copy("Hej med dig");
        // One pass lets the panel see the new clipboard and reset its label to "Læs højt".
        scene.Wait(0);
        Assert.Equal("Læs højt", scene.Find<TMP_Text>("Read Label").text);

        scene.Click("Read");
        // The audio comes back from a request, so playback is awaited for up to 10 seconds.
        Assert.True(scene.Wait(10, () => speaker.isPlaying));
        Assert.True(scene.Find<Button>("Stop").gameObject.activeSelf);
        Assert.Equal("Hear Again", scene.Find<TMP_Text>("Read Label").text);
        // A clip over 0.3 seconds shows that speech came back, not an empty clip.
        Assert.True(speaker.clip.length > 0.3f);

        scene.Click("Stop");
        // Stop acts at once, with no wait.
        Assert.False(speaker.isPlaying);
        Assert.False(scene.Find<Button>("Stop").gameObject.activeSelf);
    }

    [Fact]
    public void HearAgainReplaysTheKeptClipWithNoNewRequest()
    {
        Scene scene = fixture.Start();
        AudioSource speaker = scene.api.audiosSource;
        GameObject busy = scene.Find<Transform>("Read Busy").gameObject;
        scene.Copy("Hej igen");
        scene.Click("Read");
        Assert.True(scene.Wait(10, () => speaker.isPlaying));
        AudioClip kept = speaker.clip;
        scene.Click("Stop");
        // The count is taken after the first clip arrived; the replay must not raise it.
        int requests = fixture.Requests();

        scene.Click("Read");
        // The replay starts in the same call with the kept clip object.
        Assert.True(speaker.isPlaying);
        Assert.Same(kept, speaker.clip);
        Assert.True(busy.activeSelf);
        Assert.False(scene.Find<Button>("Read").interactable);
        // The busy marker and the disabled Read last until the replay ends.
        Assert.True(scene.Wait(10, () => !busy.activeSelf));
        Assert.Equal(requests, fixture.Requests());

        scene.Copy("Noget nyt");
        scene.Wait(0);
        // New copied text drops the kept clip, so the label goes back.
        Assert.Equal("Læs højt", scene.Find<TMP_Text>("Read Label").text);
    }

    [Fact]
    public void SendSpeaksSelectedTextAndTryAgainReplaysIt()
    {
        Scene scene = fixture.Start();
        AudioSource speaker = scene.api.audiosSource;
        scene.Copy("Tekst fra panelet");
        int requests = fixture.Requests();

        scene.Click("Send");
        Assert.True(scene.Wait(10, () => speaker.isPlaying));
        // Send makes exactly one request and Try Again makes none.
        Assert.Equal(requests + 1, fixture.Requests());
        Assert.True(scene.Wait(10, () => !speaker.isPlaying));

        scene.Click("TryAgain");
        Assert.True(speaker.isPlaying);
        Assert.Equal(requests + 1, fixture.Requests());
    }

    [Fact]
    public void EmptyTextLogsTheServiceRefusal()
    {
        // The clipboard is emptied before start so the scene begins with no text; the service
        // answers 400 and both its message and the status are logged.
        GUIUtility.systemCopyBuffer = "";
        Scene scene = fixture.Start();
        scene.Click("Send");
        Assert.True(scene.Wait(10, () => fixture.Logged("A text is required")));
        Assert.True(fixture.Logged("Error: Text-to-speech request failed (400)"));
    }

    [Fact]
    public void VoicePreviewLocksTheVoiceButtonsUntilItEnds()
    {
        Scene scene = fixture.Start();
        scene.Click("Female");
        Button second = scene.Find<Button>("Female2");
        Assert.True(second.gameObject.activeSelf);
        // During a preview the other voice buttons of the chosen gender show but stay locked, and
        // the other gender's are hidden.
        Assert.False(second.interactable);
        Assert.False(scene.Find<Button>("Male1").gameObject.activeSelf);
        Assert.True(scene.Find<Transform>("Female Checkmark").gameObject.activeSelf);
        Assert.True(scene.Wait(10, () => scene.api.audiosSource.isPlaying));
        Assert.False(second.interactable);

        // The buttons unlock only once the preview has stopped playing.
        Assert.True(scene.Wait(10, () => second.interactable));
        Assert.False(scene.api.audiosSource.isPlaying);
    }

    [Fact]
    public void FailedPreviewUnlocksTheVoiceButtons()
    {
        Scene scene = fixture.Start();
        // This address makes the preview request fail; the buttons must still unlock and the
        // failure must be logged.
        scene.api.url = "http://127.0.0.1:1";
        scene.Click("Male");
        Assert.False(scene.Find<Button>("Male2").interactable);
        Assert.True(scene.Wait(10, () => scene.Find<Button>("Male2").interactable));
        Assert.True(fixture.Logged("Text-to-speech request failed"));
    }

    [Fact]
    public void ChosenVoiceIsSentAndComesBackAtTheNextStart()
    {
        Scene scene = fixture.Start();
        // Requests are counted by a path that carries the voice id SophiaEN.
        int requests = fixture.Requests("/SophiaEN?");
        scene.Click("English");
        scene.Wait(10, () => scene.Find<Button>("Male1").interactable);
        scene.Click("Female");
        scene.Wait(10, () => scene.Find<Button>("Female1").interactable);
        scene.Click("Female3");
        Assert.True(scene.Wait(10, () => scene.Find<Button>("Female1").interactable));
        Assert.Equal("Isla", scene.Find<TMP_Text>("Female3 Label").text);

        scene.Copy("Which voice is this");
        scene.Click("Read");
        // The two SophiaEN requests are the Female3 preview and the read.
        Assert.True(scene.Wait(10, () => fixture.Requests("/SophiaEN?") == requests + 2));

        // A new start must bring back the chosen voice id and both checkmarks.
        scene = fixture.Start();
        Assert.Equal("SophiaEN", scene.api._voiceId);
        Assert.True(scene.Find<Transform>("Female3 Checkmark").gameObject.activeInHierarchy);
        Assert.True(scene.Find<Transform>("English Checkmark").gameObject.activeSelf);
    }
}
