/*
 * Central table of names, data model paths, sort orders, flow directions, units and data types for
 * the power switch plug-in, grouped into nested structs that serve only as holders for static
 * members. Paths are built by joining segments with a backslash, and nested paths are derived from
 * the path property of their parent, so changing a parent name or path changes every path built on
 * it. Signal port names join a fixed prefix with a ChannelTypeNames value, and
 * LondonSupportMigrationProvider renames stored ports into that same form, so the two must stay in
 * step. Many getters carry DebuggerStepThrough, so the debugger steps over these constant lookups.
 */
using System;
using System.Diagnostics;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;

namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch
{
    internal static class PluginValues
    {
        /// <summary>
        /// This is the only group here that uses a const field; every other value is a static
        /// property.
        /// </summary>
        internal struct TypePlugin
        {
            /// <summary>
            /// The system name of the plug-in; an attribute argument, so a constant.
            /// </summary>
            internal const string SmartHil = "SmartHil";
        }

        /// <summary>
        /// Paths of the plug-in's configuration parameters. ChannelType and UserRangeChecking sit
        /// directly under the ConfigParameters node, while Imax and AveragingLevel sit one level
        /// deeper, inside the plugin section.
        /// </summary>
        internal struct ConfigParameters
        {
            /// <summary>
            /// This relative path is shared by Imax, AveragingLevel and the VBat port parameters;
            /// for example, Imax.DataModelPath yields ConfigParameters\PluginSection\Imax.
            /// </summary>
            internal static string PluginSectionPath
            {
                get { return "ConfigParameters\\PluginSection"; }
            }

            /// <summary>
            /// Its name comes from the shared DataModelStrings table. AveragingLevelCheck reads
            /// DataModelPath from the root node to get the channel type name that it passes to
            /// InventoryValues.
            /// </summary>
            internal struct ChannelType
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return DataModelStrings.ChannelType; }
                }

                /// <summary>
                /// Joins DataModelStrings.ConfigParameters and the name with a backslash, so unlike
                /// Imax this path does not go through the plugin section.
                /// </summary>
                internal static string DataModelPath
                {
                    [DebuggerStepThrough]
                    get { return DataModelStrings.ConfigParameters + "\\" + Name; }
                }
            }

            /// <summary>
            /// Built the same way as ChannelType: a shared data model name placed directly under
            /// the configuration parameters.
            /// </summary>
            internal struct UserRangeChecking
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return DataModelStrings.UserRangeChecking; }
                }

                internal static string DataModelPath
                {
                    [DebuggerStepThrough]
                    get { return DataModelStrings.ConfigParameters + "\\" + Name; }
                }
            }

            /// <summary>
            /// The maximum current parameter, in amperes. AveragingLevelCheck converts its value to
            /// a double to work out how many hardware channels are required.
            /// </summary>
            internal struct Imax
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "Imax"; }
                }

                internal static string DataModelPath
                {
                    [DebuggerStepThrough]
                    get { return PluginValues.ConfigParameters.PluginSectionPath + "\\" + Name; }
                }

                internal static string Unit
                {
                    [DebuggerStepThrough]
                    get { return "A"; }
                }
            }

            /// <summary>
            /// Has a name and a unit but, unlike Imax, no DataModelPath.
            /// </summary>
            internal struct Umax
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "Umax"; }
                }

                internal static string Unit
                {
                    [DebuggerStepThrough]
                    get { return "V"; }
                }
            }

            /// <summary>
            /// Its path resolves to ConfigParameters\PluginSection\AveragingLevel.
            /// </summary>
            internal struct AveragingLevel
            {
                internal static string Name
                {
                    get { return "AveragingLevel"; }
                }

                internal static string DataModelPath
                {
                    get { return PluginValues.ConfigParameters.PluginSectionPath + "\\" + Name; }
                }
            }
        }

        /// <summary>
        /// Outer signal ports in two sets: VBat and VRef carry the PsAcIn suffix, while VBatPs and
        /// VRefPs carry the Ps suffix. Their SortingValue order is 0, 2, 3 and 4.
        /// </summary>
        internal struct SignalPorts
        {
            #region VBat
            
            /// <summary>
            /// Input port of the PsAcIn set. Its name is the same string that
            /// LondonSupportMigrationProvider produces when it appends ChannelTypeNames.PsAcIn to a
            /// stored port name.
            /// </summary>
            internal struct VBat
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "PowerSwitch_VBat" + ChannelTypeNames.PsAcIn; }
                }

                internal static string OwnType
                {
                    [DebuggerStepThrough]
                    get { return "Device"; }
                }

                internal static int SortingValue
                {
                    [DebuggerStepThrough]
                    get { return 0; }
                }

                internal static SignalFlowDirection FlowDirection
                {
                    [DebuggerStepThrough]
                    get { return SignalFlowDirection.Input; }
                }

                /// <summary>
                /// A parameter inside this port's plugin section; unlike the VBatPs version, it has
                /// no Unit property.
                /// </summary>
                internal struct EFuseMaxRMSCurrent
                {
                    internal static string Name
                    {
                        get { return DataModelStrings.EFuseMaxRMSCurrent; }
                    }

                    internal static string DataModelPath
                    {
                        // The path is OuterPorts, the port name, the plugin section path and the
                        // parameter name, joined by backslashes.
                        get { return "OuterPorts\\"
                            + PluginValues.SignalPorts.VBat.Name + "\\"
                            + PluginValues.ConfigParameters.PluginSectionPath + "\\"
                            + PluginValues.SignalPorts.VBat.EFuseMaxRMSCurrent.Name;  }
                    }
                }

                /// <summary>
                /// Uses the same path layout as EFuseMaxRMSCurrent. During migration,
                /// LondonSupportMigrationProvider sets the Enabled attribute of each signal port's
                /// RatedCurrentRel element to False.
                /// </summary>
                internal struct RatedCurrentRel
                {
                    internal static string Name
                    {
                        get { return DataModelStrings.RatedCurrentRel; }
                    }

                    internal static string DataModelPath
                    {
                        get
                        {
                            return "OuterPorts\\"
                            + PluginValues.SignalPorts.VBat.Name + "\\"
                            + PluginValues.ConfigParameters.PluginSectionPath + "\\"
                            + PluginValues.SignalPorts.VBat.RatedCurrentRel.Name;
                        }
                    }
                }
            }
            
            #endregion

            #region VRef
            
            /// <summary>
            /// Reference port of the PsAcIn set, sorted at 2, after VBat at 0.
            /// </summary>
            internal struct VRef
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "PowerSwitch_VRef" + ChannelTypeNames.PsAcIn; }
                }

                internal static string OwnType
                {
                    [DebuggerStepThrough]
                    get { return "Device"; }
                }

                internal static int SortingValue
                {
                    [DebuggerStepThrough]
                    get { return 2; }
                }

                /// <summary>
                /// Flagged as Reference, like VRefPs, while both VBat ports are Input.
                /// </summary>
                internal static SignalFlowDirection FlowDirection
                {
                    [DebuggerStepThrough]
                    get { return SignalFlowDirection.Reference; }
                }
            }

            #endregion

            #region Ps_VBat

            /// <summary>
            /// Counterpart of VBat for the Ps channel type, sorted at 3. It is the only port here
            /// that declares a potential FIU channel type.
            /// </summary>
            internal struct VBatPs
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "PowerSwitch_VBat" + ChannelTypeNames.Ps; }
                }

                internal static string OwnType
                {
                    [DebuggerStepThrough]
                    get { return "Device"; }
                }

                internal static int SortingValue
                {
                    [DebuggerStepThrough]
                    get { return 3; }
                }

                internal static SignalFlowDirection FlowDirection
                {
                    [DebuggerStepThrough]
                    get { return SignalFlowDirection.Input; }
                }

                /// <summary>
                /// FIU channel type of the differential VBat input.
                /// </summary>
                internal static FIUChannelType PotentialFIUChannelType
                {
                    [DebuggerStepThrough]
                    get { return FIUChannelType.Differential; }
                }

                /// <summary>
                /// Uses the same path layout as the VBat version, but also gives a unit of amperes.
                /// </summary>
                internal struct EFuseMaxRMSCurrent
                {
                    internal static string Name
                    {
                        get { return DataModelStrings.EFuseMaxRMSCurrent; }
                    }

                    internal static string DataModelPath
                    {
                        get
                        {
                            return "OuterPorts\\"
                            + PluginValues.SignalPorts.VBatPs.Name + "\\"
                            + PluginValues.ConfigParameters.PluginSectionPath + "\\"
                            + PluginValues.SignalPorts.VBatPs.EFuseMaxRMSCurrent.Name;
                        }
                    }

                    internal static string Unit
                    {
                        get { return "A"; }
                    }
                }

                /// <summary>
                /// Relative rated current under the VBatPs port, given in percent.
                /// </summary>
                internal struct RatedCurrentRel
                {
                    internal static string Name
                    {
                        get { return DataModelStrings.RatedCurrentRel; }
                    }

                    internal static string DataModelPath
                    {
                        get
                        {
                            return "OuterPorts\\"
                            + PluginValues.SignalPorts.VBatPs.Name + "\\"
                            + PluginValues.ConfigParameters.PluginSectionPath + "\\"
                            + PluginValues.SignalPorts.VBatPs.RatedCurrentRel.Name;
                        }
                    }

                    internal static string Unit
                    {
                        get { return "%"; }
                    }
                }
            }

            #endregion

            #region Ps_VRef

            /// <summary>
            /// Reference port of the Ps set, sorted last at 4.
            /// </summary>
            internal struct VRefPs
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "PowerSwitch_VRef" + ChannelTypeNames.Ps; }
                }

                internal static string OwnType
                {
                    [DebuggerStepThrough]
                    get { return "Device"; }
                }

                internal static int SortingValue
                {
                    [DebuggerStepThrough]
                    get { return 4; }
                }

                internal static SignalFlowDirection FlowDirection
                {
                    [DebuggerStepThrough]
                    get { return SignalFlowDirection.Reference; }
                }
            }

            #endregion
        }

        /// <summary>
        /// Function nodes. The single PowerSwitch function provides the Functions\PowerSwitch root
        /// from which both function port paths are built.
        /// </summary>
        internal struct Functions
        {
            internal struct PowerSwitch
            {
                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "PowerSwitch"; }
                }

                internal static int SortingValue
                {
                    [DebuggerStepThrough]
                    get { return 0; }
                }

                internal static string DataModelPath
                {
                    [DebuggerStepThrough]
                    get { return "Functions\\" + Name; }
                }
            }
        }

        /// <summary>
        /// Inner ports of the PowerSwitch function: PowerSwitch is a UInt32 input and CurrentIn is
        /// a dsfloat output in amperes. Each port has the same six parameter paths under its
        /// ConfigParameters node, with the two user range limits placed one level deeper under
        /// UserRange.
        /// </summary>
        internal struct FunctionPorts
        {
            #region Power Switch
            
            internal struct PowerSwitch
            {
                #region properties

                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "PowerSwitch"; }
                }

                internal static int SortingValue
                {
                    [DebuggerStepThrough]
                    get { return 0; }
                }

                internal static string DataModelPath
                {
                    // For example, this resolves to Functions\PowerSwitch\InnerPorts\PowerSwitch.
                    [DebuggerStepThrough]
                    get { return PluginValues.Functions.PowerSwitch.DataModelPath + "\\InnerPorts\\" + Name; }
                }

                internal static SignalFlowDirection FlowDirection
                {
                    [DebuggerStepThrough]
                    get { return SignalFlowDirection.Input; }
                }

                /// <summary>
                /// Data type of the function port.
                /// </summary>
                internal static String DataType
                {
                    [DebuggerStepThrough]
                    get { return "UInt32"; }
                }

                /// <summary>
                /// Unit of function port.
                /// </summary>
                internal static String Unit
                {
                    [DebuggerStepThrough]
                    get { return ""; }
                }
                #endregion

                internal struct InitialValue
                {
                    internal static string Name
                    {
                        get { return "InitialValue"; }
                    }

                    internal static string DataModelPath
                    {
                        // Resolves to
                        // Functions\PowerSwitch\InnerPorts\PowerSwitch\ConfigParameters\InitialValue.
                        get { return FunctionPorts.PowerSwitch.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }

                internal struct UserMinimumValue
                {
                    internal static string Name
                    {
                        get { return "UserMinimumValue"; }
                    }

                    internal static string DataModelPath
                    {
                        // UserRange adds one more level:
                        // ...\ConfigParameters\UserRange\UserMinimumValue.
                        get { return FunctionPorts.PowerSwitch.DataModelPath + "\\ConfigParameters\\UserRange\\" + Name; }
                    }
                }

                internal struct UserMaximumValue
                {
                    internal static string Name
                    {
                        get { return "UserMaximumValue"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return FunctionPorts.PowerSwitch.DataModelPath + "\\ConfigParameters\\UserRange\\" + Name; }
                    }
                }

                internal struct TerminationValue
                {
                    internal static string Name
                    {
                        get { return "TerminationValue"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return FunctionPorts.PowerSwitch.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }

                internal struct AbsoluteMin
                {
                    internal static string Name
                    {
                        get { return "AbsoluteMin"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return FunctionPorts.PowerSwitch.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }

                internal struct AbsoluteMax
                {
                    internal static string Name
                    {
                        get { return "AbsoluteMax"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return FunctionPorts.PowerSwitch.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }
            }
            
            #endregion

            #region Current In

            /// <summary>
            /// Output port sorted after the PowerSwitch port. FcnPortMigrationProvider looks up a
            /// stored node by this Name under FunctionSignals, so renaming it changes which node
            /// that migration finds.
            /// </summary>
            internal struct CurrentIn
            {
                #region properties

                internal static string Name
                {
                    [DebuggerStepThrough]
                    get { return "CurrentIn"; }
                }

                internal static int SortingValue
                {
                    [DebuggerStepThrough]
                    get { return 1; }
                }

                internal static string DataModelPath
                {
                    // Here Functions resolves to PluginValues.Functions, the same function path
                    // that the PowerSwitch port spells out in full.
                    [DebuggerStepThrough]
                    get { return Functions.PowerSwitch.DataModelPath + "\\InnerPorts\\" + Name; }
                }

                internal static SignalFlowDirection FlowDirection
                {
                    [DebuggerStepThrough]
                    get { return SignalFlowDirection.Output; }
                }
                
                /// <summary>
                /// Data type of the function port.
                /// </summary>
                internal static String DataType
                {
                    [DebuggerStepThrough]
                    get { return "dsfloat"; }
                }

                /// <summary>
                /// Unit of function port.
                /// </summary>
                internal static String Unit
                {
                    [DebuggerStepThrough]
                    get { return "A"; }
                }
                #endregion

                internal struct InitialValue
                {
                    internal static string Name
                    {
                        get { return "InitialValue"; }
                    }

                    internal static string DataModelPath
                    {
                        // The nested structs build on CurrentIn.DataModelPath, the enclosing
                        // port's path, so these paths follow any change to that port path.
                        get { return CurrentIn.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }

                internal struct UserMinimumValue
                {
                    internal static string Name
                    {
                        get { return "UserMinimumValue"; }
                    }

                    internal static string DataModelPath
                    {
                        // For example,
                        // Functions\PowerSwitch\InnerPorts\CurrentIn\ConfigParameters\UserRange\UserMinimumValue.
                        get { return CurrentIn.DataModelPath + "\\ConfigParameters\\UserRange\\" + Name; }
                    }
                }

                internal struct UserMaximumValue
                {
                    internal static string Name
                    {
                        get { return "UserMaximumValue"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return CurrentIn.DataModelPath + "\\ConfigParameters\\UserRange\\" + Name; }
                    }
                }

                internal struct TerminationValue
                {
                    internal static string Name
                    {
                        get { return "TerminationValue"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return CurrentIn.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }

                internal struct AbsoluteMin
                {
                    internal static string Name
                    {
                        get { return "AbsoluteMin"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return CurrentIn.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }

                internal struct AbsoluteMax
                {
                    internal static string Name
                    {
                        get { return "AbsoluteMax"; }
                    }

                    internal static string DataModelPath
                    {
                        get { return CurrentIn.DataModelPath + "\\ConfigParameters\\" + Name; }
                    }
                }
            }

            #endregion
        }
    }
}
