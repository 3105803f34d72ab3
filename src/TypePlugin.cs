/*
 * Defines the SmartHil power switch function block type: how a new block is built, and how it is
 * rebuilt when its channel type or maximum current changes. AddBlockStructure creates the block in
 * a fixed order. It adds the config parameters, committing the channel type as Ps. It then adds
 * the Ps-variant signal ports with every FIU fault option forced off, and the power switch
 * function signal. Last, AttachChecks and AttachSignalPortPotentials attach ranges, value handlers
 * and potentials. Later edits run the handlers on working copies. These swap proxy ports,
 * recompute ranges and rebuild the abstract resource requirement tree. They read the channel type
 * from the BlockExtension that ConnectBlockToExtensions installs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.Migration;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.DataModelActions;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch
{
    /// <summary>
    /// TypeId reports internalPluginVersion, not the "1.1" passed to this attribute; the system
    /// value matches the one the constructor writes into m_TypeID.
    /// </summary>
    [FuncLibPluginAttribute("FunctionBlockType",
                            "PluginInformation",
                            new string[] { "TypeAPowerSwitch" },
                            new string[] { PluginValues.TypePlugin.SmartHil },
                            "1.1")]
    [DebuggerDisplay("TypePlugin: {TypeId.typeName} {TypeId.pluginVersion}")]
    public class TypePlugin : IFunctionBlockTypePlugin, IFunctionBlockMigrator
    {
        // Four-part version written into m_TypeID.pluginVersion by the constructor, and shown by
        // TypeId and the debugger display.
        const string internalPluginVersion = "1.1.0.3";
        #region Protected Data

        // Type identity that the constructor fills field by field (system, typeName,
        // pluginVersion) and that TypeId returns.
        private PluginBlockTypeInfo m_TypeID;
        // Set by the host through Parent; the ResourceTypeManager getter dereferences it, so it
        // must be assigned before that getter is read.
        private IPluginFunctionBlockType m_Parent = null;

        // Created on first use by the Migrator property and reused for every later migration call.
        private Migration.PSMigrator migrator;
        #endregion

        public TypePlugin()
        {
            // The system and type name set here, together with the version set below, make up the
            // identity that TypeId exposes.
            m_TypeID.system = PluginValues.TypePlugin.SmartHil;
            m_TypeID.typeName = "SmartHil_PowerSwitch";
            AssemblyLoader.GetAttributeForObject<FuncLibPluginAttribute>(this);
            m_TypeID.pluginVersion = TypePlugin.internalPluginVersion;
        }

        #region IFunctionBlockTypePlugin Members

        /// <summary>
        /// Add some Configuration Parameters
        /// signal ports
        /// functions and function signals
        /// functions requirements
        /// </summary>
        /// <param name="block">a new block proxy</param>
        public void AddBlockStructure(IPluginFunctionBlock block)
        {
            // A null block is rejected before any parameter or port is touched, so a failed call
            // leaves nothing half-built.
            if (null == block)
            {
                throw new ArgumentNullException("block");
            }
            // Must come first: it commits the channel type as Ps and creates AveragingLevel, Imax
            // and Umax, all of which AttachChecks reads and ranges further down.
            AddConfigParametersToBlock(block);

            AddSignalPorts(block);

            //function and function signals
            IPluginFunction function = block.AddNewFunction(PluginValues.Functions.PowerSwitch.Name, PluginValues.Functions.PowerSwitch.SortingValue);

            // The power switch signal gets fixed unsigned arguments ending in 1u; CurrentIn is
            // added later with doubles, where CurrentInMaxPerChannel sits in the same last numeric
            // position.
            function.AddNewFunctionSignal(PluginValues.FunctionPorts.PowerSwitch.Name,
                                          PluginValues.FunctionPorts.PowerSwitch.FlowDirection,
                                          PluginValues.FunctionPorts.PowerSwitch.DataType,
                                          0u, 0u, 0u, 1u,
                                          PluginValues.FunctionPorts.PowerSwitch.Unit,
                                          PluginValues.FunctionPorts.PowerSwitch.SortingValue);

            // The power switch user minimum and maximum are disabled first, and then the user
            // range checking value itself is disabled.
            IConsistentValue userRangeChecking = block.GetConfigParameter(DataModelStrings.UserRangeChecking);
            InitUserRangeChecking(userRangeChecking);
            userRangeChecking.Enabled = false;

            // Attaches the three fixed equivalent circuit names; this list is the same whatever
            // the channel type.
            SetEquivalentCircuitInfo(block);

            // Runs after the ports and the function signal exist, because AttachChecks reads
            // values under the function ports through block.RootNode.
            AttachChecks(block);
            // Runs last so every port added above, actor and sensor alike, gets a potential.
            AttachSignalPortPotentials(block); //Isolation Validation
        }

        // Builds the ports for the default Ps channel type only: a VBatPs actor with FIU
        // configuration and a VRefPs sensor. AddSignalPortsToProxy rebuilds them for either
        // channel type when the type later changes.
        private static void AddSignalPorts(IPluginFunctionBlock block)
        {
            // The returned port is kept because the FIU configuration must be added to it before
            // its FIU values can be looked up by path below.
            IPluginSignalPort vBatPs = block.AddNewSignalPort(
                                    PluginValues.SignalPorts.VBatPs.Name,
                                    PluginValues.SignalPorts.VBatPs.OwnType,
                                    PluginValues.SignalPorts.VBatPs.FlowDirection,
                                    PluginValues.SignalPorts.VBatPs.SortingValue,
                                    SignalPortType.Actor);
            // add fiu configuration
            // for differential input
            vBatPs.AddFIUConfiguration(PluginValues.SignalPorts.VBatPs.PotentialFIUChannelType);

            // clear false combinations
            // due to Difference Input
            string fiuPath = "OuterPorts\\" + PluginValues.SignalPorts.VBatPs.Name + "\\ConfigParameters\\FIU\\{0}";
            // Each of the six FIU fault options under this port is written false, then made
            // read-only and disabled. For example, the first call targets "OuterPorts\\<VBatPs
            // name>\\ConfigParameters\\FIU\\OpenCircuit".
            SetFiuValue(block, String.Format(fiuPath, "OpenCircuit"), false);
            SetFiuValue(block, String.Format(fiuPath, "ShortenToGND"), false);
            SetFiuValue(block, String.Format(fiuPath, "ShortenToVBAT"), false);
            SetFiuValue(block, String.Format(fiuPath, "ShortenToActorPins"), false);
            SetFiuValue(block, String.Format(fiuPath, "ShortenToBusPins"), false);
            SetFiuValue(block, String.Format(fiuPath, "ShortenToSensorPins"), false);

            // rated current relation to max rms all channels
            IConsistentValue maxRMSCurrent = block.RootNode.GetValue(PluginValues.SignalPorts.VBatPs.EFuseMaxRMSCurrent.DataModelPath);
            // The maximum RMS current gets its unit and is then disabled, so it is set here and
            // not left for the user to edit.
            maxRMSCurrent.Unit = PluginValues.SignalPorts.VBatPs.EFuseMaxRMSCurrent.Unit;
            maxRMSCurrent.Enabled = false;
            // The relative rated current gets the same treatment as the maximum RMS current: unit
            // set, then disabled.
            IConsistentValue ratedCurrentRel = block.RootNode.GetValue(PluginValues.SignalPorts.VBatPs.RatedCurrentRel.DataModelPath);
            ratedCurrentRel.Unit = PluginValues.SignalPorts.VBatPs.RatedCurrentRel.Unit;
            ratedCurrentRel.Enabled = false;

            // The sensor reference port gets no FIU configuration and no potential here;
            // AttachSignalPortPotentials gives it the Reference role later.
            block.AddNewSignalPort(
                                    PluginValues.SignalPorts.VRefPs.Name,
                                    PluginValues.SignalPorts.VRefPs.OwnType,
                                    PluginValues.SignalPorts.VRefPs.FlowDirection,
                                    PluginValues.SignalPorts.VRefPs.SortingValue,
                                    SignalPortType.Sensor);
        }

        // Consistent-tree variant, used while the block is first built. The write goes through a
        // working copy that is committed before the flags are set.
        private static void SetFiuValue(IPluginFunctionBlock block, string paramPath, bool value)
        {
            // Consistent-tree overload, used while the block is being built; the change handlers
            // use the IWorkingNode overload instead.
            IConsistentValue param = block.RootNode.GetValue(paramPath);
            // The read-only flag has to be cleared before the write, and it is restored right
            // after the commit.
            DataModelHelper.SetValueReadOnly(param, paramPath, false);

            // The write goes through a working copy; Commit is what makes the new value visible in
            // the consistent tree.
            IWorkingValue workingParam = (IWorkingValue)param.CreateWorking();
            workingParam.Value = value;
            workingParam.Commit();

            DataModelHelper.SetValueReadOnly(param, paramPath, true);
            DataModelHelper.SetValueEnabled(param, paramPath, false); //readonly not enough to prevent modifications at starttime written to the xml file
        }

        // Working-tree overload, used from the channel type handler where the whole tree is
        // already a working copy. The value is written directly with the flags opened around it,
        // and this method calls no Commit.
        private static void SetFiuValue(IWorkingNode root, string paramPath, bool value)
        {
            IWorkingValue param = root.GetValue(paramPath);
            // The value is enabled and made writable only for the duration of the write, then
            // returned to read-only and disabled, the same end state the consistent overload
            // leaves.
            param.Enabled = true;
            param.ReadOnly = false;
            param.Value = value;
            param.ReadOnly = true;
            param.Enabled = false;
        }

        private static void SetEquivalentCircuitInfo(IPluginFunctionBlock block)
        {
            // Three fixed equivalent circuit names; the list does not depend on the channel type.
            IList<string> ecInfo = new List<string>{
                "Ps_Powerswitch",
                "PsAcIn_Powerswitch",
                "Common_CurrentEnhancement" };
            block.SetEquivalentCircuitInfo(ecInfo);
        }

        // Must run before any Imax change is handled, because UpdateImaxDependencies_ValueChecked
        // casts block.Extension to BlockExtension to read the channel type.
        public void ConnectBlockToExtensions(IPluginFunctionBlock block)
        {
            if (null == block)
            {
                throw new ArgumentNullException("block");
            }
            // Each call replaces any existing extension with a new BlockExtension bound to this
            // block.
            block.Extension = new BlockExtension(block);
        }

        public String Description
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return "Function block signal port providing the measurement input signal"; }
        }

        // Plain field access; the host's assignment is what ResourceTypeManager later relies on.
        public IPluginFunctionBlockType Parent
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.m_Parent; }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                this.m_Parent = value;
            }
        }

        public String ParentFolderFileName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return "TypeABatterySimulationFTF.xml"; }
        }

        // Builds a new manager on every read, keyed to PowerSwitch functionality and Out
        // direction, the same two properties CreateAbstractRequirements demands.
        public IResourceTypeManager ResourceTypeManager
        {
            get
            {
                string funcType = PropertyValues.Functionality_PowerSwitch.ToString();
                string signalDirection = PropertyValues.Direction_Out.ToString();

                ResourceTypeManagerDefault resourceTypeManager = new ResourceTypeManagerDefault(funcType, signalDirection);
                resourceTypeManager.Transformer = new Transformer();

                // Available resource types are copied only when the parent has a function library
                // root; otherwise the manager keeps whatever default it starts with.
                if (null != this.m_Parent.FuncLibRoot)
                {
                    resourceTypeManager.AvailableResourceTypes = this.m_Parent.FuncLibRoot.ResourceManager.ResourceTypes;
                }
                return resourceTypeManager;
            }
        }

        public PluginBlockTypeInfo TypeId
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this.m_TypeID;
            }
        }

        public String LayoutFileName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return "embedded://torneTec.Hcs.IOFcnLib.Plugin.TypeA.PowerSwitch:torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Properties.SmartHilPowerSwitch.layout";
            }
        }

        // Returns a new one-item list on every read, so a caller's changes to it do not carry
        // over.
        public ICollection<string> ResourceFileNames
        {
            get
            {
                List<string> list = new List<string>();
                list.Add("TypeAPowerSwitch");
                return list;
            }
        }

        // Three physical layers combined as flags in one value.
        public PhysicalLayer SupportedPhysicalLayers
        {
            get
            {
                return PhysicalLayer.XP_SLOT | PhysicalLayer.XP_POD | PhysicalLayer.XP;
            }
        }

        /// <summary>
        /// Method to be called after the tool interface is closed, so 
        /// the device, channel and bob values can be expected to be changed
        /// to this the <see cref="IPluginFunctionBlock.ProxyManager"/> is
        /// already updated.
        /// </summary>
        /// <param name="block">the current function block instance</param>
        public void RefreshAbstractRequirements(IPluginFunctionBlock block)
        {
        }

        // Output is the only direction listed, matching the Out direction used in the resource
        // requirements.
        public ICollection<SignalFlowDirection> SupportedPhysicalSignalDirection
        {
            get
            {
                List<SignalFlowDirection> list = new List<SignalFlowDirection>();
                list.Add(SignalFlowDirection.Output);
                return list;
            }
        }

        #endregion

        // Lazy creation: the first read builds the migrator, and later reads return the same
        // instance.
        internal Migration.PSMigrator Migrator
        {
            get
            {
                if (null == this.migrator) { this.migrator = new Migration.PSMigrator(); }
                return this.migrator;
            }
        }

        // Runs one migration step for the given library version. Only versions 1, 3 and 5 do
        // anything (renaming config parameters, renaming an outer port, and a block-level step).
        // Any other version leaves the node untouched.
        public void MigrateFunctionBlock(int funcLibVersion, ICoreSerializeNode functionBlockNode)
        {
            switch (funcLibVersion)
            {
                case 0x00000001:
                    { // pluginVersion 1.0.0.x - migration to xp 1.2.1.x
                        Migrator.MigrateItem((int)Migration.PSMigration.RenameConfigurationParameters, functionBlockNode);
                        break;
                    }
                case 0x00000003:
                    {
                        // pluginVersion 1.0.1.x - migration to xp 1.4.x.x
                        Migrator.MigrateItem((int)Migration.PSMigration.RenameOuterPort, functionBlockNode);
                        break;
                    }
                case 0x00000005:
                    { // PluginVersion 1.2.# - migration to xp 1.10
                        Migrator.MigrateItem((int)Migration.PSMigration.FunctionBlock_V1_x_xxx, functionBlockNode);
                        break;
                    }
            }
        }
        #region internal

        // Attaches value handlers, ranges and a cross-parameter check to the freshly built block.
        // It needs the config parameters and function ports that AddBlockStructure has already
        // created.
        internal static void AttachChecks(IPluginFunctionBlock block)
        {
            IConsistentValue terminationOutputMode = block.GetConfigParameter(DataModelStrings.TerminationOutputMode);
            // The handler covers later edits; the Init call right after applies the same rule once
            // to the current value.
            terminationOutputMode.ActionEvent += new EventHandler<ActionEventArgs>(UpdateTerminationOutputModeDependencies_ValueChecked);
            TypePlugin.InitTerminationOutputMode(terminationOutputMode);

            IConsistentValue chType = block.GetConfigParameter(DataModelStrings.ChannelType);
            // The channel type may only be Ps or PsAcIn; any change fires
            // UpdateChanneltypeDependencies.
            chType.Range = new ItemRange<string>(new[] { ChannelTypeNames.Ps, ChannelTypeNames.PsAcIn });
            chType.ActionEvent += new EventHandler<ActionEventArgs>(UpdateChanneltypeDependencies);
            // Inventory limits come from the current channel type. On first build that is the Ps
            // value committed in AddConfigParametersToBlock.
            InventoryValues invValues = new InventoryValues(chType.Value.ToString());

            string paramName = PluginValues.ConfigParameters.AveragingLevel.Name;
            IConsistentValue param = block.GetConfigParameter(DataModelStrings.PluginSection + '\\' + paramName);
            // The averaging level range is the set of AveragingLevelStates names as strings.
            param.Range = EnumOperator.GetStringItemRange<AveragingLevelStates>();

            paramName = PluginValues.ConfigParameters.Imax.Name;
            param = block.GetConfigParameter(DataModelStrings.PluginSection + '\\' + paramName);
            // Imax may range from 0 to the channel type's CurrentInMax; UpdateRanges resets this
            // bound whenever Imax or the channel type changes.
            param.Range = new MinMaxRange<double>(0.0, invValues.CurrentInMax);
            param.ActionEvent += new EventHandler<ActionEventArgs>(UpdateImaxDependencies_ValueChecked);
            param.Unit = PluginValues.ConfigParameters.Imax.Unit;

            paramName = PluginValues.ConfigParameters.Umax.Name;
            param = block.GetConfigParameter(DataModelStrings.PluginSection + '\\' + paramName);
            // Umax is bounded by the inventory voltage maximum and is made writable.
            param.Range = new MinMaxRange<double>(0.0, invValues.VoltageMax);
            param.Unit = PluginValues.ConfigParameters.Umax.Unit;
            param.ReadOnly = false;

            paramName = PluginValues.ConfigParameters.AveragingLevel.DataModelPath;
            param = block.RootNode.GetValue(paramName);
            // The check's sources are qualified with the block name. For a block named PS1, the
            // first becomes "PS1\\" followed by the AveragingLevel data model path.
            string[] sourceParameters = new string[2]{ String.Format("{0}\\{1}", block.Name, PluginValues.ConfigParameters.AveragingLevel.DataModelPath),
                                                       String.Format("{0}\\{1}", block.Name, PluginValues.ConfigParameters.Imax.DataModelPath)};
            // The check is attached to the parent node of the averaging level, so it covers both
            // sources, and the parent's check mode is set to match.
            AveragingLevelCheck currentAveragingModeCheck = new AveragingLevelCheck(param.Parent, sourceParameters);
            param.Parent.CheckMode = CheckMode.WriteActionsPriorToCommit;
            param.Parent.AddCheck(currentAveragingModeCheck);

            // Translating while processing
            AddReplaceKeysToTranslator(block.RootNode);

            // Additional information check
            // Ranges change at runtime so not capable for readonly checks
            IConsistentNode functionBlock = param.Root as IConsistentNode;

            // The function block root is passed on, and InitRanges restricts the power switch
            // initial and termination values to Off/On.
            InitRanges(functionBlock, invValues);
        }

        // Gives each valid port a potential by its type: actor ports get the Signal role and
        // sensor ports the Reference role, both under BlockExtension.SIGNALNAME. Invalid ports,
        // and ports of any other type, are left unchanged.
        internal static void AttachSignalPortPotentials(IPluginFunctionBlock block)
        {
            foreach (IPluginSignalPort singlePort in block.SignalPorts)
            {
                if (singlePort.PortState != PortStatus.Invalid)
                {
                    switch (singlePort.PortType)
                    {
                        case SignalPortType.Actor:
                            {
                                singlePort.Potential = new Potential(
                                    BlockExtension.SIGNALNAME, PinRoleValues.Signal);
                                break;
                            }
                        case SignalPortType.Sensor:
                            {
                                singlePort.Potential = new Potential(
                                    BlockExtension.SIGNALNAME, PinRoleValues.Reference);
                                break;
                            }
                    }
                }
            }
        }

        // Runs when the channel type changes in a working copy; it returns at once if the sender
        // is not an IWorkingValue. Ps removes CurrentIn from the proxy and locks the averaging
        // level. Any other type adds CurrentIn and unlocks the averaging level. Then the ports,
        // ranges and requirement tree are rebuilt for the new type.
        [ActionAttribute(ActionTarget.Commit | ActionTarget.Proxy)]
        private static void UpdateChanneltypeDependencies(object sender, ActionEventArgs e)
        {
            IWorkingValue chType = sender as IWorkingValue;

            if (null == chType)
            {
                return;
            }

            IWorkingNode root = chType.Root as IWorkingNode;
            string value = chType.Value.ToString();
            // Limits are derived from the new value, not from BlockExtension, which may still hold
            // the previous channel type at this point.
            InventoryValues invValues = new InventoryValues(value);

            IPluginFunctionBlock block = DataModelHelper.GetFunctionBlock(chType);
            IWorkingValue averagingLevel = root.GetValue(PluginValues.ConfigParameters.AveragingLevel.DataModelPath);
            if (value == ChannelTypeNames.Ps)
            {
                DeleteCurrentPortFromProxy(block);
                // Ps keeps the averaging level read-only, the same state
                // AddConfigParametersToBlock sets for the default Ps block.
                averagingLevel.ReadOnly = true;
            }
            else
            {
                AddCurrentPortToProxy(block, invValues, root);
                averagingLevel.ReadOnly = false;
            }
            // Removal must come before the additions; the reverse order would delete the freshly
            // added VBat or VRef ports along with the old ones.
            RemoveSignalPorts(block);
            AddSignalPortsToProxy(block, invValues, root);

            // Runs after CurrentIn has been added or deleted, because UpdateRanges only sets the
            // CurrentIn absolute maximum when that value exists.
            UpdateRanges(root, invValues);

            IWorkingValue currentInMax = root.GetValue(PluginValues.ConfigParameters.Imax.DataModelPath);
            // The requirement tree is rebuilt from the current Imax value and the new channel
            // type, so hardware matching follows the change.
            block.UpdateProxyConcreteRequirementTree(
                CreateAbstractRequirements(
                block.Name, currentInMax.Value, value));

            DataModelHelper.UpdateWorkingStructure(chType);
        }

        // Termination output mode On makes the power switch termination value read-only; any other
        // value makes it writable again.
        [ActionAttribute(ActionTarget.Commit | ActionTarget.Proxy)]
        private static void UpdateTerminationOutputModeDependencies_ValueChecked(object sender, ActionEventArgs e)
        {
            IWorkingValue terminationOutputMode = sender as IWorkingValue;

            if (null == terminationOutputMode)
            {
                return;
            }
            string terminationValuePath = PluginValues.FunctionPorts.PowerSwitch.TerminationValue.DataModelPath;
            if (terminationOutputMode.Value.ToString() == BinarySwitch.On.ToString())
            {
                DataModelHelper.SetValueReadOnly(terminationOutputMode, terminationValuePath, true);
            }
            else
            {
                DataModelHelper.SetValueReadOnly(terminationOutputMode, terminationValuePath, false);
            }
        }

        // Runs when Imax changes in a working copy. The channel type is taken from the block's
        // BlockExtension, so ConnectBlockToExtensions must already have run. The ranges and the
        // requirement tree are then rebuilt with the new Imax.
        [ActionAttribute(ActionTarget.Commit | ActionTarget.Proxy)]
        internal static void UpdateImaxDependencies_ValueChecked(object sender, ActionEventArgs e)
        {
            IWorkingValue iMaxValue = sender as IWorkingValue;

            if (null == iMaxValue)
            {
                return;
            }
            IPluginFunctionBlock block = DataModelHelper.GetFunctionBlock(iMaxValue);
            string channelType = ((BlockExtension)block.Extension).ChannelType;
            InventoryValues invValues = new InventoryValues(channelType);

            UpdateRanges((IWorkingNode)iMaxValue.Root, invValues);

            block.UpdateProxyConcreteRequirementTree(
                CreateAbstractRequirements(
                block.Name, iMaxValue.Value, channelType));

            DataModelHelper.UpdateWorkingStructure(iMaxValue);
        }

        // Builds a three-level tree: the block name, then a channel type subgroup, then one atomic
        // requirement named SIGNALNAME. For block PS1 with Imax 5.0, the atomic entry requires
        // PowerSwitch functionality, Out direction, a CurrentInMax of at least 5.0, and a channel
        // type equal to or containing the given type.
        internal static ResourceRequirement CreateAbstractRequirements(string blockName, object iMax, string channelType)
        {
            ResourceRequirement blckRes = new ResourceRequirement(blockName);
            ResourceRequirement chTypeRes = new ResourceRequirement(channelType);
            blckRes.AddSubgroup(chTypeRes);

            AtomicResourceRequirement arr = new AtomicResourceRequirement(BlockExtension.SIGNALNAME);
            chTypeRes.AddAtomicResourceRequirement(arr);
            arr.AddProperty(HwResourceManagement.PropertyKeys.Functionality, PropertyValues.Functionality_PowerSwitch);
            arr.AddProperty(HwResourceManagement.PropertyKeys.Direction, PropertyValues.Direction_Out);

            // Imax is passed as an object, so the comparison uses whatever type the working value
            // holds.
            RequiredProperty reqProp = new RequiredProperty(HilSystem.PropertyKeys.PowerSwitch_CurrentInMax,
                                                            iMax, RequiredProperty.GreaterOrEqual);
            arr.AddProperty(reqProp);

            reqProp = new RequiredProperty(HwResourceManagement.PropertyKeys.ChannelType, channelType, RequiredProperty.EqualsOrContains);
            arr.AddProperty(reqProp);

            return blckRes;
        }

        // Sets the defaults for a new block. The channel type is committed as Ps through a working
        // value. The averaging level is Dynamic and read-only, Imax starts at the per-channel
        // current maximum, and Umax at the inventory voltage maximum.
        private static void AddConfigParametersToBlock(IPluginFunctionBlock block)
        {
            string chType = ChannelTypeNames.Ps;
            IConsistentValue chTypeValue = block.GetConfigParameter(DataModelStrings.ChannelType);
            IWorkingValue workingValue = chTypeValue.CreateWorkingValue();
            workingValue.Value = chType;
            // The commit has to happen here, because AttachChecks later reads this value to build
            // its InventoryValues.
            workingValue.Commit();
            InventoryValues invValues = new InventoryValues(chType);

            IConsistentValue averagingLevel = block.AddOrSetConfigParameter(PluginValues.ConfigParameters.AveragingLevel.Name, AveragingLevelStates.Dynamic);
            averagingLevel.ReadOnly = true;

            block.AddOrSetConfigParameter(PluginValues.ConfigParameters.Imax.Name, invValues.CurrentInMaxPerChannel);

            block.AddOrSetConfigParameter(PluginValues.ConfigParameters.Umax.Name, invValues.VoltageMax);
        }

        // Applies the termination rule once to the current value at attach time; the handler
        // repeats the same rule for later changes.
        private static void InitTerminationOutputMode(IConsistentValue terminationOutputMode)
        {
            string terminationValuePath = PluginValues.FunctionPorts.PowerSwitch.TerminationValue.DataModelPath;
            if (terminationOutputMode.Value.ToString() == BinarySwitch.On.ToString())
            {
                DataModelHelper.SetValueReadOnly(terminationOutputMode, terminationValuePath, true);
            }
            else
            {
                DataModelHelper.SetValueReadOnly(terminationOutputMode, terminationValuePath, false);
            }
        }

        // Disables the power switch user minimum and maximum, which are addressed relative to the
        // user range checking value.
        private static void InitUserRangeChecking(IConsistentValue userRangeChecking)
        {
            string minPath = PluginValues.FunctionPorts.PowerSwitch.UserMinimumValue.DataModelPath;
            string maxPath = PluginValues.FunctionPorts.PowerSwitch.UserMaximumValue.DataModelPath;

            DataModelHelper.SetValueEnabled(userRangeChecking, minPath, false);
            DataModelHelper.SetValueEnabled(userRangeChecking, maxPath, false);
        }

        // Restricts the power switch initial and termination values to the two BinarySwitch
        // states, Off and On.
        private static void InitRanges(IConsistentNode root, InventoryValues invValues)
        {
            #region RangeDependencies

            string paramPath = PluginValues.ConfigParameters.Imax.DataModelPath;
            IConsistentValue currentInMax = root.GetValue(paramPath);
            string initCurrIn = PluginValues.FunctionPorts.CurrentIn.InitialValue.DataModelPath;
            string initPSValue = PluginValues.FunctionPorts.PowerSwitch.InitialValue.DataModelPath;
            string termPSValue = PluginValues.FunctionPorts.PowerSwitch.TerminationValue.DataModelPath;

            IConsistentValue initPSValueVal = root.GetValue(initPSValue);
            IConsistentValue termPSValueVal = root.GetValue(termPSValue);
            initPSValueVal.Range = new ItemRange<long>(new[] { (long)BinarySwitch.Off, (long)BinarySwitch.On });
            termPSValueVal.Range = new ItemRange<long>(new[] { (long)BinarySwitch.Off, (long)BinarySwitch.On });
            IConsistentValue initCurrInVal;
            // Guards the case where there is no CurrentIn initial value, such as a Ps block, which
            // never gets the CurrentIn signal.
            if (root.TryGetValue(initCurrIn, out initCurrInVal))
            {
                PluginHelper.GetCountOfRequiredChannels((double)currentInMax.Value, invValues);
            }
            #endregion
        }

        // Resets the Imax range for the channel type. If a CurrentIn port exists, it also sets the
        // port's absolute maximum from the number of channels Imax needs. One channel gives the
        // per-channel maximum; more channels give count × doubling factor × per-channel maximum.
        private static void UpdateRanges(IWorkingNode root, InventoryValues invValues)
        {
            #region RangeDependencies

            string paramPath = PluginValues.ConfigParameters.Imax.DataModelPath;
            IWorkingValue iMax = root.GetValue(paramPath);
            iMax.Range = new MinMaxRange<double>(0.0, invValues.CurrentInMax);

            string initCurrIn = PluginValues.FunctionPorts.CurrentIn.InitialValue.DataModelPath;
            IWorkingValue initCurrInVal;
            if (root.TryGetValue(initCurrIn, out initCurrInVal))
            {
                double requiredCurrentAbsMax;
                int requiredChannelCount = PluginHelper.GetCountOfRequiredChannels((double)iMax.Value, invValues);
                if (requiredChannelCount == 1)
                {
                    requiredCurrentAbsMax = invValues.CurrentInMaxPerChannel;
                }
                else
                {
                    // If CurrentInMaxPerChannel were 10 and ChannelDoublingFactor 0.9, a count of
                    // 3 gives 3 × 0.9 × 10 = 27.
                    requiredCurrentAbsMax = requiredChannelCount * invValues.ChannelDoublingFactor * invValues.CurrentInMaxPerChannel;
                }
                IWorkingValue rangeMax = root.GetValue(PluginValues.FunctionPorts.CurrentIn.AbsoluteMax.DataModelPath);
                rangeMax.Value = requiredCurrentAbsMax;
            }
            #endregion
        }

        // Registers translator replace keys for four power switch values: the initial value, the
        // termination value, the range minimum and the range maximum.
        private static void AddReplaceKeysToTranslator(IConsistentNode root)
        {
            #region ReplaceKeys
            string paramPath = PluginValues.FunctionPorts.PowerSwitch.InitialValue.DataModelPath;
            IConsistentValue param = root.GetValue(paramPath);
            DataModelHelper.AddTranslatorValueKeyReplaceKey(param, "Value_PowerSwitchInitialValue");
            paramPath = PluginValues.FunctionPorts.PowerSwitch.TerminationValue.DataModelPath;
            param = root.GetValue(paramPath);
            DataModelHelper.AddTranslatorValueKeyReplaceKey(param, "Value_PowerSwitchTerminationValue");
            paramPath = PluginValues.FunctionPorts.PowerSwitch.AbsoluteMin.DataModelPath;
            param = root.GetValue(paramPath);
            DataModelHelper.AddTranslatorValueKeyReplaceKey(param, "Value_PowerSwitchRangeMin");
            paramPath = PluginValues.FunctionPorts.PowerSwitch.AbsoluteMax.DataModelPath;
            param = root.GetValue(paramPath);
            DataModelHelper.AddTranslatorValueKeyReplaceKey(param, "Value_PowerSwitchRangeMax");
            #endregion
        }

        // Deletes CurrentIn only from the proxy, through the PowerSwitch function that
        // AddBlockStructure created.
        private static void DeleteCurrentPortFromProxy(IPluginFunctionBlock block)
        {
            IPluginFunction functionPs = (IPluginFunction)block.GetSubElement(PluginValues.Functions.PowerSwitch.Name);
            functionPs.DeleteFromProxyFunctionSignal(block.ProxyManager, PluginValues.FunctionPorts.CurrentIn.Name);
        }

        // Adds CurrentIn to the proxy with its last numeric argument set to the channel type's
        // per-channel maximum. Its port configuration parameters are then managed, and its user
        // minimum, user maximum and termination value are disabled.
        private static void AddCurrentPortToProxy(IPluginFunctionBlock block, InventoryValues invValues, IWorkingNode root)
        {
            IPluginFunction functionPs = (IPluginFunction)block.GetSubElement(PluginValues.Functions.PowerSwitch.Name);
            IPluginFunctionSignal currentIn = functionPs.AddToProxyNewFunctionSignal(block.ProxyManager, 
                                          PluginValues.FunctionPorts.CurrentIn.Name, 
                                          PluginValues.FunctionPorts.CurrentIn.FlowDirection,
                                          PluginValues.FunctionPorts.CurrentIn.DataType,
                                          0.0, 1.0, 0.0, invValues.CurrentInMaxPerChannel,
                                          PluginValues.FunctionPorts.CurrentIn.Unit,
                                          PluginValues.FunctionPorts.CurrentIn.SortingValue);
            currentIn.ManagePortConfigurationParams(block.ProxyManager);

            IWorkingValue userRangeChecking = root.GetValue(PluginValues.ConfigParameters.UserRangeChecking.DataModelPath);

            DataModelHelper.SetValueEnabled(userRangeChecking,
                PluginValues.FunctionPorts.CurrentIn.UserMinimumValue.DataModelPath, false);
            DataModelHelper.SetValueEnabled(userRangeChecking,
                PluginValues.FunctionPorts.CurrentIn.UserMaximumValue.DataModelPath, false);
            DataModelHelper.SetValueEnabled(userRangeChecking,
                PluginValues.FunctionPorts.CurrentIn.TerminationValue.DataModelPath, false);
        }

        // Rebuilds the actor and sensor ports for the channel type: VBatPs and VRefPs for Ps, VBat
        // and VRef for any other type. It repeats on the working root what AddSignalPorts and
        // AttachSignalPortPotentials do at build time. In both branches, the FIU channel type and
        // the units come from the VBatPs entries.
        private static void AddSignalPortsToProxy(IPluginFunctionBlock block, InventoryValues invValues, IWorkingNode root)
        {
            // COS VAR_BEGIN
            IPluginSignalPort cosVarPort;
            IWorkingValue maxCurrCosVar, ratedCurrRelCosVar;

            // The branch chooses both the port and the two current values that belong to it, so
            // the settings below apply to the matching port.
            if (invValues.ChannelType.Name == ChannelTypeNames.Ps)
            {
                cosVarPort = block.AddToProxyNewSignalPort(PluginValues.SignalPorts.VBatPs.Name,
                                              PluginValues.SignalPorts.VBatPs.OwnType,
                                              PluginValues.SignalPorts.VBatPs.FlowDirection,
                                              PluginValues.SignalPorts.VBatPs.SortingValue,
                                              SignalPortType.Actor);
                maxCurrCosVar = root.GetValue(PluginValues.SignalPorts.VBatPs.EFuseMaxRMSCurrent.DataModelPath);
                ratedCurrRelCosVar = root.GetValue(PluginValues.SignalPorts.VBatPs.RatedCurrentRel.DataModelPath);
            }
            else
            {
                cosVarPort = block.AddToProxyNewSignalPort(PluginValues.SignalPorts.VBat.Name,
                                              PluginValues.SignalPorts.VBat.OwnType,
                                              PluginValues.SignalPorts.VBat.FlowDirection,
                                              PluginValues.SignalPorts.VBat.SortingValue,
                                              SignalPortType.Actor);
                maxCurrCosVar = root.GetValue(PluginValues.SignalPorts.VBat.EFuseMaxRMSCurrent.DataModelPath);
                ratedCurrRelCosVar = root.GetValue(PluginValues.SignalPorts.VBat.RatedCurrentRel.DataModelPath);
            }
            // Isolation Validation
            cosVarPort.Potential = new Potential(
                BlockExtension.SIGNALNAME, PinRoleValues.Signal);
            // add fiu configuration
            // for differential input
            cosVarPort.AddToProxyFIUConfiguration(block.ProxyManager, PluginValues.SignalPorts.VBatPs.PotentialFIUChannelType );

            // clear false combinations
            // due to Difference Input
            String verifFormat = "OuterPorts\\" + cosVarPort.Name + "\\ConfigParameters\\FIU\\{0}";

            // The same six FIU options as in AddSignalPorts are forced off. Here it goes through
            // the working-tree overload, because this runs inside a handler.
            SetFiuValue(root, String.Format(verifFormat, "OpenCircuit"), false);
            SetFiuValue(root, String.Format(verifFormat, "ShortenToGND"), false);
            SetFiuValue(root, String.Format(verifFormat, "ShortenToVBAT"), false);
            SetFiuValue(root, String.Format(verifFormat, "ShortenToActorPins"), false);
            SetFiuValue(root, String.Format(verifFormat, "ShortenToBusPins"), false);
            SetFiuValue(root, String.Format(verifFormat, "ShortenToSensorPins"), false);

            // rated current relation to max rms all channels
            maxCurrCosVar.Unit = PluginValues.SignalPorts.VBatPs.EFuseMaxRMSCurrent.Unit;
            maxCurrCosVar.Enabled = false;
            ratedCurrRelCosVar.Unit = PluginValues.SignalPorts.VBatPs.RatedCurrentRel.Unit;
            ratedCurrRelCosVar.Enabled = false;
            // COS VAR_END

            // Vref signalport is not automatically added to characteristic simplification groups
            if (invValues.ChannelType.Name == ChannelTypeNames.Ps)
            {
                cosVarPort = block.AddToProxyNewSignalPort(PluginValues.SignalPorts.VRefPs.Name,
                                              PluginValues.SignalPorts.VRefPs.OwnType,
                                              PluginValues.SignalPorts.VRefPs.FlowDirection,
                                              PluginValues.SignalPorts.VRefPs.SortingValue,
                                              SignalPortType.Sensor);
            }
            else
            {
                cosVarPort = block.AddToProxyNewSignalPort(PluginValues.SignalPorts.VRef.Name,
                                              PluginValues.SignalPorts.VRef.OwnType,
                                              PluginValues.SignalPorts.VRef.FlowDirection,
                                              PluginValues.SignalPorts.VRef.SortingValue,
                                              SignalPortType.Sensor);
            }
            // Isolation Validation for Sensor Port
            cosVarPort.Potential = new Potential(
                BlockExtension.SIGNALNAME, PinRoleValues.Reference);
        }

        // Collects the outer port names from a new working copy of the proxy and deletes each one
        // from the proxy. The loop walks the copied array, not the live Names collection.
        private static void RemoveSignalPorts(IPluginFunctionBlock block)
        {
            IWorkingNode root = block.ProxyManager.CreateWorking() as IWorkingNode;
            IWorkingNode signalPorts = root.GetNode(DataModelStrings.OuterPorts);
            string[] tmpPorts = new string[signalPorts.Names.Count];
            signalPorts.Names.CopyTo(tmpPorts, 0);
            foreach (string name in tmpPorts)
            {
                block.DeleteFromProxySignalPort(name);
            }
        }
        #endregion
    }
}
