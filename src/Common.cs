/*
 * Holds one static flag, noNeedEffect, shared by all code; it is false until something sets it.
 */
using UnityEngine;

public class Common : MonoBehaviour
{
    public static bool noNeedEffect = false;
}
