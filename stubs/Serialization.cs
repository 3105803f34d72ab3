// Stand-in of the host program's plug-in API: stored blocks as XML and their migration. A child XML
// element with child elements is a node; one without is an element (its text is the value, its
// XML attributes are the attributes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using torneTec.Hcs.Migration;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostStandIn;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary
{
    /// <summary>
    /// A part of a block that reads and writes its own stored data.
    /// </summary>
    public interface ICoreSerialize
    {
        void Read(ICoreSerializeNode node);
    }

    /// <summary>
    /// A stored node: its parent, its child nodes and its child elements.
    /// </summary>
    public interface ICoreSerializeNode
    {
        ICoreSerializeNode Parent { get; }

        IEnumerable<ICoreSerializeNode> Nodes { get; }

        IEnumerable<ICoreSerializeElement> Elements { get; }
    }

    /// <summary>
    /// A stored element: its value and its attributes.
    /// </summary>
    public interface ICoreSerializeElement
    {
        object Value { get; set; }

        SerializeAttributes Attributes { get; }
    }

    /// <summary>
    /// An attribute of a stored element.
    /// </summary>
    public interface ICoreSerializeAttribute
    {
        string Name { get; }

        string Value { get; set; }
    }

    /// <summary>
    /// Reads and changes stored blocks.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// The child node of that name, or null.
        /// </summary>
        public static ICoreSerializeNode GetNode(ICoreSerializeNode node, string name)
        {
            return node.Nodes.Cast<XmlSerializeNode>().FirstOrDefault(n => n.Name == name);
        }

        /// <summary>
        /// The child element of that name, or null.
        /// </summary>
        public static ICoreSerializeElement GetElement(ICoreSerializeNode node, string name)
        {
            return node.Elements.Cast<XmlSerializeElement>().FirstOrDefault(e => e.Name == name);
        }

        /// <summary>
        /// The item's InternalBlockName, or null.
        /// </summary>
        public static string GetInternalBlockName(ICoreSerializeNode item)
        {
            return GetElement(item, "InternalBlockName")?.Value.ToString();
        }

        /// <summary>
        /// The item's InternalVersion, or null.
        /// </summary>
        public static string GetInternalVersion(ICoreSerializeNode item)
        {
            return GetElement(item, "InternalVersion")?.Value.ToString();
        }

        /// <summary>
        /// In the signal chain configuration two levels above the item, changes each id equal to
        /// blockName + oldId into blockName + newId.
        /// </summary>
        public static void ChangePortIdInSignalChainConfiguration(ICoreSerializeNode item, string blockName, string oldId, string newId)
        {
            XmlSerializeNode configuration = (XmlSerializeNode)GetNode(item.Parent.Parent, "SignalChainConfiguration");
            if (configuration == null)
            {
                return;
            }
            foreach (XElement id in configuration.XElement.Descendants().Where(e => !e.HasElements && e.Value == blockName + oldId))
            {
                id.Value = blockName + newId;
            }
        }
    }
}

namespace torneTec.HostStandIn
{
    /// <summary>
    /// A node over an XML element.
    /// </summary>
    public class XmlSerializeNode : ICoreSerializeNode
    {
        public XmlSerializeNode(XElement element)
        {
            this.XElement = element;
        }

        public XElement XElement { get; }

        public string Name => this.XElement.Name.LocalName;

        public ICoreSerializeNode Parent => this.XElement.Parent == null ? null : new XmlSerializeNode(this.XElement.Parent);

        public IEnumerable<ICoreSerializeNode> Nodes =>
            this.XElement.Elements().Where(e => e.HasElements).Select(e => new XmlSerializeNode(e)).ToList();

        public IEnumerable<ICoreSerializeElement> Elements =>
            this.XElement.Elements().Where(e => !e.HasElements).Select(e => new XmlSerializeElement(e)).ToList();

