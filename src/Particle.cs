/*
 * A pooled one-shot Spine effect: hidden from Awake, shown by Play, and hidden again when its
 * animation completes. Hiding it returns it to GameplayManager's blood pool.
 */
using Spine.Unity;
using UnityEngine;

public class Particle : MonoBehaviour
{
    [SpineAnimation]
    public string animationName;

    private SkeletonAnimation skeleton;

    private void Awake()
    {
        skeleton = GetComponent<SkeletonAnimation>();
        // Starting inactive marks a new instance as free in the pool.
        gameObject.SetActive(false);
    }

    private void Start()
    {
        skeleton.AnimationState.Complete += AnimationStateComplete;
    }

    private void OnDestroy()
    {
        skeleton.AnimationState.Complete -= AnimationStateComplete;
    }

    private void AnimationStateComplete(Spine.TrackEntry trackEntry)
    {
        gameObject.SetActive(false);
    }

    public void Play()
    {
        gameObject.SetActive(true);
        skeleton.AnimationState.SetAnimation(0, animationName, false);
    }
}
