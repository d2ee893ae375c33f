/*
 * Holds the tower's health, which enemies entering towerBounds count down, and records the
 * starting value as MaxHealth.
 */
using UnityEngine;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;

public class Tower : MonoBehaviour {
    public int health;
    public Bounds towerBounds;

    private int maxHealth;

    private void Awake()
    {
        // Copies the inspector value before any enemy can reduce it.
        maxHealth = health;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(towerBounds.center, towerBounds.size);
    }

    public int MaxHealth { get { return maxHealth; } }
}
