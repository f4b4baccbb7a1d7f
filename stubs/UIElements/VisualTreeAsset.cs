// Stand-in for Unity's UI Toolkit view asset (UnityEngine.UIElements.VisualTreeAsset): a `.uxml` file
// read with System.Xml.Linq and cloned into element trees. Understood: the ui:* elements of the
// stand-in (VisualElement, Label, Button, Toggle, Slider, ScrollView, ProgressBar...), ui:Template
// with ui:Instance, and the attributes name, class, style, text, tooltip, value, low-value,
// high-value, picking-mode, enabled and data-source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// A view read from a UXML file.
    /// </summary>
    public class VisualTreeAsset : ScriptableObject
    {
        XElement _root;
        string _directory;
        readonly Dictionary<string, VisualTreeAsset> _templates = new Dictionary<string, VisualTreeAsset>();

        /// <summary>
        /// Turns a `data-source` attribute into the element's dataSource; set by the host.
        /// </summary>
        public static Func<string, object> dataSourceResolver;

        /// <summary>Reads a UXML file.</summary>
        public static VisualTreeAsset Load(string path)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.name = Path.GetFileNameWithoutExtension(path);
            asset._directory = Path.GetDirectoryName(Path.GetFullPath(path));
            asset._root = XDocument.Load(path).Root;
            foreach (XElement t in asset._root.Elements().Where(x => x.Name.LocalName == "Template"))
            {
                string src = (string)t.Attribute("src") ?? "";
                string file = Path.Combine(asset._directory, src);
                if (!File.Exists(file)) file = Path.Combine(asset._directory, Path.GetFileName(src));
                asset._templates[(string)t.Attribute("name") ?? Path.GetFileNameWithoutExtension(src)] = Load(file);
            }
            return asset;
        }

        /// <summary>A new tree of the view, under a TemplateContainer.</summary>
        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        /// <summary>Adds a new tree of the view's top elements to target.</summary>
        public void CloneTree(VisualElement target)
        {
            foreach (XElement x in _root.Elements())
            {
                VisualElement e = Build(x);
                if (e != null) target.Add(e);
            }
        }

        VisualElement Build(XElement x)
        {
            string kind = x.Name.LocalName;
            if (kind == "Template" || kind == "Style" || kind == "AttributeOverrides") return null;
            VisualElement e;
            if (kind == "Instance")
            {
                string id = (string)x.Attribute("template");
                if (!_templates.TryGetValue(id ?? "", out VisualTreeAsset template))
                    throw new InvalidDataException("UXML " + name + ": unknown template " + id);
                e = template.CloneTree();
            }
            else
            {
                Type type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + kind);
                if (type == null || !typeof(VisualElement).IsAssignableFrom(type))
                    throw new InvalidDataException("UXML " + name + ": unknown element " + kind);
                e = (VisualElement)Activator.CreateInstance(type);
            }
            foreach (XAttribute a in x.Attributes().OrderBy(a => a.Name.LocalName == "value"))
                Apply(e, a.Name.LocalName, a.Value);
            foreach (XElement child in x.Elements())
            {
                VisualElement c = Build(child);
                if (c != null) e.Add(c);
            }
            return e;
        }

        static float F(string v) => float.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture);

        static void Apply(VisualElement e, string attribute, string v)
        {
            switch (attribute)
            {
                case "name": e.name = v; break;
                case "class": foreach (string c in v.Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c); break;
                case "style": e.inlineStyle.Parse(v); break;
                case "tooltip": e.tooltip = v; break;
                case "picking-mode": e.pickingMode = (PickingMode)Enum.Parse(typeof(PickingMode), v, true); break;
                case "enabled": e.SetEnabled(bool.Parse(v)); break;
                case "data-source": e.dataSource = dataSourceResolver?.Invoke(v); break;
                case "text": if (e is TextElement t) t.text = v; break;
                case "low-value":
                    if (e is Slider sl) sl.lowValue = F(v); else if (e is ProgressBar pl) pl.lowValue = F(v);
                    break;
                case "high-value":
                    if (e is Slider sh) sh.highValue = F(v); else if (e is ProgressBar ph) ph.highValue = F(v);
                    break;
                case "value":
                    if (e is Toggle tv) tv.SetValueWithoutNotify(bool.Parse(v));
                    else if (e is BaseField<float> fv) fv.SetValueWithoutNotify(F(v));
                    break;
            }
        }
    }
}
