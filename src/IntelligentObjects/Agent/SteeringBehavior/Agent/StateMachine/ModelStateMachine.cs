/*
 * Compiles and runs the agent state machines defined in a model. Build reloads the agent types and
 * model functions into fresh AgentStateMachine and ModelFunction lists and hands them to one
 * shared CodeProvider. It then validates, generates code for functions and machines, and compiles
 * the assembly, stopping at the first step that fails. Run picks the machine that fits an agent
 * and starts it. ValidationMessages gathers the findings of all parts. Build has to run before
 * Run, ValidationMessages or Dispose, because the lists are created only in LoadElements.
 */
using SimioAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType;
using TeltaLix.UI.Shapes;
using AgentType = TeltaLix.UI.Shapes.AgentType;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    public class ModelStateMachine : IDisposable
    {
        private readonly IModel model;
        private readonly CodeProvider codeProvider;
        private List<AgentStateMachine> agentStateMachines;
        private List<ModelFunction> functions;

        public ModelStateMachine(IModel model)
        {
            this.model = model;
            codeProvider = new CodeProvider(this.model);
        }

        public bool Build()
        {
            // Resets the shared CodeProvider before reloading, so each Build starts from the
            // current contents of the model.
            codeProvider.Clear();
            LoadElements();

            if (!ValidateBeforeBuild()) return false;
            if (!BuildInternal()) return false;
            if (!ValidateAfterBuild()) return false;
            return true;
        }

        public AgentStateMachine.Runtime Run(AgentBase agent)
        {
            // SingleOrDefault gives null when no machine can run for the agent and throws
            // InvalidOperationException when more than one can. The null-conditional calls then
            // make Run return null instead of starting anything.
            var selected = agentStateMachines.SingleOrDefault(x => x.CanRunFor(agent));
            return selected?.Build(agent)?.Run();
        }

        public IEnumerable<ValidationMessage> ValidationMessages
        {
            get
            {
                // Messages are yielded lazily in a fixed order: agent machines first, then
                // functions, then the code provider.
                foreach (var x in agentStateMachines)
                    foreach (var msg in x.ValidationResult)
                        yield return msg;

                foreach (var x in functions)
                    foreach (var msg in x.ValidationResult)
                        yield return msg;

                foreach (var msg in codeProvider.ValidationResult)
                    yield return msg;
            }
        }

        private bool ValidateBeforeBuild()
        {
            // Functions are checked before machines. The first failure ends validation, so items
            // after it are not checked in this pass.
            foreach (var x in functions)
            {
                if (!x.ValidateBeforeBuild()) return false;
            }

            foreach (var x in agentStateMachines)
            {
                if (!x.ValidateBeforeBuild()) return false;
            }

            return true;
        }

        private bool ValidateAfterBuild()
        {
            return true;
        }

        private bool BuildInternal()
        {
            // Each stage runs only if the one before it succeeded, so the assembly is compiled
            // only after all function and machine code has been built.
            if (!BuildFunctions()) return false;
            if (!BuildAgentMachinesCode()) return false;
            if (!BuildAssembly()) return false;
            return true;
        }

        private bool BuildAssembly()
        {
            return codeProvider.Build();
        }

        private void LoadElements()
        {
            // A rebuild releases the machines of the previous build first.
            agentStateMachines?.ForEach(x => x.Dispose());
            agentStateMachines = new List<AgentStateMachine>();
            // Only intelligent objects that report IsAgent become agent types. Each one is wrapped
            // and loaded, dropped if its Ignore flag is set, and kept only if it implements
            // IAgentType.
            var agTypes = model.Facility.IntelligentObjects
                .Where(x => x.IsAgent())
                .Select(x => new AgentType(x).Load())
                .Where(x => !x.Ignore)
                .OfType<IAgentType>()
                .ToList();

            // All types are registered before any machine is created, so every machine below
            // shares a provider that already knows the full set of agent types.
            codeProvider.RegisterAgentTypes(agTypes);

            foreach (var x in agTypes)
            {
                var machine = new AgentStateMachine(x, codeProvider);
                agentStateMachines.Add(machine);
            }

            functions = new List<ModelFunction>();

            // The whole function list, including ignored entries, configures the provider. Only
            // entries not marked Ignore become ModelFunctions.
            var funcConfig = FunctionList.Load(model);
            codeProvider.Config(funcConfig);
            foreach (var x in funcConfig.Where(x => !x.Ignore))
            {
                functions.Add(new ModelFunction(x, codeProvider));
            }
        }

        private bool BuildAgentMachinesCode()
        {
            foreach (var x in agentStateMachines)
            {
                if (!x.BuildCode()) return false;
            }

            return true;
        }

        private bool BuildFunctions()
        {
            foreach (var x in functions)
            {
                if (!x.Build(false)) return false;
            }

            return true;
        }

        public void Dispose()
        {
            // Releases the machines created by the latest Build.
            foreach (var m in agentStateMachines) m.Dispose();
        }
    }
}
