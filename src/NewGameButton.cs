/*
 * Deletes the stored save data through SaveSystem when NewGame is called.
 */
using UnityEngine;

public class NewGameButton : MonoBehaviour
{
    public void NewGame()
    {
        SaveSystem.DeleteData();

    }
}
