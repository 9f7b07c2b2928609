/*
 * Defines the Path Finding travel steering behavior: it adds a required length property for grid
 * resolution, hides the time-interval property and creates PathFinding instances. The first
 * creation in a context builds shared data and stores it on the context: wall segments, the agent
 * sink, the population limit, places, fires, and an A* search over a grid spanning every facility
 * object and segment, with wall cells marked where segments pass. Later creations reuse that data,
 * so property values read then have no effect on it.
 */
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects;
using TeltaLix.IntelligentObjects.Agent;
using TeltaLix.TravelSteeringBehaviors.PongTravelSteeringBehavior;
using SimioAPI;
using SimioAPI.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaLix.Types.Extensions;
using TeltaLix.Types;
using TeltaLix.Algorithms.AStar;

namespace TeltaLix.TravelSteeringBehaviors.SeekPlaceTravelSteeringBehavior
{
    public class SeekPlaceDefinition : TravelSteeringBehaviorDefinitionBase, ITravelSteeringBehaviorDefinition
    {
        public override string Name
        {
            get { return "Path Finding"; }
        }

        public override string Description
        {
            get { return "Calculate a path to a specific place dependent on the definitions of distribution."; }
        }

        public override Guid UniqueID
        {
            get { return new Guid("{0DAA7333-9970-422A-9F12-5724DB505C9B}"); }
        }

        public override void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            base.DefineSchema(propertyDefinitions);

            // The value is the cell edge length, default 30 meters; Initialize inverts it into
            // cells per length unit.
            var propertyDefinition = propertyDefinitions.AddExpressionProperty("PathFindingResolution", "30") as IExpressionPropertyDefinition;
            if (propertyDefinition != null)
            {
                propertyDefinition.UnitType = SimioUnitType.Length;
                propertyDefinition.DefaultUnit.Length = LengthUnit.Meters;
                propertyDefinition.Description = "Resolution for the Pathfinding-Algorithm.";
                propertyDefinition.Required = true;
                propertyDefinition.DisplayName = "Pathfinding Resolution";
            }
        }

        protected override bool TimeIntervalPropertyVisible
        {
            get
            {
                return false;
            }
        }

