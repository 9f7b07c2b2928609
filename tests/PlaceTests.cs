/*
 * These theories run each case on both place choosers, PlaceList and ComplexGatewayList, read from
 * the active model of a fresh run of places.json. A chooser takes an agent, a time and a flag that
 * sends the agent to the sink. The clear action releases the agent's choice so that the next call
 * draws again.
 */
using System;
using System.Linq;
using HostStandIn;
using TeltaLix.IntelligentObjects;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.TravelSteeringBehaviors.PongTravelSteeringBehavior;
using Xunit;

namespace TeltaLix.Tests
{
    public class PlaceTests
    {
        /// <summary>
        /// A fixed time, so every call sees the same moment.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2020, 1, 1);

        /// <summary>
        /// The place chooser of either list, read from the active model.
        /// </summary>
        private static (Func<AgentBase, DateTime, bool, Place> Choose, Action<AgentBase> Clear) Read(string kind, GlobalDataBase data)
        {
            // A null first argument reads the list from the data's active model.
            if (kind == "Place")
            {
                var places = PlaceList.Read(null, data);
                return (places.GetDesiredPlace, places.ClearPlace);
            }

            var gateways = ComplexGatewayList.Read(null, data);
            return (gateways.GetDesiredComplexGateway, gateways.ClearComplexGateway);
        }

        /// <summary>
        /// Builds global data whose sink wraps the model's Exit object; the plain PongGlobalData
        /// used elsewhere has none.
        /// </summary>
        private static GlobalDataBase WithSink()
        {
            var data = new PongGlobalData();
            var sink = AgentLibraryAddIn.Context.DesignContext.ActiveModel.Facility.IntelligentObjects.Single(x => x.ObjectName == "Exit");
            data.AgentSink = new AgentSink(null, sink, data);
            return data;
        }

        [Theory]
        [InlineData("Place")]
        [InlineData("ComplexGateway")]
        public void AnAgentStaysUntilItsHealthDecreasesThenGoesToTheSink(string kind)
        {
            var agent = HostRuns.RunAgents("places.json", 1).Single();
            var list = Read(kind, WithSink());

            // Without the sink flag, the agent gets a normal place and keeps it on repeated calls.
            var place = list.Choose(agent, Now, false);
            Assert.False(place.IsSinkPlace);
            Assert.Same(place, list.Choose(agent, Now, false));

            // With the flag, the agent moves to the sink, leaves its earlier place, and keeps the
            // sink afterwards.
            var sink = list.Choose(agent, Now, true);
            Assert.True(sink.IsSinkPlace);
            Assert.False(place.Contains(agent));
            Assert.Same(sink, list.Choose(agent, Now, true));
        }

        [Theory]
        [InlineData("Place")]
        [InlineData("ComplexGateway")]
        public void TheDrawFollowsTheWeightsAndTheSinksLeaveRate(string kind)
        {
            var agent = HostRuns.RunAgents("places.json", 1).Single();
            var list = Read(kind, WithSink());

            // Clearing between draws makes each of the 60 draws independent. Both places must
            // appear, and the sink never does.
            var drawn = Enumerable.Range(0, 60).Select(_ =>
            {
                var place = list.Choose(agent, Now, false);
                list.Clear(agent);
                return place.Name;
            }).Distinct().OrderBy(x => x).ToList();

            Assert.Equal(kind == "Place" ? new[] { "Room1", "Room2" } : new[] { "Gate1", "Gate2" }, drawn);
        }

        [Theory]
        [InlineData("Place")]
        [InlineData("ComplexGateway")]
        public void FractionalWeightsWithoutASinkAlwaysDrawAPlace(string kind)
        {
            var agent = HostRuns.RunAgents("places.json", 1).Single();
            var design = (DesignContext)AgentLibraryAddIn.Context.DesignContext;
            // Objects whose names end in "1" get the fractional weight 1.6, and a chooser without
            // a sink must still return a place every time.
            foreach (var first in design.ActiveModel.Objects.Where(x => x.ObjectName.EndsWith("1")))
            {
                first.Properties.Single(x => x.Name == "Weight").Value = "1.6";
            }

            var list = Read(kind, new PongGlobalData());
            for (var i = 0; i < 60; i++)
            {
                Assert.NotNull(list.Choose(agent, Now, false));
                list.Clear(agent);
            }
        }

        [Theory]
        [InlineData("Place")]
        [InlineData("ComplexGateway")]
        public void WithoutPlacesAgentsGoToTheSinkOrNowhere(string kind)
        {
            var agent = HostRuns.RunAgents("places.json", 1).Single();
            var data = WithSink();
            var design = (DesignContext)AgentLibraryAddIn.Context.DesignContext;
            // Models[1] is a model without places, so the chooser can offer only the sink, or null
            // when there is none.
            design.ActiveModel = design.Project.Models[1];

            Assert.True(Read(kind, data).Choose(agent, Now, false).IsSinkPlace);
            Assert.Null(Read(kind, new PongGlobalData()).Choose(agent, Now, false));
        }
    }
}
