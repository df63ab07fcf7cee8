using System.IO;
using UnityEngine;

/// <summary>
/// Appends the current selected text as one line to a notes file, then logs the whole file.
/// </summary>
public class SaveNotes : MonoBehaviour
{
    public TestElevenLabsUI testElevenLabsUI;
    void Start()
    {
        ReadString();
    }

    public void WriteString()
    {
        // Resolved under Application.dataPath, so the editor and a built player use different
        // folders.
        string path = Application.dataPath + "/StreamingAssets/test.txt";

        //Write some text to the test.txt file
        StreamWriter writer = new StreamWriter(path, true);
        // Append mode creates the file if it is missing.
        writer.WriteLine(testElevenLabsUI.selectedText);
        writer.Close();

        //Read the text from directly from the test.txt file
        StreamReader reader = new StreamReader(path);
        Debug.Log(reader.ReadToEnd());
        reader.Close();
    }

    public void ReadString()
    {
        string path = Application.dataPath + "/StreamingAssets/test.txt";

        //Read the text from directly from the test.txt file
        StreamReader reader = new StreamReader(path);
        Debug.Log(reader.ReadToEnd());
        reader.Close();
    }
}
