// Stand-in of the host program's plug-in API: the function library types that a plug-in sees.
// The host program itself is not available; this declares what the plug-in calls and does the
// plain work behind it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using torneTec.HostCoreServer.ConsistencyCheck;
using torneTec.HostCoreServer.DataModelActions;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostStandIn;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary
{
    #region Plug-in discovery

    /// <summary>
    /// Marks a class as a function library plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FuncLibPluginAttribute : Attribute
    {
        public FuncLibPluginAttribute(string pluginType, string information, string[] resourceNames, string[] systems, string version)
        {
        }
    }

    /// <summary>
    /// Reads plug-in attributes.
    /// </summary>
    public static class AssemblyLoader
    {
        /// <summary>
        /// Returns the attribute of type T on the object's class, or null.
        /// </summary>
        public static T GetAttributeForObject<T>(object value) where T : Attribute
        {
            return value.GetType().GetCustomAttribute<T>();
        }
    }

    /// <summary>
    /// Identifies a function block type.
    /// </summary>
    public struct PluginBlockTypeInfo
    {
        public string system;
        public string typeName;
        public string pluginVersion;
    }

    #endregion

    #region Enums and names

    public enum PinRoleValues
    {
        Signal,
        Reference
    }

    public enum SignalPortType
    {
        Actor,
        Sensor
    }

    public enum SignalFlowDirection
    {
        Input,
        Output,
        Reference
    }

    public enum PortStatus
    {
        Invalid,
        PortEnabled
    }

    [Flags]
    public enum PhysicalLayer
    {
        XP = 1,
        XP_SLOT = 2,
        XP_POD = 4
    }

    public enum BinarySwitch
    {
        Off,
        On,
        Stop
    }

    public enum InitializationMode
    {
        UseInitialValues,
        UseTunableInitialValues
    }

    public enum CheckMode
    {
        /// <summary>
        /// Checks run only at checkout.
        /// </summary>
        Checkout,

        /// <summary>
        /// Checks also run when a write is committed.
        /// </summary>
        WriteActionsPriorToCommit
    }

    /// <summary>
    /// The FIU channel types a signal port's fault insertion can be configured for.
    /// </summary>
    public enum FIUChannelType
    {
        Differential
    }

    /// <summary>
    /// Names of the host's standard data model nodes and values.
    /// </summary>
    public static class DataModelStrings
    {
        public const string ChannelType = "ChannelType";
        public const string ConfigParameters = "ConfigParameters";
        public const string UserRangeChecking = "UserRangeChecking";
        public const string EFuseMaxRMSCurrent = "EFuseMaxRMSCurrent";
        public const string RatedCurrentRel = "RatedCurrentRel";
        public const string PluginSection = "PluginSection";
        public const string TerminationOutputMode = "TerminationOutputMode";
        public const string InitializationMode = "InitializationMode";
        public const string OuterPorts = "OuterPorts";
    }

    /// <summary>
    /// Names of the hardware channel types.
    /// </summary>
    public static class ChannelTypeNames
    {
        public const string Ps = "Ps";
        public const string PsAcIn = "PsAcIn";
    }

    #endregion

    #region Plug-in and block interfaces

    public interface IFunctionBlockTypePlugin
    {
        void AddBlockStructure(IPluginFunctionBlock block);

        void ConnectBlockToExtensions(IPluginFunctionBlock block);

        string Description { get; }

        IPluginFunctionBlockType Parent { get; set; }

        string ParentFolderFileName { get; }

        IResourceTypeManager ResourceTypeManager { get; }

        PluginBlockTypeInfo TypeId { get; }

        string LayoutFileName { get; }

        ICollection<string> ResourceFileNames { get; }

        PhysicalLayer SupportedPhysicalLayers { get; }

        ICollection<SignalFlowDirection> SupportedPhysicalSignalDirection { get; }
    }

    public interface IPluginFunctionBlockType
    {
        PluginBlockTypeInfo Id { get; }

        FunctionLibraryRoot FuncLibRoot { get; }
    }

    public interface IPluginBlockStructureElement
    {
        object GetSubElement(string name);
    }

    public interface IPluginFunctionSubBlock
    {
        IPluginFunction AddNewFunction(string name, int sortingValue);
    }

    public interface IPluginFunctionBlock : IPluginFunctionSubBlock, IPluginBlockStructureElement
    {
        IPluginFunctionBlockType Parent { get; }

        string Name { get; }

        string TranslatedName { get; }

        IFunctionBlockExtension Extension { get; set; }

        IConsistentNode RootNode { get; }

        IConsistentNode ConfigRootNode { get; }

        BlockProxy ProxyManager { get; }

        BlockRequirements HwRequirements { get; }

        BlockResources ResourceManager { get; }

        IEnumerable<IPluginSignalPort> SignalPorts { get; }

        IPluginSignalPort GetSignalPort(string portId);

        object GetFunctionPort(string portId);

        IPluginSignalPort AddNewSignalPort(string name, string ownType, SignalFlowDirection direction, int sortingValue, SignalPortType portType);

        IPluginSignalPort AddToProxyNewSignalPort(string name, string ownType, SignalFlowDirection direction, int sortingValue, SignalPortType portType);

        void DeleteFromProxySignalPort(string name);

        IConsistentValue GetConfigParameter(string path);

        object GetConfigParameterValue(string path);

        IConsistentValue AddOrSetConfigParameter(string name, object value);

        void SetEquivalentCircuitInfo(IList<string> equivalentCircuits);

        void UpdateProxyConcreteRequirementTree(ResourceRequirement abstractRequirements);

        void UpdateConcreteRequirementTree();

        void ClearResourceTableIndices();

        void SetResourceTableIndices(Dictionary<ChannelRole, int> indices);

        CodeGenStrategy CheckHwResourcesForCodeGen();

        bool HasValidIOTriggering(bool includeSubBlocks);

        void RegisterAsTARelevant();
    }

    public interface IPluginFunction
    {
        IEnumerable<string> FunctionModulesVariableNames { get; }

        IPluginFunctionSignal AddNewFunctionSignal(string name, SignalFlowDirection direction, string dataType,
            double offset, double scale, double absoluteMin, double absoluteMax, string unit, int sortingValue);

        IPluginFunctionSignal AddToProxyNewFunctionSignal(BlockProxy proxy, string name, SignalFlowDirection direction, string dataType,
            double offset, double scale, double absoluteMin, double absoluteMax, string unit, int sortingValue);

        void DeleteFromProxyFunctionSignal(BlockProxy proxy, string name);
    }

    public interface IPluginFunctionSignal
    {
        PortStatus PortState { get; }

        bool IsLinked();

        object InitialValue { get; }

        object TerminationValue { get; }

        string DataType { get; }

        int Width { get; }

        double Scale { get; }

        double Offset { get; }

        double AbsoluteMin { get; }

        double AbsoluteMax { get; }

        string GetId();

        IList<string> GetLinkedPortIDs(bool includeIndirect);

        void ManagePortConfigurationParams(BlockProxy proxy);
    }

    public interface IPluginSignalPort
    {
        string Name { get; }

        PortStatus PortState { get; }

        SignalPortType PortType { get; }

        Potential Potential { set; }

        bool IsConnectedWithSimulatedResources { set; }

        void AddFIUConfiguration(FIUChannelType channelType);

        void AddToProxyFIUConfiguration(BlockProxy proxy, FIUChannelType channelType);
    }

    /// <summary>
    /// The electrical potential of a signal port, for isolation validation.
    /// </summary>
    public class Potential
    {
        public Potential(string signalName, PinRoleValues role)
        {
            this.SignalName = signalName;
            this.Role = role;
        }

        public string SignalName { get; }

        public PinRoleValues Role { get; }

        public override string ToString()
        {
            return this.SignalName + "/" + this.Role;
        }
    }

    /// <summary>
    /// A function block's extension, created by the plug-in.
    /// </summary>
    public interface IFunctionBlockExtension
    {
        void AddStatusInformation(ref ICoreMessageContainer msgContainer);
    }

    /// <summary>
    /// A container of status messages; containers nest.
    /// </summary>
    public interface ICoreMessageContainer
    {
        void AddSubContainer(ICoreMessageContainer container);
    }

    #endregion

    #region Data model interfaces

    public interface IConsistentElement
    {
    }

    public interface IConsistentNode : IConsistentElement
    {
        IConsistentValue GetValue(string path);

        bool TryGetValue(string path, out IConsistentValue value);

        CheckMode CheckMode { set; }

        void AddCheck(CheckBase check);
    }

    public interface IConsistentValue : IConsistentElement
    {
        object Value { get; }

        bool Enabled { get; set; }

        bool ReadOnly { get; set; }

        string Unit { get; set; }

        ValueRange Range { set; }

        IConsistentNode Parent { get; }

        IConsistentElement Root { get; }

        event EventHandler<ActionEventArgs> ActionEvent;

        IWorkingElement CreateWorking();

        IWorkingValue CreateWorkingValue();
    }

    public interface IWorkingElement
    {
    }

    public interface IWorkingNode : IWorkingElement
    {
        IWorkingValue GetValue(string path);

        bool TryGetValue(string path, out IWorkingValue value);

        IWorkingNode GetNode(string path);

        ICollection<string> Names { get; }
    }

    public interface IWorkingValue : IWorkingElement
    {
        object Value { get; set; }

        bool ReadOnly { get; set; }

        bool Enabled { get; set; }

        string Unit { get; set; }

        ValueRange Range { get; set; }

        IWorkingElement Root { get; }

        void Commit();
    }

    #endregion

    #region Ranges

    /// <summary>
    /// The allowed values of a data model value.
    /// </summary>
    public abstract class ValueRange
    {
        /// <summary>
        /// Tells whether the value lies in the range.
        /// </summary>
        public abstract bool Contains(object value);
    }

    /// <summary>
    /// A range of listed items, compared by value.
    /// </summary>
    public class ItemRange<T> : ValueRange
    {
        public ItemRange(T[] items)
        {
            this.Items = items;
        }

        public T[] Items { get; }

        public override bool Contains(object value)
        {
            object item;
            try
            {
                item = DataValue.ConvertTo(typeof(T), value);
            }
            catch (ArgumentException)
            {
                return false;
            }
            return this.Items.Contains((T)item);
        }

        public override string ToString()
        {
            return string.Join("/", this.Items.Select(i => Convert.ToString(i, CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    /// A range from a minimum to a maximum, both included.
    /// </summary>
    public class MinMaxRange<T> : ValueRange where T : IComparable
    {
        public MinMaxRange(T min, T max)
        {
            this.Min = min;
            this.Max = max;
        }

        public T Min { get; }

        public T Max { get; }

        public override bool Contains(object value)
        {
            T converted = (T)DataValue.ConvertTo(typeof(T), value);
            return converted.CompareTo(this.Min) >= 0 && converted.CompareTo(this.Max) <= 0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}..{1}", this.Min, this.Max);
        }
    }

    /// <summary>
    /// A minimum and a maximum, for exported variables.
    /// </summary>
    public class Range<T>
    {
        public Range(T min, T max)
        {
            this.Min = min;
            this.Max = max;
        }

        public T Min { get; }

        public T Max { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}..{1}", this.Min, this.Max);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Helpers on the data model.
    /// </summary>
    public static class DataModelHelper
    {
        /// <summary>
        /// The context the checks of the element's tree currently run in.
        /// </summary>
        public static CheckContext GetCheckContext(IWorkingElement element)
        {
            return ((DataElement)element).RootNode.CheckContext;
        }

        public static void SetValueReadOnly(IConsistentValue value, string path, bool readOnly)
        {
            ((DataElement)value).RootNode.Value(path).ReadOnly = readOnly;
        }

        public static void SetValueReadOnly(IWorkingValue value, string path, bool readOnly)
        {
            ((DataElement)value).RootNode.Value(path).ReadOnly = readOnly;
        }

        public static void SetValueEnabled(IConsistentValue value, string path, bool enabled)
        {
            ((DataElement)value).RootNode.Value(path).Enabled = enabled;
        }

        public static void SetValueEnabled(IWorkingValue value, string path, bool enabled)
        {
            ((DataElement)value).RootNode.Value(path).Enabled = enabled;
        }

        /// <summary>
        /// The block whose tree holds the value.
        /// </summary>
        public static IPluginFunctionBlock GetFunctionBlock(IWorkingValue value)
        {
            return ((DataElement)value).RootNode.Block;
        }

        /// <summary>
        /// The working view is the live tree, so there is nothing to bring up to date.
        /// </summary>
        public static void UpdateWorkingStructure(IWorkingValue value)
        {
        }

        /// <summary>
        /// Makes the translator use the key instead of the value's name.
        /// </summary>
        public static void AddTranslatorValueKeyReplaceKey(IConsistentValue value, string key)
        {
            ((DataValue)value).ReplaceKey = key;
        }
    }

    /// <summary>
    /// Helpers on enums stored in the data model.
    /// </summary>
    public static class EnumOperator
    {
        public static T CreateEnumValue<T>(object value) where T : struct, Enum
        {
            return (T)DataValue.ConvertTo(typeof(T), value);
        }

        public static ItemRange<string> GetStringItemRange<T>() where T : struct, Enum
        {
            return new ItemRange<string>(Enum.GetNames(typeof(T)));
        }

        public static object GetIntegralMin<T>() where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<object>().Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).Min();
        }

        public static object GetIntegralMax<T>() where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<object>().Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).Max();
        }
    }

    #endregion
}

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.Migration
{
    /// <summary>
    /// A plug-in that migrates blocks stored by older versions.
    /// </summary>
    public interface IFunctionBlockMigrator
    {
        void MigrateFunctionBlock(int funcLibVersion, ICoreSerializeNode functionBlockNode);
    }
}
