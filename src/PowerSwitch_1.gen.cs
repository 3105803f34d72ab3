namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch {
    
    /// <summary>
    /// PortStates of the functions
    /// </summary>
    /// <remarks>
    /// <para type="description">
    /// This enumeration type holds the state of a port.
    /// It is used inside a SmartHIL function.
    /// The following table lists all possible states.
    /// <list type="table">
    /// <listheader>
    /// <term>State</term>
    /// <description>Description</description>
    /// </listheader>
    /// <item>
    /// <term>Ok</term>
    /// <description>The port is used.</description>
    /// </item>
    /// <item>
    /// <term> Simulated</term>
    /// <description>The port is used by a model function. It is also possible that the port state is Simulated and the are no connections.</description>
    /// </item>
    /// <item>
    /// <term>Unused</term>
    /// <description>The port is not used.</description>
    /// </item>
    /// </list>
    /// </para>
    /// </remarks>
    internal enum FunctionPortState {
        
        /// <summary>
        /// Function port is OK
        /// </summary>
        Ok = 0,
        
        /// <summary>
        /// Function port State is simulated
        /// </summary>
        Simulated = 1,
        
        /// <summary>
        /// Function port is unused
        /// </summary>
        Unused = 2,
    }
    
    /// <summary>
    /// PowerSwitchStates of the function
    /// </summary>
    /// <remarks>
    /// <para type="description">
    /// This enumeration type holds the power switch state.
    /// Possible states are "Off" or "On".
    /// </para>
    /// </remarks>
    internal enum PowerSwitchStates : uint {
        
        /// <summary>
        /// on PowerSwitch State
        /// </summary>
        on = 1,
        
        /// <summary>
        /// off PowerSwitch State
        /// </summary>
        off = 0,
    }
}
