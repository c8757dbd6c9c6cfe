/*
 * Optional JSON section naming an extra sleeve texture file.
 */
using UnityEngine;

namespace ALSALIA
{
    public class Extensions
    {
        public string sleeveTexName;
        
    }
}
