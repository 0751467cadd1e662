using System.Collections.Generic;
using DataModel;
using UnityEngine;
using VacuumShaders.TextureAdjustments;

public class HeroPart : MonoBehaviour
{
    // The primary and secondary colours of a preset for display on buttons.
    public List<ColorPreset> presets = new List<ColorPreset>();

    /// The mesh uid associated with this part.
    public string meshUid;

    /// Ignore textures using any of these bundle UIDs.
    public List<string> excludesUIDs = new List<string>();

    // Colours available to this part.
    private List<Color> colours;

    // The material associated with this portion of the Hero.
    private Material _activeMaterial;

    // The original texture as found on the mesh.
    private Texture _originalTexture;

    // The adjusted texture which will be displayed by the mesh.
    private Texture2D _adjustedTexture;

    // The colour replacements to be applied to this Hero Part.
    public Adjust_ColorReplace[] crep;

    // The HSV adjustments to be made to this Hero Part.
    public Adjust_HueSaturateLightness[] hue;

    // The base colours to use when adjusting with HSV.
    public Color[] hueTargets;

    private struct HSLColor
    {
        public float h;
        public float s;
        public float l;
        public float a;

        public HSLColor(float h, float s, float l, float a)
        {
            this.h = h;
            this.s = s;
            this.l = l;
            this.a = a;
        }

        public HSLColor(float h, float s, float l)
        {
            this.h = h;
            this.s = s;
            this.l = l;
            a = 1.0f;
        }

        public HSLColor(Color c)
        {
            var t = FromRGBA(c);
            h = t.h;
            s = t.s;
            l = t.l;
            a = t.a;
        }

        public static HSLColor FromRGBA(Color c)
        {
            var a = c.a;

            var r = c.r;
            var g = c.g;
            var b = c.b;

            var mn = Mathf.Min(Mathf.Min(r, g), b);
            var mx = Mathf.Max(Mathf.Max(r, g), b);

            var l = (mn + mx) / 2.0f;

            float s;
            float h;

            if (mn == mx)
            {
                s = 0.0f;
                h = 0.0f;
            }
            else
            {
                var d = mx - mn;

                s = l <= 0.5f ? d / (mx + mn) : d / (2.0f - (mx + mn));

                if (r == mx)
                {
                    h = (g - b) / d;
                }
                else if (g == mx)
                {
                    h = 2.0f + (b - r) / d;
                }
                else if (b == mx)
                {
                    h = 4.0f + (r - g) / d;
                }
                else
                {
                    h = 0.0f;
                }

                h = Mathf.Repeat(h * 60.0f, 360.0f);
            }

            return new HSLColor(h, s, l, a);
        }

        public Color ToRGBA()
        {
            var a = this.a;
            float r, g, b;
            
            var l = this.l;
            var s = this.s;

            var q = l <= 0.5f ? l * (1.0f + s) : l + s - (l * s);
            var p = 2.0f * l - q;

            if (s == 0.0f)
            {
                var gray = l;
                r = gray;
                g = gray;
                b = gray;
            }
            else
            {
                r = Value(p, q, h + 120.0f);
                g = Value(p, q, h);
                b = Value(p, q, h - 120.0f);
            }

            return new Color(r, g, b, a);
        }

        private static float Value(float n1, float n2, float hue)
        {
            hue = Mathf.Repeat(hue, 360.0f);

            if (hue < 60.0f)
            {
                return n1 + ((n2 - n1) * hue / 60.0f);
            }

            if (hue < 180.0f)
            {
                return n2;
            }

            if (hue < 240.0f)
            {
                return n1 + ((n2 - n1) * (240.0f - hue) / 60.0f);
            }

            return n1;
        }

        public Color VividColor()
        {
            l = 0.5f;
            s = 1.0f;
            return ToRGBA();
        }

        public Color ColorWithHue(float hue)
        {
            h = hue;
            return ToRGBA();
        }

        public Color ColorWithLightnessOffset(float lightness)
        {
            l += lightness;

            if (l > 1.0f)
            {
                l = 1.0f;
            }
            else if (l < 0.0f)
            {
                l = 0.0f;
            }

            return ToRGBA();
        }

