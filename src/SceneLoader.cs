/*
 * Switches the active scene to the one named Select.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public void LoadSelect()
    {
        SceneManager.LoadScene("Select");
    }
}
