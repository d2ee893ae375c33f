/*
 * Moves a falling piece made of child Blocks across a CellGrid one step at a time, driven by keys
 * and a half-second gravity tick. Each move or rotation changes the transform first, is checked
 * with IsValidGridPos, and is then written to the grid by UpdateGrid or undone. When a downward
 * step fails the piece locks: full rows are cleared, its blocks become inactive, and
 * GameplayManager either ends the game or spawns the next piece. Grid must be assigned before
 * Enable(true) lets it react.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Group : MonoBehaviour
{
    private bool active;
    private CellGrid grid;
    /// <summary>
    /// Time.time of the last downward step; gravity fires 0.5 seconds after it.
    /// </summary>
    private float lastFall;
    private float inputDelay = 0.1f;
    private float inputTimer;
    /// <summary>
    /// Captured once in Awake; DeleteChild removes entries.
    /// </summary>
    private List<Block> childs;
    private Color disableColor;

    public CellGrid Grid { get => grid; set => grid = value; }

    private void Awake()
    {
        childs = new List<Block>(GetComponentsInChildren<Block>());
        disableColor = Color.white;
        disableColor.a = .5f;
    }
    private void Update()
    {
        // Once the game ends this component turns itself off for good.
        if (GameplayManager.instance.IsEndGame)
        {
            enabled = false;
            return;
        }

        if (!active) return;

        // One timer is shared by all actions, and each action resets it.
        inputTimer += Time.deltaTime;
        // A held key repeats every 0.1 seconds; while the timer is short, control falls through to
        // the later branches.
        if ((Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) && inputTimer >= inputDelay)
        {
            inputTimer = 0;
            transform.position += new Vector3(-1, 0, 0);
            if (IsValidGridPos())
            {
                UpdateGrid();
            }
            else
            {
                transform.position += new Vector3(1, 0, 0);
            }
        }
        else if ((Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) && inputTimer >= inputDelay)
        {
            inputTimer = 0;
            transform.position += new Vector3(1, 0, 0);
            if (IsValidGridPos())
            {
                UpdateGrid();
            }
            else
            {
                transform.position += new Vector3(-1, 0, 0);
            }
        }
        else if (Input.GetKeyDown(KeyCode.Space))
        {
            //Rota alrededor de un punto concreto
            inputTimer = 0;
            // Turns the whole piece around its own pivot.
            transform.Rotate(0, 0, -90);

            //Comprueba si el estado del grid es valido
            if (IsValidGridPos())
            {
                UpdateGrid();

                //Rotar todos los hijos al derecho
                for (int i = 0; i < childs.Count; i++)
                {
                    // Counter-rotates each block so its sprite keeps its world orientation while
                    // its position turns.
                    childs[i].transform.Rotate(0, 0, 90);
                }
            }
            else
            {
                transform.Rotate(0, 0, 90);
            }
        }
        else if (((Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S)) && inputTimer >= inputDelay) || Time.time - lastFall >= 0.5f)
        {
            inputTimer = 0;
            // Score(1) is called for automatic falls as well as key presses.
            grid.GM.Score(1);

            //Mover el bloque para abajo
            transform.position += new Vector3(0, -1, 0);

            if (IsValidGridPos())
            {
                UpdateGrid();
                CheckEnemyPos();
            }
            else
            {
                //va hacia arriba para ver si sigue por encima del borde
                transform.position += new Vector3(0, +1, 0);
                // Rows are cleared before the blocks are marked inactive.
                grid.DeleteFullRows();

                for (int i = 0; i < childs.Count; i++)
                {
                    childs[i].IsActive = false;
                }

                grid.GM.Score(20);

                active = false;

                bool dead = false;
                // Checked after row clearing; any block left outside the border ends the game.
                for (int i = 0; i < childs.Count; i++)
                {
                    if (!grid.InsideBorder(childs[i].transform.position))
                    {
                        dead = true;
                    }
                }

                if (dead) grid.GM.EndGame(false);
                else grid.GM.SpawnNext();

                // Keeps the locked piece from reading input again.
                enabled = false;
            }
            lastFall = Time.time;
        }
    }


    //Comprueba si la posición está dentro del grid o ocupado
    public bool IsValidGridPos()
    {
        for (int i = 0; i < childs.Count; i++)
        {
            Vector2 v = Utils.RoundVec2(childs[i].transform.position);

            if (!grid.InsideBorder(v))
                return false;

            Block c = grid.GetCell(v);
            // Cells held by this piece's own blocks don't count, since the grid still stores its
            // previous position.
            if (c != null && c.transform.parent != transform)
                return false;
        }

        return true;
    }

    void CheckEnemyPos()
    {
        for (int i = 0; i < childs.Count; i++)
        {
            Vector2 v = Utils.RoundVec2(childs[i].transform.position);
            grid.GM.CheckEnemyPos(v);
        }
    }

    public void DeleteChild(Block b)
    {
        // Blocks not in the list are ignored; the entry is removed before its cell is deleted.
        if (childs.Contains(b))
        {
            Vector2 v = Utils.RoundVec2(b.transform.position);
            childs.Remove(b);
            grid.DeleteCell(v);
        }
    }

    //Actualizar la posicion de los bloques dentro del grid
    void UpdateGrid()
    {
        // Scans all cells to clear those still holding this piece's blocks from its last position.
        for (int y = 0; y < grid.height; y++)
        {
            for (int x = 0; x < grid.width; x++)
            {
                if (grid.grid[x, y] != null)
                    if (grid.grid[x, y].transform.parent == transform)
                    {
                        grid.grid[x, y] = null;
                    }
            }
        }

        for (int i = 0; i < childs.Count; i++)
        {
            Vector2 v = Utils.RoundVec2(childs[i].transform.position);
            // Safe only after IsValidGridPos passed, because SetCell has no border check.
            grid.SetCell(v, childs[i]);
        }
    }

    public void Enable(bool enable)
    {
        active = enable;
        for (int i = 0; i < childs.Count; i++)
        {
            childs[i].IsActive = enable;
            // Inactive pieces get white at half alpha.
            childs[i].SetColor(enable ? Color.white : disableColor);
        }
    }
}
