// Stand-in of the host program's plug-in API: the data model, one live tree of nodes and values
// addressed by backslash paths. The working view is the same tree, so a write is seen at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using torneTec.HostCoreServer.ConsistencyCheck;
using torneTec.HostCoreServer.DataModelActions;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;

namespace torneTec.HostStandIn
{
    /// <summary>
    /// A node or a value of the data model tree.
    /// </summary>
    public abstract class DataElement
    {
        protected DataElement(string name, DataNode parentNode)
        {
            this.Name = name;
            this.ParentNode = parentNode;
        }

        public string Name { get; }

        public DataNode ParentNode { get; internal set; }

        /// <summary>
        /// The root of the block's tree.
        /// </summary>
        public DataNode RootNode
        {
            get
            {
                DataElement element = this;
                while (element.ParentNode != null)
                {
                    element = element.ParentNode;
                }
                return (DataNode)element;
            }
        }

        /// <summary>
        /// The path from the root, backslash separated.
        /// </summary>
        public string Path
        {
            get
            {
                if (this.ParentNode == null)
                {
                    return string.Empty;
                }
                string parentPath = this.ParentNode.Path;
                return parentPath.Length == 0 ? this.Name : parentPath + "\\" + this.Name;
            }
        }
    }

    /// <summary>
    /// A node of the data model tree: child nodes and values in the order they were added.
    /// </summary>
    public class DataNode : DataElement, IConsistentNode, IWorkingNode
    {
        private readonly List<DataElement> children = new List<DataElement>();

        public DataNode(string name, DataNode parentNode = null)
            : base(name, parentNode)
        {
            this.CheckContext = CheckContext.Edit;
        }

        /// <summary>
        /// The block whose root this is.
        /// </summary>
        public FunctionBlock Block { get; internal set; }

        /// <summary>
        /// The context the checks of this tree run in (set on the root).
        /// </summary>
        public CheckContext CheckContext { get; set; }

        public CheckMode CheckMode { get; set; }

        public List<CheckBase> Checks { get; } = new List<CheckBase>();

        public IEnumerable<DataNode> Nodes => this.children.OfType<DataNode>();

        public IEnumerable<DataValue> Values => this.children.OfType<DataValue>();

        public ICollection<string> Names => this.children.Select(c => c.Name).ToList();

