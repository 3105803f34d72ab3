// Stand-in of the host program: the checkout, which runs every check attached to a block's tree in
// the checkout context.
using System.Text;
using torneTec.HostCoreServer.ConsistencyCheck;

namespace torneTec.HostStandIn
{
    public partial class Host
    {
        /// <summary>
        /// Runs every check attached to the block's tree at checkout; one line a check with its
        /// result code and message.
        /// </summary>
        public static string Checkout(FunctionBlock block)
        {
            StringBuilder text = new StringBuilder();
            block.Root.CheckContext = CheckContext.Checkout;
            try
            {
                foreach (DataNode node in AllNodes(block.Root))
                {
                    foreach (CheckBase check in node.Checks)
                    {
                        CheckResultCode result = check.Run();
                        text.AppendLine(check.GetType().Name + " on " + node.Path + ": " + result
                            + (check.LastCheckMessage == null ? string.Empty : " " + check.LastCheckMessage));
                    }
                }
            }
            finally
            {
                block.Root.CheckContext = CheckContext.Edit;
            }
            return text.ToString();
        }
    }
}
