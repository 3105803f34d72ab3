// Stand-in of the host program: links function signals to model ports and runs a build (hardware
// mapping, code generation through the signal chain generator, make, status messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SignalChainGenerator;

namespace torneTec.HostStandIn
{
    public partial class Host
    {
        /// <summary>
        /// The simulation engine's hooks in start-up order.
        /// </summary>
        private static readonly string[] EngineHooks =
        {
            "ApSimEngineOnInitIoPreRtosInit", "ApSimEngineOnInitIoPostRtosInit", "ApSimEngineRunTimeInit",
            "ApSimEngineOnStartIo", "ApSimEngineOnStopIo"
        };

        /// <summary>
        /// Links the block's function signal to the model port "FunctionModel.Signal"; an error
        /// naming the signal when the block has none of that name.
        /// </summary>
        public static void Link(FunctionBlock block, string signalName)
        {
            FunctionSignal signal = block.Functions.SelectMany(f => f.Signals).FirstOrDefault(s => s.Name == signalName);
            if (signal == null)
            {
                throw new ArgumentException("The block " + block.Name + " has no function signal '" + signalName + "'");
            }
            string modelPortId = signal.Function.Name + "Model." + signalName;
            if (!signal.LinkedPortIds.Contains(modelPortId))
            {
                signal.LinkedPortIds.Add(modelPortId);
            }
        }

        /// <summary>
        /// Maps the hardware, runs the build participants, writes the generated code, runs the make
        /// participants and cleans up; returns the printed text.
        /// </summary>
        public string Build()
        {
            StringBuilder text = new StringBuilder("Hardware mapping:\n");
            this.MapHardware(text);
            SignalChainGeneratorService generator = SignalChainGeneratorAccess.GetGenerator(this.Root.ApplicationID);
            generator.Reset();
            ICoreMessageContainer container = new MessageContainer("Status messages:");
            foreach (IBuildParticipant participant in generator.BuildParticipants.Where(p => p.Enabled).ToList())
            {
                participant.InitializeLocal();
                participant.InitializeGlobal();
                participant.CreateCodeGenModel();
                participant.FinishIOCodeGen();
                participant.InitializeFinish();
                (participant as IFunctionBlockExtension)?.AddStatusInformation(ref container);
            }

            // The transfer functions run first: they add resource entries and code fragments.
            StringBuilder hooks = new StringBuilder();
            foreach (string hook in EngineHooks.Concat(generator.TransferFunctions.Select(t => t.Hook)).Distinct())
            {
                List<TransferFunctionEntry> functions = generator.TransferFunctions.Where(t => t.Hook == hook).ToList();
                if (functions.Count > 0)
                {
                    hooks.Append("Hook " + hook + ":\n");
                    foreach (TransferFunctionEntry function in functions)
                    {
                        hooks.Append(Indent(Call(generator, function)));
                    }
                }
            }
            text.Append("Imports:\n" + Indent(string.Concat(generator.Imports.Select(i => "#include \"" + i + "\"\n"))));
            text.Append("Global variables:\n" + Indent(string.Join("\n", generator.GlobalVariables)));
            text.Append("Code fragments:\n" + Indent(string.Join("\n", generator.CodeFragments)));
            text.Append("Resource entries:\n" + Indent(string.Join("\n", generator.ResourceEntries.Select((e, i) => (i + 1) + ": " + e))));
            text.Append(hooks);
            text.Append("Exported variables:\n" + Indent(string.Join("\n", generator.Agent.Exports.Select(
                e => e.Variable + " " + e.DataType + " " + e.Access + " range " + e.Range + ", " + e.Structure))));

            List<IMakeParticipant> makeParticipants = generator.MakeParticipants.ToList();
            makeParticipants.ForEach(p => p.ProvideMakePhaseData());
            text.Append("Module libraries:\n" + Indent(string.Join("\n", generator.ModuleLibraries)));
            foreach (IParticipant participant in generator.BuildParticipants.Cast<IParticipant>().Union(makeParticipants).ToList())
            {
                participant.CleanUp(false);
            }
            return text.Append(container + "\n").ToString();
        }

        /// <summary>
        /// Maps each concrete channel need of each block to a free rack channel of its channel type;
        /// a block gets all its channels or none.
        /// </summary>
        private void MapHardware(StringBuilder text)
        {
            List<AtomicResource> free = torneTec.HostCoreServer.IOFunctionLibrary.HilSystem.HwLibAccess.GetRackChannels().ToList();
            foreach (FunctionBlock block in this.BlockTypes.SelectMany(t => t.Blocks))
            {
                block.ResourceManager.Mapping.Clear();
                List<AtomicResourceRequirement> atoms = block.HwRequirements.ConcreteRequirements?.InternalTree.DeepAtoms.ToList()
                    ?? new List<AtomicResourceRequirement>();
                List<AtomicResource> taken = new List<AtomicResource>();
                foreach (AtomicResourceRequirement atom in atoms)
                {
                    object channelType = atom.RequiredProperties.First(p => p.Key == PropertyKeys.ChannelType).Value;
                    AtomicResource channel = free.Except(taken).FirstOrDefault(c => Equals(c.GetPropertyValue(PropertyKeys.ChannelType), channelType));
                    if (channel == null)
                    {
                        taken.Clear();
                        break;
                    }
                    taken.Add(channel);
                }
                for (int i = 0; i < taken.Count; i++)
                {
                    block.ResourceManager.Mapping[atoms[i]] = taken[i];
                    free.Remove(taken[i]);
                }
                text.Append("    " + block.Name + ": " + (taken.Count > 0
                    ? string.Join(", ", atoms.Select((a, i) => a.Name + " -> " + taken[i].GetPropertyValue(PropertyKeys.ChannelAddress)))
                    : "not all of " + atoms.Count + " channel(s) free") + "\n");
            }
        }

        /// <summary>
        /// The transfer function's text: with no parameters, or with the variable of the model port
        /// it was added for as its in or out parameter.
        /// </summary>
        private static string Call(SignalChainGeneratorService generator, TransferFunctionEntry function)
        {
            VariableDescription description = generator.VariableDescriptions.FirstOrDefault(d => d.TransferFunctionName == function.Name);
            if (description == null)
            {
                return function.Function(null, null);
            }
            string variable = ModelPort.Variable(description.ModelPortIds[0]);
            return description.Direction == SCGPortDirection.Input
                ? function.Function(null, new[] { variable })
                : function.Function(variable, null);
        }

        private static string Indent(string lines)
        {
            return string.Concat(lines.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => "    " + l + "\n"));
        }
    }
}
