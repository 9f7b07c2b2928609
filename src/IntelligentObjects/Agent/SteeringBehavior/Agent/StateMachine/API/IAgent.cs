/*
 * Declares what an agent offers to state-machine code. It can move toward 2D or 3D targets at an
 * optional velocity, follow custom moving logic, head for a named node, or jump to a point. It
 * reports its location and current target, and it can send messages to all, to one agent or to a
 * random one, and read incoming messages. It can also change or reset its update interval and get
 * or set named state values, with the caller choosing the type to read.
 */
using Easy.MessageHub;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions;
using TeltaLix.TravelSteeringBehaviors;
using System;
using TeltaLix.Types;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API
{
    public interface IAgent
    {
        string Name { get; }
        void MoveTo(Vector2 target);
        void MoveTo(Vector2 target, double? velocity);
        void MoveTo(Vector3 target);
        void MoveTo(Vector3 target, double? velocity);
        void Move(IMovingLogic movingLogic);
        void MoveToNode(string nodename);

        void JumpTo(Vector2 target);
        Vector3 Location { get; }
        bool TryGetTarget(out Vector3 target);

        void Send(object msg, string replyWith = null);
        void Send(object msg, IAgent dest, string replyWith = null);
        void Send(IMessage message);
        bool SendToRandom(object msg, string replyWith = null);
        bool TryGetNextMessage(out IMessage message);
        bool TryGetNextMessage(out IMessage message, bool remove);

        void SetTimeInterval(TimeSpan interval);
        void ResetTimeInterval();

        T GetStateValue<T>(string statename);
        void SetStateValue(string statename, object value);
        int ID { get; }
    }
}
