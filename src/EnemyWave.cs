/*
 * Spawns one wave of enemies, as a ScriptableObject asset driven by GameplayManager. Start
 * instantiates every enemy of every group up front, inactive at x = -30 or 30, and activates the
 * first one at once. Update then activates the rest of the current group one at a time, each
 * delayBetweenEnemies seconds apart. It waits delay seconds between groups, and marks the wave
 * finished after the last group. A finished wave stays active until none of its enemies'
 * GameObjects is active.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EnemyInfo
{
    public Direction direction;
    public Enemy enemyPrefab;
    public int quantity = 1;
    public float delayBetweenEnemies = 0.5f;
}

[CreateAssetMenu(fileName = "NewEnemyWave", menuName = "Enemy Wave")]
public class EnemyWave : ScriptableObject
{
    public float delay;
    public List<EnemyInfo> enemies;

    private bool active;
    private bool finished;
    private bool waitingNextGroup;
    private int enemyInfoIndex;
    private int enemyInfoEnemyIndex;
    private int enemyCount;
    private float timer;
    private List<Enemy> aliveEnemies;
    /// <summary>
    /// Holds one list per group, keyed by its EnemyInfo, with that group's pre-made enemies in
    /// spawn order.
    /// </summary>
    private Dictionary<EnemyInfo, List<Enemy>> activeEnemies;

    /// <summary>
    /// Needs a non-empty enemies list. It must run before Update, because it creates both
    /// collections.
    /// </summary>
    public void Start()
    {
        activeEnemies = new Dictionary<EnemyInfo, List<Enemy>>();
        aliveEnemies = new List<Enemy>();
        for (int i = 0; i < enemies.Count; ++i)
        {
            activeEnemies.Add(enemies[i], new List<Enemy>());
            for (int j = 0; j < enemies[i].quantity; ++j)
            {
                Enemy enemy = Instantiate(enemies[i].enemyPrefab);
                enemy.gameObject.SetActive(false);
                enemy.transform.position = enemies[i].direction == Direction.Left ? new Vector3(-30, -0.5f): new Vector3(30, -0.5f);
                enemy.Direction = enemies[i].direction;
                activeEnemies[enemies[i]].Add(enemy);
                aliveEnemies.Add(enemy);
            }
        }
        active = true;
        finished = false;
        enemyInfoIndex = 0;
        enemyInfoEnemyIndex = 0;
        enemyCount = 0;
        timer = 0f;
        waitingNextGroup = false;
        activeEnemies[enemies[enemyInfoIndex]][enemyInfoEnemyIndex].gameObject.SetActive(true);
        enemyCount++;
        enemyInfoEnemyIndex++;
        // A group with quantity 1 is used up right here, so the wave moves straight to the wait
        // between groups.
        if (enemyInfoEnemyIndex >= activeEnemies[enemies[enemyInfoIndex]].Count)
        {
            waitingNextGroup = true;
            enemyInfoEnemyIndex = 0;
        }
    }

    public void Update()
    {
        if (!finished)
        {
            timer += Time.deltaTime;
            if (!waitingNextGroup)
            {
                // The timer resets after each spawn. For example, two groups of 3 with 0.5 s
                // spacing and delay 2 spawn at about 0, 0.5 and 1 s, then about 3.5, 4 and 4.5 s.
                if (timer > enemies[enemyInfoIndex].delayBetweenEnemies)
                {
                    timer = 0f;
                    activeEnemies[enemies[enemyInfoIndex]][enemyInfoEnemyIndex].gameObject.SetActive(true);
                    enemyCount++;
                    enemyInfoEnemyIndex++;
                    if (enemyInfoEnemyIndex >= activeEnemies[enemies[enemyInfoIndex]].Count)
                    {
                        waitingNextGroup = true;
                        enemyInfoEnemyIndex = 0;
                    }
                }
            }
            else
            {
                if (timer > delay)
                {
                    enemyInfoIndex++;
                    timer = 0f;
                    waitingNextGroup = false;
                    // The wait after the last group still runs, so the wave finishes delay seconds
                    // after its last spawn.
                    if (enemyInfoIndex >= enemies.Count)
                    {
                        finished = true;
                    }
                }
            }
        }
        else
        {
            bool done = true;
            for (int i = 0; i < aliveEnemies.Count; ++i)
            {
                // Enemies deactivate when they finish blinking after death or when they reach the
                // tower.
                if (aliveEnemies[i].gameObject.activeSelf)
                {
                    done = false;
                }
            }
            if (done)
            {
                active = false;
            }
        }
    }

    public bool IsActive { get { return active; } }
    public bool IsFinished { get { return finished; } }
    public int EnemyCount { get { return enemyCount; } }
    public List<Enemy> AliveEnemies { get { return aliveEnemies; } }
}
