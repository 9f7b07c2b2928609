using TeltaLix.Types;
using System.Drawing;

namespace TeltaLix.Algorithms.AStar
{
    /// <summary>
    /// Defines an object to pass to IPathFinder to determine a path between Start and End.
    /// </summary>
    public interface IPathNode
    {
        /// <summary>
        /// The X coordinate of the node.
        /// </summary>
        int X { get; }
        /// <summary>
        /// The Y coordinate of the node.
        /// </summary>
        int Y { get; }
        /// <summary>
        /// Converts the node to a Point.
        /// </summary>
        Point ToPoint();
        /// <summary>
        /// Converts the node to a Vector(2).
        /// </summary>
        Vector2 ToVector();
    }

    /// <summary>
    /// Defines an IPathNode with a user context for determining if the node is walkable. 
    /// </summary>
    public interface IPathNode<in TUserContext> : IPathNode
    {
        /// <summary>
        /// Determines if the node can be walked through. Useful if you have blocked areas to avoid pathing through.
        /// </summary>
        bool IsWalkable(TUserContext inContext);
    }
}