        public override ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext)
        {
            if (!IsReady(executionContext)) return null;
            return new PathFinding(properties, Initialize(properties, executionContext));
        }
        private static PathFindingGlobalData Initialize(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext)
        {

            PathFindingGlobalData globalData = executionContext.GlobalData as PathFindingGlobalData;
            if (globalData != null) return globalData;


            double resolution;
            // A missing or zero value falls back to one cell per unit; otherwise 30 becomes 1/30,
            // so shifted coordinates are divided by 30 to get cell indices.
            if (!properties.TryGetValue("PathFindingResolution", executionContext, out resolution) || resolution.IsZero())
            {
                resolution = 1d;
            }
            else
            {
                resolution = 1 / resolution;
            }
            List<LineSegment> segments = AgentLibraryAddIn.Context.DesignContext.ReadAllSegments();

            globalData = new PathFindingGlobalData
            {
                PathFindingResolution = resolution,
                Segments = segments
            };

            var sinkProperty = executionContext.EntityData.Properties.GetProperty("Sink");
            var sinkReference = (IIntelligentObjectReferencePropertyReader)sinkProperty;
            var sink = sinkReference.GetIntelligentObjectReference(executionContext);
            var sinkName = sink.GetElementTypeName();
            // The sink is found by comparing each object's name with the element type name of the
            // referenced sink; if several match the last wins, and if none match AgentSink stays
            // unset.
            foreach (var io in AgentLibraryAddIn.Context.DesignContext.ActiveModel.Facility.IntelligentObjects)
            {
                if (io.ObjectName == sinkName)
                {
                    globalData.AgentSink = new AgentSink(executionContext, io, globalData);
                }
            }


            var populationLimit = executionContext.EntityData.Properties.GetProperty("MaximumNumberInSystemLimit");
            // The limit is read as a double and rounded by Convert.ToInt32, with ties going to the
            // even integer.
            globalData.Population = Convert.ToInt32(populationLimit.GetDoubleValue(executionContext));


            // Places for this IntelligentObject
            globalData.Places = PlaceList.Read(executionContext, globalData);
            globalData.Fires = FireList.Read(executionContext, globalData);


            // Save the data in the context so that it can be accessed later
            executionContext.GlobalData = globalData;


            // Determine useful map dimensions (relevant segments)
            // value defaults 
            double xmax = 0.0d;
            // Starting every bound at zero keeps the origin inside the map, so xmin and zmin are
            // at most zero and the shifts below are never negative.
            double xmin = 0.0d;
            double zmax = 0.0d;
            double zmin = 0.0d;

            // Go Through All Intelligent Objects
            foreach (var io in AgentLibraryAddIn.Context.DesignContext.ActiveModel.Facility.IntelligentObjects)
            {
                // Only each object's location point counts toward the bounds.
                xmax = Math.Max(xmax, io.Location.X);
                xmin = Math.Min(xmin, io.Location.X);
                zmax = Math.Max(zmax, io.Location.Z);
                zmin = Math.Min(zmin, io.Location.Z);
            }

            // Consider Wall Segments
            foreach (var segment in globalData.Segments)
            {
                xmax = Math.Max(xmax, segment.GetXmax());
                xmin = Math.Min(xmin, segment.GetXmin());
                zmax = Math.Max(zmax, segment.GetZmax());
                zmin = Math.Min(zmin, segment.GetZmin());
            }

            // Move everything into positive dimensions/indices
            double dx = -xmin;
            double dz = -zmin;
            // For example, xmin -10 and xmax 50 give dx 10 and a shifted xmax of 60, so world x
            // -10 maps to 0.
            xmax += dx;
            zmax += dz;

            // With a resolution of 1/30, a width of 60 m gives Ceiling(2) + 1 = 3 cells along X, so
            // the cells 0 to 2 that points round to all lie in the grid.
            int spaceSizeX = (Convert.ToInt32(Math.Ceiling(xmax * resolution))) + 1;
            int spaceSizeZ = (Convert.ToInt32(Math.Ceiling(zmax * resolution))) + 1;

            // Built Navigation
            var nodeGrid = new PathNode[spaceSizeX, spaceSizeZ];

            // Build wall collision
            foreach (var segment in globalData.Segments)
            {
                // Each wall point marks its own cell plus every offset listed here; the single
                // zero offset marks just that cell.
                Vector2[] vectors =
                    {
                            new Vector2(0.0d, 0.0d)
                    };
                var points = segment.GetPoints(0.001);
                foreach (var point in points)
                {
                    // Cells come from the shifted coordinate times the resolution, rounded half
                    // away from zero; at 1/30, a shifted x of 45 gives 1.5 and lands in cell 2.
                    var xa = Convert.ToInt32(Math.Round((point.X + dx) * resolution, 0, MidpointRounding.AwayFromZero));
                    var za = Convert.ToInt32(Math.Round((point.Z + dz) * resolution, 0, MidpointRounding.AwayFromZero));
                    var vec = new Vector2(xa, za);
                    foreach (var vector in vectors)
                    {
                        var vec2 = vec + vector;
                        xa = Convert.ToInt32(vec2.X);
                        za = Convert.ToInt32(vec2.Y);
                        // Points outside the grid are dropped.
                        if (0 <= xa && xa < spaceSizeX && 0 <= za && za < spaceSizeZ)
                            nodeGrid[xa, za] = new PathNode { IsWall = true, X = xa, Y = za };
                    }
                }
            }

            // Every cell not marked as a wall gets an open node, so the grid holds no null entries
            // when passed to the search.
            for (int ix = 0; ix < spaceSizeX; ix++)
            {
                for (int iz = 0; iz < spaceSizeZ; iz++)
                {
                    if (nodeGrid[ix, iz] == null) nodeGrid[ix, iz] = new PathNode { IsWall = false, X = ix, Y = iz };
                }
            }

            // The search receives the same shift (dx, dz) and resolution used to build the grid.
            globalData.AStar = new SpatialAStar<PathNode, Object>(nodeGrid, new Vector2(dx, dz), resolution);

            return globalData;
        }
    }
}
