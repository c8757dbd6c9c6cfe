/*
 * Bullet subclass with no changes; it behaves exactly as Bullet does.
 */
using UnityEngine;

public class Fire1J : Bullet {
}
