using UnityEngine;
using System.Collections.Generic;

namespace XdeEditor.Rendering{
static public class BeamRendererUpdate
{

    /// <summary>
    /// Reuses one generated material per source material, copying its color once; a null source gets
    /// a new material that is not kept in the map.
    /// </summary>
    static private Material GetMaterial(Material imat, Dictionary<Material, Material> matMap,Shader shader)
    {
        Material beamMaterial = null;

        if (imat != null && matMap.ContainsKey(imat))
        {
            beamMaterial = matMap[imat];
        }
        else
        {
            beamMaterial = new Material(shader);
            if (imat != null)
            {
                beamMaterial.color = imat.color;
                matMap[imat] = beamMaterial;
            }
        }

        return beamMaterial;
    }

}// BeamRendererUpdate

}//namespace
