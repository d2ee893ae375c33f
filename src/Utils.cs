/*
 * Snaps a 2D position to whole-number cells, so (5.9, 2.2) becomes (6, 2).
 */
using UnityEngine;

public static class Utils
{
    public static Vector2 RoundVec2(Vector2 v)
    {
        return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
    }
}
