// Stand-in of the host program's plug-in API: migration of a stored configuration. The host hands
// each stored block of a plug-in's block type to that plug-in to bring it up to date.
using System.Linq;
using System.Xml.Linq;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.Migration;

namespace torneTec.HostStandIn
{
    public partial class Host
    {
        /// <summary>
        /// Loads the stored configuration, runs each block item (two levels below its root) whose
        /// BlockType is the type name of one of this host's block types through that plug-in's
        /// MigrateFunctionBlock with the stored library version, and returns the migrated
        /// configuration as text. The file is not changed.
        /// </summary>
        public string Migrate(string fileName, int version)
        {
            XDocument document = XDocument.Load(fileName);
            foreach (XElement item in document.Root.Elements().Elements().ToList())
            {
                BlockType blockType = this.BlockTypes.FirstOrDefault(t => t.Id.typeName == (string)item.Element("BlockType"));
                if (blockType != null)
                {
                    ((IFunctionBlockMigrator)blockType.Plugin).MigrateFunctionBlock(version, new XmlSerializeNode(item));
                }
            }
            return document.ToString();
        }
    }
}
