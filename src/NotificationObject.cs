using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A notice on screen; it hides itself after showDuration so GameManager's pool can reuse it.
/// </summary>
public class NotificationObject : MonoBehaviour
{
    public Text notiText;
    public Image notiImage;
    public float showDuration = 2f;

    void OnEnable()
    {
        StartCoroutine(HideCorou());
    }

    IEnumerator HideCorou()
    {
        yield return new WaitForSeconds(showDuration);
        gameObject.SetActive(false);
    }
}
