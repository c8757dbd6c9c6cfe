/*
 * Post-processing pass that draws the camera image through effectMat to the destination;
 * OtherCameraWork supplies _SubTex for that material.
 */
using UnityEngine;

namespace ALSALIA
{
    public class RKR : MonoBehaviour
    {
        //シェーダを指定
        [SerializeField]
        public Material effectMat;

        //ソースからデスティネーションにシェーダのフィルタを通してレンダリング
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination, effectMat);
        }
    }
}
