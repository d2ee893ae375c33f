/*
 * An Enemy subclass that overrides nothing, so it behaves as Enemy.
 */
using UnityEngine;
using DG.Tweening;

public class Minion : Enemy {
	
}
