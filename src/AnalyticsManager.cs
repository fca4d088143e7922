using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Awake is empty here, so this property stays null unless set elsewhere.
    /// </summary>
    public static AnalyticsManager instance { get; private set; }
    private void Awake()
    {
    }

    private void OnDestroy()
    {
    }

    public void AdWatchedFor(int _index)
    {
    }
}
