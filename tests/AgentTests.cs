/*
 * These tests cover agent messaging and moving actions. Each test starts a fresh run of
 * places.json through HostRuns.RunAgents and works on the agents that run created. Messages are
 * read from each agent's queue through TryGetNextMessage. Moving actions and the actor are driven
 * against RecordingSteering, which turns every steering call into a string, so the order and
 * arguments of the calls can be compared as one array.
 */
using System.Collections.Generic;
using System.Linq;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects;
using TeltaLix.IntelligentObjects.Agent;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions;
using TeltaLix.Types;
using Xunit;

namespace TeltaLix.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// Reading the queue removes the message it returns; an empty queue gives null, which lets
        /// the tests assert with Assert.Null that nothing else arrived.
        /// </summary>
        private static CommunicationMessage Next(AgentBase agent) => agent.TryGetNextMessage(out CommunicationMessage message) ? message : null;

        [Fact]
        public void MessagesReachTheirReceiversOrEveryOtherAgent()
        {
            var agents = HostRuns.RunAgents("places.json");
            var (a, b, c) = (agents[0], agents[1], agents[2]);

            a.Send("hello", b);
            // Passing false only peeks, so the message stays queued; Assert.Same then shows that
            // the later removing read returns that same instance.
            Assert.True(b.TryGetNextMessage(out CommunicationMessage peeked, false));
            var received = Next(b);
            Assert.Same(peeked, received);
            Assert.Equal("hello", received.Content);
            Assert.Same(a, received.Sender);
            Assert.Null(Next(b));
            Assert.Null(Next(c));

            // A send with no receiver reaches every agent except the sender, so b and c each get
            // "all" and a gets nothing.
            a.Send("all");
            Assert.Equal("all", Next(b).Content);
            Assert.Equal("all", Next(c).Content);
            Assert.Null(Next(a));
        }

        [Fact]
        public void RepliesGoToReplyToAgentsOrBackToTheSender()
        {
            var agents = HostRuns.RunAgents("places.json");
            var (a, b, c) = (agents[0], agents[1], agents[2]);

            // The ReplyWith value "r1" comes back as the reply's InReplyTo. Because c is in
            // ReplyTo, the answer from b goes to c and not to the sender a.
            var request = new CommunicationMessage(Performative.Request, Language.CSharp) { ReplyWith = "r1" };
            request.AddReceiver(b);
            request.AddReplyTo(c);
            a.Send(request);
            b.Send(Next(b).CreateReply("answer"));
            var reply = Next(c);
            Assert.Equal("answer", reply.Content);
            Assert.Equal("r1", reply.InReplyTo);
            Assert.True(reply.IsResponse);
            Assert.Null(Next(a));

            // The reply carries no ReplyTo of its own, so a reply to it goes back to its sender b,
            // and c receives nothing.
            c.Send(reply.CreateReply(Performative.Agree));
            Assert.Equal(Performative.Agree, Next(b).Performative);
            Assert.Null(Next(c));
        }

        [Fact]
        public void SerializedMessagesNameTheirAgents()
        {
            var agents = HostRuns.RunAgents("places.json");
            var message = new CommunicationMessage(Performative.Inform, Language.CSharp) { Sender = agents[0], Content = "x" };
            message.AddReceiver(agents[1]);

            var json = message.Serialize(false);
            // An agent is written as a one-key object holding its name, and Deserialize turns
            // those names back into the same agent instances of the run.
            Assert.Contains("{\"AgentBase\":\"Ball.2\"}", json);

            var copy = CommunicationMessage.Deserialize(json);
            Assert.Same(agents[0], copy.Sender);
            Assert.Same(agents[1], copy.AllReceiver.Single());
            Assert.Equal(Performative.Inform, copy.Performative);
        }

        [Fact]
        public void SendToRandomNeedsAnotherAgent()
        {
            // With two agents, the only other agent is agents[1], so it must get the message; a
            // lone agent has nobody to pick and SendToRandom returns false.
            var agents = HostRuns.RunAgents("places.json", 2);
            Assert.True(agents[0].SendToRandom("buy"));
            Assert.Equal("buy", Next(agents[1]).Content);

            var alone = HostRuns.RunAgents("places.json", 1).Single();
            Assert.False(alone.SendToRandom("buy"));
        }

        [Fact]
        public void MovingActionsStopOnArrivalAndOtherwiseMoveJumpOrFinish()
        {
            var agent = HostRuns.RunAgents("places.json", 1).Single();
            var here = agent.Location.ToVector3();
            var there = new Vector3(1, 0, 2);
            var steering = new RecordingSteering();

            // A jump to the agent's current location records DoNotMove. The Vector2 (1, 2) maps to
            // the Vector3 (1, 0, 2), with the second component becoming Z.
            new MovingAction(MovingAction.Type.Jump, here).Execute(steering, agent);
            new MovingAction(MovingAction.Type.Move, there) { Velocity = 5 }.Execute(steering, agent);
            new MovingAction(MovingAction.Type.Jump, new Vector2(1, 2)).Execute(steering, agent);
            MovingAction.Finish.Execute(steering, agent);
            MovingAction.DoNotMove.Execute(steering, agent);
            Assert.Equal(new[] { "DoNotMove", "MoveTo (1, 0, 2) 5", "SetLocation (1, 0, 2)", "FinishMove", "DoNotMove" }, steering.Calls);

            // Moving to where the agent already is counts as arrived; a different target is not,
            // and it is stored as the agent's target.
            agent.MoveTo(here);
            Assert.True(agent.CheckArrived());
            agent.MoveTo(there);
            Assert.False(agent.CheckArrived());
            Assert.True(((IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API.IAgent)agent).TryGetTarget(out var target));
            Assert.Equal(there, target);
        }

        [Fact]
        public void TheActorClearsAnActionThatResetsAndKeepsAMove()
        {
            var agent = HostRuns.RunAgents("places.json", 1).Single();
            var actor = new SimioActor(agent);
            var steering = new RecordingSteering();

            Assert.True(agent.CurrentAction.IsEmpty);
            // An action that only calls Continue is executed once and then cleared, while a
            // MovingAction set by MoveTo stays current after its step.
            agent.CurrentAction = new GenericAction((s, x) => s.Continue());
            actor.Execute(steering);
            Assert.True(agent.CurrentAction.IsEmpty);

            agent.MoveTo(new Vector2(1, 2));
            actor.Execute(steering);
            Assert.IsType<MovingAction>(agent.CurrentAction);
            // A null velocity formats as nothing, which leaves the trailing space in "MoveTo (1,
            // 0, 2) ".
            Assert.Equal(new[] { "Continue", "MoveTo (1, 0, 2) " }, steering.Calls);
        }

        /// <summary>
        /// Records each steering call as its name and formatted arguments, in call order, and
        /// changes no agent state.
        /// </summary>
        private class RecordingSteering : ISteering
        {
            public List<string> Calls { get; } = new List<string>();
            public double TimeInterval { get; set; }
            public void SetLocation(Vector3 location) => Calls.Add($"SetLocation {location}");
            public void MoveTo(Vector3 target, double? newVelocity = null) => Calls.Add($"MoveTo {target} {newVelocity}");
            public void DoNotMove() => Calls.Add("DoNotMove");
            public void Continue() => Calls.Add("Continue");
            public void FinishMove() => Calls.Add("FinishMove");
        }
    }
}
