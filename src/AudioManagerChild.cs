/*
 * Lets objects with their own AudioSource play selected manager clips when enabled. It also
 * forwards several effect calls to the AudioManager singleton.
 */
using UnityEngine;

public class AudioManagerChild : MonoBehaviour
{
    public AudioSource childAS;
    public bool playSFXOnEnable;
    public string SFXString;

    private void OnEnable()
    {
        if (!playSFXOnEnable) return;
        // The local source is outside the manager's volume control. So on each enable it copies
        // the sound toggle's volume before playing.
        childAS.volume = AudioManager.instance.GetSoundToggle() ? AudioManager.instance.GetSFXMaxVol() : 0f;

        // Only SPLASH and EXPLODE play anything. Any other string leaves the source silent.
        switch (SFXString)
        {
            case "SPLASH": childAS.PlayOneShot(AudioManager.instance.splashSFX); return;
            case "EXPLODE": childAS.PlayOneShot(AudioManager.instance.explodeSFX); return;
        }
    }

    public void ChildPlayCountdownSFX()
    {
        AudioManager.instance.PlayCountdownSFX();
    }
    public void ChildPlayGoSFX()
    {
        AudioManager.instance.PlayGoSFX();
    }
    public void ChildPlayCoinSpawnSFX()
    {
        AudioManager.instance.PlayCoinSpawnSFX();
    }
    public void ChildPlayDailyShakeSFX()
    {
        AudioManager.instance.PlayDailyShakeSFX();
    }
    public void ChildPlayDailyOpenSFX()
    {
        AudioManager.instance.PlayDailyTopOpenSFX();
    }
}
