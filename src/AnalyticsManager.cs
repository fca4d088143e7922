/*
 * Keeps one analytics object alive across scene loads and destroys any later copy. Its OnDestroy
 * and AdWatchedFor bodies are empty.
 */
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager instance { get; private set; }
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
    }

    public void AdWatchedFor(int _index)
    {
    }
}
