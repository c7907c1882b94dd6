// Stand-in for Ellavan.AuditCore (the AuditCore configuration server's node model): IACNode trees held in memory,
// read from and written to plain XML (element = node, attributes = node attributes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Ellavan.AuditCore
{
    public interface IACNode : IDisposable
    {
        string NodeType { get; set; }
        string Name { get; set; }
        IDictionary<string, object> Attributes { get; }
        IList<IACNode> Children { get; }
        void SetAttribute(string name, object value);
        object GetAttribute(string name);
        string GetAttributeString(string name, string defaultValue);
        bool GetAttributeBool(string name, bool defaultValue);
        IACNode CheckChildByName(string name);
        IDictionary<string, IACNode> GetChildrenDict();
        void AddChild(IACNode child);
    }

    public interface IConfigServer
    {
        // The root node of the configuration (the whole configuration file).
        IACNode Root { get; }
    }

    public static class ACNodeFactory
    {
        public static IACNode CreateNode() => new ACNode();
    }

    internal sealed class ACNode : IACNode
    {
        private string name;
        public string NodeType { get; set; }
        public string Name { get => name ?? NodeType; set => name = value; }
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public IList<IACNode> Children { get; } = new List<IACNode>();

        public void SetAttribute(string name, object value) => Attributes[name] = value;

        public object GetAttribute(string name) => Attributes.TryGetValue(name, out object value) ? value : null;

        public string GetAttributeString(string name, string defaultValue)
        {
            object value = GetAttribute(name);
            return value == null ? defaultValue : ACNodeXml.Format(value);
        }

        public bool GetAttributeBool(string name, bool defaultValue)
        {
            object value = GetAttribute(name);
            if (value is bool b) return b;
            string text = value?.ToString().Trim();
            if (bool.TryParse(text, out b)) return b;
            if (int.TryParse(text, out int i)) return i != 0;
            return defaultValue;
        }

        public IACNode CheckChildByName(string name) =>
            Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? Children.FirstOrDefault(c => string.Equals(c.NodeType, name, StringComparison.OrdinalIgnoreCase));

        public IDictionary<string, IACNode> GetChildrenDict()
        {
            var result = new Dictionary<string, IACNode>(StringComparer.OrdinalIgnoreCase);
            foreach (IACNode child in Children)
            {
                string key = child.Name ?? string.Empty;
                for (int n = 2; result.ContainsKey(key); n++) key = child.Name + "#" + n;
                result.Add(key, child);
            }
            return result;
        }

        public void AddChild(IACNode child) => Children.Add(child);

        public void Dispose()
        {
            foreach (IACNode child in Children) child.Dispose();
            Children.Clear();
            Attributes.Clear();
        }
    }

    // A node named `name` whose children are made from the added items.
    public sealed class NodeCollection<T>
    {
        private readonly Func<T, IACNode> convert;

        public NodeCollection(string name, Func<T, IACNode> convert)
        {
            this.convert = convert;
            Node = ACNodeFactory.CreateNode();
            Node.NodeType = name;
            Node.Name = name;
        }

        public IACNode Node { get; }

        public void Add(T item)
        {
            IACNode child = convert(item);
            if (child != null) Node.AddChild(child);
        }
    }

    // XML form of node trees: element name = NodeType, attribute "Name" when it differs, other attributes as they are.
    internal static class ACNodeXml
    {
        public static IACNode FromXml(XElement element)
        {
            var node = new ACNode { NodeType = XmlConvert.DecodeName(element.Name.LocalName) };
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = XmlConvert.DecodeName(attribute.Name.LocalName);
                if (name == "Name") node.Name = attribute.Value;
                else node.SetAttribute(name, attribute.Value);
            }
            foreach (XElement child in element.Elements()) node.AddChild(FromXml(child));
            return node;
        }

        public static XElement ToXml(IACNode node)
        {
            var element = new XElement(XmlConvert.EncodeLocalName(string.IsNullOrEmpty(node.NodeType) ? "Node" : node.NodeType));
            if (!string.IsNullOrEmpty(node.Name) && node.Name != node.NodeType) element.SetAttributeValue("Name", node.Name);
            foreach (KeyValuePair<string, object> attribute in node.Attributes)
            {
                if (attribute.Value != null) element.SetAttributeValue(XmlConvert.EncodeLocalName(attribute.Key), Format(attribute.Value));
            }
            foreach (IACNode child in node.Children) element.Add(ToXml(child));
            return element;
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case string s: return s;
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
                case IEnumerable items: return string.Join("; ", items.Cast<object>().Select(Format));
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
