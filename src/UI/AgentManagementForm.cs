using System.Windows.Forms;

namespace TeltaLix.UI
{
    /// <summary>
    /// The agent management window.
    /// </summary>
    public class AgentManagementForm : Form
    {
        private readonly AgentSimulationContext context;

        public AgentManagementForm(AgentSimulationContext context)
        {
            this.context = context;
            Text = "Agent Management";
        }
    }
}
