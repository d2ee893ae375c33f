/*
 * Keeps one side's playfield as a width-by-height array of Block references, mirrored for Left or
 * Right, so that a world x becomes a column index by its absolute distance from an edge worked out
 * from the transform. Awake must run first, because it builds the array and the position and spawn
 * point the other methods and callers rely on. Clearing takes two paths: DeleteFullRows removes
 * full rows and drops every row above, while DeleteCell removes one block and, after a delay, lets
 * DecreaseColumn move the inactive blocks of that column down one row and report each new position
 * to GameplayManager.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Picks which side of the origin the grid sits on and which way its columns count.
/// </summary>
public enum Direction
{
    Left,
    Right
}
public class CellGrid : MonoBehaviour
{
    /// <summary>
    /// Indexed [column, row], with row 0 at the bottom, since dropping a row means moving to y - 1
    /// and one world unit down.
    /// </summary>
    public Block[,] grid;
    public Direction direction;
    /// <summary>
    /// Width and height size the array in Awake, so changing them later breaks indexing.
    /// </summary>
    public int width = 10;
    public int height = 16;
    public SpriteRenderer ui;
    public Sprite nonSelected;
    public Sprite selected;

    /// <summary>
    /// X of the first world column inside the border, used by InsideBorder; its y of 0.5 is not
    /// read there.
    /// </summary>
    private Vector2 position;
    private Vector2 spawnPosition;
    private GameplayManager gameplayManager;

    public Vector2 SpawnPosition => spawnPosition;
    public GameplayManager GM => gameplayManager;

    public void Awake()
    {
        gameplayManager = FindObjectOfType<GameplayManager>();
        var sign = direction == Direction.Left ? -1 : 1;
        grid = new Block[width, height];
        // Integer math throughout: with width 10, Right gives 1 + 10/2 = 6 and Left gives -1 +
        // (-10)/2 = -6; an odd width such as 9 gives 1 + 4 = 5.
        position = new Vector2(sign + sign * width / 2, 0.5f);
        // With width 10 and height 16 this is (11, 15) or (-11, 15), inside the border on the top
        // row.
        spawnPosition = new Vector2(sign + (sign * width), height - 1);
    }

    public void Select(bool select)
    {
        if (!select)
        {
            ui.sprite = nonSelected;
        }
        else
        {
            ui.sprite = selected;
        }
    }

    /// <summary>
    /// Returns null for positions outside the border, so callers can probe freely.
    /// </summary>
    public Block GetCell(Vector2 pos)
    {
        if (!InsideBorder(pos)) return null;

        if (direction == Direction.Left)
        {
            // For example, with transform x of 0 and width 10, leftX is floor(0 - 5 - 1) = -6, so
            // world x -6 maps to column 0 and -15 to column 9.
            float leftX = Mathf.FloorToInt(transform.position.x - width / 2 - 1);
            pos.x = Mathf.Abs(pos.x - leftX);
            // The int cast truncates, so callers pass rounded positions.
            return this.grid[(int)pos.x, (int)pos.y];
        }
        else
        {
            // With transform x of 0 and width 10, rightX is 6, so world x 6 maps to column 0 and
            // 15 to column 9.
            float rightX = Mathf.FloorToInt(transform.position.x + width / 2 + 1);
            pos.x = Mathf.Abs(pos.x - rightX);
            return this.grid[(int)pos.x, (int)pos.y];
        }
    }

    /// <summary>
    /// Unlike GetCell it has no border check, so a position outside the grid throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void SetCell(Vector2 pos, Block block)
    {
        if (direction == Direction.Left)
        {
            float leftX = Mathf.FloorToInt(transform.position.x - width / 2 - 1);
            pos.x = Mathf.Abs(pos.x - leftX);
            this.grid[(int)pos.x, (int)pos.y] = block;
        }
        else
        {
            float rightX = Mathf.FloorToInt(transform.position.x + width / 2 + 1);
            pos.x = Mathf.Abs(pos.x - rightX);
            this.grid[(int)pos.x, (int)pos.y] = block;
        }
    }

    public bool InsideBorder(Vector2 pos)
    {
        if (direction == Direction.Left)
        {
            // The int cast truncates toward zero; with width 10 this accepts world x from -15 to
            // -6.
            return ((int)pos.x <= position.x && (int)pos.x > position.x - width &&
               (int)pos.y >= 0 && (int)pos.y < height);
        }
        else
        {
            // With width 10 this accepts world x from 6 to 15.
            return ((int)pos.x >= position.x && (int)pos.x < position.x + width &&
               (int)pos.y >= 0 && (int)pos.y < height);

        }
    }

    //Elimina una celda en pantalla
    public void DeleteCell(Vector2 pos)
    {
        if (direction == Direction.Left)
        {
            float leftX = Mathf.FloorToInt(transform.position.x - width / 2 - 1);
            pos.x = Mathf.Abs(pos.x - leftX);
        }
        else
        {
            float rightX = Mathf.FloorToInt(transform.position.x + width / 2 + 1);
            pos.x = Mathf.Abs(pos.x - rightX);
        }

        // An empty cell does nothing, and no delayed compaction is scheduled.
        if (grid[(int)pos.x, (int)pos.y] != null)
        {
            Destroy(grid[(int)pos.x, (int)pos.y].gameObject);
            grid[(int)pos.x, (int)pos.y] = null;

            // Delay in seconds when there is no block directly above.
            float dur = 2;
            // The height check keeps the top row from reading past the array.
            if (pos.y + 1 < height && grid[(int)pos.x, (int)pos.y + 1] != null)
            {
                grid[(int)pos.x, (int)pos.y + 1].Fall();
                // Compaction waits half of the upper block's Duration after its Fall starts.
                dur = grid[(int)pos.x, (int)pos.y + 1].Duration / 2;
            }

            DOVirtual.DelayedCall(dur, () =>
            {
                // pos.x already holds the column index here, not a world x.
                DecreaseColumn((int)pos.x);
            });
        }
    }

    //Elimina todos los bloques de una fila concreta
    public void DeleteRow(int y)
    {
        for (int x = 0; x < width; x++)
        {
            // Assumes every cell in the row is filled, which DeleteFullRows ensures through
            // IsRowFull.
            Destroy(grid[x, y].gameObject);
            grid[x, y] = null;
        }
    }
    //Tira una fila hacia abajo actualizando la pos de los bloques
    public void DecreaseRow(int y)
    {
        for (int x = 0; x < width; x++)
        {
            if (grid[x, y] != null)
            {
                // Needs y of at least 1; it overwrites row y - 1 and moves the block one unit down
                // to match.
                grid[x, y - 1] = grid[x, y];
                grid[x, y] = null;
                grid[x, y - 1].transform.position += new Vector3(0, -1, 0);
            }
        }
    }

    public void DecreaseColumn(int x)
    {
        if (x < 0 || x >= width) return;
        // A bottom block with no remaining hits only loses its reference; its GameObject is not
        // destroyed here.
        if (grid[x, 0] != null && grid[x, 0].RemainingHits <= 0) grid[x, 0] = null;

        for (int y = 1; y < height; y++)
        {
            // The walk stops at the first empty or active cell, so only the inactive stack sitting
            // on row 0 moves, each block by one row.
            if (grid[x, y] != null && !grid[x, y].IsActive)
            {
                grid[x, y - 1] = grid[x, y];
                grid[x, y] = null;
                grid[x, y - 1].transform.position += new Vector3(0, -1, 0);
                grid[x, y - 1].ResetAnim();
                gameplayManager.CheckEnemyPos(grid[x, y - 1].transform.position);
            }
            else return;
        }
    }
    //Baja las filas superiores hacia abajo
    public void DecreaseRowsAbove(int y)
    {
        // Ascending order lets each row drop into the row just emptied below it.
        for (int i = y; i < height; i++)
        {
            DecreaseRow(i);
        }
    }
    //Comprueba si la fila esta llena 
    public bool IsRowFull(int y)
    {
        for (int x = 0; x < width; x++)
        {
            if (grid[x, y] == null)
                return false;
        }
        return true;
    }

    //Borra las filas llenas
    public void DeleteFullRows()
    {
        for (int y = 0; y < height; y++)
        {
            if (IsRowFull(y))
            {
                DeleteRow(y);
                DecreaseRowsAbove(y + 1);
                // Rechecks the same index after the shift: if rows 0 and 1 are full, row 0 is
                // cleared, old row 1 becomes row 0, and y returns to 0.
                y--;
            }
        }
    }
    /// <summary>
    /// Recomputes position because Awake does not run in the editor; with width 10 cubes span x 6
    /// to 15 or -15 to -6, and y 0 to 15.
    /// </summary>
    private void OnDrawGizmos()
    {
        var sign = direction == Direction.Left ? -1 : 1;
        Vector2 position = new Vector2(sign + sign * width / 2, 0.5f);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Gizmos.color = Color.white;
                if (direction == Direction.Right)
                {
                    Gizmos.DrawWireCube(new Vector3(position.x + x, y), Vector3.one);
                }
                else
                {
                    Gizmos.DrawWireCube(new Vector3(position.x - x, y), Vector3.one);
                }
            }
        }
    }
}
