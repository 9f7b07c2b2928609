/*
 * Follows the Simio design session: which model is active, when a model's content changes, and
 * which execution context the running simulation uses. Run starts two fire-and-forget loops, and
 * each awaits a long-running task that polls every 100 ms. One loop raises ActiveModelChanged when
 * the design context's active model is swapped; the other raises ModelChanged when a model's JSON
 * snapshot differs from the one stored for it. Stop and the next Run cancel the token both loops
 * share. SetExecutionContext separately installs a live execution context kept in the model's
 * global data and hands it the configuration held by the empty placeholder.
 */
using Easy.MessageHub;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TeltaLix.Common.JsonDotNet.CustomContractResolvers;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.UI.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix
{
    public class AgentSimulationContext
    {
        /// <summary>
        /// Holds the last JSON snapshot of each model. While it is empty, the model listener treats
        /// its next pass as the first load.
        /// </summary>
        private readonly Dictionary<IModel, string> lastModels = new Dictionary<IModel, string>();
        /// <summary>
        /// Serialises concurrent SetExecutionContext calls.
        /// </summary>
        private readonly object lockObj = new object();
        private IModel activeModel;
        /// <summary>
        /// The live context this instance created most recently; it is disposed before another one
        /// replaces it.
        /// </summary>
        private IAgentSimulationExecutionContext lastAgentSimulationExecutionContext;
        private CancellationTokenSource tokenSource;

        public AgentSimulationContext(IDesignContext designContext)
        {
            DesignContext = designContext;
            // Starts as the empty placeholder, which holds configuration updates until a
            // simulation provides a live context.
            ExecutionContext = AgentSimulationExecutionContext.Empty();
        }

        public IDesignContext DesignContext { get; }

        public IAgentSimulationExecutionContext ExecutionContext { get; private set; }

        public void SetExecutionContext(ITravelSteeringBehaviorCreationContext context,
            Action<ISteeringBehaviorConfiguration> configurationChanged)
        {
            lock (lockObj)
            {
                // A context already stored in the model's global data and not empty is left as it
                // is, and ExecutionContext does not change. Only a missing or empty entry leads to
                // a fresh context.
                var agentSimulationExecutionContext =
                    context.ModelGlobalData.GetData("AgentSimulationExecutionContext") as
                        IAgentSimulationExecutionContext;
                var newAgentSimulationExecutionContext = agentSimulationExecutionContext;

                if (agentSimulationExecutionContext == null || newAgentSimulationExecutionContext.IsEmpty)
                {
                    if (lastAgentSimulationExecutionContext != null)
                    {
                        // Disposing it disposes the intelligent objects that registered with the
                        // previous context.
                        lastAgentSimulationExecutionContext.Dispose();
                        lastAgentSimulationExecutionContext = null;
                    }

                    newAgentSimulationExecutionContext = new AgentSimulationExecutionContext(context,
                        configurationChanged);
                    lastAgentSimulationExecutionContext = newAgentSimulationExecutionContext;
                    context.ModelGlobalData.SetData("AgentSimulationExecutionContext",
                        newAgentSimulationExecutionContext);

                    // The previous context is handed to the new one so that configuration held by
                    // the empty placeholder reaches configurationChanged; a previous live context
                    // carries nothing over.
                    var oldExecutionContext = ExecutionContext;

                    ExecutionContext = newAgentSimulationExecutionContext;

                    newAgentSimulationExecutionContext.UpdateConfiguration(oldExecutionContext);
                }
            }
        }

        public event ModelChangedEventHandler ModelChanged;

        public void Run()
        {
            // A second Run, from a second click while the window is open, ends the listeners of the
            // first; Stop cancels the token of the latest Run.
            tokenSource?.Cancel();
            tokenSource = new CancellationTokenSource();

            // Each listener runs synchronously up to its first await. The model listener may
            // therefore raise ModelChanged with a null model before Run returns.
            ListenForModelChangesAsync(tokenSource.Token);
            ListenForActiveModelChangeAsync(tokenSource.Token);
        }

        public void Stop()
        {
            // A poll already waiting sees the cancellation at its next 100 ms check and ends
            // without reporting.
            tokenSource.Cancel();
        }

        private async void ListenForActiveModelChangeAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // The await resumes on the synchronization context Run was called from, if it had
                // one, so handlers run there and not on the polling thread.
                var res = await CheckForActiveModelChangeAsync(token);
                if (res)
                {
                    OnActiveModelChanged();
                }
            }
        }

        private void OnActiveModelChanged()
        {
            ActiveModelChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Polls every 100 ms on a long-running thread until ActiveModel differs from the last one
        /// seen, then records it and completes with true; it completes with false once the token
        /// is cancelled.
        /// </summary>
        private Task<bool> CheckForActiveModelChangeAsync(CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    // This is a reference comparison. The field starts null, so a model already
                    // active at the first Run is reported on the first check. Because the field
                    // survives Stop, a later Run does not report the same model again.
                    if (activeModel != DesignContext.ActiveModel)
                    {
                        activeModel = DesignContext.ActiveModel;
                        return true;
                    }

                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }

                return false;
            }, TaskCreationOptions.LongRunning);
        }

        public event EventHandler ActiveModelChanged;


        private async void ListenForModelChangesAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // notify when model first loaded
                var models = (IModels)DesignContext.ActiveProject;
                // init is true only before any snapshot is stored. That pass records snapshots
                // without reporting them, so models present at load are announced once through the
                // null event and not one by one.
                var init = lastModels.Keys.Count == 0 && models.Any();
                if (init)
                {
                    OnModelChanged(null);
                }

                var res = await CheckForModelChangesAsync(init, token);

                // A change found just as the token is cancelled is dropped, and its snapshot is
                // already stored.
                if (res.Item1 && !token.IsCancellationRequested)
                {
                    OnModelChanged(res.Item2);
                }
            }
        }

        private void OnModelChanged(IModel model)
        {
            ModelChanged?.Invoke(this, new ModelChangedEventArgs(model));
        }

        /// <summary>
        /// With init, one pass snapshots every model and returns (false, null). Otherwise it polls
        /// every 100 ms and returns the first changed model; models after it are checked on the
        /// next call. Once the token is cancelled it returns (false, null).
        /// </summary>
        private Task<Tuple<bool, IModel>> CheckForModelChangesAsync(bool init, CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    var models = (IModels)DesignContext.ActiveProject;

                    // The project is read again on each pass, so models added since the last pass
                    // are checked on the next one.
                    var modelList = models.ToList();

                    foreach (var model in modelList)
                    {
                        var changed = CheckForModelChanges(model);
                        if (changed)
                        {
                            // In the init pass every model is still serialized and stored, but
                            // none is returned.
                            if (!init)
                            {
                                return new Tuple<bool, IModel>(true, model);
                            }
                        }
                    }

                    if (init)
                    {
                        return new Tuple<bool, IModel>(false, null);
                    }

                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }

                return new Tuple<bool, IModel>(false, null);
            }, TaskCreationOptions.LongRunning);
        }

        private bool CheckForModelChanges(IModel model)
        {
            if (model == null)
            {
                return false;
            }

            // The serialized text is the model's fingerprint. ReferenceLoopHandling.Ignore skips
            // back-references to objects already being written.
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.Indented
            };

            // The names listed below are given to the resolver that the serializer consults for
            // each type's members.
            var contractResolver = new PropertiesContractResolver(string.Empty, string.Empty);

            contractResolver.Properties.Add("TypeName");
            contractResolver.Properties.Add("ObjectName");
            contractResolver.Properties.Add("Location");
            contractResolver.Properties.Add("Size");
            contractResolver.Properties.Add("Name");
            contractResolver.Properties.Add("Unit");
            contractResolver.Properties.Add("Value");
            contractResolver.Properties.Add("Count");
            contractResolver.Properties.Add("Author");
            contractResolver.Properties.Add("IntelligentObjectList");
            contractResolver.Properties.Add("StringValue");
            contractResolver.Properties.Add("Nodes");
            contractResolver.Properties.Add("X");
            contractResolver.Properties.Add("Y");
            contractResolver.Properties.Add("Z");
            contractResolver.Properties.Add("Zero");
            contractResolver.Properties.Add("Length");
            contractResolver.Properties.Add("Width");
            contractResolver.Properties.Add("Height");
            contractResolver.Properties.Add("cb1fe560587193c8a30adad8edfe184a8");
            contractResolver.Properties.Add("TravelSteeringBehaviorInstance");

            settings.ContractResolver = contractResolver;

            // ModelConverter matches only this model's exact runtime type, which writes the model
            // as its name plus its object list. IntelligentObjectPropertiesConverter writes
            // property collections without the agent entries.
            settings.Converters.Add(new ModelConverter(model.GetType()));
            settings.Converters.Add(new IntelligentObjectPropertiesConverter());

            var serializeObject = JsonConvert.SerializeObject(model, settings);
            // A model not seen before counts as changed. The snapshot is stored either way, so
            // each change is reported once. The lock keeps a poller that is still ending from
            // racing the one a new Run started.
            lock (lastModels)
            {
                // For example, the first sight of a model returns true because it has no entry;
                // the same text on the next pass returns false; any edit that alters the text
                // returns true once.
                var changes = !lastModels.ContainsKey(model) || !string.Equals(lastModels[model], serializeObject);

                lastModels[model] = serializeObject;

                return changes;
            }
        }

        /// <summary>
        /// Gives the model a fixed two-member shape for serialization.
        /// </summary>
        private class ModelSurrogate
        {
            public object IntelligentObjectList { get; set; }
            public string Name { get; set; }
        }

        public class ModelConverter : Newtonsoft.Json.JsonConverter
        {
            private readonly Type type;

            public ModelConverter(Type type)
            {
                this.type = type;
            }

            /// <summary>
            /// Only an exact type match is taken, so other model types fall back to normal
            /// serialization.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return objectType == type;
            }

            public override bool CanRead => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                throw new NotSupportedException(
                    "Unnecessary because CanRead is false. The type will skip the converter.");
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // The same object is read both as IModel and as IIntelligentObjects. Its objects
                // go back through the serializer, so the resolver and the properties converter
                // apply to them as well.
                var model = (IModel)value;

                var surrogate = new ModelSurrogate
                {
                    IntelligentObjectList = ((IIntelligentObjects)value).ToList(),
                    Name = model.Name,
                };

                serializer.Serialize(writer, surrogate);
            }
        }

        public class IntelligentObjectPropertiesConverter : Newtonsoft.Json.JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                // Matches any type whose name contains this fixed fragment.
                if (objectType.Name.Contains("ca86d55d84340add716238b9bd83abb63"))
                {
                    return true;
                }

                return false;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var properties = (IProperties)value;
                // Leaves out the entries named by AgentType.StateChartProperty,
                // AgentType.PropertiesProperty and FunctionList.PropertyName, so edits to them do
                // not change the snapshot.
                serializer.Serialize(writer,
                    properties.Where(x =>
                            x.Name != AgentType.StateChartProperty && x.Name != AgentType.PropertiesProperty &&
                            x.Name != FunctionList.PropertyName)
                        .ToArray());
            }

            public override bool CanRead => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                throw new NotSupportedException(
                    "Unnecessary because CanRead is false. The type will skip the converter.");
            }
        }

        /// <summary>
        /// Returns the library's shared hub instance, so every caller gets the same bus.
        /// </summary>
        public Easy.MessageHub.MessageHub MessageBus => MessageHub.Instance;
    }
}
