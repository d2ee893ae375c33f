/*
 * Plays random hit and splash clips through a pool of 50 AudioSource objects created in Awake. A
 * play call claims the first inactive source, activates it and starts a clip. Update deactivates
 * each active source that has stopped playing, which returns it to the pool. When all 50 sources
 * are busy, the call plays nothing.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioClip[] hitSounds;
    public AudioClip[] splashSounds;

    /// <summary>
    /// An inactive GameObject marks a free entry, so activeSelf is the only busy flag the pool
    /// uses.
    /// </summary>
    private List<AudioSource> sources;

    private void Awake()
    {
        sources = new List<AudioSource>();
        for (int i = 0; i < 50; ++i)
        {
            GameObject sourceObj = new GameObject("Source");
            sourceObj.hideFlags = HideFlags.HideInInspector;
            sources.Add(sourceObj.AddComponent<AudioSource>());
            sourceObj.SetActive(false);
        }
    }

    private void Update()
    {
        for (int i = 0; i < sources.Count; ++i)
        {
            if (sources[i].gameObject.activeSelf && !sources[i].isPlaying)
            {
                sources[i].gameObject.SetActive(false);
            }
        }
    }

    public void PlayHitSound()
    {
        for (int i = 0; i < sources.Count; ++i)
        {
            if (!sources[i].gameObject.activeSelf)
            {
                sources[i].gameObject.SetActive(true);
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Length-1 can be picked.
                sources[i].clip = hitSounds[Random.Range(0, hitSounds.Length)];
                sources[i].Play();
                return;
            }
        }
    }

    public void PlaySplashSound()
    {
        for (int i = 0; i < sources.Count; ++i)
        {
            if (!sources[i].gameObject.activeSelf)
            {
                sources[i].gameObject.SetActive(true);
                sources[i].clip = splashSounds[Random.Range(0, splashSounds.Length)];
                sources[i].Play();
                return;
            }
        }
    }
}
