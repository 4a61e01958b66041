/*
 * Builds UI elements in code. CreateUIButton copies the manager's configurable button prefab under
 * a parent, lays out its text child through ReformatText, and then sizes and places the button
 * through ResizeRecTransform. ResizeRecTransform takes anchors and pivot from an AnchorPresets
 * code, whose three lookup methods map each code to Unity anchor and pivot vectors, and then sets
 * size and offset. TriStateToggle is a UIDynamic that exposes the Toggle of its UIDynamicToggle.
 */
using UnityEngine;
using UnityEngine.UI;
using static MVR.FileManagement.FileEntry;

namespace MiraTra
{
    public static class UI
    {
        /// <summary>
        /// width and height are in the parent's units. The offsets become the button's
        /// anchoredPosition, measured from the anchor point that anchorPreset selects; with the
        /// default preset none, the prefab's own anchors are kept.
        /// </summary>
        public static UIDynamicButton CreateUIButton(
            GameObject parentGO, 
            float width, float height, string label = "",
            int fontSize = 20, float anchorXOffset = 0.0f, float anchorYOffset = 0.0f, int anchorPreset = AnchorPresets.none
        )
        {
            // Instantiate already parents the copy without keeping its world position, and the
            // SetParent call below repeats that with the same arguments.
            Transform buttonTransform = GameObject.Instantiate(Globals.manager.configurableButtonPrefab.transform, parentGO.transform, false);
            GameObject buttonGO = buttonTransform.gameObject;
            buttonTransform.SetParent(parentGO.transform, false);

            UIDynamicButton buttonUID = buttonGO.transform.GetComponent<UIDynamicButton>();
            // The label is a child named "Text"; if the prefab has no such child, Find returns
            // null and the next line throws NullReferenceException.
            Transform textTransform = buttonUID.button.transform.Find("Text");
            GameObject textGO = textTransform.GetComponent<RectTransform>().gameObject;

            // The text is centred in the button with its own offsets fixed at zero, so the
            // caller's offsets move only the button.
            ReformatText(
                textGO, width, height, fontSize: fontSize, anchorXOffset: 0.0f, anchorYOffset: 0.0f, anchorPreset: AnchorPresets.centre, textAlignment: TextAnchor.MiddleCenter, resizeTextForBestFit: false
            );

            // The label is set after ReformatText, and the font size is also applied through
            // buttonText.
            buttonUID.label = label;
            buttonUID.buttonText.fontSize = fontSize;

            ResizeRecTransform(buttonGO, width, height, anchorXOffset, anchorYOffset, anchorPreset);

            return buttonUID;
        }

        /// <summary>
        /// Scales the text rect to half size and doubles the requested width and height, so it
        /// still covers the same area in the parent. For example, width 100 becomes a 200-unit rect
        /// shown at 100. The font shrinks with the rect, so fontSize 20 appears as 10 in parent
        /// units.
        /// </summary>
        static void ReformatText(
            GameObject textGO, float width, float height, 
            int fontSize = 20, float anchorXOffset = 0.0f, float anchorYOffset = 0.0f, int anchorPreset = AnchorPresets.none, 
            TextAnchor textAlignment = TextAnchor.MiddleCenter, bool resizeTextForBestFit = false
        ) {
            RectTransform rt = textGO.transform.GetComponent<RectTransform>();
            rt.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            width *= 2;
            height *= 2;
            ResizeRecTransform(textGO, width, height, anchorXOffset, anchorYOffset, anchorPreset);

            Text text = textGO.transform.GetComponent<Text>();
            text.alignment = textAlignment;
            text.fontSize = fontSize;
            // With best fit off, the text keeps fontSize even when it does not fit the rect.
            text.resizeTextForBestFit = resizeTextForBestFit;
        }

