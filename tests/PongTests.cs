/*
 * These tests run the pong example. With the add-in, its trace must show every ball inside the 20
 * by 10 room and turning at least ten times. Without an add-in context, the run logs an error and
 * nothing moves.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace TeltaLix.Tests
{
    public class PongTests
    {
        [Fact]
        public void BallsStayInTheRoomAndBounceOffItsWalls()
        {
            var output = HostRuns.Start("pong.json", "--addin AgentLibraryAddIn --run");

            // The run must reach its end at time 1.
            Assert.Contains("1.0000 end Pong", output);
            var moves = output.Split('\n').Where(x => x.Contains(" move ")).Select(x => x.Split(' ')).ToList();
            Assert.DoesNotContain(" error ", output);
            Assert.All(moves.Select(HostRuns.Position), x =>
            {
                Assert.InRange(x.X, 0, 20);
                Assert.InRange(x.Y, 0, 10);
            });

            // A ball that keeps its direction moves on a straight line; a bounce turns it.
            foreach (var ball in moves.GroupBy(x => x[2]))
            {
                var points = ball.Select(HostRuns.Position).ToList();
                // Each count is the cross product of two successive displacements; a value above
                // 1e-3 in size means the ball changed direction at that point.
                var turns = points.Skip(2).Select((p, i) => (points[i + 1].X - points[i].X) * (p.Y - points[i + 1].Y) - (points[i + 1].Y - points[i].Y) * (p.X - points[i + 1].X)).Count(x => System.Math.Abs(x) > 1e-3);
                Assert.InRange(turns, 10, points.Count);
            }
        }

        [Fact]
        public void WithoutTheAddInNoBallMoves()
        {
            var log = new StringWriter();
            var design = HostRuns.Load("pong.json", log);
            // A null context makes the run log the error at time 0 instead of moving the balls.
            AgentLibraryAddIn.Context = null;
            design.Run();

            Assert.Contains("0.0000 error You have to execute the 'Simio AgentLibrary'-AddIn first.", log.ToString());
            Assert.DoesNotContain(" move ", log.ToString());
        }
    }
}
