/*
 * Stores contact laws as a list of materials and a list of ContactInfo entries, each tying two
 * materials together. Pair lookups go through a symmetric matrix indexed by material position. The
 * matrix is a cache: GetInfo builds it lazily, UpdateMatrix rebuilds it after CopyMaterialLaws and
 * CleanUp, and ResetMatrix drops it when materials or infos are replaced. Indices passed to
 * GetInfo and AddInfo are positions in materials, as returned by GetGroupIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Component;
using xde_types.core;
using xde_proto.core.message;
using ContactPair = RalmeTor.Core.Collision.Monitoring.ContactPair;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Proxy;
using Google.Protobuf;
using System.Linq;
using Zenject;
using xde_proto.collision.message;

namespace RalmeTor.Core.Collision
{
    [CreateAssetMenu(fileName = "ContactRule", menuName = "XDE/ContactRule", order = 1)]
    public class XdeContactRule : ScriptableObject
    {
        public List<XdeContactMaterial> materials = new List<XdeContactMaterial>();
        public List<ContactInfo> infos = new List<ContactInfo>();
        
        [HideInInspector]
        public string ruleName;

        /// <summary>
        /// Unity does not serialize multidimensional arrays, so after a reload this is null until
        /// GetInfo rebuilds it.
        /// </summary>
        ContactInfo[,] matrix;
        
        /// <summary>
        /// Returns the first matching position, or -1 for null or for a material that is not
        /// listed.
        /// </summary>
        public int GetGroupIndex(XdeContactMaterial g)
        {   
            if (g == null) return -1;
            for(int i = 0; i < materials.Count; i++)
            {
                if (g == materials[i])
                    return i;
            }

            return -1;
        }

        public void ResetMatrix()
        {
            matrix = null;
        }

        public void UpdateMatrix()
        {
            // Pairs with no info stay null, and a later info for the same pair overwrites an
            // earlier one.
            matrix = new ContactInfo[materials.Count, materials.Count];

            foreach (var info in infos)
            {
                int i = GetGroupIndex(info.materialA);
                int j = GetGroupIndex(info.materialB);

                // Infos naming a material absent from materials are left out of the matrix but
                // kept in infos.
                if (i >= 0 && j >= 0)
                {
                    matrix[i, j] = info;
                    // Both cells are written so lookup order does not matter; an info for
                    // materials at 0 and 2 fills [0,2] and [2,0].
                    matrix[j, i] = info;
                }
            }
        }
        public void AddInfo(ContactInfo ci, int i , int j)
        {
            infos.Add(ci);

            // Without a built matrix the info is only appended and appears once the matrix is next
            // built; the indices are not range-checked.
            if (matrix != null)
            {
                matrix[i, j] = ci;
                matrix[j, i] = ci;
            }
        }
        public ContactInfo GetInfo(int i, int j)
        {
            if (matrix == null)
            {
                UpdateMatrix();
            }

            // Negative or out-of-range indices, such as -1 from GetGroupIndex, give null instead
            // of throwing.
            if (i >= 0 && i < materials.Count && j >= 0 && j < materials.Count)
                return matrix[i, j];

            return null;
        }

        /// <summary>
        /// Example: with infos rock-rock and rock-steel, copying rock to stone adds stone-rock,
        /// stone-stone and stone-steel, and the existing infos stay.
        /// </summary>
        public void CopyMaterialLaws(XdeContactMaterial from, XdeContactMaterial to)
        {
            var newInfos = new List<ContactInfo>();
            foreach (var ci in infos)
            {
                XdeContactMaterial other = null;
                if (ci.materialA == from)
                    other = ci.materialB;
                if (ci.materialB == from)
                    other = ci.materialA;

                if (other != null)
                {
                    var newInfo = new ContactInfo(ci);
                    newInfo.materialA = to;
                    newInfo.materialB = other;
                    newInfos.Add(newInfo);
                    if (ci.materialA == ci.materialB)
                    {
                        var newInfo2 = new ContactInfo(ci);
                        newInfo2.materialA = to;
                        newInfo2.materialB = to;
                        newInfos.Add(newInfo2);
                    }
                }
            }
            // New infos are appended after the loop so it never visits its own copies.
            infos.AddRange(newInfos);
            UpdateMatrix();
        }

        public void CleanUp(bool cleanMaterials = false)
        {
            //Remove the null materials
            Dictionary<XdeContactMaterial, bool> matDict = new Dictionary<XdeContactMaterial, bool>();
            // matDict serves as a set of non-null materials, and duplicates collapse to one key.
            foreach (var mat in materials)
            {
                if (mat != null)
                {
                    matDict[mat] = true;
                }
            }

            if (cleanMaterials)
            {
                // Only on request does the list itself lose nulls and duplicates; its order then
                // follows the dictionary's key enumeration.
                this.materials = new List<XdeContactMaterial>(matDict.Keys);
            }

            //Cleanup duplicated infos like: rock - rock 
            var newInfos = new List<ContactInfo>(infos.Count);
            var infoDict = new Dictionary<string, ContactInfo>();

            foreach (var info in infos)
            {
                // Infos with a null entry or a material outside the non-null set are dropped even
                // when cleanMaterials is false.
                if (info != null && 
                    info.materialA != null && 
                    info.materialB != null &&
                    matDict.ContainsKey(info.materialA) &&
                    matDict.ContainsKey(info.materialB))
                {
                    int hashA = info.materialA.Id.GetHashCode();
                    int hashB = info.materialB.Id.GetHashCode();
                    
                    // The two Ids are ordered by hash code, so rock-steel and steel-rock produce
                    // the same key when their hashes differ; only the first info for a pair
                    // survives.
                    string key = hashA < hashB ?  info.materialA.Id + "/" + info.materialB.Id : info.materialB.Id + "/" + info.materialA.Id;
                    
                    if (!infoDict.ContainsKey(key))
                    {
                        infoDict.Add(key, info);
                        newInfos.Add(info);
                    }
                         
                }
            }

            this.infos = newInfos;
            UpdateMatrix();
        }

        public void CopyFrom(XdeContactRule rule)
        {
            // The new list shares the same material assets, while each info is replaced by a new
            // ContactInfo built from the source one.
            this.materials = new List<XdeContactMaterial>(rule.materials);
            this.infos = new List<ContactInfo>(rule.infos.Count);
            foreach (var i in rule.infos)
            {
                infos.Add(new ContactInfo(i));
            }
            //Reset and mark as dirty
            ResetMatrix();
        }
    }
}
