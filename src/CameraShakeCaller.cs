/*
 * Starts a short camera shake on Start by writing its duration and strength into CameraShake's
 * static fields.
 */
using UnityEngine;

public class CameraShakeCaller : MonoBehaviour
{
    public float ProjectileShakeDuration = 0.08f;
    public float ProjectileShakeAmount = 0.1f;

    void Start()
    {
        CameraShake.shakeDuration = ProjectileShakeDuration;
        CameraShake.shakeAmount = ProjectileShakeAmount;
    }
    void Update()
    {

    }
}
