using UnityEngine;

/// <summary>
/// A rank reached at expReq total exp; specialAmount is how many rare enemies its matches get.
/// </summary>
[System.Serializable]
public class PlayerRank
{
    public string name;
    public float expReq;
    public Sprite rankSprite;
    public int specialAmount;
}
