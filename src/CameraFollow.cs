/*
 * Keeps the camera at an offset from its target cat during the match and moves the audio listener
 * to the cat's position. SetTarget resets the offset to its default. LerpMainCatCameraPos, called
 * when the main cat grows, raises and shifts the offset in proportion to points. IntroLerp starts
 * at introOffset and eases toward the play position.
 */
using UnityEngine;
using System.Collections;

public class CameraFollow : MonoBehaviour
{
    public BumperCat target;
    [SerializeField] Vector3 defaultOffset;
    [SerializeField] Vector3 introOffset; // For slow approach intro
    [SerializeField] float offsetYIncrement;
    [SerializeField] float offsetZIncrement;
    GameObject audioListernerRef;

    Vector3 offset;

    private void Update()
    {
        if (target != null)
        {
            if (!target.isEliminated)
            {
                if (GameManager.instance.GetIsMatchStarted())
                {
                    Vector3 _position = target.transform.position;
                    transform.position = _position + offset;

                    if(AudioManager.instance.audioListener != null)
                    {
                        AudioManager.instance.audioListener.gameObject.transform.position = _position;
                    }
                }
            }
        }
    }

    public void SetTarget(BumperCat _bumperCat)
    {
        offset = defaultOffset;
        target = _bumperCat;
    }

    public void LerpMainCatCameraPos()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(LerpCameraCorou());
        }        
    }

    /// <summary>
    /// The offset is always built from defaultOffset, so repeated growth does not stack. For
    /// example, 2 points without the ad gives a growth of 3, and with offsetYIncrement 0.5 the
    /// height rises by 1.5. A lerp factor of 1 sets the new offset on the first frame, and the loop
    /// simply repeats it for 0.2 s.
    /// </summary>
    IEnumerator LerpCameraCorou()
    {
        int _point = target.point;
        Vector3 _currentOffset = defaultOffset;

        int _growthInt;

        if (!GameManager.instance.GetGrowthAdWatched())
        {
            _growthInt = _point + 1;
        }
        else
        {
            _growthInt = _point + (int)GameManager.instance.GetAdGrowthSize();
        }

        float _newOffsetY = defaultOffset.y + (_growthInt * offsetYIncrement);
        float _newOffsetZ = defaultOffset.z + (_growthInt * offsetZIncrement);

        Vector3 _newOffset = new Vector3(_currentOffset.x, _newOffsetY, _newOffsetZ);

        float _counter = 0f;
        float _time = 0.2f;
        while (_counter < _time)
        {
            _counter += Time.deltaTime;
            offset = Vector3.Lerp(_currentOffset, _newOffset, 1f);

            yield return null;
        }        
    }

    public void IntroLerpStandby()
    {
        Vector3 _position = target.transform.position;
        transform.position = _position + introOffset;
    }

    public void IntroLerp()
    {
        StartCoroutine(IntroLerpCorou());       
    }

    /// <summary>
    /// The counter grows at half of deltaTime, so the intro runs about 4 seconds. Each frame covers
    /// 3% of the remaining distance to a goal fixed when the intro starts.
    /// </summary>
    IEnumerator IntroLerpCorou()
    {
        IntroLerpStandby();
        Vector3 _targetOffset = target.transform.position + offset;

        float _counter = 0f;
        while(_counter < 2f)
        {
            _counter += Time.deltaTime * 0.5f;
            transform.position = Vector3.Lerp(transform.position, _targetOffset, 0.03f);

            yield return null;
        }
    }
}
