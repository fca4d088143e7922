/// <summary>
/// What a match pays; GameManager indexes these by result rank.
/// </summary>
[System.Serializable]
public class MatchReward
{
    public int expAmount;
    public int coinAmount;
}
