using System.Globalization;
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

            Assert.Contains("1.0000 end Pong", output);
            var moves = output.Split('\n').Where(x => x.Contains(" move ")).Select(x => x.Split(' ')).ToList();
            Assert.DoesNotContain(" error ", output);
            Assert.All(moves, x =>
            {
                var px = double.Parse(x[3].Substring(2), CultureInfo.InvariantCulture);
                var pz = double.Parse(x[4].Substring(2), CultureInfo.InvariantCulture);
                Assert.InRange(px, 0, 20);
                Assert.InRange(pz, 0, 10);
            });

            // A ball that keeps its direction moves on a straight line; a bounce turns it.
            foreach (var ball in moves.GroupBy(x => x[2]))
            {
                var points = ball.Select(x => (X: double.Parse(x[3].Substring(2), CultureInfo.InvariantCulture), Z: double.Parse(x[4].Substring(2), CultureInfo.InvariantCulture))).ToList();
                var turns = points.Skip(2).Select((p, i) => (points[i + 1].X - points[i].X) * (p.Z - points[i + 1].Z) - (points[i + 1].Z - points[i].Z) * (p.X - points[i + 1].X)).Count(x => System.Math.Abs(x) > 1e-3);
                Assert.InRange(turns, 10, points.Count);
            }
        }

        [Fact]
        public void WithoutTheAddInNoBallMoves()
        {
            var log = new StringWriter();
            var design = HostRuns.Load("pong.json", log);
            AgentLibraryAddIn.Context = null;
            design.Run();

            Assert.Contains("0.0000 error You have to execute the 'Simio AgentLibrary'-AddIn first.", log.ToString());
            Assert.DoesNotContain(" move ", log.ToString());
        }
    }
}
