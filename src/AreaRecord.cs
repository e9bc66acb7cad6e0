/// <summary>
/// Records of one level: the best run (negative means none yet) and the totals of every play.
/// </summary>
[System.Serializable]
public class AreaRecord
{
    public string name;
    public string location;
    public float bestTime = -1;
    public int leastDeath = -1;
    public float overallTime;
    public int overallDeath;
}
