using UnityEngine;
using System.Threading;

public class FrameRateLimiter : MonoBehaviour
{
    public float MaxFrames = 9999;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // A floor of 4 caps each sleep at 250 ms.
        if(MaxFrames < 4)
        {
            MaxFrames = 4;
        }
        
        if (MaxFrames < 60)
        {
            // At 30 with a 10 ms last frame, this blocks the main thread for 23 ms.
            int sleepTime = (int)((1000d / MaxFrames) - Time.deltaTime * 1000);

            if (sleepTime > 0)
                Thread.Sleep(sleepTime);
            
                
        }
    }
}
