/*
 * Defines the Pong travel steering behavior and creates its instances. Creation returns null when
 * the context is not ready; otherwise all instances in a context share one PongGlobalData, built
 * on first use from the segments read from the design context and then stored on the context.
 */
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects;
using TeltaLix.IntelligentObjects.Agent;
using SimioAPI;
using SimioAPI.Extensions;
using System;

namespace TeltaLix.TravelSteeringBehaviors.PongTravelSteeringBehavior
{
    public class PongDefinition : TravelSteeringBehaviorDefinitionBase, ITravelSteeringBehaviorDefinition
    {
        public override string Name
        {
            get { return "Pong"; }
        }

        public override string Description
        {
            get { return "Agents bounces on walls like the game Pong."; }
        }

        public override Guid UniqueID
        {
            // A new Guid is built on each read, always with the same value.
            get { return new Guid("{407722F8-C381-4A5A-905C-3BD92537C100}"); }
        }

        public override ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext)
        {
            if (!IsReady(executionContext)) return null;
            return new Pong(properties, Initialize(executionContext));
        }
        private static PongGlobalData Initialize(ITravelSteeringBehaviorCreationContext executionContext)
        {

            PongGlobalData globalData = executionContext.GlobalData as PongGlobalData;
            // Later calls reuse the stored data, so segments are read once per context.
            if (globalData != null) return globalData;

            globalData = new PongGlobalData
            {
                Segments = AgentLibraryAddIn.Context.DesignContext.ReadAllSegments()
            };
            // Save the data in the context so that it can be accessed later
            executionContext.GlobalData = globalData;
            return globalData;
        }
    }
}
