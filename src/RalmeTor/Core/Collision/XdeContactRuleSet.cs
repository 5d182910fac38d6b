/*
 * Scene component that holds contact rules and override ContactInfo entries and registers itself
 * with an injected UCContactRuleSet as the scene's single instance. Instance resolves lazily,
 * searching the scene when the cached one is not enabled in the hierarchy. The private setter
 * refuses to replace an enabled instance. UniqueMaterials gathers materials from all rules,
 * deduplicated by Id, and flags any Id shared by different assets. Law changes go to the injected
 * component asynchronously, and pair lookups read its InteractionMatrix.
 */
using UnityEngine;
using System.Collections.Generic;
using RalmeTor.Core.Component;
using xde_types.core;
using xde_sdk;
using xde_proto.core.message;
using xde_proto.collision.message;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Proxy;
using Google.Protobuf;
using Zenject;
using System;
using System.Threading.Tasks;

namespace RalmeTor.Core.Collision
{
    [AddComponentMenu("XDE/Collision/Xde Contact Rule Set")]
    public class XdeContactRuleSet : XdeBehaviour
    {
        public List<XdeContactRule> rules = new List<XdeContactRule>();
        public List<ContactInfo> overrideRules = new List<ContactInfo>();

        /// <summary>
        /// Static, so a single cached value is shared by every caller of Instance.
        /// </summary>
        static private XdeContactRuleSet s_instance;

        [Inject]
        private UCContactRuleSet m_ruleset;

        internal UCContactRuleSet Component => m_ruleset;
        
        public override IUnityComponent UnityComponent => m_ruleset;

        public static XdeContactRuleSet Instance
        {
            get
            {
                if (!XdeBehaviour.EnabledInHierarchy(s_instance))
                    s_instance = FindAnyObjectByType<XdeContactRuleSet>();
                return s_instance;
            }
            private set
            {
                if (s_instance == value)
                    return;

                // A missing or disabled instance is replaced silently; an enabled one keeps its
                // place and the newcomer only logs an error.
                if (!XdeBehaviour.EnabledInHierarchy(s_instance))
                {
                    s_instance = value;
                    return;
                }
                
                Debug.LogError($"Another XdeContactRuleSet already exists on {s_instance}. Ignoring the new one.", s_instance);
            }
        }

        [Inject]
        void Register()
        {
            // Disabled behaviours neither become Instance nor register with m_ruleset.
            if (!XdeBehaviour.EnabledInHierarchy(this))
                return;
            
            Instance = this;
            m_ruleset.RegisterBehaviour(this);
        }

        private void Reset()
        {
            Instance = this;

            // A null slot is added first so CreateNewRule(0) has a valid index to fill.
            rules.Clear();
            rules.Add(null);

            CreateNewRule(0);
        }

        /// <summary>
        /// Set by PrepareInteractionData and exposed through InvalidMaterials.
        /// </summary>
        bool invalidMat = false;
        List<XdeContactMaterial> materialList;

        public bool InvalidMaterials => invalidMat;

        /// <summary>
        /// Prepared on first use, as the collision rule set's UniqueGroups.
        /// </summary>
        public List<XdeContactMaterial> UniqueMaterials
        {
            get
            {
                // Built once; later edits to rules are not reflected until PrepareInteractionData
                // is called again.
                if (materialList == null)
                    PrepareInteractionData();
                return materialList;
            }
        }
        
        public XdeContactRule CreateNewRule(int index, bool loadDefaultMaterial = false)
        {
            // Returns null outside the list, so the method only replaces an existing slot and
            // never appends one.
            if (index < 0 || index >= rules.Count)
                return null;

            var newRule = ScriptableObject.CreateInstance<XdeContactRule>();
            // Named after the active scene; a scene called Lab gives "Lab_Contacts".
            newRule.name = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "_Contacts";
            rules[index] = newRule;

            XdeContactMaterial defaultMaterial;
            if (loadDefaultMaterial)
            {
                // Resources.Load yields null if the asset is missing or is not an
                // XdeContactMaterial; the rule is then returned with no materials and an empty
                // infos list.
                defaultMaterial = Resources.Load("Collision/Materials/DefaultMaterial") as XdeContactMaterial;
            }
            else
            {
                defaultMaterial = ScriptableObject.CreateInstance<XdeContactMaterial>();
                defaultMaterial.name = "DefaultMaterial";
            }

            if (defaultMaterial != null)
            {   
                newRule.materials.Add(defaultMaterial);

                // Self-contact law for the default material: Coulomb friction with factor 0.2, a
                // compliant normal law, radius 0 and no custom tolerances.
                var info = new ContactInfo();
                info.materialA = defaultMaterial;
                info.materialB = defaultMaterial;
                info.frictionLaw = contact_friction_law.law_coulomb;
                info.normalLaw = contact_normal_law.law_compliant;
                info.frictionFactor = 0.2f;
                info.radius = 0;
                info.customNormalTolerance = false;
                info.customSlideTolerance = false;

                newRule.infos = new List<ContactInfo>();
                newRule.infos.Add(info);
            }
            
            return newRule;
        }

        public void PrepareInteractionData()
        {
            invalidMat = false;
            materialList = new List<XdeContactMaterial>();

            Dictionary<string, XdeContactMaterial> hashMaterial = new Dictionary<string, XdeContactMaterial>();

            foreach (var rule in rules)
            {
                if (rule == null) continue;
                foreach (var mat in rule.materials)
                {   
                    if (mat == null)
                    {
                        Debug.LogWarning("null contact material in rules");
                        continue;
                    }

                    var matId = mat.Id;
                    // The first asset seen for an Id wins; a different asset with the same Id sets
                    // invalidMat and is not added, while the same asset again is ignored.
                    if (hashMaterial.ContainsKey(matId))
                    {
                        if (mat != hashMaterial[matId])
                            invalidMat = true;
                    }
                    else
                    {
                        hashMaterial[matId] = mat;
                        materialList.Add(mat);
                    }
                }
            }
        }

        public ContactInfo GetContactRuleSet(int i, int j)
        {
            if (Component == null || Component.InteractionMatrix == null)
                return null;

            // The indices are not range-checked here; they index the component's matrix directly.
            return Component.InteractionMatrix[i, j];
        }

        /// <summary>
        /// An async void call cannot be awaited and its exceptions do not reach the caller; use
        /// SetLawAsync when completion matters.
        /// </summary>
        public async void SetLaw(ContactInfo info)
        {
            await SetLawAsync(info);
        }
        public async Task SetLawAsync(ContactInfo info)
        {
            // Nothing happens when injection did not supply a component.
            if (m_ruleset != null)
                await m_ruleset.SetLaw(info);
        }

    }
}
