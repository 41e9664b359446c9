/*
 * Pairs a world position with a remaining time value.
 */
using UnityEngine;

public class BellObject
{
	public float timeLeft;
	public Vector3 pos;
}
