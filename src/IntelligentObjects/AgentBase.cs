/*
 * Wraps a run's entity as an agent. Position, velocity and state reads are forwarded to the
 * entity's runtime data, and the action a script chose is stored on the agent. The constructor
 * subscribes Receive to the shared message bus and Dispose ends that subscription. The Send
 * overloads wrap content in an Inform message and publish it on the same bus, and steering is
 * handed to an instance of steeringType created on the first DoSteer call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SimioAPI;
using SimioAPI.Extensions;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;
using TeltaLix.IntelligentObjects.Interfaces;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Types;
using TeltaLix.Utils;

namespace TeltaLix.IntelligentObjects
{
    /// <summary>
    /// An entity of the run seen as an agent: it owns the steering implementation of its behaviour,
    /// the action its script chose, and its own queue of messages from the message bus.
    /// </summary>
    public class AgentBase : IntelligentObjectBase, IAgent, IHealth
    {
        /// <summary>
        /// Name of the real state that Health reads.
        /// </summary>
        private const string HealthStateName = "Health";

        private readonly IEntityRuntimeData entityData;
        private readonly Type steeringType;
        /// <summary>
        /// Filled by Receive and drained by TryGetNextMessage; every access takes a lock on this
        /// queue.
        /// </summary>
        private readonly Queue<CommunicationMessage> messages = new Queue<CommunicationMessage>();
        private readonly Guid subscription;
        private readonly double initialHealth;
        private SteeringBehaviorBase steering;
        private ISimioAgentAction currentAction;

        public AgentBase(IEntityRuntimeData entityData, Type steeringType)
        {
            this.entityData = entityData;
            this.steeringType = steeringType;
            // Captured at construction, so GetInitialHealth returns the Health state's value at
            // that moment, or 1 for an entity without the state.
            initialHealth = Health;
            // The token is kept so that Dispose can unsubscribe; until then every published
            // CommunicationMessage reaches Receive.
            subscription = Context.MessageBus.Subscribe<CommunicationMessage>(Receive);
        }

        public void DoSteer(ITravelSteeringBehaviorContext context)
        {
            if (steering == null)
            {
                // Created on first use. steeringType needs a constructor that takes this agent, or
                // CreateInstance throws, and the cast fails unless the type derives from
                // SteeringBehaviorBase.
                steering = (SteeringBehaviorBase)Activator.CreateInstance(steeringType, this);
            }

            steering.Steer(context);
        }

        public string HierarchicalDisplayName => entityData.HierarchicalDisplayName;

        public override string ElementTypeName => entityData.GetElementTypeName();

        public override string ToString() => HierarchicalDisplayName;

        public FacilityLocation Location => entityData.Location;

        public double Velocity => entityData.Velocity;

        public double DesiredVelocity => entityData.DesiredVelocity;

        public FacilityDirection UnitDirection => entityData.UnitDirection;

        /// <summary>
        /// Step length in hours set by a script; null leaves the behaviour's own interval.
        /// </summary>
        public double? TimeInterval { get; private set; }

        public new GlobalDataBase GlobalData => base.GlobalData;

        /// <summary>
        /// The entity's real state "Health"; an entity without it is always at full health (1).
        /// </summary>
        public double Health => entityData.States?[HealthStateName] is IRealState health ? health.Value : 1;

        public double GetInitialHealth() => initialHealth;

        /// <summary>
        /// Never null: no action reads as the shared empty action.
        /// </summary>
        public ISimioAgentAction CurrentAction
        {
            get => currentAction ?? SimioAgentAction.Empty;
            set => currentAction = value;
        }

        /// <summary>
        /// Only a MovingAction can report arrival; any other action, including the empty one, gives
        /// false.
        /// </summary>
        public bool CheckArrived() => CurrentAction is MovingAction action && action.CheckArrived(this);

        public IEnumerable<AgentBase> AgentsInFreespace(string elementTypeName) => Context.ExecutionContext.AgentsInFreespace(elementTypeName);

        /// <summary>
        /// The place whose bounds hold the agent's location, if any.
        /// </summary>
        public Place GetInitialPlace() => GlobalData.Places?.FirstOrDefault(x => x.Bounds.Contains(Location.ToVector2()));

        #region Messages

        private void Receive(CommunicationMessage message)
        {
            // A broadcast does not come back to its sender.
            if (!message.CheckReceiver(this) || (message.IsBroadcast && message.Sender == this))
            {
                // Messages that CheckReceiver rejects for this agent are dropped before the queue,
                // so the queue holds only mail for this agent.
                return;
            }

            lock (messages)
            {
                messages.Enqueue(message);
            }
        }

        public bool TryGetNextMessage(out CommunicationMessage message) => TryGetNextMessage(out message, true);

        public bool TryGetNextMessage(out CommunicationMessage message, bool remove)
        {
            lock (messages)
            {
                // With remove false the head is only peeked and stays for the next call; an empty
                // queue gives null, and the method returns false.
                message = messages.Count > 0 ? (remove ? messages.Dequeue() : messages.Peek()) : null;
            }

            return message != null;
        }

        private CommunicationMessage CreateMessage(object content, string replyWith)
        {
            // Every message built here is an Inform in the CSharp language, with this agent as
            // sender.
            return new CommunicationMessage(Performative.Inform, Language.CSharp)
            {
                Sender = this,
                Content = content,
                ReplyWith = replyWith
            };
        }

        public void Send(CommunicationMessage message)
        {
            // A sender is filled in only when missing, so a message that already names another
            // sender keeps it.
            if (message.Sender == null)
            {
                message.Sender = this;
            }

            Context.MessageBus.Publish(message);
        }

        /// <summary>
        /// Without a receiver the message goes to every other agent.
        /// </summary>
        public void Send(object msg, string replyWith = null)
        {
            var message = CreateMessage(msg, replyWith);
            // The broadcast flag lets the sender's own Receive drop the copy that the bus delivers
            // back to it.
            message.IsBroadcast = true;
            Send(message);
        }

        public void Send(object msg, IAgent dest, string replyWith = null)
        {
            var message = CreateMessage(msg, replyWith);
            ((IMessage)message).AddReceiver(dest);
            Send(message);
        }

        /// <summary>
        /// Any IMessage is accepted, but the cast throws InvalidCastException unless the message is
        /// a CommunicationMessage.
        /// </summary>
        void IAgent.Send(IMessage message) => Send((CommunicationMessage)message);

        /// <summary>
        /// False when there is no other agent to send to.
        /// </summary>
        public bool SendToRandom(object msg, string replyWith = null)
        {
            // The candidates are all agents in free space except this one, and Util.GetRandomInt
            // with their count picks the index of the receiver.
            var others = Context.ExecutionContext.AgentsInFreespace().Where(x => x != this).ToList();
            if (others.Count == 0)
            {
                return false;
            }

            Send(msg, others[Util.GetRandomInt(others.Count)], replyWith);
            return true;
        }

        /// <summary>
        /// Delegates to the two-argument interface overload, which reads through the class method
        /// and returns the message as IMessage.
        /// </summary>
        bool IAgent.TryGetNextMessage(out IMessage message) => ((IAgent)this).TryGetNextMessage(out message, true);

        bool IAgent.TryGetNextMessage(out IMessage message, bool remove)
        {
            var result = TryGetNextMessage(out CommunicationMessage communicationMessage, remove);
            message = communicationMessage;
            return result;
        }

        #endregion

        #region Moving

        /// <summary>
        /// The same text as HierarchicalDisplayName, exposed as the name IAgent asks for.
        /// </summary>
        public string Name => HierarchicalDisplayName;

        Vector3 IAgent.Location => Location.ToVector3();

        public void MoveTo(Vector2 target) => MoveTo(target, null);

        /// <summary>
        /// Each move call replaces CurrentAction instead of queueing after it; the velocity is
        /// stored on the action and is null when not given.
        /// </summary>
        public void MoveTo(Vector2 target, double? velocity) => CurrentAction = new MovingAction(MovingAction.Type.Move, target) { Velocity = velocity };

        public void MoveTo(Vector3 target) => MoveTo(target, null);

        public void MoveTo(Vector3 target, double? velocity) => CurrentAction = new MovingAction(MovingAction.Type.Move, target) { Velocity = velocity };

        public void Move(IMovingLogic movingLogic) => CurrentAction = new MovingLogicAction(movingLogic);

        /// <summary>
        /// Moves to the facility object of that name; an unknown name leaves the action as it is.
        /// </summary>
        public void MoveToNode(string nodename)
        {
            // Searches the facility objects of the design's active model, and the first object
            // with that name wins.
            var node = Context.DesignContext.ActiveModel.Facility.IntelligentObjects.FirstOrDefault(x => x.ObjectName == nodename);
            if (node != null)
            {
                MoveTo(node.Location.ToVector3());
            }
        }

        public void JumpTo(Vector2 target) => CurrentAction = new MovingAction(MovingAction.Type.Jump, target);

        public bool TryGetTarget(out Vector3 target)
        {
            var action = CurrentAction as MovingAction;
            // Any action that is not a MovingAction gives false and the zero vector.
            target = action?.Target ?? default(Vector3);
            return action != null;
        }

        /// <summary>
        /// Stored in hours; for example, a TimeSpan of 30 minutes becomes 0.5.
        /// </summary>
        public void SetTimeInterval(TimeSpan interval) => TimeInterval = interval.TotalHours;

        public void ResetTimeInterval() => TimeInterval = null;

        #endregion

        /// <summary>
        /// Unboxing to T throws InvalidCastException when the stored value has another type; for
        /// example, a double state read as int throws.
        /// </summary>
        public T GetStateValue<T>(string statename) => (T)entityData.States[statename].GetStateValue();

        public void SetStateValue(string statename, object value) => entityData.States[statename].SetStateValue(value);

        /// <summary>
        /// The number after the dot of the display name, e.g. 3 for "Consumer.3"; 0 without one.
        /// </summary>
        public int ID => int.TryParse(HierarchicalDisplayName.Split('.').Last(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : 0;

        /// <summary>
        /// Only the bus subscription ends here; messages already queued stay in the queue.
        /// </summary>
        public override void Dispose()
        {
            Context.MessageBus.Unsubscribe(subscription);
        }
    }
}