        /// <summary>
        /// The child element of that name, created where missing.
        /// </summary>
        public XmlSerializeElement GetOrAddElement(string name)
        {
            XElement element = this.XElement.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                this.XElement.Add(element);
            }
            return new XmlSerializeElement(element);
        }
    }

    /// <summary>
    /// An element over an XML element without child elements.
    /// </summary>
    public class XmlSerializeElement : ICoreSerializeElement
    {
        public XmlSerializeElement(XElement element)
        {
            this.XElement = element;
        }

        public XElement XElement { get; }

        public string Name => this.XElement.Name.LocalName;

        public object Value
        {
            get { return this.XElement.Value; }
            set { this.XElement.Value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
        }

        public SerializeAttributes Attributes => new SerializeAttributes(this.XElement);
    }

    /// <summary>
    /// The attributes of an element.
    /// </summary>
    public class SerializeAttributes : IEnumerable<ICoreSerializeAttribute>
    {
        private readonly XElement element;

        public SerializeAttributes(XElement element)
        {
            this.element = element;
        }

        public bool Contains(string name)
        {
            return this.element.Attribute(name) != null;
        }

        public ICoreSerializeAttribute Item(string name)
        {
            XAttribute attribute = this.element.Attribute(name);
            return attribute == null ? null : new SerializeAttribute(attribute);
        }

        public ICoreSerializeAttribute Create(string name)
        {
            XAttribute attribute = new XAttribute(name, string.Empty);
            this.element.Add(attribute);
            return new SerializeAttribute(attribute);
        }

        public IEnumerator<ICoreSerializeAttribute> GetEnumerator()
        {
            return this.element.Attributes().Select(a => (ICoreSerializeAttribute)new SerializeAttribute(a)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private class SerializeAttribute : ICoreSerializeAttribute
        {
            private readonly XAttribute attribute;

            public SerializeAttribute(XAttribute attribute)
            {
                this.attribute = attribute;
            }

            public string Name => this.attribute.Name.LocalName;

            public string Value
            {
                get { return this.attribute.Value; }
                set { this.attribute.Value = value; }
            }
        }
    }
}

namespace torneTec.HCS.Migration
{
    /// <summary>
    /// Migrates items step by step with the providers of the derived migrator's assembly.
    /// </summary>
    public abstract class Migrator<T>
    {
        protected abstract string GetItemMigrateId(T item);

        protected abstract int GetItemVersion(T item);

        /// <summary>
        /// Runs, from the item's version, the provider for the item's migrate id and that version,
        /// until the target is reached or no provider fits.
        /// </summary>
        public T MigrateItem(int targetVersion, T item)
        {
            int version = this.GetItemVersion(item);
            while (version < targetVersion)
            {
                string id = this.GetItemMigrateId(item);
                Type providerType = this.GetType().Assembly.GetTypes().FirstOrDefault(t =>
                    t.GetCustomAttributes<MigrationProviderAttribute>().Any(a => a.Id == id && a.From == version));
                if (providerType == null)
                {
                    break;
                }
                MigrationProviderBase<T> provider = (MigrationProviderBase<T>)Activator.CreateInstance(providerType, this);
                item = provider.MigrateItem(item);
                int migrated = this.GetItemVersion(item);
                if (migrated == version)
                {
                    break;
                }
                version = migrated;
            }
            return item;
        }
    }
}

namespace torneTec.Hcs.Migration
{
    /// <summary>
    /// Migrates an item one step.
    /// </summary>
    public abstract class MigrationProviderBase<T>
    {
        protected MigrationProviderBase(torneTec.HCS.Migration.Migrator<T> migrator)
        {
        }

        public abstract T MigrateItem(T item);
    }

    /// <summary>
    /// The migrate id and the versions a provider migrates from and to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MigrationProviderAttribute : Attribute
    {
        public MigrationProviderAttribute(string id, int from, int to)
        {
            this.Id = id;
            this.From = from;
        }

        public string Id { get; }

        public int From { get; }
    }
}

namespace torneTec.Hcs.SystemConfiguration
{
    /// <summary>
    /// Helpers for migration providers.
    /// </summary>
    public static class MigrateHelper
    {
        /// <summary>
        /// Writes the use cases into the item's EquivalentCircuitUseCases.
        /// </summary>
        public static ICoreSerializeNode SetEquivalentCircuitUseCases(ICoreSerializeNode item, IList<string> useCases)
        {
            XElement element = ((XmlSerializeNode)item).XElement;
            element.Element("EquivalentCircuitUseCases")?.Remove();
            element.Add(new XElement("EquivalentCircuitUseCases", useCases.Select(u => new XElement("UseCase", u))));
            return item;
        }

        /// <summary>
        /// Sets the item's internal version to the new one.
        /// </summary>
        public static ICoreSerializeNode Finish(ICoreSerializeNode item, string from, string to, string name)
        {
            Trace.WriteLine(name + ": migrated from " + from + " to " + to);
            ((XmlSerializeNode)item).GetOrAddElement("InternalVersion").Value = to;
            return item;
        }

        /// <summary>
        /// Sets the item's internal version and its plug-in version to the new ones.
        /// </summary>
        public static ICoreSerializeNode Finish(ICoreSerializeNode item, string from, string to, string pluginVersion, string name)
        {
            ((XmlSerializeNode)item).GetOrAddElement("PluginVersion").Value = pluginVersion;
            return Finish(item, from, to, name);
        }
    }
}
