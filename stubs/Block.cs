// Stand-in of the host program's plug-in API: a function block with its signal ports, functions
// and function signals, all kept in the block's data model tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;

namespace torneTec.HostStandIn
{
    /// <summary>
    /// The function library root of an application: its id and the hardware it offers.
    /// </summary>
    public class FunctionLibraryRoot
    {
        public FunctionLibraryRoot(string applicationId)
        {
            this.ApplicationID = applicationId;
            this.ResourceManager = new ResourceTypeList(HwLibAccess.GetChannelTypes());
        }

        public string ApplicationID { get; }

        public ResourceTypeList ResourceManager { get; }
    }

    /// <summary>
    /// The channel types of the hardware library.
    /// </summary>
    public class ResourceTypeList
    {
        public ResourceTypeList(IList<ChannelType> resourceTypes)
        {
            this.ResourceTypes = resourceTypes;
        }

        public IList<ChannelType> ResourceTypes { get; }
    }

    /// <summary>
    /// A block type: one plug-in and the blocks created from it.
    /// </summary>
    public class BlockType : IPluginFunctionBlockType
    {
        public BlockType(IFunctionBlockTypePlugin plugin, FunctionLibraryRoot root)
        {
            this.Plugin = plugin;
            this.FuncLibRoot = root;
        }

        public IFunctionBlockTypePlugin Plugin { get; }

        public PluginBlockTypeInfo Id => this.Plugin.TypeId;

        public FunctionLibraryRoot FuncLibRoot { get; }

        public List<FunctionBlock> Blocks { get; } = new List<FunctionBlock>();
    }

    /// <summary>
    /// The proxy of a block: its working view, which is the live tree.
    /// </summary>
    public class BlockProxy
    {
        private readonly FunctionBlock block;

        public BlockProxy(FunctionBlock block)
        {
            this.block = block;
        }

        public IWorkingNode CreateWorking()
        {
            return this.block.Root;
        }
    }

    /// <summary>
    /// A block's hardware requirements.
    /// </summary>
    public class BlockRequirements
    {
        public ResourceRequirement AbstractRequirementTree { get; set; }

        /// <summary>
        /// The concrete channel needs; null when the requirement cannot be met.
        /// </summary>
        public ConcreteRequirements ConcreteRequirements { get; set; }
    }

    /// <summary>
    /// A block's mapped hardware channels.
    /// </summary>
    public class BlockResources
    {
        public Dictionary<AtomicResourceRequirement, AtomicResource> Mapping { get; } = new Dictionary<AtomicResourceRequirement, AtomicResource>();

        public Dictionary<ChannelRole, int> ResourceTableIndices { get; } = new Dictionary<ChannelRole, int>();

        public AtomicResource GetMappedResource(AtomicResourceRequirement requirement)
        {
            AtomicResource resource;
            this.Mapping.TryGetValue(requirement, out resource);
            return resource;
        }
    }

    /// <summary>
    /// A function block created by the host from a plug-in's block type.
    /// </summary>
    public class FunctionBlock : IPluginFunctionBlock
    {
        private readonly List<SignalPort> signalPorts = new List<SignalPort>();
        private readonly List<Function> functions = new List<Function>();

        public FunctionBlock(BlockType parent, string name)
        {
            this.Parent = parent;
            this.Name = name;
            this.Root = new DataNode(string.Empty) { Block = this };
            this.ProxyManager = new BlockProxy(this);
            this.HwRequirements = new BlockRequirements();
            this.ResourceManager = new BlockResources();
        }

        public BlockType Parent { get; }

        public string Name { get; }

        public string TranslatedName => this.Name;

        public IFunctionBlockExtension Extension { get; set; }

        public DataNode Root { get; }

        public DataNode ConfigRoot => this.Root.AddNode(DataModelStrings.ConfigParameters);

        public BlockProxy ProxyManager { get; }

        public BlockRequirements HwRequirements { get; }

        public BlockResources ResourceManager { get; }

        public IList<string> EquivalentCircuits { get; private set; } = new List<string>();

        public bool IsTARelevant { get; private set; }

        public IReadOnlyList<SignalPort> Ports => this.signalPorts;

        public IReadOnlyList<Function> Functions => this.functions;

        public IEnumerable<IPluginSignalPort> SignalPorts => this.signalPorts;

        /// <summary>
        /// The prefix of the ids of the block's ports: "typeName.blockName.".
        /// </summary>
        public string IdPrefix => this.Parent.Id.typeName + "." + this.Name + ".";

