/*
 * Runs a match that pairs two falling-block grids with tower defence waves. A static instance lets
 * enemies, blocks and waves reach shared services: audio, score, blood effects, camera shake and
 * the end-game flag. The player controls one grid at a time and switches with Shift. Each side
 * keeps its own falling group and a preview of its next piece. Update refreshes the health bar,
 * spawns a piece when the selected side has none, and drives the current wave. It starts the next
 * wave when the current one goes inactive and declares victory after the last; tower health at
 * zero ends in defeat.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using TMPro;
using Spine.Unity;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class GameplayManager : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake and read by Enemy, Block and Sound.
    /// </summary>
    public static GameplayManager instance;

    [Header("Tetris Settings")]
    public Group[] groups;
    public CellGrid leftGrid;
    public CellGrid rightGrid;
    [Header("TD Settings")]
    public Tower tower;
    public EnemyWave[] waves;
    [Header("Other Settings")]
    public Particle bloodPrefab;
    public AudioSource musicSource;
    public SkeletonAnimation rabbid;
    [Header("UI")]
    public Sprite[] tetraminios;
    public SpriteRenderer nextTetraminioRight;
    public SpriteRenderer nextTetraminioLeft;
    public TextMeshPro enemyCounter;
    public TextMeshPro scoreCounter;
    public TextMeshProUGUI scoreMsg;
    public CanvasGroup gameOverGroup;
    public CanvasGroup victoryGroup;
    public SpriteRenderer healthBar;
    public SpriteRenderer rabbitIcon;
    public Image fadeImage;
    public SpriteRenderer volumen;
    public Sprite volumenOn;
    public Sprite volumenOff;

    private bool endGame;
    private bool mute;
    private int activeWave;
    private int score;
    private List<Enemy> enemies;
    private List<Particle> bloodPool;

    /// <summary>
    /// Indices into groups for the next piece on each side, shown in the two preview sprites.
    /// </summary>
    private int nextLeft, nextRight;
    private Direction gridDirection = Direction.Right;
    /// <summary>
    /// Null means the side has no falling group, and it gets one from SpawnNext.
    /// </summary>
    private Group leftGroup, rightGroup;
    private AudioManager audioManager;
    private ProCamera2DShake shake;

    public bool IsEndGame { get { return endGame; } }
    public AudioManager Audio { get { return audioManager; } }

    private void Awake()
    {
        // AudioListener.volume is global and survives scene reloads, so a mute set before a
        // restart is shown here.
        if (AudioListener.volume == 0)
        {
            mute = true;
            volumen.sprite = volumenOff;
        }
        fadeImage.DOFade(0, 0.25f).SetDelay(0.25f);
        instance = this;
        audioManager = FindObjectOfType<AudioManager>();
        shake = FindObjectOfType<ProCamera2DShake>();
        // Picks the starting grid with even odds. The branches below invert the roll, but both
        // sides stay equally likely.
        gridDirection = Random.Range(0f, 100f) > 50f ? Direction.Left : Direction.Right;
        if (gridDirection == Direction.Right)
        {
            gridDirection = Direction.Left;
            rightGrid.Select(false);
            leftGrid.Select(true);
        }
        else
        {
            gridDirection = Direction.Right;
            rightGrid.Select(true);
            leftGrid.Select(false);
        }
        enemies = new List<Enemy>();
        if (waves.Length > 0)
        {
            // Only the first wave starts here; later waves start from Update when the previous one
            // goes inactive.
            waves[0].Start();
            enemies.AddRange(waves[0].AliveEnemies);
        }
        bloodPool = new List<Particle>();
        // A pool of 30 blood effects. Particle deactivates itself in Awake and after its
        // animation, which marks it free.
        for (int i = 0; i < 30; ++i)
        {
            bloodPool.Add(Instantiate(bloodPrefab));
        }
    }

    public void ShowBlood(Vector2 pos)
    {
        for (int i = 0; i < bloodPool.Count; ++i)
        {
            if (!bloodPool[i].gameObject.activeSelf)
            {
                bloodPool[i].transform.position = pos;
                bloodPool[i].Play();
                return;
            }
        }
    }

    public void Score(int score)
    {
        // Accepts negative amounts, since enemies reaching the tower subtract points, so the score
        // can drop below zero.
        this.score += score;
        scoreCounter.text = this.score.ToString();
    }

    private void Start()
    {
        nextLeft = Random.Range(0, groups.Length);
        nextRight = Random.Range(0, groups.Length);
        nextTetraminioLeft.sprite = tetraminios[nextLeft];
        nextTetraminioRight.sprite = tetraminios[nextRight];

        SpawnNext();
    }

    private void Update()
    {
        if (endGame)
        {
            return;
        }
        if (tower.health <= 0)
        {
            EndGame(false);
            return;
        }
        // The health fraction scales the bar up to 3.5 units and slides the icon from -1.75 to
        // 1.75. At half health the bar is 1.75 wide and the icon sits at 0.
        float p = (float)tower.health / tower.MaxHealth;
        healthBar.transform.localScale = new Vector3(p * 3.5f, 0.4f, 1f);
        rabbitIcon.transform.localPosition = new Vector3(p * 3.5f - 1.75f, 0.1f, 0f);

        // Refills the selected side once its group is gone; the other side waits until it is
        // selected.
        if (gridDirection == Direction.Left && leftGroup == null)
        {
            SpawnNext();
        }
        if (gridDirection == Direction.Right && rightGroup == null)
        {
            SpawnNext();
        }

        if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
        {
            if (gridDirection == Direction.Right)
            {
                gridDirection = Direction.Left;
                rightGrid.Select(false);
                leftGrid.Select(true);
                // The side being left keeps its group, but disabled, so the group stops until that
                // side is selected again.
                if (rightGroup != null)
                {
                    rightGroup.Enable(false);
                }
                if (leftGroup == null)
                {
                    SpawnNext();
                }
                else
                {
                    leftGroup.Enable(true);
                }
            }
            else
            {
                gridDirection = Direction.Right;
                rightGrid.Select(true);
                leftGrid.Select(false);
                if (leftGroup != null)
                {
                    leftGroup.Enable(false);
                }
                if (rightGroup == null)
                {
                    SpawnNext();
                }
                else
                {
                    rightGroup.Enable(true);
                }
            }
        }

        // A wave goes inactive once it has finished spawning and all its enemies are inactive.
        // Each new wave's enemies are appended to the shared list that CheckEnemyPos uses.
        if (!waves[activeWave].IsActive)
        {
            activeWave++;
            if (activeWave < waves.Length)
            {
                waves[activeWave].Start();
                enemyCounter.text = "Wave : " + (activeWave + 1) + "/" + waves.Length;
                enemies.AddRange(waves[activeWave].AliveEnemies);
            }
            else
            {
                //VICTORY
                EndGame(true);
            }
        }
        else
        {
            enemyCounter.text = "Wave : " + (activeWave + 1) + "/" + waves.Length;
            waves[activeWave].Update();
        }
    }

    public void EndGame(bool victory = false)
    {
        // Setting endGame stops this Update and SpawnNext, and makes every Block and Enemy disable
        // itself on its next Update.
        endGame = true;
        leftGrid.enabled = false;
        rightGrid.enabled = false;
        rabbid.AnimationState.SetAnimation(0, "dead", false);
        // Music drops to 0.2 volume over half a second, while the result panel waits 5 s before
        // its 0.2 s fade.
        musicSource.DOFade(0.2f, 0.5f);
        if (!victory)
        {
            gameOverGroup.gameObject.SetActive(true);
            gameOverGroup.DOFade(1, 0.2f).SetDelay(5f);
        }
        else
        {
            victoryGroup.gameObject.SetActive(true);
            victoryGroup.DOFade(1, 0.2f).SetDelay(5f);
            scoreMsg.text = "Score : " + score;
        }
    }

    public void Mute()
    {
        mute = !mute;
        if (mute)
        {
            AudioListener.volume = 0f;
            volumen.sprite = volumenOff;
        }
        else
        {
            AudioListener.volume = 1f;
            volumen.sprite = volumenOn;
        }
        
    }

    public void ResetGame()
    {
        musicSource.DOFade(0, 0.25f);
        // Reloads the current scene only after the fade to black completes. The new scene's Awake
        // then replaces this instance.
        fadeImage.DOFade(1, 0.25f).OnComplete(()=> {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        });

    }

    public void GoToMenu()
    {
        musicSource.DOFade(0, 0.25f);
        fadeImage.DOFade(1, 0.25f).OnComplete(() => {
            SceneManager.LoadScene("Menu");
        });
    }
    
    /// <summary>
    /// Spawns on the selected side using that side's previewed index, then rolls a new preview for
    /// that side only.
    /// </summary>
    public void SpawnNext()
    {
        if (endGame)
        {
            return;
        }
        CellGrid grid = gridDirection == Direction.Left ? leftGrid : rightGrid;
        Group group = Instantiate(groups[gridDirection == Direction.Left ? nextLeft : nextRight]);
        if (gridDirection == Direction.Left)
        {
            nextLeft = Random.Range(0, groups.Length);
            leftGroup = group;
        }
        else
        {
            nextRight = Random.Range(0, groups.Length);
            rightGroup = group;
        }
        group.Grid = grid;
        group.Enable(true);
        group.transform.position = grid.SpawnPosition;
        nextTetraminioLeft.sprite = tetraminios[nextLeft];
        nextTetraminioRight.sprite = tetraminios[nextRight];
    }

    public void Shake()
    {
        shake.StopShaking();
        shake.Shake(0);
    }

    /// <summary>
    /// Damages each live enemy whose bounds contain pos, and prunes the list as it goes. Index i
    /// only advances when nothing is removed, because RemoveAt shifts the next enemy into slot i.
    /// </summary>
    public void CheckEnemyPos(Vector2 pos)
    {
        int i = 0;
        while (i < enemies.Count)
        {
            // Inactive enemies, whether not yet spawned or already gone, stay in the list and are
            // skipped.
            if (enemies[i].gameObject != null && enemies[i].gameObject.activeSelf)
            {
                // Dead enemies and enemies attacking the tower can no longer be hit here, so they
                // leave the list for good.
                if (enemies[i].IsAttackingTower || !enemies[i].IsAlive)
                {
                    enemies.RemoveAt(i);
                    continue;
                }
                else if (enemies[i].bounds.Contains(pos))
                {
                    enemies[i].Damage();
                    if (!enemies[i].IsAlive)
                    {
                        enemies.RemoveAt(i);
                        continue;
                    }
                }
            }
            ++i;
        }
    }
}
