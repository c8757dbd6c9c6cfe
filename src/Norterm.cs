/*
 * Lives subclass with no changes, using the base gravity and friction.
 */
using UnityEngine;

public class Norterm : Lives {
}
