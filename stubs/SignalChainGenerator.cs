// Stand-in of the host program's plug-in API: the signal chain generator that build participants
// register with and write their I/O code through, and the host's status messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SystemConfiguration;

namespace torneTec.HostCoreServer.SignalChainGenerator
{
    /// <summary>
    /// Writes code; the parameters are an output variable and input variables.
    /// </summary>
    public delegate string TransferFunction(string outParameter, string[] inParameter);

    public enum SCGPortDirection
    {
        Input,
        Output
    }

    public enum CCodeSection
    {
        GlobalVariables
    }

    public enum AccessVarType
    {
        ReadWrite
    }

    public interface IParticipant
    {
        bool Enabled { get; }

        void CleanUp(bool AbortionFlag);
    }

    public interface IBuildParticipant : IParticipant
    {
        void InitializeLocal();

        void InitializeGlobal();

        void CreateCodeGenModel();

        void FinishIOCodeGen();

        void InitializeFinish();
    }

    public interface IMakeParticipant : IParticipant
    {
        void ProvideMakePhaseData();
    }

    /// <summary>
    /// A transfer function added to the generator.
    /// </summary>
    public class TransferFunctionEntry
    {
        public string Name { get; set; }

        public string Hook { get; set; }

        public TransferFunction Function { get; set; }
    }

    /// <summary>
    /// The description of a model variable that a transfer function reads or writes.
    /// </summary>
    public class VariableDescription
    {
        public string TransferFunctionName { get; set; }

        public SCGPortDirection Direction { get; set; }

        public string[] ModelPortIds { get; set; }
    }

    /// <summary>
    /// An exported variable.
    /// </summary>
    public class VarExportDescription
    {
        public string Variable { get; set; }

        public AccessVarType Access { get; set; }

        public string DataType { get; set; }

        public StructureInformation Structure { get; set; }

        public object TranslatableEntity { get; set; }

        public object Range { get; set; }
    }

    /// <summary>
    /// Collects exported variables.
    /// </summary>
    public class VariableAgent
    {
        public List<VarExportDescription> Exports { get; } = new List<VarExportDescription>();

        public VarExportDescription AddVarExportDescription(string variable, AccessVarType access, string dataType, StructureInformation structure)
        {
            VarExportDescription description = new VarExportDescription
            {
                Variable = variable,
                Access = access,
                DataType = dataType,
                Structure = structure
            };
            this.Exports.Add(description);
            return description;
        }
    }

    public interface ISignalChainGenerator
    {
        string ApplicationPointerName { get; }

        VariableAgent Agent { get; }

        void UnregisterBuildParticipant(IBuildParticipant participant);

        void UnregisterMakeParticipant(IMakeParticipant participant);

        string AddTransferFunction(string name, object context, TransferFunction transferFunction);

        void AddVariableDescription(string group, bool isTunable, string transferFunctionName, string portId, SCGPortDirection direction,
            string dataType, int width, double scale, double offset, double min, double max, string[] modelPortIds);

        void AddImport(string header);

        string AddGlobalVariable(string name, string dataType, int count, bool isStatic);

        string AddGlobalVariable(string name, string dataType, int count, bool isStatic, bool isTunable);

        uint AddResourceEntry(string entry);

        void AddCodeFragment(string fragment, CCodeSection section);

        void AddModuleLibrary(string library);
    }

    /// <summary>
    /// The signal chain generator of one application: its participants and what they add in a
    /// build.
    /// </summary>
    public class SignalChainGeneratorService : ISignalChainGenerator
    {
        public SignalChainGeneratorService(string applicationId)
        {
            this.ApplicationPointerName = "p" + applicationId;
        }

        public string ApplicationPointerName { get; }

        public VariableAgent Agent { get; private set; } = new VariableAgent();

        public List<IBuildParticipant> BuildParticipants { get; } = new List<IBuildParticipant>();

        public List<IMakeParticipant> MakeParticipants { get; } = new List<IMakeParticipant>();

        public List<string> Imports { get; } = new List<string>();

        public List<string> GlobalVariables { get; } = new List<string>();

        public List<string> CodeFragments { get; } = new List<string>();

        public List<string> ResourceEntries { get; } = new List<string>();

        public List<TransferFunctionEntry> TransferFunctions { get; } = new List<TransferFunctionEntry>();

        public List<VariableDescription> VariableDescriptions { get; } = new List<VariableDescription>();

        public List<string> ModuleLibraries { get; } = new List<string>();

        /// <summary>
        /// Forgets what an earlier build added.
        /// </summary>
        public void Reset()
        {
            this.Agent = new VariableAgent();
            this.Imports.Clear();
            this.GlobalVariables.Clear();
            this.CodeFragments.Clear();
            this.ResourceEntries.Clear();
            this.TransferFunctions.Clear();
            this.VariableDescriptions.Clear();
            this.ModuleLibraries.Clear();
        }

        public void UnregisterBuildParticipant(IBuildParticipant participant)
        {
            this.BuildParticipants.Remove(participant);
        }

        public void UnregisterMakeParticipant(IMakeParticipant participant)
        {
            this.MakeParticipants.Remove(participant);
        }

