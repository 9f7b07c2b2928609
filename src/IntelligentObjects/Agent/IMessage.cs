/*
 * Defines a message passed between agents and the performatives it can carry. A message has a
 * sender, editable lists of receivers and reply-to agents, a broadcast flag, untyped content, and
 * threading fields: reply-with, in-reply-to, conversation id, language and ontology. CreateReply
 * builds a response from new content, from a performative, or from a performative and a language.
 * The enum and the interface sit in two namespaces within the one file.
 */
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;
using System.Collections.Generic;

namespace TeltaLix.IntelligentObjects.Agent
{
    /// <summary>
    /// The communicative act a message performs; the names match the FIPA ACL performatives.
    /// </summary>
    public enum Performative
    {
        AcceptProposal,
        Agree,
        Cancel,
        CallForProposal,
        Confirm,
        Disconfirm,
        Failure,
        Inform,
        InformIf,
        InformRef,
        NotUnderstood,
        Propagate,
        Propose,
        Proxy,
        QueryIf,
        QueryRef,
        Refuse,
        RejectProposal,
        Request,
        RequestWhen,
        RequestWhenever,
        Subscribe
    }
}

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API
{
    public interface IMessage
    {
        /// <summary>
        /// Tests the given agent against this message's addressees.
        /// </summary>
        bool CheckReceiver(IAgent agent);
        Performative Performative { get; }
        IAgent Sender { get; }
        bool IsBroadcast { get; }
        void AddReceiver(IAgent receiver);
        void RemoveReceiver(IAgent receiver);
        void ClearAllReceiver();
        List<IAgent> AllReceiver { get; }

        void AddReplyTo(IAgent replyTo);
        void RemoveReplyTo(IAgent replyTo);
        void ClearAllReplyTo();
        List<IAgent> AllReplyTo { get; }

        object Content { get; }
        string ReplyWith { get; }
        bool IsResponse { get; }
        string InReplyTo { get; }
        Language Language { get; }
        string Ontology { get; }
        string ConversationId { get; }

        IMessage CreateReply(object content); 
        IMessage CreateReply(Performative performative);
        IMessage CreateReply(Performative performative, Language language);
    }
}
