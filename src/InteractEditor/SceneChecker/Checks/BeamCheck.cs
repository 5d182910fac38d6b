/*
 * Scans every circular beam in the context and appends issues to the caller's list. For each
 * enabled beam it handles a deprecated position configuration: in a dry run it reports it, and
 * otherwise it converts the beam in place and records it in modifiedComponents. It then checks the
 * material and its composition, the reference data required by the configuration type, each attach
 * point's node index and body, and every pair of attach points that resolves to the same node.
 * After the loop, if the array holds any beam, it adds one scene-level note about contact
 * monitoring.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using xde_types.core;
using RalmeTor.Core.Utils.Extensions;

namespace InteractEditor.SceneChecker.Checks
{
    /// <summary>
    /// Holds no state, so every call works only on the context arrays and the two lists passed in.
    /// </summary>
    public class BeamCheck : ISceneCheck
    {
        /// <summary>
        /// Takes only the beams and scenes from the context. The dryrun flag decides whether
        /// deprecated configurations are only reported or are converted in place.
        /// </summary>
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            CheckCircularBeam(context.Beams, context.Scenes, dryrun, issues, modifiedComponents);
        }

        /// <summary>
        /// Reads Length on both arrays and dereferences beam elements directly, so neither array
        /// nor any beam element may be null.
        /// </summary>
        private static void CheckCircularBeam(XdeCircularBeam[] beams, XdeScene[] scenes, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            for (int i = 0; i < beams.Length; i++)
            {
                XdeCircularBeam beam = beams[i];
                // A beam that is not enabled in the hierarchy skips every per-beam check. It still
                // counts toward beams.Length for the contact-monitoring note at the end.
                if (beam.EnabledInHierarchy())
                {
                    // UPDATE
                    if (beam.configurationType == beam_configuration.configuration_positions)
                    {
                        // A dry run changes nothing and reports a Deprecation issue. A real run
                        // converts the beam without adding any issue.
                        if (dryrun)
                        {
                            issues.Add(new SceneIssue(
                                    "'" + beam.gameObject.name + "' Using positions for reference is now deprecated",
                                    beam.gameObject, SceneIssueLevel.Deprecation,
                                    "Convert position references into displacement references"
                            ));
                        }
                        else
                        {
                            // Added to the list before the conversion, so the component is
                            // recorded as changed even if the conversion then throws.
                            modifiedComponents.Add(beam);
                            beam.ConvertPositionsConfig();
                        }
                    }

                    // A missing material is an Error and skips the composition check, because the
                    // else branch is the only one that reads the material.
                    if (beam.beamMaterial == null)
                    {
                        issues.Add(new SceneIssue(
                            "'" + beam.gameObject.name + "' CircularBeam has no material", 
                            beam.gameObject, SceneIssueLevel.Error
                        ));
                    }
                    else
                    {
                        // Only the material stiffness mode needs composition layers, and a null
                        // composition and an empty one are both reported.
                        if (beam.beamMaterial.stiffnessComputationMode == beam_stiffness_computation_mode.TIMOSHENKO)
                        {
                            // The null test comes first and short-circuits, so Length is never
                            // read on a null composition.
                            if (beam.beamMaterial.composition == null || beam.beamMaterial.composition.Length == 0)
                            {
                                issues.Add(new SceneIssue(
                                    "'" + beam.gameObject.name + "' CircularBeam's material must have at least one " +
                                    "layer in its composition", 
                                    beam.gameObject, SceneIssueLevel.Error
                                ));
                            }
                        }
                    }
                    
                    
                    // CHECK
                    if (beam.configurationType == beam_configuration.Straight)
                    {
                        // The start and end references are tested separately, so a beam missing
                        // both gets two Error issues.
                        if (beam.referenceStartPosition == null)
                        {
                            issues.Add(new SceneIssue(
                                    "'" + beam.gameObject.name + "' Null reference start position for beam.",
                                    beam.gameObject, SceneIssueLevel.Error
                            ));
                        }

                        if (beam.referenceEndPosition == null)
                        {
                            issues.Add(new SceneIssue(
                                    "'" + beam.gameObject.name + "' Null reference end position for beam.",
                                    beam.gameObject, SceneIssueLevel.Error
                            ));
                        }
                    }
                    else if (beam.configurationType == beam_configuration.NonOriented && beam.referenceConfiguration != null)
                    {
                        // Only neighbouring displacements are compared, so equal entries that are
                        // not adjacent pass. An array of 0 or 1 entries runs no loop.
                        for (int j = 0; j < beam.referenceConfiguration.Length - 1; j++)
                        {
                            // Each equal adjacent pair adds its own issue. For example,
                            // displacements [a, b, b, b] report the pairs 1/2 and 2/3.
                            if (beam.referenceConfiguration[j] == beam.referenceConfiguration[j + 1])
                            {
                                issues.Add(new SceneIssue(
                                        (
                                            $"'{beam.gameObject.name}' Beam: reference configuration's displacement " + 
                                            $"{j} and {j + 1} are equal. This is not allowed."
                                        ),
                                        beam.gameObject, SceneIssueLevel.Error
                                ));
                            }
                        }
                    }

                    // A null attachPoints array is treated as empty, so this loop and the pair
                    // loop below both run zero times.
                    var attachPoints = beam.attachPoints ?? System.Array.Empty<XdeCircularBeamAttach>();
                    for (int j = 0; j < attachPoints.Length; j++)
                    {
                        var point = attachPoints[j];
                        // Null entries are skipped here and in the pair loop, so they never cause
                        // a dereference or count as duplicates.
                        if (point == null)
                        {
                            continue;
                        }
                        
                        if (point.mode == beam_attach_mode.BEAM_ATTACH_BY_INDEX)
                        {
                            // Valid indices run from 0 to NbNodes-1. For example, with NbNodes 10
                            // that is [0, 9].
                            if (point.nodeId < 0 || point.nodeId >= beam.NbNodes)
                            {
                                // The issue is tied to the attach point's own GameObject rather
                                // than the beam's, so selecting it leads to the faulty point.
                                issues.Add(new SceneIssue(
                                        $"'{point.gameObject.name}' Invalid node index " +
                                        $"for beam attach point. Should be in [0, {beam.NbNodes-1}]",
                                        point.gameObject, SceneIssueLevel.Error
                                ));
                            }
                        }

                        // EnabledInHierarchy is also false for a null body, which the message
                        // below tells apart.
                        if (!point.body.EnabledInHierarchy())
                        {
                            // This is only a Warning. A null body and a deactivated body are both
                            // reported, and the prefix tells them apart.
                            issues.Add(new SceneIssue(
                                (point.body == null ? "Null body" : "Deactivated body") +
                                " for beam attach point " + point.gameObject.name + ".",
                                point.gameObject, SceneIssueLevel.Warning
                            ));
                        }
                    }

                    // These locals give the attach mode values the roles used in the duplicate
                    // test. Start is treated as the body origin (node 0), and End as the
                    // projection (last node).
                    var ATTACH_BODY_ORIGIN = beam_attach_mode.Start;
                    var ATTACH_PROJECTION = beam_attach_mode.End;
                    var ATTACH_NODE = beam_attach_mode.BEAM_ATTACH_BY_INDEX;
                    // Each unordered pair is compared once, with k starting after j. Four attach
                    // points give 6 comparisons.
                    for (int j = 0; j < attachPoints.Length; j++)
                    {
                        var pj = attachPoints[j];
                        if (pj == null)
                        {
                            continue;
                        }

                        // Pairs of points that are both null, or where either is null, are
                        // skipped, so only real attach points are compared.
                        for (int k = j + 1; k < attachPoints.Length; k++)
                        {
                            var pk = attachPoints[k];
                            if (pk == null)
                            {
                                continue;
                            }

                            // A body-origin attach counts as node 0 and a projection attach counts
                            // as the last node, so a pair sharing that end node, or two node
                            // attaches with the same index, is a duplicate.
                            bool duplicate = 
                                pj.mode == ATTACH_BODY_ORIGIN && pk.mode == ATTACH_BODY_ORIGIN ||
                                pj.mode == ATTACH_BODY_ORIGIN && pk.mode == ATTACH_NODE && pk.nodeId == 0 ||
                                pj.mode == ATTACH_NODE && pj.nodeId == 0 && pk.mode == ATTACH_BODY_ORIGIN ||
                                
                                pj.mode == ATTACH_PROJECTION && pk.mode == ATTACH_PROJECTION ||
                                pj.mode == ATTACH_PROJECTION && pk.mode == ATTACH_NODE && pk.nodeId == beam.NbNodes-1 ||
                                pj.mode == ATTACH_NODE && pj.nodeId == beam.NbNodes-1 && pk.mode == ATTACH_PROJECTION ||
    
                                pj.mode == ATTACH_NODE && pk.mode == ATTACH_NODE && pj.nodeId == pk.nodeId;

                            // Because && binds tighter than ||, each line of the test above is one
                            // case. With NbNodes 10, an End point paired with a node attach at
                            // index 9 is a duplicate, and so are two node attaches that both use
                            // index 3.
                            if (duplicate)
                            {
                                // A body name is shown only when that body is enabled in the
                                // hierarchy. A null or disabled body is shown as "null" without
                                // reading its name.
                                string state1 = pj.body.EnabledInHierarchy() ? pj.body.name : "null";
                                string state2 = pk.body.EnabledInHierarchy() ? pk.body.name : "null";
                                // The warning is tied to the beam's GameObject, since it concerns
                                // two of its attach points together. Both indices appear in the
                                // message.
                                issues.Add(new SceneIssue(
                                    $"The attach points number {j} ('{pj.name}' for body '{state1}') and " +
                                    $"number {k} ('{pk.name}' for body '{state2}') are associated to " +
                                    "the same node. Only the second one will be attached to the beam.",
                                    beam.gameObject, SceneIssueLevel.Warning
                                ));
                            }
                        }
                    }
                }
            }
            
            // This runs once after all beams, whether or not any of them was enabled, so the note
            // appears at most once per check.
            if (beams.Length > 0)
            {
                XdeScene sceneInstance = XdeScene.Instance;
                // Falls back to the first XdeScene found when no singleton instance is set.
                if (sceneInstance == null && scenes.Length != 0) 
                    sceneInstance = scenes[0];
                // The note is only Info level and is tied to whichever scene object was chosen
                // above.
                if (sceneInstance != null && sceneInstance.contactMonitoring)
                {
                    issues.Add(new SceneIssue(
                            "When the flag XdeScene.contactMonitoring is activated, beams self-collisions are ignored.",
                            sceneInstance.gameObject, SceneIssueLevel.Info
                    ));
                }
            }
        }
    }
}
