/*
 * Plays the player's sounds from animation events; Unity calls these private methods by name from
 * events placed on the clips. Footstep and PaintRun pick a random clip from their arrays, which
 * therefore must not be empty.
 */
using UnityEngine;

public class PlayerAnimationEvents : MonoBehaviour
{
    public AudioClip pelicanLoopSound;
    public AudioClip pogoSound;

    public AudioClip[] footstepSounds;
    public AudioClip[] paintStepSounds;

    private void PelicanEvent()
    {
        SoundManager.GetInstance.PlaySoundNoSource(pelicanLoopSound, SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GameSounds);
    }

    private void PogoStart()
    {
        SoundManager.GetInstance.PlaySoundNoSource(pogoSound, SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GameSounds);
    }

    /// <summary>
    /// Volume and the fourth argument are each scaled by a random factor between 0.8 and 1.2, so
    /// repeated footsteps sound different.
    /// </summary>
    private void Footstep()
    {
        SoundManager.GetInstance.PlaySoundNoSource(footstepSounds[Random.Range(0, footstepSounds.Length)],
                                                    SoundManager.GetInstance.GetSoundVol() * Random.Range(0.8f, 1.2f),
                                                    SoundManager.SoundType.GameSounds, Random.Range(0.8f, 1.2f));
    }

    private void PaintRun()
    {
        SoundManager.GetInstance.PlaySoundNoSource(paintStepSounds[Random.Range(0, paintStepSounds.Length)],
                                                    SoundManager.GetInstance.GetSoundVol(), SoundManager.SoundType.GameSounds);
    }
}
