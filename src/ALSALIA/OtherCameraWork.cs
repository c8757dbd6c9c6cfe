/*
 * Renders this camera with a replacement shader and copies each image into a texture sized to the
 * source, then gives that texture to the RKR material as _SubTex. The texture is created in the
 * first OnRenderImage call and destroyed with the component.
 */
using UnityEngine;

namespace ALSALIA
{
    public class OtherCameraWork : MonoBehaviour
    {

        [SerializeField]
        private RKR targetIE;
        [SerializeField]
        private Shader adderV;

        private RenderTexture myRend;

        bool canRun;
        void Start()
        {
            canRun = true;
            GetComponent<Camera>().SetReplacementShader(adderV, "Changer");

        }
        void Update()
        {
            // Until OnRenderImage has created the texture, neither the camera target nor _SubTex
            // is assigned.
            if (myRend != null)
            {
                GetComponent<Camera>().targetTexture = myRend;
                targetIE.effectMat.SetTexture("_SubTex", myRend);
            }
        }
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {

            if (canRun && myRend == null)
            {
                // The depth buffer is 0, so the texture holds colour only.
                myRend = new RenderTexture(source.width, source.height, 0);
            }
            Graphics.Blit(source, myRend);
        }
        void OnDestroy()
        {
            Destroy(myRend);
        }
    }
}
