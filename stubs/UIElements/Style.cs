// Stand-in for Unity's UI Toolkit styles (UnityEngine.UIElements): the inline style values the scripts
// set (lengths, floats, colours, enums, transforms, backgrounds), keywords, and the parsing of a UXML
// `style="..."` attribute. Only values are kept: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum PickingMode { Position, Ignore }

    /// <summary>
    /// A distance in pixels or in percent of the parent's size.
    /// </summary>
    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
        internal float Resolve(float parentSize) => unit == LengthUnit.Percent ? parentSize * value / 100f : value;
        public override string ToString() => unit == LengthUnit.Percent ? value + "%" : value + "px";
    }

    /// <summary>
    /// An angle in degrees.
    /// </summary>
    public struct Angle
    {
        public float value;
        public Angle(float value) { this.value = value; }
        public static implicit operator Angle(float value) => new Angle(value);
    }

    /// <summary>
    /// The scale transform of an element.
    /// </summary>
    public struct Scale
    {
        public Vector3 value;
        public Scale(Vector3 scale) { value = scale; }
    }

    /// <summary>
    /// The rotation transform of an element.
    /// </summary>
    public struct Rotate
    {
        public Angle angle;
        public Rotate(Angle angle) { this.angle = angle; }
    }

    /// <summary>
    /// The translation transform of an element.
    /// </summary>
    public struct Translate
    {
        public Length x, y;
        public float z;
        public Translate(Length x, Length y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    }

    /// <summary>
    /// The point that scaling and rotation turn around (by default the centre).
    /// </summary>
    public struct TransformOrigin
    {
        public Length x, y;
        public float z;
        public TransformOrigin(Length x, Length y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    }

    /// <summary>
    /// A background image: the sprite is kept, not drawn.
    /// </summary>
    public struct Background
    {
        public Sprite sprite;
        public static Background FromSprite(Sprite s) => new Background { sprite = s };
    }

    /// <summary>A style value (StyleLength, StyleFloat...): a value, or a keyword when unset.</summary>
    public struct StyleLength
    {
        public Length value; public StyleKeyword keyword;
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
    }

    public struct StyleFloat
    {
        public float value; public StyleKeyword keyword;
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword k) { value = 0f; keyword = k; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
    }

    public struct StyleColor
    {
        public Color value; public StyleKeyword keyword;
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public T value; public StyleKeyword keyword;
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
        public bool Equals(StyleEnum<T> o) => keyword == o.keyword && EqualityComparer<T>.Default.Equals(value, o.value);
        public override bool Equals(object o) => o is StyleEnum<T> s && Equals(s);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleScale
    {
        public Scale value; public StyleKeyword keyword;
        public StyleScale(Scale v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleScale(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleScale(Scale v) => new StyleScale(v);
        public static implicit operator StyleScale(StyleKeyword k) => new StyleScale(k);
    }

    public struct StyleRotate
    {
        public Rotate value; public StyleKeyword keyword;
        public StyleRotate(Rotate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleRotate(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);
        public static implicit operator StyleRotate(StyleKeyword k) => new StyleRotate(k);
    }

    public struct StyleTranslate
    {
        public Translate value; public StyleKeyword keyword;
        public StyleTranslate(Translate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTranslate(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);
        public static implicit operator StyleTranslate(StyleKeyword k) => new StyleTranslate(k);
    }

    public struct StyleTransformOrigin
    {
        public TransformOrigin value; public StyleKeyword keyword;
        public StyleTransformOrigin(TransformOrigin v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTransformOrigin(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleTransformOrigin(TransformOrigin v) => new StyleTransformOrigin(v);
        public static implicit operator StyleTransformOrigin(StyleKeyword k) => new StyleTransformOrigin(k);
    }

    public struct StyleBackground
    {
        public Background value; public StyleKeyword keyword;
        public StyleBackground(Sprite v) { value = Background.FromSprite(v); keyword = StyleKeyword.Undefined; }
        public StyleBackground(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
    }

    /// <summary>
    /// The inline style of an element: values set by scripts or by the UXML `style` attribute. A value
    /// whose keyword is not Undefined is unset (the default applies).
    /// </summary>
    public interface IStyle
    {
        /// <summary>
        /// Unity's IStyle also has margins, padding, borders, flex, fonts and many other
        /// properties; this stub has only these sixteen, so code setting any other one does not
        /// compile against it.
        /// </summary>
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor color { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
        StyleTranslate translate { get; set; }
        StyleTransformOrigin transformOrigin { get; set; }
        StyleBackground backgroundImage { get; set; }
    }

    /// <summary>
    /// The computed values of an element: set values or defaults, sizes and positions from the layout.
    /// </summary>
    public interface IResolvedStyle
    {
        /// <summary>
        /// Unity's resolved style also reports left, top, opacity, colours and more; only these
        /// eight exist here.
        /// </summary>
        DisplayStyle display { get; }
        Visibility visibility { get; }
        Position position { get; }
        float width { get; }
        float height { get; }
        Scale scale { get; }
        Rotate rotate { get; }
        Translate translate { get; }
    }

    sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
        public StyleScale scale { get; set; } = StyleKeyword.Null;
        public StyleRotate rotate { get; set; } = StyleKeyword.Null;
        public StyleTranslate translate { get; set; } = StyleKeyword.Null;
        public StyleTransformOrigin transformOrigin { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;

        /// <summary>
        /// Reads "left: 10px; width: 50%; display: none; ..." into the style; unknown properties are
        /// left out.
        /// </summary>
        internal void Parse(string text)
        {
            foreach (string decl in text.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon < 0) continue;
                string key = decl.Substring(0, colon).Trim().ToLowerInvariant(), v = decl.Substring(colon + 1).Trim();
                string[] parts = v.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Only the properties in this switch are read. Declarations such as color,
                // transform-origin and background-image are dropped here, whereas Unity's UXML
                // applies them from the style attribute.
                switch (key)
                {
                    case "display": display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "visibility": visibility = v == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                    case "position": position = v == "absolute" ? Position.Absolute : Position.Relative; break;
                    case "left": left = ParseLength(v); break;
                    case "top": top = ParseLength(v); break;
                    case "right": right = ParseLength(v); break;
                    case "bottom": bottom = ParseLength(v); break;
                    case "width": width = ParseLength(v); break;
                    case "height": height = ParseLength(v); break;
                    case "opacity": opacity = ParseFloat(v); break;
                    case "scale":
                        float sx = ParseFloat(parts[0]), sy = parts.Length > 1 ? ParseFloat(parts[1]) : sx;
                        scale = new Scale(new Vector3(sx, sy, 1f)); break;
                    // Only degrees are read here: deg is stripped and the rest is parsed as a
                    // number. A rad, grad or turn value, which Unity's rotate accepts, makes
                    // float.Parse throw in this stub.
                    case "rotate": rotate = new Rotate(ParseFloat(v.Replace("deg", ""))); break;
                    case "translate":
                        translate = new Translate(ParseLength(parts[0]).value, parts.Length > 1 ? ParseLength(parts[1]).value : 0f); break;
                }
            }
        }

        static float ParseFloat(string v) => float.Parse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

        static StyleLength ParseLength(string v)
        {
            if (v == "auto") return StyleKeyword.Auto;
            if (v.EndsWith("%")) return Length.Percent(ParseFloat(v.TrimEnd('%')));
            return new Length(ParseFloat(v.Replace("px", "")));
        }
    }
}
