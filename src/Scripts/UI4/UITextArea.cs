/*
 * Renders text that can carry inline color runs written as [#rrggbb]text[#] and line breaks
 * written as \e. Assigning OriginalText rewrites breaks into tab-indented lines, stores that form
 * in parsedText, and hands the tag-free string to the base Text. OnFillVBO later re-splits
 * parsedText and recolors the generated vertices run by run. While autoHeight is on and a change
 * was flagged, Update sizes the RectTransform to preferredHeight from its top edge. The static
 * helpers convert between colors and two-digit hex tags.
 */
using System.Text;
using System.Collections.Generic;

namespace UI4
{
    //Text ready to be used with the following tags: \e, [#rrggbb]text[#]
    [UnityEngine.ExecuteInEditMode]
    [UnityEngine.RequireComponent(typeof(UnityEngine.RectTransform))]
    public class UITextArea : UnityEngine.UI.Text
    {
        /// <summary>
        /// One run of tag-free text together with the color its vertices receive.
        /// </summary>
        private struct StringInfo
        {
            public string text;
            public UnityEngine.Color32 color;
        }

        /// <summary>
        /// Raised by the OriginalText setter on every real change; Update only resizes while this
        /// and autoHeight are both true.
        /// </summary>
        private bool needChangeHeight = false;

        [UnityEngine.TextArea(1, 10)]
        [UnityEngine.SerializeField] private string originalText = string.Empty;
        /// <summary>
        /// Tab-indented form of originalText that still contains the color tags, so OnFillVBO can
        /// rebuild the runs from it.
        /// </summary>
        private string parsedText = string.Empty;
        [UnityEngine.SerializeField] private bool autoHeight = true;
        [UnityEngine.SerializeField] private bool addEmptyStringAtEnd = true;

        public string OriginalText
        {
            get { return originalText; }
            set
            {
                string str = value;

                // Null becomes empty, so a null assignment compares equal to an empty
                // originalText.
                if (string.IsNullOrEmpty(str))
                    str = string.Empty;

                // Assigning the current value changes nothing and does not flag a resize.
                if (str == originalText)
                {
                    return;
                }

                needChangeHeight = true;
                originalText = str;

                // Example: "a\eb" becomes "a\nb", then "a\n\tb". Turning "\n\t" into "\n" first
                // stops a line that already starts with a tab from getting a second one.
                parsedText = str.Replace("\\e", "\n").Replace("\n\t", "\n").Replace("\n", "\n\t");

                // Only lines after a break got a tab above, so the first line gets one here too;
                // an empty string becomes "\t".
                if (parsedText == string.Empty || parsedText[0] != '\t')
                    parsedText = "\t" + parsedText;

                if (addEmptyStringAtEnd)
                    parsedText += "\n";

                // The base text receives only the run texts with the tags removed, while
                // parsedText keeps them.
                List<StringInfo> text = GetText(parsedText);

                StringBuilder sb = new StringBuilder();

                foreach (StringInfo si in text)
                    sb.Append(si.text);

                this.text = sb.ToString();
            }
        }

        protected override void Start()
        {
            base.Start();

            // The setter ignores a value equal to the current one, so clearing first forces the
            // serialized text to be parsed again at start.
            string t = originalText;

            OriginalText = string.Empty;
            OriginalText = t;
        }

        /// <summary>
        /// Splits str into runs. Example: "x[#ff0000]red[#]y" gives "x" in the component color,
        /// "red" as ParseHexColor("ff0000"), then "y" in the component color.
        /// </summary>
        private List<StringInfo> GetText(string str)
        {
            List<StringInfo> strs = new List<StringInfo>();

            int index = -1;
            string s = str;

            while (!string.IsNullOrEmpty(s) && (index = s.IndexOf("[#")) != -1)
            {
                int endColor = s.IndexOf(']', index);

                // An opening "[#" with no "]" after it stops parsing, and the rest, tag included,
                // becomes one plain run below.
                if (endColor == -1)
                    break;

                StringInfo si = new StringInfo();

                if (index > 0)
                {
                    si.color = color;
                    si.text = s.Substring(0, index);

                    strs.Add(si);
                }

                // The characters between "[#" and "]", passed to ParseHexColor without checking.
                string strColor = s.Substring(index + 2, endColor - index - 2);

                s = s.Substring(endColor + 1);

                index = s.IndexOf("[#]");

                // With no closing "[#]", the text after the opening tag is left in s and ends up
                // as a plain run in the component color.
                if (index == -1)
                    break;

                si = new StringInfo();
                si.color = ParseHexColor(strColor);
                si.text = s.Substring(0, index);

                strs.Add(si);

                s = s.Substring(index + 3);
            }

            if (!string.IsNullOrEmpty(s))
            {
                StringInfo si = new StringInfo();
                si.color = color;
                si.text = s;

                strs.Add(si);
            }

            return strs;
        }

