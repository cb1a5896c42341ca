/// <summary>
/// One achievement record read from JSON: ID, type, count, two identifier strings.
/// </summary>
[System.Serializable]
public class AchievementParseData
{
    public int Acv_ID;
    public string Acv_Type;
    public int Acv_Num;
    public string Acv_GPGS;
    public string Acv_GPGS_IOS;
}
