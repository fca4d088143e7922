using UnityEngine;

/// <summary>
/// One store product. iapType: 0 single cat, 1 no ads, 2 cat pack, 3 all access, 4 coin pack.
/// </summary>
[System.Serializable]
public class IAPItem
{
    public string id;
    public int iapType;
    /// <summary>
    /// Coins given by a coin pack.
    /// </summary>
    public float multiplier;
    public string price;

    /// <summary>
    /// The store's price text; empty while the store has not given one.
    /// </summary>
    public string GetRealMoneyString()
    {
        return price;
    }
}
