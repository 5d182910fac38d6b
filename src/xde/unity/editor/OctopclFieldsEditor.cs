/*
 * Inspector for OctopclFields that lets the user pick which per-point field colours the cloud. The
 * popup lists only fields that are both supported and currently available. It rebuilds on every
 * repaint, so newly computed fields appear. A change of field calls the matching Show method on
 * the component. For Distance it edits the range, colour map and, for a CUSTOM map, a list of
 * gradient stops. For Scalar it edits the range. Each of these triggers a single recolour per
 * repaint.
 */
using System;
using UnityEditor;
using UnityEngine;
using xde.unity.editor;
using System.Collections.Generic;

namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclFields))]
    public class OctopclFieldsEditor : Editor
    {
        /// <summary>
        /// Popup index into _supported_available_fields; -1 when the current field is not in that
        /// list.
        /// </summary>
        int _available_field_index = 0;
        int _colormap_index = 0;

        /// <summary>
        /// Names and values are parallel arrays built from the same filtered loop, so index i names
        /// _supported_available_fields[i].
        /// </summary>
        string[] _supported_available_field_names;
        Field[] _supported_available_fields;
        /// <summary>
        /// Colour map names in the order of the component's _supported_colormaps, so a popup index
        /// indexes that array directly.
        /// </summary>
        string[] _supported_colormap ;
        /// <summary>
        /// Fills the cached lists when the editor starts; it does nothing if the target is not an
        /// OctopclFields.
        /// </summary>
        void Awake()
        {
            OctopclFields appearance = this.target as OctopclFields;
            if (appearance == null)
                return;

            _supported_available_field_names = GetSupportedAvailableFieldNames(appearance);
            _supported_available_fields      = GetSupportedAvailableFields(appearance);

            _available_field_index = AvailableFieldIndex(appearance.field);

            _supported_colormap = GetAvailableColorMaps(appearance);

            _available_field_index = appearance.ColorMapIndex(appearance.colormap);
        }

        /// <summary>
        /// Keeps, in the order of _supported_fields, only the fields IsFieldAvailable accepts, the
        /// same filter as GetSupportedAvailableFields.
        /// </summary>
        private string[] GetSupportedAvailableFieldNames(OctopclFields self)
        {
            List<string> names = new List<string>();
            foreach (Field f in self._supported_fields)
            {
                if( self.IsFieldAvailable(f) )
                    names.Add(Enum.GetName(typeof(Field), f));
            }

            return names.ToArray();
        }

        private Field[] GetSupportedAvailableFields(OctopclFields self)
        {
            List<Field> fields = new List<Field>();
            foreach (Field f in self._supported_fields)
            {
                if( self.IsFieldAvailable(f) )
                    fields.Add(f);
            }

            return fields.ToArray();
        }

        /// <summary>
        /// Returns -1 when f is not among the available fields, e.g. when the current field is not
        /// available.
        /// </summary>
        private int AvailableFieldIndex(Field f )
        {
            return Array.FindIndex(_supported_available_fields, w => w == f);
        }

        /// <summary>
        /// Unlike fields, colour maps are not filtered; every entry of _supported_colormaps is
        /// listed.
        /// </summary>
        private string[] GetAvailableColorMaps(OctopclFields self)
        {
            List<string> names = new List<string>();
            foreach (COLORMAP cmap in self._supported_colormaps)
            {
                names.Add(Enum.GetName(typeof(COLORMAP), cmap));
            }

            return names.ToArray();
        }

        private void OnEnable()
        {
            // Rebuilds the caches whenever the inspector is enabled, then repaints the scene view
            // if one exists.
            Awake();
            if(SceneView.lastActiveSceneView != null)
            {
                SceneView.lastActiveSceneView.Repaint();
            }
        }

        public override void OnInspectorGUI()
        {

            OctopclFields appearance = this.target as OctopclFields;

            DrawDefaultInspector();

            _supported_available_field_names = GetSupportedAvailableFieldNames(appearance);
            _supported_available_fields      = GetSupportedAvailableFields(appearance);

            // Lists are rebuilt each frame because field availability can change, for example
            // after a compute; the index is taken from the rebuilt list.
            _available_field_index = AvailableFieldIndex(appearance.field);

            _available_field_index = EditorGUILayout.Popup("Field", _available_field_index, _supported_available_field_names);

            // A negative index, where no available field matches, stops drawing here, so no
            // further controls or scene repaint happen this pass.
            if (_available_field_index < 0 || _available_field_index > _supported_available_fields.Length)
                return;

            // Only a real change of field triggers recolouring. Color, Normals, Distance, Ambient
            // and Scalar each call their own Show method, and other fields just store the value.
            if (appearance.field != _supported_available_fields[_available_field_index])
            {
                appearance.field = _supported_available_fields[_available_field_index];
                if (appearance.field == Field.Color)
                    appearance.ShowColors();
                if (appearance.field == Field.Normals)
                    appearance.ShowNormals();
                if (appearance.field == Field.Distance )
                    appearance.ShowDistanceColors();
                if (appearance.field == Field.Ambient )
                    appearance.ShowAmbientColors();
                if ( appearance.field == Field.Scalar )
                    appearance.ShowScalarColors();

            }

            if( appearance.field == Field.Distance)
            {
                // Delayed fields commit only when editing ends, so recolouring is not triggered on
                // every keystroke.
                float distmin = EditorGUILayout.DelayedFloatField("Distance min ", appearance._min_distance);
                float distmax = EditorGUILayout.DelayedFloatField("Distance max ", appearance._max_distance);
                // A min above max is pulled down to max, e.g. min 5 and max 3 become min 3 and max
                // 3.
                if (distmin > distmax)
                    distmin = distmax;
                bool limited_colormap = EditorGUILayout.Toggle("Limited colormap ", appearance._limited_colormap);

                // The colour map index is recomputed from the component each repaint before the
                // popup is drawn.
                _colormap_index = appearance.ColorMapIndex(appearance.colormap);
                _supported_colormap = GetAvailableColorMaps(appearance);
                _colormap_index = EditorGUILayout.Popup("Color Map", _colormap_index, _supported_colormap);

                // Collects every change below so ShowDistanceColors runs at most once per repaint.
                bool requireShowDistanceColors = false;
                if( appearance.colormap != appearance._supported_colormaps[_colormap_index] )
                {
                    appearance.colormap = appearance._supported_colormaps[_colormap_index];
                    requireShowDistanceColors = true;
                }

                if( appearance._min_distance != distmin )
                {
                    appearance._min_distance = distmin;
                    requireShowDistanceColors = true;
                }
                if( appearance._max_distance != distmax )
                {
                    appearance._max_distance = distmax;
                    requireShowDistanceColors = true;
                }

                if( appearance._limited_colormap != limited_colormap )
                {
                    appearance._limited_colormap = limited_colormap;
                    requireShowDistanceColors = true;
                }

                // A CUSTOM colour map gets an editable gradient made of position and colour stops.
                if ( appearance._supported_colormaps[_colormap_index] == COLORMAP.CUSTOM )
                {
                    int nbColorPositions = EditorGUILayout.IntField("Nb color positions", appearance._nbColorPositions);
                    // At least two stops are kept, so a gradient always has a start and an end.
                    if (nbColorPositions < 2)
                        nbColorPositions = 2;

                    ColorPos[] tmp_pos = new ColorPos[nbColorPositions];
                    // When the count grows or stays the same, the existing stops are drawn and new
                    // ones are appended unseen at position 1 in white, e.g. going from 3 to 5
                    // stops adds stops 3 and 4.
                    if (nbColorPositions >= appearance._colorPosition.Length)
                    {
                        for (int i = 0; i < appearance._colorPosition.Length; i++)
                        {
                            tmp_pos[i] = new ColorPos();
                            tmp_pos[i].position = EditorGUILayout.FloatField("Pos", appearance._colorPosition[i].position);
                            tmp_pos[i].color = EditorGUILayout.ColorField("Color", appearance._colorPosition[i].color);
                        }

                        for (int i = appearance._colorPosition.Length; i < nbColorPositions; i++)
                        {
                            tmp_pos[i] = new ColorPos();
                            tmp_pos[i].position = 1.0f;
                            tmp_pos[i].color = new Color(1.0f, 1.0f, 1.0f);
                        }
                    }
                    else 
                    {
                        // When the count shrinks, only the first nbColorPositions stops are drawn
                        // and kept, and the rest are dropped.
                        for (int i = 0; i < nbColorPositions; i++)
                        {
                            tmp_pos[i] = new ColorPos();
                            tmp_pos[i].position = EditorGUILayout.FloatField("Pos", appearance._colorPosition[i].position);
                            tmp_pos[i].color = EditorGUILayout.ColorField("Color", appearance._colorPosition[i].color);
                        }
                    }

                    // The first stop is clamped to the range 0 to 1.
                    if (tmp_pos[0].position < 0.0f)
                        tmp_pos[0].position = 0.0f;
                    if (tmp_pos[0].position > 1.0f)
                        tmp_pos[0].position = 1.0f;

                    // Each later stop is raised to at least the previous stop and capped at 1, so
                    // positions never decrease, e.g. 0.2, 0.1, 1.4 becomes 0.2, 0.2, 1.0.
                    for (int i = 1; i < nbColorPositions; i++)
                    {
                        if (tmp_pos[i].position < tmp_pos[i - 1].position)
                            tmp_pos[i].position = tmp_pos[i - 1].position;
                        if (tmp_pos[i].position > 1.0f)
                            tmp_pos[i].position = 1.0f;
                    }

                    // A new count replaces the whole array with copies of the clamped stops,
                    // stores the count and forces a recolour.
                    if (nbColorPositions != appearance._nbColorPositions)
                    {
                        appearance._colorPosition = new ColorPos[nbColorPositions];
                        for (int i = 0; i < appearance._colorPosition.Length; i++)
                        {
                            appearance._colorPosition[i] = new ColorPos();
                            appearance._colorPosition[i].position = tmp_pos[i].position;
                            appearance._colorPosition[i].color = tmp_pos[i].color;
                        }
                        appearance._nbColorPositions = nbColorPositions;

                        requireShowDistanceColors = true;
                    }
                    else 
                    {
                        // The loop copies a differing stop and ends once the flag is set, so
                        // nothing is copied here when an earlier control already set it.
                        for (int i = 0; (i < appearance._colorPosition.Length) && !requireShowDistanceColors; i++)
                        {
                            if (appearance._colorPosition[i].position != tmp_pos[i].position)
                            {
                                appearance._colorPosition[i].position = tmp_pos[i].position;
                                requireShowDistanceColors = true;
                            }

                            if (appearance._colorPosition[i].color != tmp_pos[i].color)
                            {
                                appearance._colorPosition[i].color = tmp_pos[i].color;
                                requireShowDistanceColors = true;
                            }
                        }
                    }


                }

                // Recolours once if the range, the map, the limited flag or any stop changed.
                if( requireShowDistanceColors )
                    appearance.ShowDistanceColors();
            }

            if( appearance.field == Field.Scalar )
            {
                // Min and max scalar are delayed fields, and either change triggers one
                // ShowScalarColors call.
                float minscalar = EditorGUILayout.DelayedFloatField("Min scalar", appearance._min_scalar);

                bool requireShowScalarColors = false;
                if( appearance._min_scalar != minscalar )
                {
                    appearance._min_scalar = minscalar;
                    requireShowScalarColors = true;
                }

                float maxscalar = EditorGUILayout.DelayedFloatField("Max scalar", appearance._max_scalar);
                if( appearance._max_scalar != maxscalar )
                {
                    appearance._max_scalar = maxscalar;
                    requireShowScalarColors = true;
                }

                if( requireShowScalarColors )
                {
                    appearance.ShowScalarColors();
                }

            }

            // The scene view is repainted on each pass that reaches here, so colour changes show
            // at once.
            if (SceneView.lastActiveSceneView != null)
            {
                SceneView.lastActiveSceneView.Repaint();
            }
        }
    }
}
