using UnityEngine;

/// <summary>
/// Quit loads the select scene through SceneLoader and does not close the application.
/// </summary>
public class QuitButton : MonoBehaviour
{
    SceneLoader sceneLoader;

    // Start is called before the first frame update
    void Start()
    {
        sceneLoader = FindObjectOfType<SceneLoader>();
    }

    public void Quit()
    {
        sceneLoader.LoadSelect();
    }
}
