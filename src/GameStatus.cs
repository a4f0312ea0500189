using UnityEngine;

/// <summary>
/// Counts jumps and falls and keeps where the last launch began, saving them whenever they change;
/// at Start a saved game puts the counts and the player back.
/// </summary>
public class GameStatus : MonoBehaviour
{
    public PlayerData playerData = new PlayerData();

    // Start is called before the first frame update
    void Start()
    {
        PlayerData savedData = SaveSystem.LoadData();

        if (savedData != null)
        {
            playerData = savedData;
            FindObjectOfType<Launcher>().SetPlayerPos(playerData.position, playerData.rotation);
        }
    }

    public void AddJump()
    {
        playerData.jumps++;
        SaveSystem.SaveData(playerData);
    }

    public void AddFall()
    {
        playerData.falls++;
        SaveSystem.SaveData(playerData);
    }

    public void SetPlayerPos(Transform player)
    {
        playerData.position = new float[] { player.position.x, player.position.y, player.position.z };
        playerData.rotation = player.eulerAngles.z;
        SaveSystem.SaveData(playerData);
    }
}