        /// <summary>
        /// Overload that looks up the RectTransform of go and forwards to the RectTransform
        /// version; go must carry one.
        /// </summary>
        public static void ResizeRecTransform(GameObject go, float width, float height, float anchorXOffset = 0.0f, float anchorYOffset = 0.0f, int anchorPreset = AnchorPresets.none)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            ResizeRecTransform(rt, width, height, anchorXOffset, anchorYOffset, anchorPreset);
        }

        /// <summary>
        /// Anchors and pivot are set before the size because SetSizeWithCurrentAnchors computes
        /// sizeDelta against the current anchors, and changing the anchors afterwards would change
        /// the resulting size. Even for a stretching preset such as vhStretch, width and height
        /// become the absolute size of the rect, not a margin.
        /// </summary>
        public static void ResizeRecTransform(RectTransform rt, float width, float height, float anchorXOffset = 0.0f, float anchorYOffset = 0.0f, int anchorPreset = AnchorPresets.none)
        {
            rt.sizeDelta = new Vector2(0, 0);
            // With none, the rect keeps whatever anchors and pivot it already has.
            if (anchorPreset != AnchorPresets.none)
            {
                rt.anchorMin = AnchorPresets.GetAnchorMin(anchorPreset);
                rt.anchorMax = AnchorPresets.GetAnchorMax(anchorPreset);
                rt.pivot = AnchorPresets.GetPivot(anchorPreset);
            }
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            // The position is applied last, measured from the anchor reference point and the pivot
            // set above.
            rt.anchoredPosition = new Vector2(anchorXOffset, anchorYOffset);
        }
    }

    public class TriStateToggle : UIDynamic
    {
        public UIDynamicToggle toggleUID { get; private set; }
        /// <summary>
        /// Reads through to the Toggle of toggleUID on each access.
        /// </summary>
        public Toggle toggle
        {
            get { return toggleUID.toggle; }
        }

        private JSONStorableBool toggleJSB;
        public TriStateToggle()
        {
        }
    }

    /// <summary>
    /// Integer codes for anchor layouts. Codes 1 to 9 pin the rect to a corner, an edge midpoint or
    /// the centre, and codes 11 to 16 stretch it along one or both axes. none, 0, means keep the
    /// current anchors.
    /// </summary>
    public static class AnchorPresets {
        public const int none = 0;
        public const int topLeft = 1;
        public const int topMiddle = 2;
        public const int topRight = 3;
        public const int middleLeft = 4;
        public const int centre = 5;
        public const int middleRight = 6;
        public const int bottomLeft = 7;
        public const int bottomMiddle = 8;
        public const int bottomRight = 9;
        public const int vStretchMiddle = 11;
        public const int hStretchMiddle = 12;
        public const int vStretchRight = 13;
        public const int vStretchLeft = 14;

        public const int hStretchTop = 15;
        public const int vhStretch = 16;

        /// <summary>
        /// Each matching test overwrites the default, so a code with no match, including none,
        /// yields (0,0). For example, vStretchRight gives (1,0) here and (1,1) from GetAnchorMax, a
        /// column pinned to the right edge over the full height.
        /// </summary>
        public static Vector2 GetAnchorMin(int anchorPreset) {
            Vector2 anchorMin = new Vector2();
            if (anchorPreset == topLeft) anchorMin = new Vector2(0, 1);
            if (anchorPreset == topMiddle) anchorMin = new Vector2(0.5f, 1);
            if (anchorPreset == topRight) anchorMin = new Vector2(1, 1);
            if (anchorPreset == middleLeft) anchorMin = new Vector2(0, 0.5f);
            if (anchorPreset == centre) anchorMin = new Vector2(0.5f, 0.5f);
            if (anchorPreset == middleRight) anchorMin = new Vector2(1, 0.5f);
            if (anchorPreset == bottomLeft) anchorMin = new Vector2(0, 0);
            if (anchorPreset == bottomMiddle) anchorMin = new Vector2(0.5f, 0);
            if (anchorPreset == bottomRight) anchorMin = new Vector2(1, 0);
            if (anchorPreset == vStretchMiddle) anchorMin = new Vector2(0.5f, 0);
            if (anchorPreset == vStretchRight) anchorMin = new Vector2(1, 0);
            if (anchorPreset == vStretchLeft) anchorMin = new Vector2(0, 0);
            if (anchorPreset == hStretchMiddle) anchorMin = new Vector2(0, 0.5f);
            if (anchorPreset == hStretchTop) anchorMin = new Vector2(0, 1);
            if (anchorPreset == vhStretch) anchorMin = new Vector2(0, 0);
            return anchorMin;
        }

        /// <summary>
        /// Pinning presets return the same vector as GetAnchorMin, so min equals max and the rect
        /// does not stretch. Only the stretch presets differ; for example, hStretchMiddle spans x
        /// from 0 to 1 at y 0.5.
        /// </summary>
        public static Vector2 GetAnchorMax(int anchorPreset)
        {
            Vector2 anchorMax = new Vector2();
            if (anchorPreset == topLeft) anchorMax = new Vector2(0, 1);
            if (anchorPreset == topMiddle) anchorMax = new Vector2(0.5f, 1);
            if (anchorPreset == topRight) anchorMax = new Vector2(1, 1);
            if (anchorPreset == middleLeft) anchorMax = new Vector2(0, 0.5f);
            if (anchorPreset == centre) anchorMax = new Vector2(0.5f, 0.5f);
            if (anchorPreset == middleRight) anchorMax = new Vector2(1, 0.5f);
            if (anchorPreset == bottomLeft) anchorMax = new Vector2(0, 0);
            if (anchorPreset == bottomMiddle) anchorMax = new Vector2(0.5f, 0);
            if (anchorPreset == bottomRight) anchorMax = new Vector2(1, 0);
            if (anchorPreset == vStretchMiddle) anchorMax = new Vector2(0.5f, 1);
            if (anchorPreset == vStretchRight) anchorMax = new Vector2(1, 1);
            if (anchorPreset == vStretchLeft) anchorMax = new Vector2(0, 1);
            if (anchorPreset == hStretchMiddle) anchorMax = new Vector2(1, 0.5f);
            if (anchorPreset == hStretchTop) anchorMax = new Vector2(1, 1);
            if (anchorPreset == vhStretch) anchorMax = new Vector2(1, 1);
            return anchorMax;
        }

        /// <summary>
        /// Stretch presets pivot on their top or left edge. vhStretch uses (0,1), so
        /// anchoredPosition moves the rect's top-left corner. Codes with no match give (0,0).
        /// </summary>
        public static Vector2 GetPivot(int anchorPreset)
        {
            Vector2 pivot = new Vector2();
            if (anchorPreset == topLeft) pivot = new Vector2(0, 1);
            if (anchorPreset == topMiddle) pivot = new Vector2(0.5f, 1);
            if (anchorPreset == topRight) pivot = new Vector2(1, 1);
            if (anchorPreset == middleLeft) pivot = new Vector2(0, 0.5f);
            if (anchorPreset == centre) pivot = new Vector2(0.5f, 0.5f);
            if (anchorPreset == middleRight) pivot = new Vector2(1, 0.5f);
            if (anchorPreset == bottomLeft) pivot = new Vector2(0, 0);
            if (anchorPreset == bottomMiddle) pivot = new Vector2(0.5f, 0);
            if (anchorPreset == bottomRight) pivot = new Vector2(1, 0);
            if (anchorPreset == vStretchMiddle) pivot = new Vector2(0.5f, 1);
            if (anchorPreset == hStretchMiddle) pivot = new Vector2(0, 0.5f);
            if (anchorPreset == vStretchRight) pivot = new Vector2(1, 1);
            if (anchorPreset == vStretchLeft) pivot = new Vector2(0, 1);
            if (anchorPreset == hStretchTop) pivot = new Vector2(0, 1);
            if (anchorPreset == vhStretch) pivot = new Vector2(0, 1);
            return pivot;
        }
    }
}
