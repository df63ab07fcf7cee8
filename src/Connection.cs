using UnityEngine;

/// <summary>
/// Holds the signed-in student's name, set on the scene's object. Awake publishes this object as the
/// static instance.
/// </summary>
public class Connection : MonoBehaviour
{
    public static Connection instance;
    public string studentName;

    void Awake()
    {
        instance = this;
    }
}