        /// <summary>
        /// Adds a transfer function for a hook or a model port; returns its unique name.
        /// </summary>
        public string AddTransferFunction(string name, object context, TransferFunction transferFunction)
        {
            string uniqueName = name + "_TF" + (this.TransferFunctions.Count + 1);
            this.TransferFunctions.Add(new TransferFunctionEntry { Name = uniqueName, Hook = name, Function = transferFunction });
            return uniqueName;
        }

        public void AddVariableDescription(string group, bool isTunable, string transferFunctionName, string portId, SCGPortDirection direction,
            string dataType, int width, double scale, double offset, double min, double max, string[] modelPortIds)
        {
            this.VariableDescriptions.Add(new VariableDescription
            {
                TransferFunctionName = transferFunctionName,
                Direction = direction,
                ModelPortIds = modelPortIds
            });
        }

        public void AddImport(string header)
        {
            if (!this.Imports.Contains(header))
            {
                this.Imports.Add(header);
            }
        }

        public string AddGlobalVariable(string name, string dataType, int count, bool isStatic)
        {
            return this.AddGlobalVariable(name, dataType, count, isStatic, false);
        }

        /// <summary>
        /// Declares a global variable (an array where count is over 1); returns its name.
        /// </summary>
        public string AddGlobalVariable(string name, string dataType, int count, bool isStatic, bool isTunable)
        {
            string declaration = (isStatic ? "static " : string.Empty) + dataType.Trim() + " " + name
                + (count > 1 ? "[" + count.ToString(CultureInfo.InvariantCulture) + "]" : string.Empty) + ";";
            this.GlobalVariables.Add(declaration + (isTunable ? " /* tunable */" : string.Empty));
            return name;
        }

        /// <summary>
        /// Adds an entry to the resource map; returns its 1-based index.
        /// </summary>
        public uint AddResourceEntry(string entry)
        {
            this.ResourceEntries.Add(entry);
            return (uint)this.ResourceEntries.Count;
        }

        public void AddCodeFragment(string fragment, CCodeSection section)
        {
            this.CodeFragments.Add(fragment);
        }

        public void AddModuleLibrary(string library)
        {
            if (!this.ModuleLibraries.Contains(library))
            {
                this.ModuleLibraries.Add(library);
            }
        }
    }

    /// <summary>
    /// The signal chain generators, one an application.
    /// </summary>
    public static class SignalChainGeneratorAccess
    {
        private static readonly Dictionary<string, SignalChainGeneratorService> Generators = new Dictionary<string, SignalChainGeneratorService>();

        /// <summary>
        /// The generator of the application, created on first use.
        /// </summary>
        public static SignalChainGeneratorService GetGenerator(string applicationId)
        {
            lock (Generators)
            {
                SignalChainGeneratorService generator;
                if (!Generators.TryGetValue(applicationId, out generator))
                {
                    generator = new SignalChainGeneratorService(applicationId);
                    Generators.Add(applicationId, generator);
                }
                return generator;
            }
        }

        public static ISignalChainGenerator RegisterBuildParticipant(string applicationId, IBuildParticipant participant)
        {
            SignalChainGeneratorService generator = GetGenerator(applicationId);
            generator.BuildParticipants.Add(participant);
            return generator;
        }

        public static void RegisterMakeParticipant(string applicationId, IMakeParticipant participant)
        {
            GetGenerator(applicationId).MakeParticipants.Add(participant);
        }
    }

    /// <summary>
    /// Writes C statements, one a line.
    /// </summary>
    public static class CodeBuilder
    {
        /// <summary>
        /// "result = function(a, b);" or, without a result, "function(a, b);".
        /// </summary>
        public static string GenerateFcnCall(string result, string function, params string[] parameters)
        {
            string call = function + "(" + string.Join(", ", parameters) + ");";
            return (string.IsNullOrEmpty(result) ? call : result + " = " + call) + "\n";
        }

        public static string GenerateSinglelineComment(string text)
        {
            return "// " + text + "\n";
        }

        public static string GenerateAssignment(string left, string right)
        {
            return left + " = " + right + ";\n";
        }
    }
}

namespace torneTec.HostCoreServer.IOFunctionLibrary.HilSystem
{
    public enum MessageId
    {
        MID_NOT_ALL_IO_CHANNELS_ARE_AVAILABLE,
        MID_PWR_SWITCH_NO_VALID_IO
    }

    /// <summary>
    /// Creates the host's status messages.
    /// </summary>
    public static class MessageHelper
    {
        /// <summary>
        /// A container naming the message and the block.
        /// </summary>
        public static ICoreMessageContainer GetMessage(MessageId id, string blockName)
        {
            return new torneTec.HostStandIn.MessageContainer(id + ": " + blockName);
        }
    }
}

namespace torneTec.HostStandIn
{
    /// <summary>
    /// A status message container; containers nest.
    /// </summary>
    public class MessageContainer : ICoreMessageContainer
    {
        public MessageContainer(string text)
        {
            this.Text = text;
        }

        public string Text { get; }

        public List<MessageContainer> SubContainers { get; } = new List<MessageContainer>();

        public void AddSubContainer(ICoreMessageContainer container)
        {
            this.SubContainers.Add((MessageContainer)container);
        }

        /// <summary>
        /// The container and those below it, one line each, indented by depth.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder(this.Text);
            foreach (MessageContainer sub in this.SubContainers)
            {
                foreach (string line in sub.ToString().Split('\n'))
                {
                    text.Append("\n  " + line);
                }
            }
            return text.ToString();
        }
    }
}
