// Stand-in of the host program: the block store, which saves a block's tree to an XML file and
// opens a stored block into a new block. Ranges, handlers and checks are not stored; the
// extension's Read re-attaches them.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;

namespace torneTec.HostStandIn
{
    public partial class Host
    {
        /// <summary>
        /// Writes the block's name and type, its ports, functions and function signals with what
        /// they were created with (and their links), its equivalent circuits and every value with
        /// its type, unit and flags.
        /// </summary>
        public static void Save(FunctionBlock block, string file)
        {
            new XElement("Block",
                new XAttribute("Name", block.Name),
                new XAttribute("Type", block.Parent.Id.typeName),
                new XElement("Ports", block.Ports.Select(p => new XElement("Port",
                    new XAttribute("Name", p.Name), new XAttribute("OwnType", p.OwnType),
                    new XAttribute("Direction", p.Direction), new XAttribute("Sorting", p.SortingValue),
                    new XAttribute("PortType", p.PortType), p.FIUChannelType == null ? null : new XAttribute("FIU", p.FIUChannelType)))),
                new XElement("Functions", block.Functions.Select(f => new XElement("Function",
                    new XAttribute("Name", f.Name), new XAttribute("Sorting", f.SortingValue),
                    f.Signals.Select(s => new XElement("Signal",
                        new XAttribute("Name", s.Name), new XAttribute("Direction", s.Direction),
                        new XAttribute("DataType", s.DataType), new XAttribute("Offset", s.Offset),
                        new XAttribute("Scale", s.Scale), new XAttribute("AbsoluteMin", s.AbsoluteMin),
                        new XAttribute("AbsoluteMax", s.AbsoluteMax), new XAttribute("Unit", s.Unit),
                        new XAttribute("Sorting", s.SortingValue),
                        s.LinkedPortIds.Select(id => new XElement("Link", id))))))),
                new XElement("EquivalentCircuits", block.EquivalentCircuits.Select(c => new XElement("EquivalentCircuit", c))),
                new XElement("Values", AllValues(block.Root).Select(v => new XElement("Value",
                    new XAttribute("Path", v.Path), new XAttribute("Type", v.ValueType.FullName),
                    new XAttribute("Unit", v.Unit), new XAttribute("ReadOnly", v.ReadOnly),
                    new XAttribute("Enabled", v.Enabled), DataValue.FormatValue(v.Value))))).Save(file);
        }

        /// <summary>
        /// Reads a stored block into a new block of its block type: ports, functions and signals
        /// as they were created, then every stored value, the standard ranges, the extension and
        /// its Read. The current block's extension is disposed and the opened block replaces it.
        /// </summary>
        public FunctionBlock Open(string file, FunctionBlock current)
        {
            XElement stored = XDocument.Load(file).Root;
            BlockType blockType = this.BlockTypes.First(t => t.Id.typeName == (string)stored.Attribute("Type"));
            FunctionBlock block = new FunctionBlock(blockType, (string)stored.Attribute("Name"));
            foreach (XElement p in stored.Element("Ports").Elements())
            {
                IPluginSignalPort port = block.AddNewSignalPort((string)p.Attribute("Name"), (string)p.Attribute("OwnType"),
                    Enum.Parse<SignalFlowDirection>((string)p.Attribute("Direction")), (int)p.Attribute("Sorting"),
                    Enum.Parse<SignalPortType>((string)p.Attribute("PortType")));
                if (p.Attribute("FIU") != null)
                {
                    port.AddFIUConfiguration(Enum.Parse<FIUChannelType>((string)p.Attribute("FIU")));
                }
            }
            foreach (XElement f in stored.Element("Functions").Elements())
            {
                IPluginFunction function = block.AddNewFunction((string)f.Attribute("Name"), (int)f.Attribute("Sorting"));
                foreach (XElement s in f.Elements())
                {
                    FunctionSignal signal = (FunctionSignal)function.AddNewFunctionSignal((string)s.Attribute("Name"),
                        Enum.Parse<SignalFlowDirection>((string)s.Attribute("Direction")), (string)s.Attribute("DataType"),
                        (double)s.Attribute("Offset"), (double)s.Attribute("Scale"), (double)s.Attribute("AbsoluteMin"),
                        (double)s.Attribute("AbsoluteMax"), (string)s.Attribute("Unit"), (int)s.Attribute("Sorting"));
                    signal.LinkedPortIds.AddRange(s.Elements("Link").Select(l => l.Value));
                }
            }
            block.SetEquivalentCircuitInfo(stored.Element("EquivalentCircuits").Elements().Select(c => c.Value).ToList());
            foreach (XElement v in stored.Element("Values").Elements())
            {
                string typeName = (string)v.Attribute("Type");
                Type type = Type.GetType(typeName) ?? this.PluginAssembly.GetType(typeName, true);
                DataValue value = block.Root.FindValue((string)v.Attribute("Path"))
                    ?? block.Root.AddValue((string)v.Attribute("Path"), type, v.Value);
                value.ReadOnly = false;
                value.Value = v.Value;
                value.Unit = (string)v.Attribute("Unit");
                value.ReadOnly = (bool)v.Attribute("ReadOnly");
                value.Enabled = (bool)v.Attribute("Enabled");
            }
            SetStandardRanges(block);
            blockType.Plugin.ConnectBlockToExtensions(block);
            ((ICoreSerialize)block.Extension).Read(new XmlSerializeNode(stored));
            ((IDisposable)current.Extension).Dispose();
            current.Parent.Blocks.Remove(current);
            blockType.Blocks.Add(block);
            return block;
        }
    }
}
