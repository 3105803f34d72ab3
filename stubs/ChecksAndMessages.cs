// Stand-in of the host program's plug-in API: data model actions, consistency checks, translation
// and messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using torneTec.HostCoreServer.ConsistencyCheck;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostStandIn;

namespace torneTec.HostCoreServer.DataModelActions
{
    [Flags]
    public enum ActionTarget
    {
        Commit = 1,
        Proxy = 2
    }

    /// <summary>
    /// Marks an action handler with the targets it acts on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(ActionTarget target)
        {
        }
    }

    /// <summary>
    /// Arguments of a value's action event.
    /// </summary>
    public class ActionEventArgs : EventArgs
    {
    }
}

namespace torneTec.HostCoreServer.SystemConfiguration
{
    public enum ConfigurationStatus
    {
    }

    public enum StructureType
    {
        FunctionBlock
    }

    /// <summary>
    /// Where an exported variable sits in the system's structure.
    /// </summary>
    public class StructureInformation
    {
        public StructureInformation(IPluginFunctionBlock block, string visibility, string structureType)
        {
            this.Block = block;
            this.Visibility = visibility;
            this.StructureType = structureType;
        }

        public IPluginFunctionBlock Block { get; }

        public string Visibility { get; }

        public string StructureType { get; }

        public override string ToString()
        {
            return this.StructureType + " " + this.Block.Name + " (" + this.Visibility + ")";
        }
    }
}

namespace torneTec.HostCoreServer.ConsistencyCheck
{
    public enum CheckResultCode
    {
        Successful,
        SuccessfulSometimes
    }

    public enum CheckContext
    {
        /// <summary>
        /// A user's edit.
        /// </summary>
        Edit,

        /// <summary>
        /// A checkout of the blocks.
        /// </summary>
        Checkout
    }

    /// <summary>
    /// A check attached to a data model element; its references are "blockName\path".
    /// </summary>
    public abstract class CheckBase
    {
        protected CheckBase(IConsistentElement toBeChecked, string[] references)
        {
            this.ToBeChecked = toBeChecked;
            this.References = references;
        }

        public IConsistentElement ToBeChecked { get; }

        public string[] References { get; }

        /// <summary>
        /// The message of the last run, or null.
        /// </summary>
        public torneTec.Common.MessageHandler.BaseMessage LastCheckMessage { get; set; }

        public abstract CheckResultCode Check(IWorkingElement element);

        /// <summary>
        /// Runs the check on its element and returns the result code.
        /// </summary>
        public CheckResultCode Run()
        {
            this.LastCheckMessage = null;
            return this.Check((IWorkingElement)this.ToBeChecked);
        }

        /// <summary>
        /// The referenced elements, each resolved in the tree of the block it names.
        /// </summary>
        public IList<IWorkingElement> GetWorkingReferences(IWorkingElement element)
        {
            FunctionBlock block = ((DataElement)element).RootNode.Block;
            List<IWorkingElement> result = new List<IWorkingElement>();
            foreach (string reference in this.References)
            {
                int separator = reference.IndexOf('\\');
                string blockName = reference.Substring(0, separator);
                string path = reference.Substring(separator + 1);
                FunctionBlock target = block.Name == blockName ? block : block.Parent.Blocks.FirstOrDefault(b => b.Name == blockName);
                DataElement referenced = (DataElement)target?.Root.FindValue(path) ?? target?.Root.FindNode(path);
                if (referenced == null)
                {
                    throw new KeyNotFoundException("Check reference " + reference + " not found");
                }
                result.Add((IWorkingElement)referenced);
            }
            return result;
        }
    }
}

namespace torneTec.HostCoreServer.Translation
{
    public enum TranslatableProperty
    {
        DataModelKey,
        Unit,
        EnumTranslation
    }

    public interface ITranslationContext
    {
        T Translate<T>(object element, TranslatableProperty property);

        object Translate(object element, TranslatableProperty property);
    }

    /// <summary>
    /// Creates translation contexts. The stand-in has one language: each text is its own.
    /// </summary>
    public static class TranslatorFactory
    {
        public static ITranslationContext CreateTranslationContext()
        {
            return new TranslationContext();
        }

        private class TranslationContext : ITranslationContext
        {
            public T Translate<T>(object element, TranslatableProperty property)
            {
                return (T)this.Translate(element, property);
            }

            /// <summary>
            /// DataModelKey: the value's replace key, else its name. Unit: its unit.
            /// EnumTranslation: each item of its item range mapped to its text.
            /// </summary>
            public object Translate(object element, TranslatableProperty property)
            {
                DataValue value = (DataValue)element;
                switch (property)
                {
                    case TranslatableProperty.DataModelKey:
                        return value.ReplaceKey ?? value.Name;
                    case TranslatableProperty.Unit:
                        return value.Unit;
                    default:
                        Dictionary<object, object> items = new Dictionary<object, object>();
                        System.Collections.IEnumerable rangeItems = (System.Collections.IEnumerable)value.Range?.GetType().GetProperty("Items")?.GetValue(value.Range);
                        foreach (object item in rangeItems ?? new object[0])
                        {
                            items[item] = Convert.ToString(item, CultureInfo.InvariantCulture);
                        }
                        return items;
                }
            }
        }
    }
}

namespace torneTec.Common.MessageHandler
{
    public enum Severity
    {
        Warning
    }

    public enum DialogFormat
    {
        OkOnly
    }

    /// <summary>
    /// A message with its identity and parameters.
    /// </summary>
    public class BaseMessage
    {
        private readonly List<object> parameters = new List<object>();

        public BaseMessage(Severity severity)
        {
            this.Severity = severity;
        }

        public Severity Severity { get; }

        public string ModuleName { get; set; }

        public int MainModuleNumber { get; set; }

        public int SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public DialogFormat DialogFormat { get; set; }

        public void AddParameter(object parameter)
        {
            this.parameters.Add(parameter);
        }

        /// <summary>
        /// One line: severity, module, numbers and the parameters in order.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}.{3}.{4}: {5}", this.Severity, this.ModuleName,
                this.MainModuleNumber, this.SubModuleNumber, this.MessageCode,
                string.Join(", ", this.parameters.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))));
        }
    }
}

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    /// <summary>
    /// The context a message is raised in.
    /// </summary>
    public interface IContext : IDisposable
    {
        BaseMessage ContextMessage { get; }
    }

    /// <summary>
    /// Raises messages of one module.
    /// </summary>
    public class MessageWrapper
    {
        public MessageWrapper(int mainModuleNumber, int subModuleNumber, string moduleName)
        {
            this.MainModuleNumber = mainModuleNumber;
            this.SubModuleNumber = subModuleNumber;
            this.ModuleName = moduleName;
        }

        public int MainModuleNumber { get; }

        public int SubModuleNumber { get; }

        public string ModuleName { get; }

        /// <summary>
        /// A context for the message; an error when the message is not of this module.
        /// </summary>
        public IContext CreateContext(BaseMessage message)
        {
            if (message.ModuleName != this.ModuleName || message.MainModuleNumber != this.MainModuleNumber
                || message.SubModuleNumber != this.SubModuleNumber)
            {
                throw new ArgumentException("The message is not of module " + this.ModuleName);
            }
            return new Context(message);
        }

        private class Context : IContext
        {
            public Context(BaseMessage message)
            {
                this.ContextMessage = message;
            }

            public BaseMessage ContextMessage { get; }

            public void Dispose()
            {
            }
        }
    }
}
