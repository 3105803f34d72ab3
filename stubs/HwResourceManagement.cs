// Stand-in of the host program's plug-in API: hardware resource management, the hardware library
// (read from HardwareLibrary.xml beside this file) and the requirement transformers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using torneTec.HostCoreServer.HwResourceManagement;

namespace torneTec.HostCoreServer.HwResourceManagement
{
    /// <summary>
    /// Keys of resource properties.
    /// </summary>
    public class PropertyKeys
    {
        public const string Functionality = "Functionality";
        public const string Direction = "Direction";
        public const string ChannelType = "ChannelType";
        public const string ChannelAddress = "ChannelAddress";
    }

    /// <summary>
    /// Values of resource properties.
    /// </summary>
    public static class PropertyValues
    {
        public const string Functionality_PowerSwitch = "PowerSwitch";
        public const string Direction_Out = "Out";
    }

    public enum CodeGenStrategy
    {
        StrategyValid,
        StrategyReduced,
        StrategyFallback
    }

    /// <summary>
    /// A group of requirements: sub groups and atomic requirements.
    /// </summary>
    public class ResourceRequirement
    {
        private readonly List<ResourceRequirement> subgroups = new List<ResourceRequirement>();
        private readonly List<AtomicResourceRequirement> atoms = new List<AtomicResourceRequirement>();

        public ResourceRequirement(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public IReadOnlyList<ResourceRequirement> Subgroups => this.subgroups;

        /// <summary>
        /// The atomic requirements of this group and all groups below it.
        /// </summary>
        public IEnumerable<AtomicResourceRequirement> DeepAtoms => this.atoms.Concat(this.subgroups.SelectMany(g => g.DeepAtoms));

        public void AddSubgroup(ResourceRequirement subgroup)
        {
            this.subgroups.Add(subgroup);
        }

        public void AddAtomicResourceRequirement(AtomicResourceRequirement atom)
        {
            this.atoms.Add(atom);
        }

        /// <summary>
        /// Replaces one atomic requirement of this tree by others.
        /// </summary>
        public void ReplaceAtom(AtomicResourceRequirement atom, IEnumerable<AtomicResourceRequirement> replacements)
        {
            int index = this.atoms.IndexOf(atom);
            if (index >= 0)
            {
                this.atoms.RemoveAt(index);
                this.atoms.InsertRange(index, replacements);
                return;
            }
            foreach (ResourceRequirement subgroup in this.subgroups)
            {
                subgroup.ReplaceAtom(atom, replacements);
            }
        }

        /// <summary>
        /// A deep copy of the tree.
        /// </summary>
        public ResourceRequirement Copy()
        {
            ResourceRequirement copy = new ResourceRequirement(this.Name);
            foreach (ResourceRequirement subgroup in this.subgroups)
            {
                copy.AddSubgroup(subgroup.Copy());
            }
            foreach (AtomicResourceRequirement atom in this.atoms)
            {
                copy.AddAtomicResourceRequirement(atom.Copy(atom.Name));
            }
            return copy;
        }
    }

    /// <summary>
    /// One channel need with its properties.
    /// </summary>
    public class AtomicResourceRequirement
    {
        public AtomicResourceRequirement(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public List<RequiredProperty> RequiredProperties { get; } = new List<RequiredProperty>();

        public void AddProperty(string key, object value)
        {
            this.Properties[key] = value;
        }

        public void AddProperty(RequiredProperty property)
        {
            this.RequiredProperties.Add(property);
        }

        public AtomicResourceRequirement Copy(string name)
        {
            AtomicResourceRequirement copy = new AtomicResourceRequirement(name);
            foreach (KeyValuePair<string, object> property in this.Properties)
            {
                copy.AddProperty(property.Key, property.Value);
            }
            copy.RequiredProperties.AddRange(this.RequiredProperties);
            return copy;
        }
    }

    /// <summary>
    /// A property a channel must have, with its comparison.
    /// </summary>
    public class RequiredProperty
    {
        public const string GreaterOrEqual = ">=";
        public const string EqualsOrContains = "=";

        public RequiredProperty(string key, object value, string comparison)
        {
            this.Key = key;
            this.Value = value;
            this.Comparison = comparison;
        }

        public string Key { get; }

        public object Value { get; }

        public string Comparison { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", this.Key, this.Comparison, this.Value);
        }
    }

    /// <summary>
    /// The role of one concrete channel for the driver.
    /// </summary>
    public class ChannelRole
    {
        public ChannelRole(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public List<string> DriverBindings { get; } = new List<string>();
    }

