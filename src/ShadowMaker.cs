/*
 * Each LateUpdate keeps the shadow under its parent on the y = 0 plane, shifted by offset, and
 * writes depth to the material's _Depth.
 */
using UnityEngine;

/// <summary>
/// 影
/// </summary>
public class ShadowMaker : MonoBehaviour {
    public Vector3 offset;
    public float depth = 1;

    void LateUpdate() {
        Vector3 pos = transform.parent.position;
        pos.y = 0;
        transform.position = pos + offset;
        ( GetComponent<MeshRenderer>()  ).material.SetFloat( "_Depth", depth );
    }
}
