using UnityEngine;

/// <summary>
/// Enabled when a cat is unlocked: fades its renderer from startColor to endColor, then switches
/// itself off.
/// </summary>
public class ObjectMaterialLerp : MonoBehaviour
{
    public Renderer objectRenderer;
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    public float lerpDuration = 0.5f;

    float lerpTimer;
    MaterialPropertyBlock propBlock;

    void OnEnable()
    {
        lerpTimer = 0f;
    }

    void Update()
    {
        lerpTimer += Time.deltaTime;

        // Same "_Color" block as BumperCat.ChangeMaterialColor, so shared materials stay untouched.
        propBlock = new MaterialPropertyBlock();
        objectRenderer.GetPropertyBlock(propBlock);
        propBlock.SetColor("_Color", Color.Lerp(startColor, endColor, lerpTimer / lerpDuration));
        objectRenderer.SetPropertyBlock(propBlock);

        if (lerpTimer >= lerpDuration)
        {
            enabled = false;
        }
    }
}