    /// <summary>
    /// The concrete channel needs: a tree of channel atoms, each with its role.
    /// </summary>
    public class ConcreteRequirements
    {
        public ConcreteRequirements(ResourceRequirement internalTree)
        {
            this.InternalTree = internalTree;
        }

        public ResourceRequirement InternalTree { get; }

        public Dictionary<AtomicResourceRequirement, ChannelRole> Roles { get; } = new Dictionary<AtomicResourceRequirement, ChannelRole>();

        public ChannelRole GetChannelRole(AtomicResourceRequirement atom)
        {
            ChannelRole role;
            this.Roles.TryGetValue(atom, out role);
            return role;
        }
    }

    /// <summary>
    /// A hardware channel of the rack.
    /// </summary>
    public class AtomicResource
    {
        public AtomicResource(IDictionary<string, object> properties)
        {
            this.Properties = new Dictionary<string, object>(properties);
        }

        public Dictionary<string, object> Properties { get; }

        public object GetPropertyValue(string key)
        {
            object value;
            this.Properties.TryGetValue(key, out value);
            return value;
        }
    }

    /// <summary>
    /// A channel type of the hardware library with its properties.
    /// </summary>
    public class ChannelType
    {
        public ChannelType(string name, IDictionary<string, string> properties)
        {
            this.Name = name;
            this.Properties = new Dictionary<string, string>(properties);
        }

        public string Name { get; }

        public Dictionary<string, string> Properties { get; }

        public object GetPropertyValue(string key)
        {
            string value;
            if (!this.Properties.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("Channel type " + this.Name + " has no property " + key);
            }
            return value;
        }
    }

    /// <summary>
    /// Hands the host the resource types and the transformer of a block type.
    /// </summary>
    public interface IResourceTypeManager
    {
        IList<ChannelType> AvailableResourceTypes { get; }
    }

    public class ResourceTypeManagerDefault : IResourceTypeManager
    {
        private IList<ChannelType> availableResourceTypes;

        public ResourceTypeManagerDefault(string functionality, string direction)
        {
            this.Functionality = functionality;
            this.Direction = direction;
            this.AvailableResourceTypes = new List<ChannelType>();
        }

        public string Functionality { get; }

        public string Direction { get; }

        public torneTec.Hcs.IOFunctionLibrary.Plugin.BaseTransformer Transformer { get; set; }

        /// <summary>
        /// The channel types offered: of those given, the ones of the manager's functionality and
        /// direction.
        /// </summary>
        public IList<ChannelType> AvailableResourceTypes
        {
            get
            {
                return this.availableResourceTypes;
            }
            set
            {
                this.availableResourceTypes = value
                    .Where(t => t.Properties.GetValueOrDefault(PropertyKeys.Functionality) == this.Functionality
                        && t.Properties.GetValueOrDefault(PropertyKeys.Direction) == this.Direction)
                    .ToList();
            }
        }
    }
}

namespace torneTec.HostCoreServer.IOFunctionLibrary.HilSystem
{
    /// <summary>
    /// Keys of the hardware library's properties.
    /// </summary>
    public class PropertyKeys : HwResourceManagement.PropertyKeys
    {
        public const string PowerSwitch_CurrentInMax = "PowerSwitch_CurrentInMax";
        public const string PowerSwitch_CurrentInMaxPrecise = "PowerSwitch_CurrentInMaxPrecise";
        public const string PowerSwitch_VoltageMax = "PowerSwitch_VoltageMax";
        public const string BoardProperties_ChannelDoublingFactor = "BoardProperties_ChannelDoublingFactor";
        public const string BoardProperties_ProtectionVoltage = "BoardProperties_ProtectionVoltage";
        public const string MaxCurrentEnhancement = "MaxCurrentEnhancement";
    }

    /// <summary>
    /// Reads the hardware library.
    /// </summary>
    public static class HwLibAccess
    {
        private static readonly Lazy<XDocument> Library = new Lazy<XDocument>(() =>
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HardwareLibrary.xml"))
            {
                return XDocument.Load(stream);
            }
        });

        /// <summary>
        /// The channel type of that name; an error naming it when the library has none.
        /// </summary>
        public static ChannelType GetChannelType(string name)
        {
            ChannelType channelType = GetChannelTypes().FirstOrDefault(t => t.Name == name);
            if (channelType == null)
            {
                throw new ArgumentException("The hardware library has no channel type '" + name + "'");
            }
            return channelType;
        }

