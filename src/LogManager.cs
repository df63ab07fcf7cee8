/*
 * Mirrors every Unity log message, with time, type and stack trace, into debug_log.txt under
 * persistentDataPath. It deletes the previous run's file at Start, so each run begins with an
 * empty log.
 */
using UnityEngine;
using System.IO;

public class LogManager : MonoBehaviour
{
    private string logFilePath;

    void Start()
    {
        Debug.Log("applecation"+ Application.persistentDataPath);

        logFilePath = Application.persistentDataPath + "/debug_log.txt";
        if (File.Exists(logFilePath))
        {
            File.Delete(logFilePath);
        }

        Application.logMessageReceived += LogCallback;
    }

    void LogCallback(string logString, string stackTrace, LogType logType)
    {
        // Each entry is a header line of timestamp, type and message, followed by the stack trace
        // and a newline.
        string logMessage = string.Format("{0} - {1}: {2}\n{3}\n", System.DateTime.Now, logType, logString, stackTrace);
        File.AppendAllText(logFilePath, logMessage);
    }

    void OnApplicationQuit()
    {
        Application.logMessageReceived -= LogCallback;
    }

    // A scene unloaded before quitting destroys this object; the handler goes with it.
    void OnDestroy()
    {
        Application.logMessageReceived -= LogCallback;
    }
}