        public static implicit operator HSLColor(Color src)
        {
            return FromRGBA(src);
        }

        public static implicit operator Color(HSLColor src)
        {
            return src.ToRGBA();
        }
    }

    /// <summary>
    /// Applied a requested number of colours to this part - used when game built or Hero Selected.
    /// </summary>
    public void UpdateColours()
    {
        // Nothing is rendered until UpdateTexture has set the material, and a part with no key
        // colours keeps its current texture untouched.
        if (_activeMaterial == null || crep.Length + hue.Length <= 0)
        {
            return;
        }

        // Create a new array of adjustments from the crep and hue array.
        AdjustmentBase[] replacementArray = new AdjustmentBase[crep.Length + hue.Length];

        // Make the colour a bit lighter, as the blend will be imperceptible where the shape outline overlaps it.
        for (var c = 0; c < crep.Length; c++)
        {
            // The 0.016 threshold splits keyed channels from empty ones. Nudging an empty channel
            // to 0.02 only changes targets that are pure red, green or blue.
            if (crep[c].targetColor.r > 0.016f && crep[c].targetColor.g < 0.016f && crep[c].targetColor.b < 0.016f)
            {
                // Red.
                crep[c].targetColor.b = 0.02f;
            }
            else if (crep[c].targetColor.r < 0.016f && crep[c].targetColor.g > 0.016f && crep[c].targetColor.b < 0.016f)
            {
                // Green.
                crep[c].targetColor.b = 0.02f;
            }
            else if (crep[c].targetColor.r < 0.016f && crep[c].targetColor.g < 0.016f)
            {
                // Blue
                crep[c].targetColor.g = 0.02f;
            }

            replacementArray[c] = crep[c];

            // With no texture on the mesh the replacement colour tints the material itself. When
            // several replacements exist, the last one wins.
            if (_originalTexture == null)
            {
                _activeMaterial.color = crep[c].targetColor;
            }
        }

        // The HSL adjustments go after all colour replacements, so RenderAll applies them to the
        // already replaced texture.
        for (var h = 0; h < hue.Length; h++)
        {
            replacementArray[h + crep.Length] = hue[h];
        }

        // Render the new texture, else reuse an existing one if already applied to the GPU.
        TextureAdjustments.RenderAll(_originalTexture, ref _adjustedTexture, replacementArray);

        // Apply the adjusted texture .
        _activeMaterial.mainTexture = _adjustedTexture;

        // Update data model with changes.
        HeroEditor.Instance.UpdateColoursOnDataModelPart(this);
    }

    /// <summary>
    /// Returns the replacement colours for this HeroPart.
    /// </summary>
    public Dictionary<Color, Color> GetColorReplacements()
    {
        // Dictionary.Add throws if two adjustments share a key colour.
        var replacements = new Dictionary<Color, Color>();

        foreach (var replacement in crep)
        {
            replacements.Add(replacement.keyColor, replacement.targetColor);
        }

        for (var c = 0; c < hueTargets.Length; c++)
        {
            // This assumes hue and hueTargets are the same length and index-aligned, which
            // UpdateTexture keeps by adding to both lists together.
            replacements.Add(hue[c].keyColor, hueTargets[c]);
        }

        return replacements;
    }

