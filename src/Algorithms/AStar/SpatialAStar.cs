using System;
using System.Collections.Generic;
using TeltaLix.Types;

namespace TeltaLix.Algorithms.AStar
{
    /// <summary>
    /// A* over a grid of nodes with 8 neighbours. World points map to cells through the offset
    /// (added first) and the resolution in cells per metre.
    /// </summary>
    public class SpatialAStar<TPathNode, TUserContext> where TPathNode : class, IPathNode<TUserContext>
    {
        private readonly TPathNode[,] grid;

        public SpatialAStar(TPathNode[,] grid, Vector2 offset, double resolution)
        {
            this.grid = grid;
            Offset = offset;
            Resolution = resolution;
        }

        public Vector2 Offset { get; }

        public double Resolution { get; }

        public int Width => grid.GetLength(0);

        public int Height => grid.GetLength(1);

        public TPathNode this[int x, int y] => grid[x, y];

        public bool IsInside(int x, int y) => 0 <= x && x < Width && 0 <= y && y < Height;

        /// <summary>
        /// The cell of a world point, rounded to the nearest cell as the grid was built.
        /// </summary>
        public TPathNode ToNode(Vector2 world)
        {
            var x = Convert.ToInt32(Math.Round((world.X + Offset.X) * Resolution, 0, MidpointRounding.AwayFromZero));
            var y = Convert.ToInt32(Math.Round((world.Y + Offset.Y) * Resolution, 0, MidpointRounding.AwayFromZero));
            return IsInside(x, y) ? grid[x, y] : null;
        }

        /// <summary>
        /// The centre of a cell in world coordinates.
        /// </summary>
        public Vector2 ToWorld(IPathNode node) => node.ToVector() / Resolution - Offset;

        /// <summary>
        /// The shortest walkable path from the start cell to the goal cell, both included; null when
        /// either is outside the grid or not walkable, or the goal cannot be reached.
        /// </summary>
        public LinkedList<TPathNode> Search(Vector2 start, Vector2 goal, TUserContext context)
        {
            var startNode = ToNode(start);
            var goalNode = ToNode(goal);
            if (startNode == null || goalNode == null || !startNode.IsWalkable(context) || !goalNode.IsWalkable(context))
            {
                return null;
            }

            var cost = new Dictionary<TPathNode, double> { [startNode] = 0 };
            var cameFrom = new Dictionary<TPathNode, TPathNode>();
            var closed = new HashSet<TPathNode>();
            var open = new SortedSet<Tuple<double, int, TPathNode>>(Comparer<Tuple<double, int, TPathNode>>.Create(
                (a, b) => a.Item1 != b.Item1 ? a.Item1.CompareTo(b.Item1) : a.Item2.CompareTo(b.Item2)));
            var order = 0;
            open.Add(Tuple.Create(Heuristic(startNode, goalNode), order++, startNode));

            while (open.Count > 0)
            {
                var current = open.Min.Item3;
                open.Remove(open.Min);
                if (current == goalNode)
                {
                    var path = new LinkedList<TPathNode>();
                    for (var node = goalNode; node != null; cameFrom.TryGetValue(node, out node))
                    {
                        path.AddFirst(node);
                    }

                    return path;
                }

                if (!closed.Add(current))
                {
                    continue;
                }

                for (var dx = -1; dx <= 1; dx++)
                {
                    for (var dy = -1; dy <= 1; dy++)
                    {
                        if ((dx == 0 && dy == 0) || !IsInside(current.X + dx, current.Y + dy))
                        {
                            continue;
                        }

                        var neighbour = grid[current.X + dx, current.Y + dy];
                        // A diagonal step may not squeeze between two wall cells.
                        if (neighbour == null || closed.Contains(neighbour) || !neighbour.IsWalkable(context)
                            || (dx != 0 && dy != 0 && !(grid[current.X + dx, current.Y].IsWalkable(context) && grid[current.X, current.Y + dy].IsWalkable(context))))
                        {
                            continue;
                        }

                        var newCost = cost[current] + Math.Sqrt(dx * dx + dy * dy);
                        if (cost.TryGetValue(neighbour, out var known) && known <= newCost)
                        {
                            continue;
                        }

                        cost[neighbour] = newCost;
                        cameFrom[neighbour] = current;
                        open.Add(Tuple.Create(newCost + Heuristic(neighbour, goalNode), order++, neighbour));
                    }
                }
            }

            return null;
        }

        private static double Heuristic(TPathNode a, TPathNode b)
        {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
        }
    }
}