        /// <summary>
        /// The node at the path, or null.
        /// </summary>
        public DataNode FindNode(string path)
        {
            DataNode node = this;
            foreach (string part in Split(path))
            {
                node = node.children.FirstOrDefault(c => c.Name == part) as DataNode;
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }

        /// <summary>
        /// The value at the path, or null.
        /// </summary>
        public DataValue FindValue(string path)
        {
            string[] parts = Split(path);
            DataNode node = this.FindNode(string.Join("\\", parts.Take(parts.Length - 1)));
            return node?.children.FirstOrDefault(c => c.Name == parts[parts.Length - 1]) as DataValue;
        }

        /// <summary>
        /// The value at the path; an error naming the path when there is none.
        /// </summary>
        public DataValue Value(string path)
        {
            DataValue value = this.FindValue(path);
            if (value == null)
            {
                throw new KeyNotFoundException("No value " + JoinPath(this.Path, path));
            }
            return value;
        }

        /// <summary>
        /// The node at the path, created with the nodes above it where missing.
        /// </summary>
        public DataNode AddNode(string path)
        {
            DataNode node = this;
            foreach (string part in Split(path))
            {
                DataNode child = node.children.FirstOrDefault(c => c.Name == part) as DataNode;
                if (child == null)
                {
                    child = new DataNode(part, node);
                    node.children.Add(child);
                }
                node = child;
            }
            return node;
        }

        /// <summary>
        /// Adds a value of the given value's type at the path, or writes an existing one.
        /// </summary>
        public DataValue AddValue(string path, object value)
        {
            return this.AddValue(path, value.GetType(), value);
        }

        /// <summary>
        /// Adds a value of the given type at the path, or writes an existing one.
        /// </summary>
        public DataValue AddValue(string path, Type valueType, object value)
        {
            string[] parts = Split(path);
            DataNode node = this.AddNode(string.Join("\\", parts.Take(parts.Length - 1)));
            string name = parts[parts.Length - 1];
            DataValue existing = node.children.FirstOrDefault(c => c.Name == name) as DataValue;
            if (existing != null)
            {
                existing.Value = value;
                return existing;
            }
            DataValue created = new DataValue(name, node, valueType, DataValue.ConvertTo(valueType, value));
            node.children.Add(created);
            return created;
        }

        /// <summary>
        /// Removes the child of that name; false when there is none.
        /// </summary>
        public bool Remove(string name)
        {
            return this.children.RemoveAll(c => c.Name == name) > 0;
        }

        private static string[] Split(string path)
        {
            return path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string JoinPath(string a, string b)
        {
            return a.Length == 0 ? b : a + "\\" + b;
        }

        #region Interfaces

        IConsistentValue IConsistentNode.GetValue(string path)
        {
            return this.Value(path);
        }

        bool IConsistentNode.TryGetValue(string path, out IConsistentValue value)
        {
            value = this.FindValue(path);
            return value != null;
        }

        void IConsistentNode.AddCheck(CheckBase check)
        {
            this.Checks.Add(check);
        }

        IWorkingValue IWorkingNode.GetValue(string path)
        {
            return this.Value(path);
        }

        bool IWorkingNode.TryGetValue(string path, out IWorkingValue value)
        {
            value = this.FindValue(path);
            return value != null;
        }

        IWorkingNode IWorkingNode.GetNode(string path)
        {
            DataNode node = this.FindNode(path);
            if (node == null)
            {
                throw new KeyNotFoundException("No node " + JoinPath(this.Path, path));
            }
            return node;
        }

        #endregion
    }

    /// <summary>
    /// A value of the data model tree. It keeps the type it was created with: a write converts the
    /// given value to that type, and is refused when the value is read-only or out of its range.
    /// </summary>
    public class DataValue : DataElement, IConsistentValue, IWorkingValue
    {
        private object value;

        public DataValue(string name, DataNode parentNode, Type valueType, object value)
            : base(name, parentNode)
        {
            this.ValueType = valueType;
            this.value = value;
            this.Enabled = true;
            this.Unit = string.Empty;
        }

        public Type ValueType { get; }

        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                if (this.ReadOnly)
                {
                    throw new InvalidOperationException(this.Path + " is read-only");
                }
                object converted;
                try
                {
                    converted = ConvertTo(this.ValueType, value);
                }
                catch (ArgumentException)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                        "{0}: '{1}' is not a {2}", this.Path, value, this.ValueType.Name));
                }
                if (this.Range != null && !this.Range.Contains(converted))
                {
                    throw new ArgumentOutOfRangeException(null, string.Format(CultureInfo.InvariantCulture,
                        "{0}: {1} is outside the range {2}", this.Path, FormatValue(converted), this.Range));
                }
                this.value = converted;
            }
        }

        public bool Enabled { get; set; }

        public bool ReadOnly { get; set; }

        public string Unit { get; set; }

        public ValueRange Range { get; set; }

        /// <summary>
        /// The translator's key for this value, when the plug-in gave one.
        /// </summary>
        public string ReplaceKey { get; set; }

        public event EventHandler<ActionEventArgs> ActionEvent;

        /// <summary>
        /// Runs the node's checks where they run on write actions, then tells the handlers.
        /// </summary>
        public void Commit()
        {
            DataNode node = this.ParentNode;
            if (node.CheckMode == CheckMode.WriteActionsPriorToCommit)
            {
                foreach (CheckBase check in node.Checks)
                {
                    check.Run();
                }
            }
            this.ActionEvent?.Invoke(this, new ActionEventArgs());
        }

        /// <summary>
        /// Converts a value to the type, with the invariant culture; enums by name or number.
        /// Throws an ArgumentException when it cannot.
        /// </summary>
        public static object ConvertTo(Type type, object value)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            try
            {
                if (type == typeof(string))
                {
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (type.IsEnum)
                {
                    object parsed = value is string text
                        ? Enum.Parse(type, text)
                        : Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
                    if (!Enum.IsDefined(type, parsed))
                    {
                        throw new ArgumentException("undefined");
                    }
                    return parsed;
                }
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw new ArgumentException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The value as text, in the invariant culture.
        /// </summary>
        public static string FormatValue(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #region Interfaces

        IConsistentNode IConsistentValue.Parent => this.ParentNode;

        IConsistentElement IConsistentValue.Root => this.RootNode;

        IWorkingElement IWorkingValue.Root => this.RootNode;

        ValueRange IConsistentValue.Range
        {
            set { this.Range = value; }
        }

        IWorkingElement IConsistentValue.CreateWorking()
        {
            return this;
        }

        IWorkingValue IConsistentValue.CreateWorkingValue()
        {
            return this;
        }

        #endregion
    }
}
