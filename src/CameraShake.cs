/*
 * Jitters the camera around the position it had when enabled while the static shakeDuration is
 * above zero, and any script starts a shake by writing the static fields. shakeAmount and
 * shakeDuration both decay by deltaTime times decreaseFactor. Once either reaches zero, both are
 * zeroed and the camera returns to originalPos; for example, an amount of 0.1 at factor 1 fades
 * out within 0.1 s.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public Transform camTransform;
    public float decreaseFactor = 1.0f;
    public static float shakeAmount = 0.7f;
    public static float shakeDuration;
    Vector3 originalPos;

    void Awake()
    {
        if (camTransform == null)
        {
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }

    void OnEnable()
    {
        // Captured on each enable, so later shakes return to wherever the camera sat at that
        // moment.
        originalPos = camTransform.localPosition;
    }

    void Update()
    {
        if (shakeDuration > 0)
        {
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;

            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
        // Shaking stops once shakeAmount or shakeDuration runs out; then the camera snaps back.
        if (shakeAmount > 0 && shakeDuration > 0)
        {
            shakeAmount -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shakeAmount = 0f;
            shakeDuration = 0f;
            camTransform.localPosition = originalPos;
        }
    }
}
