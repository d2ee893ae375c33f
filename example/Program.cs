/*
 * Turns text lines into engine frames and direct calls, then prints the game state. A key name
 * runs one Engine.Frame with that key held and six idle frames after it, so Input.GetKeyDown sees
 * each typed key as a fresh press, even a repeated one. Click and Show look MainMenu and
 * GameplayManager up afresh each time through Object.FindObjectOfType, which sees only objects
 * active in the hierarchy. Both therefore follow whichever scene Engine holds at that moment.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the host's part. It registers the scenes, loads "Menu", then runs frames from the
/// commands typed on standard input, one a line; at the end of input it prints the screen.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Without an argument Random stays unseeded; a number makes runs repeat, and a non-integer
        // makes int.Parse throw before any scene loads.
        if (args.Length > 0)
        {
            Random.InitState(int.Parse(args[0]));
        }
        Scenes.Register();
        Engine.Load("Menu");
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            // TryParse also takes digits and matches case, so IsDefined turns away numbers outside
            // KeyCode: "3" still passes as Space, while "space" becomes an unknown command.
            if (words.Length == 1 && System.Enum.TryParse(words[0], out KeyCode key) && System.Enum.IsDefined(key))
            {
                Engine.Frame(key);
                Wait(0.1f);
            }
            else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out float seconds))
            {
                Wait(seconds);
            }
            else if (words.Length == 2 && words[0] == "click")
            {
                if (!Click(words[1]))
                {
                    System.Console.WriteLine("No button " + words[1] + " on the screen");
                }
            }
            else if (line.Trim() == "show")
            {
                Show();
            }
            else if (words.Length > 0)
            {
                System.Console.WriteLine("Unknown command: " + line.Trim());
            }
        }
        Show();
    }

    /// <summary>
    /// Runs round(seconds × 60) frames with no key held; Math.Round rounds halves to even, so wait
    /// 0.5 gives 30 frames and anything up to 1/120 s, negatives included, gives none.
    /// </summary>
    private static void Wait(float seconds)
    {
        for (int i = 0; i < System.Math.Round(seconds * 60); i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// Sends the button's message to its object, as the engine's UI and mouse do; the retry and menu
    /// buttons are on the end overlays.
    /// </summary>
    private static bool Click(string button)
    {
        MainMenu menu = Object.FindObjectOfType<MainMenu>();
        GameplayManager gm = Object.FindObjectOfType<GameplayManager>();
        bool ended = gm != null && (gm.gameOverGroup.gameObject.activeSelf || gm.victoryGroup.gameObject.activeSelf);
        (Component target, string method) click = button switch
        {
            "play" => (menu != null && menu.mainMenuGroup.gameObject.activeSelf ? menu : null, "Play"),
            "controls" => (menu, "ChangeMenu"),
            "retry" => (ended ? gm : null, "ResetGame"),
            "menu" => (ended ? gm : null, "GoToMenu"),
            "sound" => (gm != null ? gm.volumen : null, "OnMouseDown"),
            _ => (null, null),
        };
        // Null covers an unknown name, a missing menu or manager, play while the main menu group
        // is inactive, and retry or menu before an end overlay is active; Object's == also treats
        // a destroyed target as absent.
        if (click.target == null)
        {
            return false;
        }
        // The method runs at once, outside any frame, so work it defers, such as Destroy or
        // LoadScene, waits for the next key or wait line.
        click.target.gameObject.SendMessage(click.method);
        return true;
    }

    /// <summary>
    /// The screen as text: in Gameplay, the rows 15 to 0 and the lane for x from -16 to 16.
    /// </summary>
    private static void Show()
    {
        System.Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        MainMenu menu = Object.FindObjectOfType<MainMenu>();
        if (menu != null)
        {
            System.Console.WriteLine("Panel: " + (menu.controlsGroup.gameObject.activeSelf ? "controls" : "menu"));
        }
        GameplayManager gm = Object.FindObjectOfType<GameplayManager>();
        if (gm == null)
        {
            return;
        }
        for (int y = 15; y >= 0; y--)
        {
            // Rows go from y = 15 down to 0, each with 33 characters for x = -16 to 16; a cell in
            // either grid prints #.
            System.Console.WriteLine(string.Concat(Enumerable.Range(-16, 33).Select(x =>
                gm.leftGrid.GetCell(new Vector2(x, y)) != null || gm.rightGrid.GetCell(new Vector2(x, y)) != null ? '#' : '.')));
        }
        char[] lane = Enumerable.Repeat('.', 33).ToArray();
        lane[16] = 'T';
        foreach (Enemy enemy in Object.FindObjectsOfType<Enemy>())
        {
            // Mathf.Round rounds halves to even, so x = 2.5 lands on index 18; columns outside
            // -16..16 are dropped, and a later enemy on a column overwrites an earlier one.
            int x = (int)Mathf.Round(enemy.transform.position.x) + 16;
            if (x >= 0 && x < lane.Length)
            {
                lane[x] = enemy.IsAlive ? 'M' : 'x';
            }
        }
        System.Console.WriteLine(new string(lane));
        System.Console.WriteLine(gm.enemyCounter.text);
        System.Console.WriteLine("Score: " + gm.scoreCounter.text);
        System.Console.WriteLine("Tower: " + gm.tower.health + "/" + gm.tower.MaxHealth);
        System.Console.WriteLine("Side: " + (gm.leftGrid.ui.sprite == gm.leftGrid.selected ? "Left" : "Right"));
        System.Console.WriteLine("Next: left " + gm.nextTetraminioLeft.sprite.name + ", right " + gm.nextTetraminioRight.sprite.name);
        System.Console.WriteLine("Sound: " + gm.volumen.sprite.name);
        string overlay = gm.gameOverGroup.alpha > 0 ? "game over" : gm.victoryGroup.alpha > 0 ? "victory, " + gm.scoreMsg.text : "none";
        System.Console.WriteLine("Overlay: " + overlay);
    }
}