        public IPluginSignalPort GetSignalPort(string portId)
        {
            return this.signalPorts.FirstOrDefault(p => this.IdPrefix + p.Name == portId);
        }

        public object GetFunctionPort(string portId)
        {
            return this.functions.SelectMany(f => f.Signals).FirstOrDefault(s => s.GetId() == portId);
        }

        public object GetSubElement(string name)
        {
            return this.functions.FirstOrDefault(f => f.Name == name);
        }

        public IPluginFunction AddNewFunction(string name, int sortingValue)
        {
            Function function = new Function(this, name, sortingValue);
            this.functions.Add(function);
            return function;
        }

        /// <summary>
        /// Adds the port OuterPorts\name with its plug-in section values.
        /// </summary>
        public IPluginSignalPort AddNewSignalPort(string name, string ownType, SignalFlowDirection direction, int sortingValue, SignalPortType portType)
        {
            this.DeleteFromProxySignalPort(name);
            SignalPort port = new SignalPort(this, name, ownType, direction, sortingValue, portType);
            this.signalPorts.Add(port);
            return port;
        }

        public IPluginSignalPort AddToProxyNewSignalPort(string name, string ownType, SignalFlowDirection direction, int sortingValue, SignalPortType portType)
        {
            return this.AddNewSignalPort(name, ownType, direction, sortingValue, portType);
        }

        public void DeleteFromProxySignalPort(string name)
        {
            this.signalPorts.RemoveAll(p => p.Name == name);
            this.Root.FindNode(DataModelStrings.OuterPorts)?.Remove(name);
        }

        public IConsistentValue GetConfigParameter(string path)
        {
            return this.ConfigRoot.Value(path);
        }

        public object GetConfigParameterValue(string path)
        {
            return this.ConfigRoot.Value(path).Value;
        }

        /// <summary>
        /// Adds or writes a value under ConfigParameters\PluginSection.
        /// </summary>
        public IConsistentValue AddOrSetConfigParameter(string name, object value)
        {
            return this.ConfigRoot.AddValue(DataModelStrings.PluginSection + "\\" + name, value);
        }

        public void SetEquivalentCircuitInfo(IList<string> equivalentCircuits)
        {
            this.EquivalentCircuits = new List<string>(equivalentCircuits);
        }

        public void UpdateProxyConcreteRequirementTree(ResourceRequirement abstractRequirements)
        {
            this.HwRequirements.AbstractRequirementTree = abstractRequirements;
            this.UpdateConcreteRequirementTree();
        }

        /// <summary>
        /// Transforms the abstract requirements with the plug-in type's transformer, for the channel
        /// type they ask for.
        /// </summary>
        public void UpdateConcreteRequirementTree()
        {
            ResourceRequirement abstractTree = this.HwRequirements.AbstractRequirementTree;
            this.HwRequirements.ConcreteRequirements = null;
            if (abstractTree == null)
            {
                return;
            }
            RequiredProperty channelTypeProperty = abstractTree.DeepAtoms
                .SelectMany(a => a.RequiredProperties)
                .FirstOrDefault(p => p.Key == torneTec.HostCoreServer.HwResourceManagement.PropertyKeys.ChannelType);
            if (channelTypeProperty == null)
            {
                return;
            }
            string channelTypeName = Convert.ToString(channelTypeProperty.Value, CultureInfo.InvariantCulture);
            ResourceTypeManagerDefault manager = (ResourceTypeManagerDefault)this.Parent.Plugin.ResourceTypeManager;
            ChannelType channelType = manager.AvailableResourceTypes.FirstOrDefault(t => t.Name == channelTypeName);
            if (channelType == null)
            {
                return;
            }
            this.HwRequirements.ConcreteRequirements = manager.Transformer.TransformRequirements(abstractTree, channelType);
        }

        public void ClearResourceTableIndices()
        {
            this.ResourceManager.ResourceTableIndices.Clear();
        }

        public void SetResourceTableIndices(Dictionary<ChannelRole, int> indices)
        {
            foreach (KeyValuePair<ChannelRole, int> index in indices)
            {
                this.ResourceManager.ResourceTableIndices[index.Key] = index.Value;
            }
        }

        /// <summary>
        /// Valid when every concrete channel need is mapped to a channel, else fallback.
        /// </summary>
        public CodeGenStrategy CheckHwResourcesForCodeGen()
        {
            ConcreteRequirements concrete = this.HwRequirements.ConcreteRequirements;
            if (concrete == null || !concrete.InternalTree.DeepAtoms.All(a => this.ResourceManager.Mapping.ContainsKey(a)))
            {
                return CodeGenStrategy.StrategyFallback;
            }
            return CodeGenStrategy.StrategyValid;
        }