        public static IList<ChannelType> GetChannelTypes()
        {
            return Library.Value.Root.Elements("ChannelType")
                .Select(t => new ChannelType((string)t.Attribute("Name"),
                    t.Elements("Property").ToDictionary(p => (string)p.Attribute("Key"), p => (string)p.Attribute("Value"))))
                .ToList();
        }

        /// <summary>
        /// The channels of the stand-in rack, each with its channel type and address.
        /// </summary>
        public static IList<AtomicResource> GetRackChannels()
        {
            return Library.Value.Root.Element("Rack").Elements("Channel")
                .Select(c => new AtomicResource(c.Attributes().ToDictionary(a => a.Name.LocalName, a => (object)a.Value)))
                .ToList();
        }
    }
}

namespace torneTec.Hcs.IOFunctionLibrary.Plugin
{
    using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;

    /// <summary>
    /// Turns a block's abstract requirements into concrete channel needs for a channel type.
    /// </summary>
    public abstract class BaseTransformer
    {
        /// <summary>
        /// The concrete requirements for the channel type; null when it cannot meet them.
        /// </summary>
        public abstract ConcreteRequirements TransformRequirements(ResourceRequirement abstractRequirements, ChannelType channelType);

        /// <summary>
        /// Concrete requirements on a copy of the abstract tree, one channel an atom.
        /// </summary>
        protected ConcreteRequirements InitConcreteRequirements(ResourceRequirement abstractRequirements)
        {
            ConcreteRequirements concrete = new ConcreteRequirements(abstractRequirements.Copy());
            foreach (AtomicResourceRequirement atom in concrete.InternalTree.DeepAtoms)
            {
                concrete.Roles[atom] = new ChannelRole(atom.Name);
            }
            return concrete;
        }
    }

    /// <summary>
    /// Splits a channel need over several channels where one channel cannot serve it.
    /// </summary>
    public class EnhancementTransformer
    {
        private readonly string voltageKey;
        private readonly string currentKey;
        private readonly double doublingFactor;

        public EnhancementTransformer(string voltageKey, string currentKey, double doublingFactor)
        {
            this.voltageKey = voltageKey;
            this.currentKey = currentKey;
            this.doublingFactor = doublingFactor;
        }

        public bool AllowVoltageEnhancement { get; set; }

        public bool AllowSimultaneousEnhancement { get; set; }

        public bool AllowCurrentEnhancement { get; set; }

        /// <summary>
        /// Gives each atom as many channels as its required current needs: one where one channel's
        /// current suffices, else ceil(current / per channel / doubling factor) where current
        /// enhancement is allowed. False when the channel type cannot serve an atom.
        /// </summary>
        public bool Transform(ConcreteRequirements concrete, ChannelType channelType)
        {
            double perChannel = Convert.ToDouble(channelType.GetPropertyValue(this.currentKey), CultureInfo.InvariantCulture);
            int maxChannels = Convert.ToInt32(channelType.GetPropertyValue(PropertyKeys.MaxCurrentEnhancement), CultureInfo.InvariantCulture);
            foreach (AtomicResourceRequirement atom in concrete.InternalTree.DeepAtoms.ToList())
            {
                RequiredProperty currentProperty = atom.RequiredProperties
                    .FirstOrDefault(p => p.Key == this.currentKey && p.Comparison == RequiredProperty.GreaterOrEqual);
                double current = currentProperty == null ? 0.0 : Convert.ToDouble(currentProperty.Value, CultureInfo.InvariantCulture);
                int channels = 1;
                if (current > perChannel)
                {
                    if (!this.AllowCurrentEnhancement)
                    {
                        return false;
                    }
                    channels = (int)Math.Ceiling(current / perChannel / this.doublingFactor);
                }
                if (channels > maxChannels)
                {
                    return false;
                }
                if (channels == 1)
                {
                    continue;
                }
                List<AtomicResourceRequirement> parts = new List<AtomicResourceRequirement>();
                concrete.Roles.Remove(atom);
                for (int i = 1; i <= channels; i++)
                {
                    AtomicResourceRequirement part = atom.Copy(atom.Name + "_" + i);
                    ChannelRole role = new ChannelRole(part.Name);
                    role.DriverBindings.Add("I" + i);
                    concrete.Roles[part] = role;
                    parts.Add(part);
                }
                concrete.InternalTree.ReplaceAtom(atom, parts);
            }
            return true;
        }
    }
}
