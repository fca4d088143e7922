using UnityEngine;

/// <summary>
/// The on-screen stick: while a finger is down, the drag from where it went down sets the cat's
/// heading, screen up being the game camera's forward.
/// </summary>
public class MovementAnalog : MonoBehaviour
{
    BumperCat bumperCat;
    Vector2 touchStartPos;
    bool isTouching;

    public void SetBumperCat(BumperCat _bumperCat)
    {
        bumperCat = _bumperCat;
    }

    void OnDisable()
    {
        isTouching = false;
    }

    void Update()
    {
        if (bumperCat == null)
        {
            return;
        }

        if (Input.touchCount <= 0)
        {
            return;
        }

        Touch touch = Input.GetTouch(0);
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            // The cat keeps its last heading and runs on.
            isTouching = false;
            bumperCat.SetIsDraggingBud(false);
            bumperCat.SetAnalogForce(Vector2.zero);
            return;
        }

        // A finger already down when the stick turned on starts its drag here.
        if (!isTouching || touch.phase == TouchPhase.Began)
        {
            touchStartPos = touch.position;
            isTouching = true;
        }

        Vector2 drag = touch.position - touchStartPos;
        bumperCat.SetIsDraggingBud(true);
        if (drag.sqrMagnitude > 0f)
        {
            float cameraYaw = GameManager.instance.GetGameCamera().transform.eulerAngles.y;
            bumperCat.SetEulerAngleY(cameraYaw + Mathf.Atan2(drag.x, drag.y) * Mathf.Rad2Deg);
            bumperCat.SetAnalogForce(drag.normalized);
        }
    }
}
