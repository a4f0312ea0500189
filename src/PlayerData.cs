/// <summary>
/// What a save holds: the jump and fall counts, and where and at what z rotation the last launch
/// began.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public int jumps = 0;
    public int falls = 0;
    public float[] position = new float[3];
    public float rotation = 0;
}
