// Stand-in of the host program: it loads a function library plug-in, creates its blocks with the
// host's standard parameters, lets a user edit them and shows them. It is not the host program,
// only the plain part of it that the plug-in's code needs to run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;

namespace torneTec.HostStandIn
{
    /// <summary>
    /// The host's part: one application with the block types of one plug-in assembly.
    /// </summary>
    public partial class Host
    {
        private static int applicationCount;

        /// <summary>
        /// Loads the assembly and creates each class that carries FuncLibPluginAttribute, with a
        /// block type as its parent.
        /// </summary>
        public Host(Assembly pluginAssembly)
        {
            int number = System.Threading.Interlocked.Increment(ref applicationCount);
            this.Root = new FunctionLibraryRoot("App" + number.ToString(CultureInfo.InvariantCulture));
            this.PluginAssembly = pluginAssembly;
            foreach (Type type in pluginAssembly.GetTypes().Where(t => t.GetCustomAttribute<FuncLibPluginAttribute>() != null))
            {
                IFunctionBlockTypePlugin plugin = (IFunctionBlockTypePlugin)Activator.CreateInstance(type);
                BlockType blockType = new BlockType(plugin, this.Root);
                plugin.Parent = blockType;
                this.BlockTypes.Add(blockType);
            }
        }

        public Assembly PluginAssembly { get; }

        public FunctionLibraryRoot Root { get; }

        public List<BlockType> BlockTypes { get; } = new List<BlockType>();

        /// <summary>
        /// Creates a block of the first block type with the host's standard parameters, then lets
        /// the plug-in add its structure and connect its extension.
        /// </summary>
        public FunctionBlock CreateBlock(string name)
        {
            BlockType blockType = this.BlockTypes[0];
            FunctionBlock block = new FunctionBlock(blockType, name);
            DataNode config = block.ConfigRoot;
            config.AddValue(DataModelStrings.ChannelType, string.Empty);
            config.AddValue(DataModelStrings.UserRangeChecking, false);
            config.AddValue(DataModelStrings.InitializationMode, InitializationMode.UseInitialValues.ToString());
            config.AddValue(DataModelStrings.TerminationOutputMode, BinarySwitch.Off.ToString());
            SetStandardRanges(block);
            blockType.Plugin.AddBlockStructure(block);
            blockType.Plugin.ConnectBlockToExtensions(block);
            blockType.Blocks.Add(block);
            return block;
        }

        /// <summary>
        /// A user's edit: writes the text to the value at the path and commits it. A refused write
        /// throws, naming the value.
        /// </summary>
        public static void Set(FunctionBlock block, string path, string value)
        {
            DataValue working = (DataValue)((IWorkingNode)block.ProxyManager.CreateWorking()).GetValue(path);
            working.Value = value;
            working.Commit();
        }

        /// <summary>
        /// The ranges of the host's standard parameters.
        /// </summary>
        private static void SetStandardRanges(FunctionBlock block)
        {
            DataNode config = block.ConfigRoot;
            config.Value(DataModelStrings.InitializationMode).Range = EnumOperator.GetStringItemRange<InitializationMode>();
            config.Value(DataModelStrings.TerminationOutputMode).Range = EnumOperator.GetStringItemRange<BinarySwitch>();
        }

