/*
 * A Windows Forms window that lists the active model's agent objects, rebuilding the list whenever
 * the context reports a model or active-model change. Start builds a ModelStateMachine from the
 * active model and shows its validation messages. Only when the build succeeds does it hand the
 * resolution, the fully-known flag and the machine to the execution context, and it then sends the
 * Run command. A close by the user only hides the window, so the same instance and its event
 * subscriptions stay in place for the next showing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using TeltaLix.Simio;
using TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior;

namespace TeltaLix.UI
{
    /// <summary>
    /// The agent management window: lists the active model's agent types, holds the agent
    /// configuration, and its Start button builds the model's state machines, applies them and runs
    /// the model. Closing the window only hides it.
    /// </summary>
    public class AgentManagementForm : Form
    {
        private readonly AgentSimulationContext context;
        private readonly ListBox agentTypes = new ListBox { Name = "agentTypes", Dock = DockStyle.Fill };
        private readonly ListBox messages = new ListBox { Name = "messages", Dock = DockStyle.Bottom, Height = 120 };
        /// <summary>
        /// Limited to 0.01–1000 with two decimals and defaulting to 1, so a zero or negative
        /// resolution cannot reach the configuration.
        /// </summary>
        private readonly NumericUpDown environmentResolution = new NumericUpDown { Name = "environmentResolution", DecimalPlaces = 2, Minimum = 0.01m, Maximum = 1000, Value = 1, Dock = DockStyle.Top };
        private readonly CheckBox environmentModelFullyKnown = new CheckBox { Name = "environmentModelFullyKnown", Text = "Environment model fully known", Dock = DockStyle.Top };
        private readonly Button start = new Button { Name = "start", Text = "Start", Dock = DockStyle.Bottom };

        public AgentManagementForm(AgentSimulationContext context)
        {
            this.context = context;
            Text = "Agent Management";
            Controls.AddRange(new Control[] { agentTypes, environmentModelFullyKnown, environmentResolution, new Label { Text = "Environment resolution", Dock = DockStyle.Top }, messages, start });
            start.Click += (sender, e) => Start();
            context.ModelChanged += (sender, e) => RefreshAgentTypes();
            context.ActiveModelChanged += (sender, e) => RefreshAgentTypes();
            FormClosing += (sender, e) =>
            {
                // Only a user close is turned into Hide; other reasons, such as application exit
                // or Windows shutdown, still close the form.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
            RefreshAgentTypes();
        }

        /// <summary>
        /// The model listeners raise their events off the UI thread.
        /// </summary>
        private void RefreshAgentTypes()
        {
            // Before the handle exists, the list is filled directly, as during construction.
            // Afterwards, a call from another thread is posted to the UI thread and this call
            // returns at once without waiting.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(RefreshAgentTypes));
                return;
            }

            agentTypes.Items.Clear();
            var model = context.DesignContext.ActiveModel;
            if (model != null)
            {
                // The list holds only object names, as strings, and only the intelligent objects
                // that IsAgent accepts.
                agentTypes.Items.AddRange(model.Facility.IntelligentObjects.Where(x => x.IsAgent()).Select(x => (object)x.ObjectName).ToArray());
            }
        }

        private void Start()
        {
            messages.Items.Clear();
            var machine = new ModelStateMachine(context.DesignContext.ActiveModel);
            var built = machine.Build();
            // Messages are shown even when the build fails, so the user sees why nothing ran, for
            // example "Error: <id>: <text>".
            messages.Items.AddRange(machine.ValidationMessages.Select(x => (object)$"{x.Level}: {x.Id}: {x.Message}").ToArray());
            if (!built)
            {
                return;
            }

            // The configuration is replaced before Run, so the run uses the control values as they
            // were at the moment Start was pressed.
            context.ExecutionContext.UpdateConfiguration(new AgentConfiguration
            {
                EnvironmentResolution = (double)environmentResolution.Value,
                EnvironmentModelFullyKnown = environmentModelFullyKnown.Checked,
                ModelStateMachine = machine
            });
            context.DesignContext.ExecuteUICommand(SimioCommand.Run);
        }
    }
}
