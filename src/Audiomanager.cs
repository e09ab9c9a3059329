/*
 * Maps SFX and Music enum values to clips from the inspector arrays during Awake, then exposes
 * itself as the static Audio so other classes can play or stop sounds by enum value. Effects play
 * as one-shots on one source, while music swaps the clip on another source before Play or Stop.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SFXItem
{
    public AudioClip _audioClip;
    public SFX _sfx;
}

[System.Serializable]
public class MusicItem
{
    public AudioClip _audioMusic;
    public Music _music;
}

public class Audiomanager : MonoBehaviour
{
    public SFXItem[] _sfxitems;
    public MusicItem[] _musicItems;
    public static Audiomanager Audio;
    public AudioSource _sfxAudioSource;
    public AudioSource _musicAudioSource;
    public AudioSource _sfxLoudVolAudioSource;

    private Dictionary<SFX, AudioClip> audioClipDictionary = new Dictionary<SFX, AudioClip>();
    private Dictionary<Music, AudioClip> audioMusicDictionary = new Dictionary<Music, AudioClip>();

    private void Awake()
    {
        Debug.Log("Audio Manager " + name);
        foreach (var audioItem in _sfxitems)
        {
            // Dictionary.Add throws on a repeated key, so each SFX value may appear in _sfxitems
            // only once, and the same holds for Music below.
            audioClipDictionary.Add(audioItem._sfx, audioItem._audioClip);
        }

        foreach (var audioItem in _musicItems)
        {
            audioMusicDictionary.Add(audioItem._music, audioItem._audioMusic);
        }
        Audio = this;
        // The loud source copies the normal source's mute state only once here, so later mute
        // changes are not mirrored.
        _sfxLoudVolAudioSource.mute = _sfxAudioSource.mute;
    }
    public void PlaySfx(SFX _sfx)
    {
        // The indexer throws if this value has no entry in _sfxitems.
        _sfxAudioSource.PlayOneShot(audioClipDictionary[_sfx]);
    }

    public void StopSfx(SFX _sfx)
    {
        _sfxAudioSource.clip = audioClipDictionary[_sfx];
        _sfxAudioSource.Stop();
    }

    public void PlayMusic(Music _music)
    {
        _musicAudioSource.clip = audioMusicDictionary[_music];
        _musicAudioSource.Play();
    }

    public void StopMusic(Music _music)
    {
        _musicAudioSource.clip = audioMusicDictionary[_music];
        _musicAudioSource.Stop();
    }

    public void OnMusicMute()
    {
        foreach (Music _music in audioMusicDictionary.Keys)
        {
            StopMusic(_music);
        }
    }

    /// <summary>
    /// Used for timing
    /// </summary>
    public System.Collections.IEnumerator CompleteReelSoundStop(float time)
    {
        yield return new WaitForSeconds(time);
    }

    public void ReelSoundPlay()
    {
    }
}
