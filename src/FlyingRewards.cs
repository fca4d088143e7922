/*
 * Moves a reward icon along a randomized quadratic Bezier arc in UI anchored space, then reports
 * arrival. Initialize sets the sprite, bend direction, random forces and callback, resets elapsed
 * time and activates the object; each Update then places the RectTransform on the curve until the
 * duration ends, so one instance can be reused by calling Initialize again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class FlyingRewards : MonoBehaviour
{
    private WaitForSeconds wait1Sec = new WaitForSeconds(1f);
    private WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
    public Image thisRewardImage;
    private Vector2 targetPos, initPos;
    private RectTransform thisRectTrans;
    private float lerpDuration, bezierTime;
    private int randomCurve;
    private float curveForce = 1000f, arcForce = 300f;
    private float curveoffset = 25f, arcOffset = 25f;
    private float randomForceAppliedToVector;
    private Action ReachedTarget;
    void Awake()
    {
        thisRectTrans = GetComponent<RectTransform>();
    }
    void Update()
    {
        bezierTime += Time.deltaTime;
        if (randomCurve == 0)
        {
            // The control point is the midpoint pushed down by curveForce plus curveoffset and
            // sideways by randomForceAppliedToVector; from (0,0) to (400,0) with 80, 20 and 300 it
            // is (200,0)+(0,-100)+(300,0) = (500,-100). Cases 0 and 2 bend right, 1 and 3 bend
            // left.
            thisRectTrans.anchoredPosition = GetPointOnBezierCurve(initPos, (initPos + targetPos) * .5f + (Vector2.down * (curveForce + curveoffset)) + (Vector2.right * randomForceAppliedToVector), targetPos, bezierTime / lerpDuration);
        }
        else if (randomCurve == 1)
        {
            thisRectTrans.anchoredPosition = GetPointOnBezierCurve(initPos, (initPos + targetPos) * .5f + (Vector2.down * (curveForce + curveoffset)) + (Vector2.left * randomForceAppliedToVector), targetPos, bezierTime / lerpDuration);
        }
        else if (randomCurve == 2)
        {
            thisRectTrans.anchoredPosition = GetPointOnBezierCurve(initPos, (initPos + targetPos) * .5f + (Vector2.down * (curveForce + curveoffset)) + (Vector2.right * randomForceAppliedToVector), targetPos, bezierTime / lerpDuration);
        }
        else if (randomCurve == 3)
        {
            thisRectTrans.anchoredPosition = GetPointOnBezierCurve(initPos, (initPos + targetPos) * .5f + (Vector2.down * (curveForce + curveoffset)) + (Vector2.left * randomForceAppliedToVector), targetPos, bezierTime / lerpDuration);
        }
        // Deactivating stops further Updates, so the callback fires once per Initialize.
        if (bezierTime >= lerpDuration)
        {
            ReachedTarget?.Invoke();
            gameObject.SetActive(false);
        }
    }
    public void Initialize(Vector2 _toPos, Vector2 _spawnPos, float lerpDura, Sprite rewardSprite, Action _ReachedTarget, int _orient = -1)
    {
        curveoffset = UnityEngine.Random.Range(0f, 200f);
        thisRewardImage.sprite = rewardSprite;
        // An _orient of 0 or 1 fixes the bend direction; any other value picks 0 to 3, since the
        // integer Range excludes its upper bound.
        switch (_orient)
        {
            case 0:
                randomCurve = 0;
                break;
            case 1:
                randomCurve = 1;
                break;
            default:
                randomCurve = UnityEngine.Random.Range(0, 4);
                break;
        }


        curveForce = UnityEngine.Random.Range(50f, 100f);
        curveoffset = UnityEngine.Random.Range(10f, 100f);
        randomForceAppliedToVector = UnityEngine.Random.Range(200f, 500f);
        bezierTime = 0f;
        // Activation comes before the position write because Awake, which caches thisRectTrans,
        // first runs when an inactive object is activated.
        gameObject.SetActive(true);
        targetPos = _toPos;
        thisRectTrans.anchoredPosition = _spawnPos;
        initPos = thisRectTrans.anchoredPosition;
        lerpDuration = lerpDura;
        ReachedTarget = _ReachedTarget;
    }
    /// <summary>
    /// The Vector2 arguments widen to Vector3 with z = 0; at time 0.5 the weights are 0.25, 0.5 and
    /// 0.25.
    /// </summary>
    private Vector3 GetPointOnBezierCurve(Vector3 startPoint, Vector3 midPoint, Vector3 endPoint, float time)
    {
        //B = ((1 - t)^2)P0 + 2(1-t)tP1 + (t^2)P2 where 0 < t < 1  
        // P0 = Starting point of the curve
        // P1 = Control point
        // ((1 - t)^2)P0 is a Vector, 
        // 2(1-t)tP1 is a vector 
        // (t^2)P2 is a vector  
        return (Mathf.Pow(1 - time, 2) * startPoint) + (2 * (1 - time) * time * midPoint) + (Mathf.Pow(time, 2) * endPoint);
    }
}
