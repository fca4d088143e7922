using UnityEngine;

/// <summary>
/// A mushroom pad tagged "Interactable"; BumperCat reads bumpPower to push a cat away from it.
/// </summary>
public class InteractableBump : MonoBehaviour
{
    public float bumpPower = 800f;
}
