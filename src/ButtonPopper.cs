/*
 * Plays press, pop and default animator states on a UI button in response to pointer down, click
 * and up. When outsideForce is set, press and pop happen only while GameManager's
 * coinButtonAnimState is true. A press is skipped while the pop state is playing, and pointer up
 * returns to the default state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonPopper : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public Animator animator;

    public string defaultAnimName = "ButtonPopper_Default";
    public string popAnimName = "ButtonPopper_Pop";    
    public string pressAnimName = "ButtonPopper_Press";

    public bool outsideForce = false;

    public void OnPointerDown(PointerEventData _eventData)
    {
       if(outsideForce)
       {
            if (GameManager.instance.coinButtonAnimState == true)
            {
                // Checks layer 0's current state, so a press does not cut off a pop that is still
                // playing.
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName(popAnimName))
                {
                    PressButton();
                }
            }
        }
       else
       {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName(popAnimName))
            {
                PressButton();
            }
        }
    }

    public void OnPointerUp(PointerEventData _eventData)
    {
        DefaultButton();
    }

    /// <summary>
    /// Unity raises a click after pointer up, so the pop replaces the default state that
    /// OnPointerUp just started.
    /// </summary>
    public void OnPointerClick(PointerEventData _eventData)
    {
        if (outsideForce)
        {
            if (GameManager.instance.coinButtonAnimState == true)
            {
                PopButton();
            }
        }
        else
        {
            PopButton();
        }
    }

    public void DefaultButton()
    {
        animator.Play(defaultAnimName); 
    }

    public void SetSelectedButton()
    {
    }

    public void PressButton()
    {
        animator.Play(pressAnimName); //Press Animation
    }

    public void PopButton()
    {
        animator.Play(popAnimName);//Pop animation
    }
}
