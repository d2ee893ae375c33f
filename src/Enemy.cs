/*
 * Drives a walking enemy along one lane, using the grid picked by its Direction. While alive it
 * walks until the cell one unit ahead holds a block. It then loops an attack animation, and each
 * completion of that animation damages the block. Reaching the tower's bounds costs tower health
 * and score. Damage knocks it back past occupied cells, or kills it on the last hit; after the
 * death animation it blinks and deactivates. GameplayManager reads its bounds, IsAlive and
 * IsAttackingTower to hit it and to prune it from its list.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using Spine.Unity;

public class Enemy : MonoBehaviour {
    /// <summary>
    /// This is a world-space hit box. Its center follows the transform each frame while alive, and
    /// GameplayManager tests positions against it.
    /// </summary>
    public Bounds bounds;
    [Header("Basic Properties")]
    public int hits = 1;
    public int damage = 1;
    public float speed = 3;
    [Header("Animations")]
    [SpineAnimation]
    public string idleAnimation;
    public List<string> walkAnimation;
    public List<string> attackAnimation;
    [SpineAnimation]
    public string deadAnimation;
    [SpineAnimation]
    public string hitAnimation;

    /// <summary>
    /// Counts the visibility toggles left after death before the object is deactivated.
    /// </summary>
    private int blinks = 5;
    private int hitsRemaining;
    private bool alive = true;
    private bool visible = true;
    private bool hit;
    private bool attacking;
    /// <summary>
    /// Set by the animation Complete event and consumed by Attack, so a block takes one hit per
    /// completed attack loop.
    /// </summary>
    private bool doDamage;
    private bool attackingTower;
    private bool blinking;
    private float blinkTimer;

    private Direction direction;
    private SkeletonAnimation spine;
    private CellGrid grid;
    private Block attackingBlock;

    private void Awake()
    {
        spine = GetComponentInChildren<SkeletonAnimation>();
        hitsRemaining = hits;
        // A random speed per enemy keeps the animations of a group out of step.
        spine.timeScale = Random.Range(0.9f, 1.1f);
        // Respawn is a virtual hook, and the base version does nothing.
        Respawn();
    }

    private void Start()
    {
        spine.AnimationState.Complete += AnimationStateComplete;
        spine.AnimationState.SetAnimation(0, walkAnimation[Random.Range(0, walkAnimation.Count)], true);
    }

    private void OnDestroy()
    {
        spine.AnimationState.Complete -= AnimationStateComplete;
    }

    /// <summary>
    /// Spine raises Complete at the end of each loop of a looping animation, as well as at the end
    /// of one-shot animations. So this runs repeatedly while walking and attacking.
    /// </summary>
    private void AnimationStateComplete(Spine.TrackEntry trackEntry)
    {
        if (attacking)
        {
            doDamage = true;
        }
        if (!alive)
        {
            blinking = true;
        }
        if (hit)
        {
            hit = false;
            // Leaving the hit state re-enables Damage and Move and restores the skin named skin1.
            spine.Skeleton.SetSkin("skin1");
        }
    }

    private void Update () 
    {
        if (GameplayManager.instance.IsEndGame)
        {
            spine.AnimationState.SetAnimation(0, idleAnimation, true);
            enabled = false;
            return;
        }
        if (alive)
        {
            bounds.center = transform.position;
            if (!attacking)
            {
                Move();
            }
            else
            {
                Attack();
            }
        }
        else if (blinking)
        {
            // At 0.1 s per toggle and five toggles, the corpse blinks for about half a second. It
            // ends invisible, then deactivates.
            blinkTimer += Time.deltaTime;
            if (blinkTimer >= 0.1f)
            {
                blinkTimer = 0f;
                visible = !visible;
                if (visible)
                {
                    spine.Skeleton.SetColor(Color.white);
                }
                else
                {
                    spine.Skeleton.SetColor(Color.clear);
                }
                blinks--;
                if (blinks <= 0)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    public virtual void Damage()
    {
        if (alive && !hit)
        {
            GameplayManager.instance.Audio.PlayHitSound();
            // Each accepted hit costs one, so with hits = 1 the first hit kills.
            hitsRemaining--;
            if (hitsRemaining <= 0)
            {
                Die();
            }
            else
            {
                hit = true;
                attacking = false;
                attackingBlock = null;
                attackingTower = false;
                spine.AnimationState.SetAnimation(0, hitAnimation, false);
                spine.AnimationState.AddAnimation(0, walkAnimation[Random.Range(0, walkAnimation.Count)], true, 0);
                // Knockback goes against the walking direction. A Left enemy walks right, so it is
                // pushed one unit left.
                Vector2 dir = this.direction == Direction.Left ? Vector2.left : Vector2.right;
                Vector2 finalPos = Utils.RoundVec2(transform.position + (Vector3)dir);
                // Keeps stepping while the target cell is inside the grid and occupied. The enemy
                // lands in the first free cell, or just outside the border.
                while (grid.InsideBorder(finalPos) && grid.GetCell(finalPos) != null)
                {
                    finalPos.x += dir.x;
                }
                // Offsets the rounded target down half a unit; waves place enemies at y = -0.5.
                finalPos.y -= 0.5f;
                transform.DOMove(finalPos, 0.1f).SetEase(Ease.Linear);
            }
        }
    }

    protected virtual void Move()
    {
        // Movement pauses during the hit animation and the knockback tween.
        if (hit)
        {
            return;
        }
        Vector2 offset, dir;
        // Direction names the side the enemy comes from. A Left enemy moves right, and a Right
        // enemy moves left.
        if (direction == Direction.Left)
        {
            offset = Vector2.right * speed * Time.deltaTime;
            dir = Vector2.right;
        }
        else
        {
            offset = Vector2.left * speed * Time.deltaTime;
            dir = Vector2.left;
        }
        // Outside the grid border there are no cells to check, so the enemy walks freely.
        if (grid.InsideBorder(Utils.RoundVec2(transform.position + (Vector3)dir)))
        {
            Block block = grid.GetCell(Utils.RoundVec2(transform.position + (Vector3)dir));
            if (block == null)
            {
                transform.Translate(offset);
            }
            else
            {
                attackingBlock = block;
                attacking = true;
                spine.AnimationState.SetAnimation(0, attackAnimation[Random.Range(0, attackAnimation.Count)], true);
            }
        }
        else
        {
            transform.Translate(offset);
        }

        // Reaching the tower removes the enemy at a cost of one health and 20 points per hit
        // point. For example, hits = 2 costs 40.
        if (GameplayManager.instance.tower.towerBounds.Contains(transform.position))
        {
            GameplayManager.instance.tower.health--;
            GameplayManager.instance.Score(-20 * hits);
            gameObject.SetActive(false);
        }
    }

    protected virtual void Attack()
    {
        // A destroyed Block compares equal to null through Unity's equality operator. So a block
        // that has been removed sends the enemy back to walking.
        if (!attackingTower && attackingBlock == null)
        {
            attacking = false;
            attackingBlock = null;
            spine.AnimationState.SetAnimation(0, walkAnimation[Random.Range(0, walkAnimation.Count)], true);
            return;
        }
        if (doDamage)
        {
            doDamage = false;
            if (!attackingTower)
            {
                if (attackingBlock == null)
                {
                    attacking = false;
                    attackingBlock = null;
                    GameplayManager.instance.Audio.PlayHitSound();
                    spine.AnimationState.SetAnimation(0, walkAnimation[Random.Range(0, walkAnimation.Count)], true);
                }
                else
                {
                    attackingBlock.Damage();
                }
            }
            else
            {
            }
        }
    }

    protected virtual void Respawn()
    {

    }

    protected virtual void Die()
    {
        alive = false;
        spine.AnimationState.SetAnimation(0, deadAnimation, false);
        // Sorting order -5 draws the corpse behind renderers with higher orders. The kill is worth
        // 50 points per hit point.
        spine.GetComponent<Renderer>().sortingOrder = -5;
        GameplayManager.instance.ShowBlood(transform.position);
        GameplayManager.instance.Score(hits * 50);
        GameplayManager.instance.Shake();
        GameplayManager.instance.Audio.PlaySplashSound();
    }

    public Direction Direction
    {
        set {
            direction = value;
            // Fetches spine here when the setter runs before Awake has assigned it.
            if (spine == null)
            {
                spine = GetComponentInChildren<SkeletonAnimation>();
            }
            spine.Skeleton.FlipX = value == Direction.Right;
            // Left enemies walk through the left grid, and Right enemies through the right grid.
            grid = value == Direction.Left ? GameplayManager.instance.leftGrid : GameplayManager.instance.rightGrid;
        }
    }

    public bool IsAlive
    {
        get { return alive; }
    }

    public bool IsAttackingTower
    {
        get { return attackingTower; }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }
}
