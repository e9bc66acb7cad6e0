/// <summary>
/// A named story flag and its value.
/// </summary>
[System.Serializable]
public class Flag
{
    public string name;
    public bool value;
}
