using UnityEngine;

/// <summary>
/// Shakes the camera through an Animator trigger instead of CameraShake.
/// </summary>
public class CameraShakeProjectile : MonoBehaviour
{
    public Animator CamerShakeAnimator;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ShakeCamera()
    {
        // The Animator must have a trigger parameter with this exact name.
        CamerShakeAnimator.SetTrigger("CameraShakeTrigger");
    }
}
