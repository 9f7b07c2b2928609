using System.Drawing;
using TeltaLix.Types;

namespace TeltaLix.Algorithms.AStar
{
    /// <summary>
    /// A cell of the navigation grid; walkable unless it is a wall.
    /// </summary>
    public class PathNode : IPathNode<object>
    {
        public bool IsWall { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        public bool IsWalkable(object inContext) => !IsWall;

        public Point ToPoint() => new Point(X, Y);

        public Vector2 ToVector() => new Vector2(X, Y);
    }
}
