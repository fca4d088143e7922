using UnityEngine;
using System.Threading;

public class FrameRateLimiter : MonoBehaviour
{
    public float MaxFrames = 9999;
    // Time since the last sleep ended: the frame's own work, which deltaTime mixes with that sleep.
    System.Diagnostics.Stopwatch frameWatch = System.Diagnostics.Stopwatch.StartNew();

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
            // At 30 with 10 ms of work since the last sleep, this blocks the main thread for 23 ms.
            int sleepTime = (int)((1000d / MaxFrames) - frameWatch.Elapsed.TotalMilliseconds);

            if (sleepTime > 0)
                Thread.Sleep(sleepTime);
            
                
        }
        frameWatch.Restart();
    }
}
