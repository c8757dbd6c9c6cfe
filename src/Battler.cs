/*
 * Marks an object as hittable and names the Lives that receives its hits.
 */
using UnityEngine;

public class Battler : MonoBehaviour {
    [SerializeField]
    public Lives myLive;
}
