using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;
using Xunit;

/// <summary>
/// OneNote through its COM API, typing into OneNote and inserting into Word. Starting and killing
/// OneNote, typing and Word are Windows-only: here they go as far as their checks.
/// </summary>
[Collection("scene")]
public class OneNoteTests
{
    /// <summary>
    /// The 2010 schema is requested below, so element names must carry this namespace or
    /// Descendants finds nothing.
    /// </summary>
    private static readonly XNamespace one = "http://schemas.microsoft.com/office/onenote/2010/onenote";
    private readonly SceneFixture fixture;

    public OneNoteTests(SceneFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void AddTextToPageJoinsTheLastRunOfThePageInView()
    {
        Scene scene = fixture.Start();
        ApplicationClass oneNote = new ApplicationClass();
        oneNote.GetHierarchy(null, HierarchyScope.hsPages, out string hierarchy, XMLSchema.xs2010);
        XElement section = XElement.Parse(hierarchy).Descendants(one + "Section").First();
        // A fresh page in the first section gives a page the text must not reach.
        oneNote.CreateNewPage((string)section.Attribute("ID"), out string otherPage, NewPageStyle.npsDefault);

        scene.Input(() => scene.oneNote.AddTextToPage("alpha"));
        scene.Input(() => scene.oneNote.AddTextToPage("beta"));

        oneNote.GetHierarchy(null, HierarchyScope.hsPages, out hierarchy, XMLSchema.xs2010);
        // Single throws unless exactly one page is marked as in view.
        string inView = (string)XElement.Parse(hierarchy).Descendants(one + "Page").Single(p => (string)p.Attribute("isCurrentlyViewed") == "true").Attribute("ID");
        oneNote.GetPageContent(inView, out string page, PageInfo.piAll, XMLSchema.xs2010);
        XElement lastRun = XElement.Parse(page).Descendants(one + "Outline").Last().Descendants(one + "T").Last();
        // EndsWith, not Equal: both calls join the same last run with a space, so after "alpha"
        // then "beta" it ends in "alpha beta".
        Assert.EndsWith("alpha beta", lastRun.Value);
        oneNote.GetPageContent(otherPage, out page, PageInfo.piAll, XMLSchema.xs2010);
        // A page left untouched has no child elements in its content.
        Assert.Empty(XElement.Parse(page).Elements());
    }

    [Fact]
    public void RestartAndKillReachForOneNotesProcesses()
    {
        Scene scene = fixture.Start();
        scene.Click("OneNoteRestart");
        // With OneNote not running, a restart logs its start and then a launch; up to 10 seconds
        // are allowed for that.
        Assert.True(scene.Wait(10, () => fixture.Logged("OneNote is not running. Launching...")));
        Assert.True(fixture.Logged("Force restarting OneNote..."));

        scene.Click("OneNoteKill");
        Assert.True(scene.Wait(5, () => fixture.Logged("No OneNote processes found to kill")));
    }

    [Fact]
    public void OneNoteLaunchesOnceItsCleanupEnds()
    {
        Scene scene = fixture.Start();
        string cleanup = Path.Combine(Path.GetTempPath(), "onenotecleanup");
        // CreateSymbolicLink fails on an existing path, so a link left by an earlier run is
        // removed first.
        File.Delete(cleanup);
        // The link gives a process named onenotecleanup that lives for 2 seconds; the launch must
        // wait until it ends, well inside the 8 allowed.
        File.CreateSymbolicLink(cleanup, "/bin/sleep");
        using (Process.Start(cleanup, "2"))
        {
            scene.Click("OneNote");
            Assert.True(fixture.Logged("OneNote is cleaning up. Waiting for completion..."));
            Assert.True(scene.Wait(8, () => fixture.Logged("OneNote is not running. Launching...")));
        }
    }

    [Fact]
    public void TypingIntoOneNoteChecksTextThenInstall()
    {
        Scene scene = fixture.Start();
        scene.Input(() => scene.windowsOneNote.AddTextToOneNote(""));
        Assert.True(fixture.Logged("Warning: [OneNoteHelper] No text provided."));
        // Empty text stops at the text check, before any look for an install.
        Assert.False(fixture.Logged("OneNote 2016/Desktop not found."));

        scene.Input(() => scene.windowsOneNote.AddTextToOneNote("hej"));
        Assert.True(fixture.Logged("Error: [OneNoteHelper] OneNote 2016/Desktop not found."));
    }

    [Fact]
    public void InsertingIntoWordGoesStraightToWindows()
    {
        Scene scene = fixture.Start();
        scene.Input(() => PasteService.Insert("hej"));
        // The call reaches user32 without first looking for a Word window.
        Assert.True(fixture.Logged("Exception: DllNotFoundException: Unable to load shared library 'user32.dll'"));
        Assert.False(fixture.Logged("Word window not found."));
    }
}
