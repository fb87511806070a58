using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevelOnPress : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // L loads the next scene in build order, going from the last scene back to index 0.
        if (Input.GetKeyDown(KeyCode.L)) SceneManager.LoadSceneAsync((SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings);
    }
}
