/*
 * A single cell-sized piece of a falling group, drawn with a Spine skeleton. Enemies damage it. On
 * its first hit it switches to a broken skin, and when its hits run out it asks its parent Group
 * to delete it. Once the group is no longer enabled, it checks each frame that the grid still
 * holds it at its rounded position, and destroys itself otherwise.
 */
using UnityEngine;
using Spine.Unity;
using DG.Tweening;

public class Block : MonoBehaviour {
    static readonly string fallAnim = "fall";
    static readonly string idleAnim = "idle";
    static readonly string brokenSuffix = "_broken";

    public int hits = 2;

    private int remainingHits;
    private bool active = true;

    private float duration;
    private Group group;
    private SkeletonAnimation spine;
    private SpriteRenderer sprite;
    private CellGrid grid;

    private void Awake()
    {
        remainingHits = hits;
        group = GetComponentInParent<Group>();
        sprite = GetComponentInChildren<SpriteRenderer>();
        spine = GetComponentInChildren<SkeletonAnimation>();
        spine.timeScale = 0.4f;
        // This is the real playback length of the fall animation at the slowed time scale. For
        // example, a 1.2 s animation at 0.4 lasts 3 s.
        duration = spine.Skeleton.Data.FindAnimation(fallAnim).Duration / spine.timeScale;
    }

    private void Update()
    {
        if (GameplayManager.instance.IsEndGame)
        {
            enabled = false;
            return;
        }
        if (!group.enabled)
        {
            if (grid == null)
            {
                grid = group.Grid;
            }
            Vector2 pos = Utils.RoundVec2(transform.position);
            if (grid.GetCell(pos) != this)
            {
                Destroy(this.gameObject);
            }
        }
    }

    public void Fall()
    {
        spine.AnimationState.SetAnimation(0, fallAnim, false);
    }

    public void ResetAnim()
    {
        spine.AnimationState.SetAnimation(0, idleAnim, false);
    }

    public void SetColor(Color c)
    {
        spine.Skeleton.SetColor(c);
    } 

    public void Damage()
    {
        GameplayManager.instance.Audio.PlayHitSound();
        // This is only true before the first hit, so the skin name gains the suffix once. With
        // hits = 2, the first call breaks the skin and the second deletes the block.
        if (hits == remainingHits)
        {
            spine.Skeleton.SetSkin(spine.Skeleton.Skin.Name + brokenSuffix);
        }
        remainingHits--;
        if (remainingHits <= 0)
        {
            group.DeleteChild(this);
        }
    }

    public int RemainingHits { get { return remainingHits; } }
    public float Duration { get { return duration; } }
    public bool IsActive {
        get { return active; }
        set {
            active = value;
            sprite.enabled = active;
        }
    }
}