        protected override void OnFillVBO(List<UnityEngine.UIVertex> vbo)
        {
            base.OnFillVBO(vbo);

            // Without any bracket in parsedText there are no color runs, so the base vertex colors
            // stay as they are.
            if (string.IsNullOrEmpty(text) || parsedText.IndexOfAny(new char[] { '[', ']' }) == -1)
                return;

            List<StringInfo> strs = GetText(parsedText);

            int indexVBO = 0;

            // Each character of each run consumes four consecutive vertices, in order, and stops
            // once the vertex list runs out.
            foreach (StringInfo si in strs)
                for (int nText = 0; nText < si.text.Length; nText++)
                {
                    for (int n = 0; n < 4; n++)
                    {
                        if (indexVBO >= vbo.Count)
                            break;

                        UnityEngine.UIVertex v = vbo[indexVBO];
                        v.color = si.color;
                        vbo[indexVBO] = v;

                        indexVBO++;
                    }

                    if (indexVBO >= vbo.Count)
                        break;
                }
        }

        protected void Update()
        {
            // The top inset is set to 0 and the height to preferredHeight; localPosition is saved
            // and restored so the resize does not move the element.
            if (autoHeight && needChangeHeight)
            {
                UnityEngine.RectTransform rt = rectTransform;

                UnityEngine.Vector3 p = rt.localPosition;
                rt.SetInsetAndSizeFromParentEdge(UnityEngine.RectTransform.Edge.Top, 0f, preferredHeight);
                rt.localPosition = p;
            }
        }

        #region COLOR
        /// <summary>
        /// Builds an opening tag from r, g and b only; alpha is dropped.
        /// </summary>
        public static string ColorToColorTag(UnityEngine.Color c)
        {
            return "[#" + FloatToHex(c.r) + FloatToHex(c.g) + FloatToHex(c.b) + "]";
        }

        /// <summary>
        /// Example: 0.5 gives RoundToInt(128) = 128, which is "80"; 1.0 gives 256, clamped to 255,
        /// which is "FF". Values at or below float.Epsilon give "00".
        /// </summary>
        public static string FloatToHex(float f)
        {
            int n = 0;

            string hexL = string.Empty;
            string hexR = string.Empty;

            if (float.Epsilon < f)
                n = UnityEngine.Mathf.Min(UnityEngine.Mathf.RoundToInt(f * 256f), 255) / 16;

            if (n == 10) hexL = "A"; else if (n == 11) hexL = "B";
            else if (n == 12) hexL = "C"; else if (n == 13) hexL = "D";
            else if (n == 14) hexL = "E"; else if (n >= 15) hexL = "F";
            if (n < 10) hexL = n.ToString();

            n = 0;

            if (float.Epsilon < f)
            {
                n = UnityEngine.Mathf.Min(UnityEngine.Mathf.RoundToInt(f * 256f), 255) % 16;
            }

            if (n == 10) hexR = "A"; else if (n == 11) hexR = "B";
            else if (n == 12) hexR = "C"; else if (n == 13) hexR = "D";
            else if (n == 14) hexR = "E"; else if (n >= 15) hexR = "F";
            if (n < 10) hexR = n.ToString();

            return hexL + hexR;
        }

        /// <summary>
        /// Longer input is cut to six characters and shorter input is left-padded with zeros, so
        /// "f00" becomes "000f00" (green 15). Alpha is always 255.
        /// </summary>
        public static UnityEngine.Color32 ParseHexColor(string hex)
        {
            if (hex.Length > 6)
                hex = hex.Substring(0, 6);

            if (hex.Length < 6)
                while (hex.Length < 6)
                    hex = "0" + hex;

            return new UnityEngine.Color32(
                 (byte)ParseHexInt(hex.Substring(0, 2)),
                 (byte)ParseHexInt(hex.Substring(2, 2)),
                 (byte)ParseHexInt(hex.Substring(4, 2)),
                 255);
        }

        /// <summary>
        /// Reads digits from right to left and multiplies each by a growing power of 16: "1f" is
        /// 15*1 + 1*16 = 31. Input is lowercased first, and any character that is not a hex digit
        /// makes the whole result 0.
        /// </summary>
        public static int ParseHexInt(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return 0;

            hex = hex.ToLower();

            int j, z = 1, n = 0;

            for (j = hex.Length - 1; j >= 0; j--)
            {
                char c = hex[j];

                int d;

                switch (c)
                {
                    case '6': d = 6; break;
                    case 'd': d = 13; break;
                    case '3': d = 3; break;
                    case '2': d = 2; break;
                    case '8': d = 8; break;
                    case '4': d = 4; break;
                    case 'c': d = 12; break;
                    case 'b': d = 11; break;
                    case '7': d = 7; break;
                    case '5': d = 5; break;
                    case 'a': d = 10; break;
                    case '9': d = 9; break;
                    case 'f': d = 15; break;
                    case 'e': d = 14; break;
                    case '1': d = 1; break;
                    case '0': d = 0; break;

                    default: return 0;
                }

                n += z * d;

                z *= 16;
            }

            return n;
        }
        #endregion COLOR
    }
}