    /// <summary>
    /// Called once during InitMesh of HeroMesh, or indirectly from HeroMesh.ApplySetup during game build.
    /// </summary>
    public void UpdateTexture(List<Color> coloursData, List<ColorPreset> presetData, string bundleKey, DataHeroPartSetup existingPart = null)
    {
        var replacements = new List<Adjust_ColorReplace>();
        var hueAdjustments = new List<Adjust_HueSaturateLightness>();
        var hueAdjustmentTargets = new List<Color>();

        var r = GetComponent<Renderer>();

        if (r == null)
        {
            r = GetComponentInChildren<Renderer>();
        }

        _activeMaterial = r.material;
        _originalTexture = _activeMaterial.mainTexture;

        if (_originalTexture == null)
        {
            _adjustedTexture = null;
        }

        _activeMaterial.color = Color.white;
        presets = presetData;
        colours = coloursData;

        // Fix patch for being unable to change colour of hython hair as well as settting it to the correct preset colours.
        if (bundleKey != "hair" || gameObject.name == "medusa")
        {
            ShowPartPresetButtons();
        }

        // Set up replacement arrays according to how many colours it contains.
        if (colours.Count > 0)
        {
            // The loop walks the colours backwards, so crep and hue hold their entries in reverse
            // colour order. SetColourPreset and SetColourSkinHair count their indices the same way
            // and must keep this order.
            for (var c = (colours.Count - 1); c >= 0; c--)
            {
                // A colour that has any red or green gets a hue shift instead of a direct
                // replacement. This test uses a 0.016 threshold, but SetColourPreset and
                // SetColourSkinHair test for non-zero, so a channel between 0 and 0.016 is sorted
                // into different arrays by each.
                if (colours[c].r > 0.016f || colours[c].g > 0.016f) // Colours with a red or green channel assigned will use HSV.
                {
                    var adjust = new Adjust_HueSaturateLightness(true)
                    {
                        selectionType = Adjust_HueSaturateLightness.SELECTION_TYPE.Range,
                        keyColor = colours[c],
                        threshold = 0.001f
                    };

                    var hueTo = Color.white;
                    var source = (HSLColor) colours[c];

                    // Like the greyscale branch, this null-checks colorReplacements. A saved
                    // part with no matching colour keeps white as the target; a saved part with
                    // no replacements, or the image maker, takes the first preset's colour.
                    if (existingPart != null && existingPart.colorReplacements != null && !SocialManager.Instance.isImageMaker)
                    {
                        foreach (var colourReplacement in existingPart.colorReplacements)
                        {
                            if (colours[c] == DataModelShape.SerializableColorToColor32(colourReplacement.colorToReplace))
                            {
                                hueTo = DataModelShape.SerializableColorToColor32(colourReplacement.targetColor);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Preset replacements are indexed by colour position, so each preset needs
                        // at least as many entries as colours.
                        hueTo = presets.Count > 0 ? presets[0].replacements[c] : Color.white;
                    }

                    var target = (HSLColor) hueTo;

                    // The shift is the difference between target and source. For example, source
                    // hue 0 with target hue 120 gives +120. Saturation and lightness are scaled by
                    // 100, so 0.5 to 0.7 lightness gives +20.
                    adjust.hue = target.h - source.h;
                    adjust.saturation = 100.0f*(target.s - source.s);
                    adjust.lightness = 100.0f*(target.l - source.l);

                    hueAdjustments.Add(adjust);
                    hueAdjustmentTargets.Add(hueTo);
                }
                else // Colours without a red or green channel can use greyscale replacements.
                {
                    var replacement = new Adjust_ColorReplace(true)
                    {
                        threshold = 0.024f,
                        keyColor = colours[c]
                    };

                    // If we are updating our palette for an already known Tinted Hero then just update each targetcolor accordingly.
                    if (existingPart != null && existingPart.colorReplacements != null)
                    {
                        foreach (var colourReplacement in existingPart.colorReplacements)
                        {
                            if (colours[c] == DataModelShape.SerializableColorToColor32(colourReplacement.colorToReplace))
                            {
                                replacement.targetColor = DataModelShape.SerializableColorToColor32(colourReplacement.targetColor);
                                break;
                            }
                        }
                    }
                    else if (colours[c].b > 0.958f) // Set the skin based on slider.
                    {
                        replacement.targetColor = HeroEditor.Instance.skinColour;
                    }
                    else if (colours[c].b > 0.914f) // Set the hair based on slider.
                    {
                        replacement.targetColor = HeroEditor.Instance.hairColour;
                    }
                    else // Else set to the preset color.
                    {
                        // The branches above that use the sliders are skipped when a saved part
                        // exists, because the saved colours take priority.
                        replacement.targetColor = presets.Count > 0 ? presets[0].replacements[c] : Color.white;
                    }

                    replacements.Add(replacement);
                }
            }
        }

        // Fresh arrays replace any earlier adjustments, so each call rebuilds the part from
        // scratch.
        crep = replacements.ToArray();
        hue = hueAdjustments.ToArray();
        hueTargets = hueAdjustmentTargets.ToArray();
        UpdateColours();

        // Append layer position.
        if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
        {
            NGUITools.SetLayer(gameObject, LayerMask.NameToLayer("Shapes"));
        }
    }

    /// <summary>
    /// Each body part has a custom hero colours for preset buttons, apply them now.
    /// </summary>
    public void ShowPartPresetButtons()
    {
        // Five presets fill ten swatches, in primary/secondary pairs. Slots past the preset count
        // are greyed out and have their button disabled.
        for (var c = 0; c < 5; c++)
        {
            ReferenceManagerStart.Instance.heroColorPresets[c * 2].color = c < presets.Count ? presets[c].primary : new Color(0.914f, 0.914f, 0.914f); // Primary - 233. 
            ReferenceManagerStart.Instance.heroColorPresets[(c * 2) + 1].color = c < presets.Count ? presets[c].secondary : new Color(0.914f, 0.914f, 0.914f); // Secondary - 233.

            ReferenceManagerStart.Instance.heroColorPresets[c * 2].transform.parent.parent.gameObject.GetComponent<UISprite>().color = c < presets.Count ? new Color(0f, 0.6784314f, 0.65882355f) : new Color(0.7411765f, 0.8666667f, 0.8627451f);
            ReferenceManagerStart.Instance.heroColorPresets[c * 2].transform.parent.parent.gameObject.GetComponent<UIButton>().enabled = c < presets.Count;
            ReferenceManagerStart.Instance.heroColorPresets[c * 2].transform.parent.parent.gameObject.GetComponent<UIButtonScale>().enabled = c < presets.Count;
        }
    }

    /// <summary>
    /// Update the colours of the HSV and Greyscale adjustments based on the colour preset.
    /// </summary>
    public void SetColourPreset(int index)
    {
        var hueIndex = -1;
        var repIndex = -1;

        for (var c = (colours.Count - 1); c >= 0; c--)
        {
            // This counts hue and replacement slots in the same reverse order UpdateTexture used
            // to build them.
            if (colours[c].r != 0 || colours[c].g != 0) // Target hue instead.
            {
                hueIndex++;

                var hueAdjustment = hue[hueIndex];
                var source = (HSLColor) colours[c];
                // Throws if index is out of range of presets.
                var target = (HSLColor) presets[index].replacements[c];

                hueAdjustment.hue = target.h - source.h;
                hueAdjustment.saturation = 100*(target.s - source.s);
                hueAdjustment.lightness = 100*(target.l - source.l);

                continue;
            }

            repIndex++;

            // Skin and hair keys keep the colours they already have.
            if (colours[c].b < 0.914f) // Don't let user change toggle colours.
            {
                // This works only if Adjust_ColorReplace is a reference type. If it were a struct,
                // the change would go to a copy.
                var targetColor = crep[repIndex];
                targetColor.targetColor = presets[index].replacements[c];
            }
        }

        UpdateColours();
    }

    public void SetColourSkinHair(Color colour, bool skin)
    {
        var repIndex = -1;

        if (colours != null)
        {
            for (var i = colours.Count - 1; i >= 0; i--)
            {
                if (colours[i].r != 0)
                {
                    continue;
                }

                if (colours[i].g != 0)
                {
                    continue;
                }

                repIndex++;

                // Greyscale keys are matched by their blue band: the skin band is above 0.958, and
                // the hair band is strictly between 0.914 and 0.958. Any other key is skipped.
                if (skin || colours[i].b <= 0.914f || colours[i].b >= 0.958f)
                {
                    if (!skin)
                    {
                        continue;
                    }

                    if (colours[i].b <= 0.958f)
                    {
                        continue;
                    }
                }

                crep[repIndex].targetColor = colour;
            }
        }

        UpdateColours();
    }
}
