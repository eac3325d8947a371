/*
 * Reads the assigned JSON text asset into a Session object.
 */
using UnityEngine;

public class JsonReader : MonoBehaviour
{
    public TextAsset jsonFile;

    public Session LoadSessionFromJson()
    {
        return JsonUtility.FromJson<Session>(jsonFile.text);
    }
}
