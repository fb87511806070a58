/*
 * On Start, sets the attached Text to "Version " followed by SaveGameManager.version.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumber : MonoBehaviour
{
    void Start()
    {
        GetComponent<Text>().text = "Version " + SaveGameManager.version;
    }
}
