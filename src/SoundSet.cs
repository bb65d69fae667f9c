/*
 * Plays child AudioSources by the name of their GameObject. On first use it builds a name table
 * from every child source, throwing if two share a name. Any source with no clip is left out with
 * a warning, and calls with an unknown or left-out key do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundSet : MonoBehaviour {

    #region Private variables
    private Dictionary<string, AudioSource> m_AudioSourcesByName;
    #endregion

    #region Public methods
    public void Play(string key) {
        if (AudioSourcesByName.ContainsKey(key)) {
            AudioSourcesByName[key].Play();
        }
    }
    public void PlayDelayed(string key, float delay) {
        if (AudioSourcesByName.ContainsKey(key)) {
            AudioSourcesByName[key].PlayDelayed(delay);
        }
    }
    public void Stop(string key) {
        if (AudioSourcesByName.ContainsKey(key)) {
            AudioSourcesByName[key].Stop();
        }
    }
    public void StopAll() {
        foreach (var key in AudioSourcesByName.Keys) {
            AudioSourcesByName[key].Stop();
        }
    }
    #endregion

    #region Private properties
    private Dictionary<string, AudioSource> AudioSourcesByName {
        get {
            // Built only once, so sources added as children later are never picked up.
            if (m_AudioSourcesByName == null) {
                var audio = GetComponentsInChildren<AudioSource>();
                // build nametable
                m_AudioSourcesByName = new Dictionary<string, AudioSource>();
                foreach (AudioSource source in audio) {
                    var name = source.gameObject.name;
                    // duplicate check
                    if (m_AudioSourcesByName.ContainsKey(name)) {
                        throw new InvalidOperationException(string.Format("SoundSet {0} contains duplicate key \"{1}\"", this, name));
                    }
                    if (source.clip == null) {
                        Debug.LogWarning(string.Format("AudioSource {0}.{1} contains no audio", this, name));
                    } else {
                        m_AudioSourcesByName.Add(name, source);
                    }
                }
            }
            return m_AudioSourcesByName;
        }
    }
    #endregion
}
