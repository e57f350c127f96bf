/*
 * Spawns a named temporary object with an AudioSource at a position, optionally parented, and
 * plays the clip with fixed range and rolloff. It attaches KillOnSoundEnd so the object is
 * destroyed once playback stops, and returns the object.
 */
using UnityEngine;

public class SoundPlayer
{

    public static GameObject playOneShot(AudioClip n_clip, Vector3 position, Transform n_parent = null)
    {

        GameObject go = new GameObject();
        go.transform.position = position;
        go.transform.parent = n_parent;
        go.name = "Oneshot Sound";

        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = n_clip;
        source.minDistance = 6f;
        source.maxDistance = 50f;
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.dopplerLevel = 0.5f;
        source.spread = 90f;
        source.volume = 1.0f;
        source.Play();

        go.AddComponent<KillOnSoundEnd>();

        return go;
    }

}
