/*
 * These tests check path finding and perception. They run the pathfinding example under HostRun
 * and check each person's traced route against the walls. They also drive SpatialAStar on a
 * hand-built grid, inspect the grid and places the add-in builds for the example, walk an
 * AgentPath, and read the forces of fire and wall perception after a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HostStandIn;
using SimioAPI;
using TeltaLix.Algorithms.AStar;
using TeltaLix.IntelligentObjects;
using TeltaLix.IntelligentObjects.Agent.Perception;
using TeltaLix.Types;
using Xunit;

namespace TeltaLix.Tests
{
    public class PathFindingTests
    {
        [Fact]
        public void PeopleWalkBetweenTheRoomsThroughTheDoorAndLeaveThroughTheSink()
        {
            // Trace fields are split on spaces: the second is the kind, the third the person, and
            // the fourth and fifth the coordinates, which HostRuns.Position reads after a
            // two-character prefix.
            var output = HostRuns.Start("pathfinding.json", "--addin AgentLibraryAddIn --run");
            // The room is 20 by 10 and is split at x = 10 by a wall with an opening between z 4
            // and 6.
            var walls = new[] { (0, 0, 20, 0), (20, 0, 20, 10), (20, 10, 0, 10), (0, 10, 0, 0), (10, 0, 10, 4), (10, 6, 10, 10) }
                .Select(w => new LineSegment(new Vector2(w.Item1, w.Item2), new Vector2(w.Item3, w.Item4), 2)).ToList();

            Assert.DoesNotContain(" error ", output);
            // Only lines with at least five fields whose kind is move or finished are kept,
            // grouped per person.
            var people = output.Split('\n').Select(x => x.Split(' ')).Where(x => x.Length > 4 && (x[1] == "move" || x[1] == "finished")).GroupBy(x => x[2]).ToList();
            Assert.Equal(4, people.Count);
            foreach (var person in people)
            {
                // The first move is the jump to a random spot of the person's initial place.
                var points = person.Select(HostRuns.Position).Skip(1).ToList();
                // Zero-length steps between repeated points are dropped, so only real movements
                // are checked against the walls.
                var steps = points.Zip(points.Skip(1), (a, b) => new LineSegment(a, b, 0)).Where(x => x.Length() > 0);
                // The overlap flag makes even touching or running along a wall count as a
                // crossing.
                Assert.DoesNotContain(steps, step => walls.Any(wall => wall.TryIntersect(step, true)));
                Assert.Contains(points, x => x.X > 10);

                var end = person.Last();
                Assert.Equal("finished", end[1]);
                // Each walk ends with a finished line within 1.5 of (18.5, 8.5).
                Assert.InRange(HostRuns.Position(end).Distance(new Vector2(18.5, 8.5)), 0, 1.5);
            }
        }

        [Fact]
        public void AStarWalksAroundAWallAndFindsNoWayIntoAWalledCell()
        {
            // Column 5 is walled below y 8, which leaves a gap at y 8 and 9. Cell (8, 8) is kept
            // open but is boxed in by the walled block at x and y of 7 or more.
            var grid = new PathNode[10, 10];
            for (var x = 0; x < 10; x++)
            {
                for (var y = 0; y < 10; y++)
                {
                    grid[x, y] = new PathNode { X = x, Y = y, IsWall = (x == 5 && y < 8) || (x >= 7 && y >= 7 && !(x == 8 && y == 8)) };
                }
            }

            // Cells per metre 2, the world shifted by one metre.
            var aStar = new SpatialAStar<PathNode, object>(grid, new Vector2(1, 1), 2);
            // A world point maps to the cell (world + 1) * 2: (-0.5, -0.5) gives cell (1, 1), (3,
            // -0.5) gives (8, 1), and (3, 3) gives the boxed-in (8, 8).
            var path = aStar.Search(new Vector2(-0.5, -0.5), new Vector2(3, -0.5), null).ToList();

            Assert.Equal(grid[1, 1], path.First());
            Assert.Equal(grid[8, 1], path.Last());
            Assert.All(path, x => Assert.False(x.IsWall));
            // Neighbouring nodes differ by exactly one cell on the larger axis, so diagonal steps
            // are allowed but no jumps.
            Assert.All(path.Zip(path.Skip(1), (a, b) => Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y))), x => Assert.Equal(1, x));
            // The path must go round the wall through the gap at the top of column 5.
            Assert.Contains(path, x => x.Y >= 8);
            // ToWorld inverts the mapping: cell 8 gives 8 / 2 - 1 = 3 and cell 1 gives -0.5.
            Assert.Equal(new Vector2(3, -0.5), aStar.ToWorld(path.Last()));

            // With the target cell boxed in, Search returns null rather than an empty path.
            Assert.Null(aStar.Search(new Vector2(-0.5, -0.5), new Vector2(3, 3), null));
        }

        [Fact]
        public void TheGridMarksTheWallsAndLeavesTheDoorOpen()
        {
            // Columns 0 and 40 lie on the outer walls and column 20 on the dividing wall. Its row
            // 10 is left open as the door.
            HostRuns.Run(HostRuns.ExamplePath("pathfinding.json"), 1);
            var aStar = AgentLibraryAddIn.Context.ExecutionContext.GlobalData.AStar;

            Assert.Equal(41, aStar.Width);
            Assert.Equal(21, aStar.Height);
            Assert.True(aStar[0, 4].IsWall);
            Assert.True(aStar[40, 4].IsWall);
            Assert.True(aStar[20, 4].IsWall);
            Assert.True(aStar[20, 14].IsWall);
            Assert.False(aStar[20, 10].IsWall);
            Assert.False(aStar[4, 4].IsWall);
        }

        [Fact]
        public void RandomLocationsLieInTheirPlaceOnWalkableCells()
        {
            HostRuns.Run(HostRuns.ExamplePath("pathfinding.json"), 1);
            var data = AgentLibraryAddIn.Context.ExecutionContext.GlobalData;
            var room = data.Places.Single(x => x.Name == "Room2");

            // Locations are random, so many samples are drawn to check each lands inside the place
            // and on a walkable cell.
            for (var i = 0; i < 50; i++)
            {
                var location = room.GetRandomLocation().ToVector2();
                Assert.True(room.Bounds.Contains(location));
                Assert.True(data.AStar.ToNode(location).IsWalkable(null));
            }
        }

        [Fact]
        public void APathLeadsToTheWayPointAfterTheNearestOneNotYetReached()
        {
            var path = new AgentPath(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(3, 0) }, 0.25);

            // From (0.1, 0), the first way point not yet reached is (1, 0).
            Assert.True(path.TryGetNextVector2(new Vector2(0.1, 0), out var next));
            Assert.Equal(new Vector2(1, 0), next);
            Assert.True(path.TryGetNextIntermediateTarget(new Vector2(0.1, 0), new Vector2(0, 0), out next));
            Assert.Equal(new Vector2(1, 0), next);

            // Just past a way point, it is skipped and the one after becomes the target.
            Assert.True(path.TryGetNextIntermediateTarget(new Vector2(1.6, 0.3), new Vector2(2, 0), out next));
            Assert.Equal(new Vector2(3, 0), next);

            // Near the last way point there is no next target, but GetNearestNode still returns
            // that point.
            Assert.False(path.TryGetNextVector2(new Vector2(2.9, 0), out _));
            Assert.False(path.TryGetNextIntermediateTarget(new Vector2(2.9, 0), new Vector2(3, 0), out _));
            Assert.Equal(new Vector2(3, 0), path.GetNearestNode(new Vector2(2.9, 0)));

            // An empty path has no first point and no nearest node.
            var empty = new AgentPath(new Vector2[0], 0.25);
            Assert.Null(empty.First);
            Assert.Null(empty.GetNearestNode(new Vector2(0, 0)));
        }

        [Fact]
        public void ABurningFirePushesAgentsAwayOnlyWhenClose()
        {
            // RunContext exposes the finished run as calendar and execution information for the
            // perception.
            var design = HostRuns.Run(HostRuns.ExamplePath("pathfinding-fire.json"), 1);
            var perception = new FirePerception(AgentLibraryAddIn.Context.ExecutionContext.GlobalData);
            var context = new RunContext(design.LastRun);

            var near = new Vector2(14.5, 5.2);
            var push = perception.PerceiveForce(context, near, near, 0.1);
            // The push points away from (14, 5), so its dot product with the offset from there is
            // positive; at (16, 5) the force is zero.
            Assert.True(push.DotProduct(near - new Vector2(14, 5)) > 0);
            Assert.Equal(0, perception.PerceiveForce(context, new Vector2(16, 5), new Vector2(16, 5), 0.1).Magnitude);

            // With Spreading set to "0", the same close position gets no push.
            design.ActiveModel.Objects.Single(x => x.ObjectName == "Fire1").Properties.Single(x => x.Name == "Spreading").Value = "0";
            Assert.Equal(0, perception.PerceiveForce(context, near, near, 0.1).Magnitude);
        }

        [Fact]
        public void AWallPushesAnAgentAwayWithinATenthOfItsEdge()
        {
            HostRuns.Run(HostRuns.ExamplePath("pathfinding.json"), 1);
            var perception = new WallPerception(AgentLibraryAddIn.Context.ExecutionContext.GlobalData);
            var target = new Vector2(5, 5);

            // The wall z = 0, an agent of radius 0.1 touching it and 0.05 from it.
            foreach (var steepness in new[] { 1, 2 })
            {
                foreach (var z in new[] { 0.05, 0.1, 0.15 })
                {
                    // For both steepness values and every sampled distance, the push must point
                    // away from the wall at z = 0 and stay finite.
                    var push = perception.PerceiveForce(null, new Vector2(5, z), target, 0.1, steepness);
                    Assert.True(push.Y > 0 && !double.IsInfinity(push.Y));
                }
            }

            // At z = 0.25 the agent is out of the wall's reach and gets no force.
            Assert.Equal(0, perception.PerceiveForce(null, new Vector2(5, 0.25), target, 0.1).Magnitude);
        }

        /// <summary>
        /// Wraps a ModelRun so it serves both as the calendar and as the execution information of
        /// an IExecutionContext.
        /// </summary>
        private class RunContext : IExecutionContext
        {
            public RunContext(ModelRun run)
            {
                Calendar = run;
                ExecutionInformation = run;
            }

            public ICalendar Calendar { get; }
            public IExecutionInformation ExecutionInformation { get; }
        }
    }
}