        /// <summary>
        /// True when a function signal of the block is linked to a model port.
        /// </summary>
        public bool HasValidIOTriggering(bool includeSubBlocks)
        {
            return this.functions.SelectMany(f => f.Signals).Any(s => s.IsLinked());
        }

        public void RegisterAsTARelevant()
        {
            this.IsTARelevant = true;
        }

        IPluginFunctionBlockType IPluginFunctionBlock.Parent => this.Parent;

        IConsistentNode IPluginFunctionBlock.RootNode => this.Root;

        IConsistentNode IPluginFunctionBlock.ConfigRootNode => this.ConfigRoot;
    }

    /// <summary>
    /// An outer signal port at OuterPorts\name.
    /// </summary>
    public class SignalPort : IPluginSignalPort
    {
        private static readonly string[] FiuCombinations =
            { "OpenCircuit", "ShortenToGND", "ShortenToVBAT", "ShortenToActorPins", "ShortenToBusPins", "ShortenToSensorPins" };

        public SignalPort(FunctionBlock block, string name, string ownType, SignalFlowDirection direction, int sortingValue, SignalPortType portType)
        {
            this.Name = name;
            this.OwnType = ownType;
            this.Direction = direction;
            this.SortingValue = sortingValue;
            this.PortType = portType;
            this.PortState = PortStatus.PortEnabled;
            this.Node = block.Root.AddNode(DataModelStrings.OuterPorts + "\\" + name);
            string pluginSection = DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection + "\\";
            this.Node.AddValue(pluginSection + DataModelStrings.EFuseMaxRMSCurrent, 0.0);
            this.Node.AddValue(pluginSection + DataModelStrings.RatedCurrentRel, 100.0);
        }

        public string Name { get; }

        public string OwnType { get; }

        public SignalFlowDirection Direction { get; }

        public int SortingValue { get; }

        public DataNode Node { get; }

        public PortStatus PortState { get; set; }

        public SignalPortType PortType { get; }

        public Potential Potential { get; set; }

        public bool IsConnectedWithSimulatedResources { get; set; }

        /// <summary>
        /// The FIU channel type, once the port has an FIU section.
        /// </summary>
        public FIUChannelType? FIUChannelType { get; private set; }

        /// <summary>
        /// Adds ConfigParameters\FIU with the fault combinations, all allowed.
        /// </summary>
        public void AddFIUConfiguration(FIUChannelType channelType)
        {
            this.FIUChannelType = channelType;
            foreach (string combination in FiuCombinations)
            {
                this.Node.AddValue(DataModelStrings.ConfigParameters + "\\FIU\\" + combination, true);
            }
        }

        public void AddToProxyFIUConfiguration(BlockProxy proxy, FIUChannelType channelType)
        {
            this.AddFIUConfiguration(channelType);
        }
    }

    /// <summary>
    /// A function at Functions\name.
    /// </summary>
    public class Function : IPluginFunction
    {
        private readonly List<FunctionSignal> signals = new List<FunctionSignal>();

        public Function(FunctionBlock block, string name, int sortingValue)
        {
            this.Block = block;
            this.Name = name;
            this.SortingValue = sortingValue;
            this.Node = block.Root.AddNode("Functions\\" + name);
        }

        public FunctionBlock Block { get; }

        public string Name { get; }

        public int SortingValue { get; }

        public DataNode Node { get; }

        public IReadOnlyList<FunctionSignal> Signals => this.signals;

        /// <summary>
        /// The variables of the model function modules that the function's signals are linked to.
        /// </summary>
        public IEnumerable<string> FunctionModulesVariableNames =>
            this.signals.SelectMany(s => s.LinkedPortIds).Select(ModelPort.FunctionModuleVariable).Distinct().ToList();

        /// <summary>
        /// Adds the signal at InnerPorts\name. The four numbers are offset, scale, absolute minimum
        /// and absolute maximum.
        /// </summary>
        public IPluginFunctionSignal AddNewFunctionSignal(string name, SignalFlowDirection direction, string dataType,
            double offset, double scale, double absoluteMin, double absoluteMax, string unit, int sortingValue)
        {
            this.DeleteFromProxyFunctionSignal(null, name);
            FunctionSignal signal = new FunctionSignal(this, name, direction, dataType, offset, scale, absoluteMin, absoluteMax, unit, sortingValue);
            this.signals.Add(signal);
            return signal;
        }

