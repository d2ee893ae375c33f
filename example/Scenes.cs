/*
 * Builds each scene as plain objects and wires their fields the way the game code reads them, with
 * Register handing the two builders to Engine by name. Engine.Load calls a builder while waking is
 * suspended, so the AddComponent and SetActive calls here run no Awake until the whole scene
 * exists. BuildGameplay makes the piece and enemy prefabs under one inactive parent, from the
 * shape table and the letter names in matching order, and gives the GameplayManager its
 * references. The wave assets are static and shared by every load, so each build points their
 * enemy entries at the new minion prefab.
 */
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's scenes: each builder creates the objects of one scene and wires their fields, as the
/// engine does from a scene file. Art is blank: sprites and clips with a name, placeholder skeletons.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Letter i names both groups[i] and tetraminios[i] for shapes[i], so this array and shapes
    /// must stay in the same order.
    /// </summary>
    private static readonly string[] letters = { "I", "O", "T", "S", "Z", "J", "L" };

    // Four blocks a piece, as x, y offsets from the pivot. They stand on the pivot's row and the
    // one above, so a piece that cannot fall from the top row is left partly above the grid.
    private static readonly int[][] shapes =
    {
        new[] { -1, 0, 0, 0, 1, 0, 2, 0 },
        new[] { 0, 0, 1, 0, 0, 1, 1, 1 },
        new[] { -1, 0, 0, 0, 1, 0, 0, 1 },
        new[] { -1, 0, 0, 0, 0, 1, 1, 1 },
        new[] { 0, 0, 1, 0, -1, 1, 0, 1 },
        new[] { -1, 1, -1, 0, 0, 0, 1, 0 },
        new[] { 1, 1, -1, 0, 0, 0, 1, 0 },
    };

    /// <summary>
    /// The wave assets, made once and kept across scene loads.
    /// </summary>
    public static readonly EnemyWave[] Waves =
    {
        Wave((Direction.Left, 2), (Direction.Right, 2)),
        Wave((Direction.Right, 3), (Direction.Left, 3)),
        Wave((Direction.Left, 3), (Direction.Right, 3), (Direction.Left, 2)),
    };

    /// <summary>
    /// Must run before the first Engine.Load, which finds the builder by name; assigning through
    /// the indexer lets a second call replace the builders instead of throwing.
    /// </summary>
    public static void Register()
    {
        Engine.Scenes["Menu"] = BuildMenu;
        Engine.Scenes["Gameplay"] = BuildGameplay;
    }

    private static void BuildMenu()
    {
        MainMenu menu = Make<MainMenu>("MainMenu");
        menu.gameObject.AddComponent<AudioSource>();
        menu.fade = Make<Image>("Fade");
        menu.fade.color = new Color(0, 0, 0, 1);
        menu.controls = Hidden("Controls");
        menu.mainMenuGroup = Make<CanvasGroup>("MainMenuGroup");
        // The controls group starts both transparent and inactive, so at start Show prints menu
        // and click play finds the main menu group active.
        menu.controlsGroup = Hidden("ControlsGroup");
        menu.controlsGroup.gameObject.SetActive(false);
    }

    private static void BuildGameplay()
    {
        Make<ProCamera2DShake>("Camera");
        GameplayManager gm = Make<GameplayManager>("GameplayManager");
        gm.musicSource = gm.gameObject.AddComponent<AudioSource>();
        AudioManager audio = Make<AudioManager>("AudioManager");
        audio.hitSounds = new[] { new AudioClip { name = "hit", length = 0.3f } };
        audio.splashSounds = new[] { new AudioClip { name = "splash", length = 0.5f } };
        gm.leftGrid = Grid(Direction.Left);
        gm.rightGrid = Grid(Direction.Right);
        gm.tower = Make<Tower>("Tower");
        gm.tower.health = 5;
        // Centred at (0, -0.5) with size 2 by 1, the box covers x from -1 to 1 and y from -1 to 0.
        gm.tower.towerBounds = new Bounds(new Vector3(0, -0.5f), new Vector3(2, 1, 1));
        gm.rabbid = Skeleton(new GameObject("Rabbit"), ("idle", 1f), ("dead", 1f));

        // Prefabs sit under an inactive object, so that only their copies wake.
        Transform prefabs = new GameObject("Prefabs").transform;
        // Being inactive in the hierarchy, the prefabs also never get Start or Update and are
        // skipped by FindObjectsOfType, so Show's lane holds only spawned minions.
        prefabs.gameObject.SetActive(false);
        gm.groups = new Group[shapes.Length];
        gm.tetraminios = new Sprite[shapes.Length];
        for (int i = 0; i < shapes.Length; i++)
        {
            gm.groups[i] = Make<Group>(letters[i], prefabs);
            gm.tetraminios[i] = new Sprite { name = letters[i] };
            // j steps over x, y pairs: the first shape puts its blocks at (-1, 0), (0, 0), (1, 0)
            // and (2, 0).
            for (int j = 0; j < shapes[i].Length; j += 2)
            {
                Block block = Make<Block>("Block", gm.groups[i].transform);
                block.transform.localPosition = new Vector3(shapes[i][j], shapes[i][j + 1]);
                block.gameObject.AddComponent<SpriteRenderer>();
                Skeleton(block.gameObject, ("fall", 0.4f), ("idle", 1f));
            }
        }
        Minion minion = Make<Minion>("Minion", prefabs);
        minion.hits = 2;
        minion.speed = 3;
        minion.bounds.size = new Vector3(1, 2, 1);
        minion.idleAnimation = "idle";
        minion.walkAnimation = new List<string> { "walk" };
        minion.attackAnimation = new List<string> { "attack" };
        minion.hitAnimation = "hit";
        minion.deadAnimation = "dead";
        // Setting the skin on the data works because Skeleton is built lazily and takes data.skin
        // when first read; later changes to the data would not reach it.
        Skeleton(minion.gameObject, ("walk", 1f), ("attack", 0.8f), ("idle", 1f), ("hit", 0.3f), ("dead", 0.6f)).skeletonData.skin = "skin1";
        minion.gameObject.AddComponent<Renderer>();
        gm.bloodPrefab = Make<Particle>("Blood", prefabs);
        gm.bloodPrefab.animationName = "blood";
        Skeleton(gm.bloodPrefab.gameObject, ("blood", 0.5f));
        // The waves outlive scene loads, so each build repoints their entries at this build's
        // minion; otherwise they would keep the previous build's one, which Load destroyed.
        foreach (EnemyInfo info in Waves.SelectMany(wave => wave.enemies))
        {
            info.enemyPrefab = minion;
        }
        gm.waves = Waves;

        gm.nextTetraminioLeft = Make<SpriteRenderer>("NextLeft");
        gm.nextTetraminioRight = Make<SpriteRenderer>("NextRight");
        gm.enemyCounter = Make<TextMeshPro>("WaveCounter");
        gm.scoreCounter = Make<TextMeshPro>("ScoreCounter");
        gm.scoreCounter.text = "0";
        gm.healthBar = Make<SpriteRenderer>("HealthBar");
        gm.rabbitIcon = Make<SpriteRenderer>("RabbitIcon");
        gm.volumenOn = new Sprite { name = "on" };
        gm.volumenOff = new Sprite { name = "off" };
        // The mute icon; its collider is the start's `click sound`.
        gm.volumen = Make<SpriteRenderer>("Sound");
        gm.volumen.sprite = gm.volumenOn;
        gm.volumen.gameObject.AddComponent<Sound>();
        gm.fadeImage = Make<Image>("Fade");
        gm.fadeImage.color = new Color(0, 0, 0, 1);
        // Both end overlays start transparent and inactive: Click checks activeSelf and Show
        // checks alpha, so each needs its own change before it counts.
        gm.gameOverGroup = Hidden("GameOver");
        gm.gameOverGroup.gameObject.SetActive(false);
        gm.victoryGroup = Hidden("Victory");
        gm.victoryGroup.gameObject.SetActive(false);
        // FindObjectsOfType skips this text while the victory group is inactive, so gm.scoreMsg is
        // how Show reads it.
        gm.scoreMsg = Make<TextMeshProUGUI>("ScoreMessage", gm.victoryGroup.transform);
    }

    private static T Make<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    private static CanvasGroup Hidden(string name)
    {
        CanvasGroup group = Make<CanvasGroup>(name);
        group.alpha = 0;
        return group;
    }

    private static CellGrid Grid(Direction direction)
    {
        CellGrid grid = Make<CellGrid>(direction + "Grid");
        grid.direction = direction;
        grid.ui = Make<SpriteRenderer>("Frame", grid.transform);
        grid.selected = new Sprite { name = "selected" };
        grid.nonSelected = new Sprite { name = "not selected" };
        return grid;
    }

    /// <summary>
    /// The dictionary is keyed by animation name, so passing the same name twice makes ToDictionary
    /// throw ArgumentException.
    /// </summary>
    private static SkeletonAnimation Skeleton(GameObject go, params (string name, float duration)[] animations)
    {
        SkeletonAnimation spine = go.AddComponent<SkeletonAnimation>();
        spine.skeletonData = new SkeletonData { animations = animations.ToDictionary(a => a.name, a => a.duration) };
        return spine;
    }

    /// <summary>
    /// Every group gets 1.5 between enemies and the wave a delay of 3; enemyPrefab stays unset
    /// until BuildGameplay fills it.
    /// </summary>
    public static EnemyWave Wave(params (Direction direction, int quantity)[] groups)
    {
        EnemyWave wave = ScriptableObject.CreateInstance<EnemyWave>();
        wave.delay = 3;
        wave.enemies = groups.Select(g => new EnemyInfo { direction = g.direction, quantity = g.quantity, delayBetweenEnemies = 1.5f }).ToList();
        return wave;
    }
}