        /// <summary>
        /// The plug-in type's information, the property page and the block's structure.
        /// </summary>
        public string Show(FunctionBlock block)
        {
            IFunctionBlockTypePlugin plugin = block.Parent.Plugin;
            StringBuilder text = new StringBuilder();
            PluginBlockTypeInfo id = plugin.TypeId;
            text.AppendLine("Type: " + id.system + " " + id.typeName + " " + id.pluginVersion);
            text.AppendLine("Description: " + plugin.Description);
            text.AppendLine("Parent folder file: " + plugin.ParentFolderFileName);
            text.AppendLine("Resource files: " + string.Join(", ", plugin.ResourceFileNames));
            text.AppendLine("Physical layers: " + plugin.SupportedPhysicalLayers);
            text.AppendLine("Signal directions: " + string.Join(", ", plugin.SupportedPhysicalSignalDirection));
            text.AppendLine("Layout: " + plugin.LayoutFileName);
            text.AppendLine("Block: " + block.Name);
            text.AppendLine("Property page:");
            foreach (string path in this.ReadLayout(plugin.LayoutFileName))
            {
                DataValue value = block.Root.FindValue(path);
                if (value != null)
                {
                    text.AppendLine("  " + Describe(value));
                }
            }
            text.AppendLine("  " + Describe(block.ConfigRoot.Value(DataModelStrings.UserRangeChecking)));
            text.AppendLine("Outer ports:");
            foreach (SignalPort port in block.Ports)
            {
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} ({1}, {2}, {3}) potential {4}{5}{6}",
                    port.Name, port.PortType, port.Direction, port.OwnType, port.Potential?.ToString() ?? "none",
                    port.FIUChannelType == null ? string.Empty : ", FIU " + port.FIUChannelType,
                    port.IsConnectedWithSimulatedResources ? ", connected with simulated resources" : string.Empty));
                foreach (DataValue value in AllValues(port.Node))
                {
                    text.AppendLine("    " + Describe(value, port.Node));
                }
            }
            text.AppendLine("Functions:");
            foreach (Function function in block.Functions)
            {
                text.AppendLine("  " + function.Name);
                foreach (FunctionSignal signal in function.Signals)
                {
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "    {0} ({1}, {2}, unit '{3}'){4}",
                        signal.Name, signal.Direction, signal.DataType, signal.Unit,
                        signal.IsLinked() ? " linked to " + string.Join(", ", signal.LinkedPortIds) : string.Empty));
                    foreach (DataValue value in AllValues(signal.Node))
                    {
                        text.AppendLine("      " + Describe(value, signal.Node));
                    }
                }
            }
            text.AppendLine("Equivalent circuits: " + string.Join(", ", block.EquivalentCircuits));
            text.AppendLine("Abstract requirements: " + DescribeRequirements(block.HwRequirements.AbstractRequirementTree));
            ConcreteRequirements concrete = block.HwRequirements.ConcreteRequirements;
            if (concrete == null)
            {
                text.AppendLine("Concrete requirements: cannot be met");
            }
            else
            {
                List<AtomicResourceRequirement> atoms = concrete.InternalTree.DeepAtoms.ToList();
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Concrete requirements: {0} channel(s) of {1}",
                    atoms.Count, string.Join(", ", concrete.InternalTree.Subgroups.Select(g => g.Name))));
                foreach (AtomicResourceRequirement atom in atoms)
                {
                    ChannelRole role = concrete.GetChannelRole(atom);
                    bool enhanced = role.DriverBindings.Any(b => b.StartsWith("I", StringComparison.Ordinal));
                    text.AppendLine("  " + role.Name + (enhanced ? " current-enhanced (" + string.Join(", ", role.DriverBindings) + ")" : string.Empty));
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The parameter paths of the property page, read from the embedded layout that the
        /// layout name gives as "embedded://assembly:resource".
        /// </summary>
        public IList<string> ReadLayout(string layoutFileName)
        {
            const string Prefix = "embedded://";
            if (!layoutFileName.StartsWith(Prefix, StringComparison.Ordinal))
            {
                throw new ArgumentException("Not an embedded layout: " + layoutFileName);
            }
            string[] parts = layoutFileName.Substring(Prefix.Length).Split(':');
            Assembly assembly = Assembly.Load(parts[0]);
            using (Stream stream = assembly.GetManifestResourceStream(parts[1]))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("No embedded layout " + layoutFileName);
                }
                return XDocument.Load(stream).Root.Elements("Parameter").Select(p => (string)p.Attribute("Path")).ToList();
            }
        }

        private static IEnumerable<DataNode> AllNodes(DataNode node)
        {
            return new[] { node }.Concat(node.Nodes.SelectMany(AllNodes));
        }

        private static IEnumerable<DataValue> AllValues(DataNode node)
        {
            return AllNodes(node).SelectMany(n => n.Values);
        }

        /// <summary>
        /// "path = value unit [range] read-only disabled".
        /// </summary>
        public static string Describe(DataValue value, DataNode relativeTo = null)
        {
            string path = relativeTo == null ? value.Path : value.Path.Substring(relativeTo.Path.Length + 1);
            StringBuilder text = new StringBuilder(path + " = " + DataValue.FormatValue(value.Value));
            if (!string.IsNullOrEmpty(value.Unit))
            {
                text.Append(" " + value.Unit);
            }
            if (value.Range != null)
            {
                text.Append(" [" + value.Range + "]");
            }
            if (value.ReadOnly)
            {
                text.Append(" read-only");
            }
            if (!value.Enabled)
            {
                text.Append(" disabled");
            }
            return text.ToString();
        }

        private static string DescribeRequirements(ResourceRequirement tree)
        {
            if (tree == null)
            {
                return "none";
            }
            IEnumerable<string> atoms = tree.DeepAtoms.Select(a => a.Name + " {"
                + string.Join(", ", a.Properties.Select(p => p.Key + " = " + p.Value).Concat(a.RequiredProperties.Select(p => p.ToString()))) + "}");
            return tree.Name + ": " + string.Join("; ", atoms);
        }
    }
}