        public IPluginFunctionSignal AddToProxyNewFunctionSignal(BlockProxy proxy, string name, SignalFlowDirection direction, string dataType,
            double offset, double scale, double absoluteMin, double absoluteMax, string unit, int sortingValue)
        {
            return this.AddNewFunctionSignal(name, direction, dataType, offset, scale, absoluteMin, absoluteMax, unit, sortingValue);
        }

        public void DeleteFromProxyFunctionSignal(BlockProxy proxy, string name)
        {
            this.signals.RemoveAll(s => s.Name == name);
            this.Node.FindNode("InnerPorts")?.Remove(name);
        }
    }

    /// <summary>
    /// A function signal at Functions\function\InnerPorts\name; its properties read its
    /// configuration values, so a user's edit reaches the build.
    /// </summary>
    public class FunctionSignal : IPluginFunctionSignal
    {
        public FunctionSignal(Function function, string name, SignalFlowDirection direction, string dataType,
            double offset, double scale, double absoluteMin, double absoluteMax, string unit, int sortingValue)
        {
            this.Function = function;
            this.Name = name;
            this.Direction = direction;
            this.DataType = dataType;
            this.Offset = offset;
            this.Scale = scale;
            this.Unit = unit;
            this.SortingValue = sortingValue;
            this.PortState = PortStatus.PortEnabled;
            this.Node = function.Node.AddNode("InnerPorts\\" + name);
            Type valueType = dataType == "UInt32" ? typeof(uint) : typeof(double);
            DataNode config = this.Node.AddNode(DataModelStrings.ConfigParameters);
            config.AddValue("InitialValue", valueType, absoluteMin).Unit = unit;
            config.AddValue("TerminationValue", valueType, absoluteMin).Unit = unit;
            config.AddValue("AbsoluteMin", valueType, absoluteMin).Unit = unit;
            config.AddValue("AbsoluteMax", valueType, absoluteMax).Unit = unit;
            config.AddValue("UserRange\\UserMinimumValue", valueType, absoluteMin).Unit = unit;
            config.AddValue("UserRange\\UserMaximumValue", valueType, absoluteMax).Unit = unit;
        }

        public Function Function { get; }

        public string Name { get; }

        public SignalFlowDirection Direction { get; }

        public string DataType { get; }

        public string Unit { get; }

        public int SortingValue { get; }

        public DataNode Node { get; }

        public PortStatus PortState { get; set; }

        /// <summary>
        /// The ids of the model ports the signal is linked to.
        /// </summary>
        public List<string> LinkedPortIds { get; } = new List<string>();

        public object InitialValue => this.Config("InitialValue");

        public object TerminationValue => this.Config("TerminationValue");

        public int Width => 1;

        public double Scale { get; }

        public double Offset { get; }

        public double AbsoluteMin => Convert.ToDouble(this.Config("AbsoluteMin"), CultureInfo.InvariantCulture);

        public double AbsoluteMax => Convert.ToDouble(this.Config("AbsoluteMax"), CultureInfo.InvariantCulture);

        public bool IsLinked()
        {
            return this.LinkedPortIds.Count > 0;
        }

        /// <summary>
        /// The signal's id: "typeName.blockName.function.signal".
        /// </summary>
        public string GetId()
        {
            return this.Function.Block.IdPrefix + this.Function.Name + "." + this.Name;
        }

        public IList<string> GetLinkedPortIDs(bool includeIndirect)
        {
            return new List<string>(this.LinkedPortIds);
        }

        /// <summary>
        /// Hands the port configuration to the function library.
        /// </summary>
        public void ManagePortConfigurationParams(BlockProxy proxy)
        {
            this.Node.AddValue("PortReadOnlyParameters\\PortConfigurationManagedByFuncLib", "Enabled");
        }

        private object Config(string name)
        {
            return this.Node.Value(DataModelStrings.ConfigParameters + "\\" + name).Value;
        }
    }

    /// <summary>
    /// A model port that a function signal can be linked to: id "Module.Port", whose variable is
    /// "Module_Port" and whose function module variable is "pModule".
    /// </summary>
    public static class ModelPort
    {
        public static string Variable(string portId)
        {
            return portId.Replace('.', '_');
        }

        public static string FunctionModuleVariable(string portId)
        {
            return "p" + portId.Substring(0, portId.IndexOf('.'));
        }
    }
}
