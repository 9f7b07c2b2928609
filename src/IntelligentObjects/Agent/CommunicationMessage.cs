/*
 * Holds one agent-to-agent message: its performative, language, sender, receivers, reply-to
 * agents, content and conversation fields. CreateReply builds the answering message. It routes the
 * answer to the reply-to agents, or back to the sender when there are none, and links the two
 * messages through ReplyWith and InReplyTo. Serialize and Deserialize use Json.NET with a nested
 * converter that writes each agent as its HierarchicalDisplayName. On reading, the converter finds
 * the agent again by that name in the running execution context. The explicit IMessage members
 * adapt IAgent arguments to AgentBase and throw ArgumentException for any other type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Utils;
using TeltaLix.Types;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix.IntelligentObjects.Agent
{
    [Serializable]
    public class CommunicationMessage : IMessage
    {
        #region JsonProperties

        /// <summary>
        /// Private but marked JsonProperty so the receivers are written to JSON; AllReceiver is
        /// JsonIgnore, so the list is written once.
        /// </summary>
        [JsonProperty]
        private readonly List<AgentBase> receiverList = new List<AgentBase>();

        [JsonProperty]
        private readonly List<AgentBase> replyToList = new List<AgentBase>();

        #endregion

        /// <summary>
        /// Performative and Language are get-only. Json.NET has no parameterless constructor to use
        /// here, so on Deserialize it fills them through this constructor by matching the parameter
        /// names to JSON properties.
        /// </summary>
        public CommunicationMessage(Performative performative, Language language)
        {
            Performative = performative;
            Language = language;
        }

        /// <summary>
        /// A broadcast message matches every agent. Otherwise the agent must be in the receiver
        /// list, compared by List.Contains.
        /// </summary>
        public bool CheckReceiver(AgentBase agent) => IsBroadcast || receiverList.Contains(agent);

        #region Properties

        public Performative Performative { get; }

        public AgentBase Sender { get; set; }

        public bool IsBroadcast { get; set; }

        /// <summary>
        /// A null receiver is ignored. Duplicates are not checked, so the same agent can be added
        /// twice.
        /// </summary>
        public void AddReceiver(AgentBase receiver)
        {
            if (receiver != null)
            {
                receiverList.Add(receiver);
            }
        }

        /// <summary>
        /// List.Remove takes out only the first occurrence of an agent that was added twice.
        /// </summary>
        public void RemoveReceiver(AgentBase receiver) => receiverList.Remove(receiver);

        public void ClearAllReceiver() => receiverList.Clear();

        /// <summary>
        /// Returns the backing list itself, so changes made through this property change the
        /// message's receivers.
        /// </summary>
        [JsonIgnore]
        public List<AgentBase> AllReceiver => receiverList;

        public void AddReplyTo(AgentBase replyTo)
        {
            if (replyTo != null)
            {
                replyToList.Add(replyTo);
            }
        }

        public void RemoveReplyTo(AgentBase replyTo) => replyToList.Remove(replyTo);

        public void ClearAllReplyTo() => replyToList.Clear();

        [JsonIgnore]
        public List<AgentBase> AllReplyTo => replyToList;

        public object Content { get; set; }

        public string ReplyWith { get; set; }

        /// <summary>
        /// CreateReply copies the original's ReplyWith into InReplyTo. A reply therefore counts as
        /// a response only if the original message had a non-empty ReplyWith.
        /// </summary>
        public bool IsResponse => !string.IsNullOrEmpty(InReplyTo);

        public string InReplyTo { get; set; }

        public Language Language { get; }

        public string Ontology { get; set; }

        public string ConversationId { get; set; }

        #endregion

        #region CreateReply

        /// <summary>
        /// Always replies with Performative.Inform and Language.Unkown, whatever the original
        /// message used.
        /// </summary>
        public CommunicationMessage CreateReply(object content)
        {
            var reply = CreateReply(Performative.Inform, Language.Unkown);
            reply.Content = content;
            return reply;
        }

        /// <summary>
        /// Keeps the original message's language.
        /// </summary>
        public CommunicationMessage CreateReply(Performative performative) => CreateReply(performative, Language);

        /// <summary>
        /// The caller still has to set Sender on the returned reply. Ontology and ConversationId
        /// are copied so the reply stays in the same conversation.
        /// </summary>
        public CommunicationMessage CreateReply(Performative performative, Language language)
        {
            var reply = new CommunicationMessage(performative, language);

            foreach (var replyTo in AllReplyTo)
            {
                reply.AddReceiver(replyTo);
            }

            // Falls back to the sender only when no reply-to agents were given. If Sender is also
            // null, AddReceiver ignores it and the reply has no receivers.
            if (!reply.AllReceiver.Any())
            {
                reply.AddReceiver(Sender);
            }

            reply.Ontology = Ontology;
            reply.InReplyTo = ReplyWith;
            // Uses wall-clock ticks, not simulation time. For example, a sender whose ToString is
            // "A1" at tick 500 gives "A1500", and with no sender the same tick gives "X500".
            reply.ReplyWith = Sender != null ? $"{Sender}{DateTime.Now.Ticks}" : $"X{DateTime.Now.Ticks}";
            reply.ConversationId = ConversationId;

            return reply;
        }

        #endregion

        public string Serialize(bool format)
        {
            // format true gives indented JSON. The converter is passed here so that agent
            // references are written as names.
            return JsonConvert.SerializeObject(this, format ? Formatting.Indented : Formatting.None, new SerializationConverter());
        }

        public static CommunicationMessage Deserialize(string json)
        {
            // Agents are resolved against the current execution context, so this needs a running
            // context. A name with no matching agent comes back as null.
            return JsonConvert.DeserializeObject<CommunicationMessage>(json, new SerializationConverter());
        }

        public class SerializationConverter : JsonConverter
        {
            /// <summary>
            /// A JSON null gives null. An object with an "AgentBase" property is looked up by that
            /// name. Any other object also gives null.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                var jObject = JObject.Load(reader);

                if (jObject["AgentBase"] != null)
                {
                    var agentname = (string)jObject["AgentBase"];
                    // SingleOrDefault throws InvalidOperationException if more than one agent has
                    // the same HierarchicalDisplayName.
                    return AgentLibraryAddIn.Context.ExecutionContext.AgentsInFreespace().SingleOrDefault(x => x.HierarchicalDisplayName == agentname);
                }

                return null;
            }

            public override bool CanConvert(Type objectType)
            {
                // Matches only the exact type AgentBase, not types derived from it.
                if (objectType == typeof(AgentBase))
                {
                    return true;
                }

                return false;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Writes each agent as a one-property object, for example {"AgentBase": "<display
                // name>"}. ReadJson expects exactly this shape.
                writer.WriteStartObject();
                writer.WritePropertyName(nameof(AgentBase));
                serializer.Serialize(writer, ((AgentBase)value).HierarchicalDisplayName);
                writer.WriteEndObject();
            }
        }

        public enum Message
        {
            howAreYou,
            // ReSharper disable once InconsistentNaming
            @goto,
            // ReSharper disable once InconsistentNaming
            askLocation,
        }

        #region SteeringBehavior.Agent.StateMachine.API.IMessage implementation
        /// <summary>
        /// These explicit members forward to the public ones. The list views are new lists built
        /// with OfType, so adding to them does not change the message.
        /// </summary>
        [JsonIgnore]
        IAgent IMessage.Sender => Sender;

        [JsonIgnore]
        List<IAgent> IMessage.AllReceiver => AllReceiver.OfType<IAgent>().ToList();

        [JsonIgnore]
        List<IAgent> IMessage.AllReplyTo => AllReplyTo.OfType<IAgent>().ToList();

        Performative IMessage.Performative => Performative;

        bool IMessage.IsBroadcast => IsBroadcast;

        object IMessage.Content => Content;

        string IMessage.ReplyWith => ReplyWith;

        bool IMessage.IsResponse => IsResponse;

        string IMessage.InReplyTo => InReplyTo;

        Language IMessage.Language => Language;

        string IMessage.Ontology => Ontology;

        string IMessage.ConversationId => ConversationId;

        IMessage IMessage.CreateReply(object content) => CreateReply(content);

        IMessage IMessage.CreateReply(Performative performative) => CreateReply(performative);

        IMessage IMessage.CreateReply(Performative performative, Language language) => CreateReply(performative, language);

        /// <summary>
        /// A null agent also fails the cast and throws here, while the public CheckReceiver takes
        /// an AgentBase directly.
        /// </summary>
        bool IMessage.CheckReceiver(IAgent agent)
        {
            var receiver = agent as AgentBase;
            if (receiver == null)
            {
                throw new ArgumentException("agent has to be of Type AgentBase", nameof(agent));
            }

            return CheckReceiver(receiver);
        }

        /// <summary>
        /// Unlike the public AddReceiver, which quietly ignores null, this throws ArgumentException
        /// for null or any non-AgentBase receiver.
        /// </summary>
        void IMessage.AddReceiver(IAgent receiver)
        {
            var agent = receiver as AgentBase;
            if (agent == null)
            {
                throw new ArgumentException("receiver has to be of Type AgentBase", nameof(receiver));
            }

            AddReceiver(agent);
        }

        void IMessage.RemoveReceiver(IAgent receiver)
        {
            var agent = receiver as AgentBase;
            if (agent == null)
            {
                throw new ArgumentException("receiver has to be of Type AgentBase", nameof(receiver));
            }

            RemoveReceiver(agent);
        }

        void IMessage.ClearAllReceiver() => ClearAllReceiver();

        /// <summary>
        /// Null or any non-AgentBase argument throws here, while the public AddReplyTo skips null.
        /// </summary>
        void IMessage.AddReplyTo(IAgent replyTo)
        {
            var agent = replyTo as AgentBase;
            if (agent == null)
            {
                throw new ArgumentException("replyTo has to be of Type AgentBase", nameof(replyTo));
            }

            AddReplyTo(agent);
        }

        void IMessage.RemoveReplyTo(IAgent replyTo)
        {
            var agent = replyTo as AgentBase;
            if (agent == null)
            {
                throw new ArgumentException("replyTo has to be of Type AgentBase", nameof(replyTo));
            }

            RemoveReplyTo(agent);
        }

        void IMessage.ClearAllReplyTo() => ClearAllReplyTo();
        #endregion
    }
}
