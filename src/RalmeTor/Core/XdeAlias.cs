/*
 * Editor-time component that gives a GameObject a name segment. While not playing, it rebuilds
 * fullAlias each frame by joining the aliases of itself and its XdeAlias ancestors. On each alias
 * change it checks that no two full aliases in the scene collide.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using UnityEngine;

namespace RalmeTor.Core
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class XdeAlias : MonoBehaviour
    {
        public string alias;

        [ReadOnly]
        public string fullAlias;

        /// <summary>
        /// The first editor Update runs the uniqueness check unless alias is exactly "&lt;&gt;".
        /// </summary>
        string lastAlias = "<>";
        private void Update()
        {
            if (!Application.isPlaying)
            {
                fullAlias = ComputeFullAlias();
                if (lastAlias != alias)
                {
                    lastAlias = alias;
                    CheckUnicity();
                }
            }
        }

        public string ComputeFullAlias()
        {
            XdeAlias[] parents = GetComponentsInParent<XdeAlias>();
            StringBuilder builder = new StringBuilder();
            // GetComponentsInParent lists this component first and the root last, so walking
            // backwards yields root-first order: a root "robot" and a child "arm" give
            // "robot.arm".
            for (int i = parents.Length - 1; i >= 0; i--)
            {
                builder.Append(parents[i].alias);
                if (i > 0)
                {
                    builder.Append(".");
                }
            }
            return builder.ToString();
        }

        private bool CheckUnicity()
        {
            var all = GameObject.FindObjectsByType<XdeAlias>(FindObjectsSortMode.InstanceID);
            List<string> aliases = new List<string>();
            for(int i = 0; i < all.Length; i++)
            {
                string myFullAlias = all[i].ComputeFullAlias();
                // Stops at the first duplicate and logs only that one.
                if(aliases.Contains(myFullAlias))
                {
                    Debug.LogError("Xde Alias are not unique :" + myFullAlias);
                    return false;
                }
                aliases.Add(myFullAlias);
            }
            return true;
        }
    }
}
