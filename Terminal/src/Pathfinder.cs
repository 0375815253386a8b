using System.Collections.Generic;
using Gaia.Engine;

namespace Terminal
{
    /// <summary>
    /// A* search on a fixed 25 by 21 grid with eight-way moves, reusing one shared node grid and
    /// open list across calls.
    /// </summary>
    public static class Pathfinder
    {
        public class Node
        {
            public Point2 Pos;
            public float Cost;
            public float Score;
            public Node Parent;

            public bool Open;
            public bool Closed;
            public bool Solid;

            public Node(int x, int y)
            {
                Pos.X = x;
                Pos.Y = y;
            }
        }

        private static Node[,] grid;
        private static List<Node> open;
        private static readonly float diag;

        /// <summary>
        /// Grid size here must match InBounds and ResetNodes, which repeat the same 25 by 21
        /// bounds.
        /// </summary>
        static Pathfinder()
        {
            open = new List<Node>();
            diag = (float)System.Math.Sqrt(2.0);

            // Initialize all nodes to their default state
            grid = new Node[Level.MaxW, Level.MaxH];
            for (int y = 0; y < Level.MaxH; y++)
            {
                for (int x = 0; x < Level.MaxW; x++)
                {
                    grid[x, y] = new Node(x, y);
                }
            }
        }

        static readonly Point2[] dirs = new Point2[]
        {
            new Point2(1, 1), new Point2(-1, -1),
            new Point2(1, -1), new Point2(-1, 1),
            Point2.Right, Point2.Left,
            Point2.Down, Point2.Up
        };

        private static void ResetNodes()
        {
            for (int y = 0; y < Level.MaxH; y++)
            {
                for (int x = 0; x < Level.MaxW; x++)
                {
                    grid[x, y].Cost = 0;
                    grid[x, y].Score = 0;
                    grid[x, y].Parent = null;
                    grid[x, y].Open = false;
                    grid[x, y].Closed = false;
                    grid[x, y].Solid = false;
                }
            }
        }

        /// <summary>
        /// Fills path from start to goal inclusive. Returns false when the goal cannot be reached,
        /// but path still holds a route to the reachable node that seemed closest.
        /// </summary>
        public static bool FindPath(Point2 start, Point2 goal, List<Point2> path, SolidFunc isSolid, CostFunc getCost)
        {
            /* Get the node in Open with the lowest score */
            Node GetBest()
            {
                // Linear scan over the open list; ties keep the earliest entry.
                int best_index = 0;

                for (int i = 0; i < open.Count; i++)
                {
                    if (open[i].Score < open[best_index].Score)
                    {
                        best_index = i;
                    }
                }

                Node best = open[best_index];
                open.RemoveAt(best_index);
                return best;
            }

            /* Trace the path backwards by following the parent pointers */
            void Path(Node n)
            {
                if (n.Parent != null)
                {
                    Path(n.Parent);
                }
                path.Add(n.Pos);
            }

            // If the source node is the goal then there's nothing to do
            path.Clear();
            // Start equal to goal is answered before bounds are checked, so even an out-of-bounds
            // start returns a one-point path.
            if (start == goal)
            {
                path.Add(start);
                return true;
            }
            open.Clear();
            ResetNodes();

            if (GetNode(start, out var start_node) == false)
            {
                return false;
            }

            open.Add(start_node);
            bool found = false;
            Node current = null;
            // Score minus Cost is the estimated remaining distance, so closest tracks the expanded
            // node that looked nearest to the goal.
            Node closest = start_node;

            // Set the distance from start to goal
            start_node.Score = Point2.Distance45(start, goal);
            while (found == false && open.Count > 0)
            {
                // Get the node in Open with the lowest score
                current = GetBest();
                current.Closed = true; // put current node in Closed
                if ((current.Score - current.Cost) < (closest.Score - closest.Cost))
                {
                    closest = current;
                }
                if (current.Pos != goal)
                {
                    // Explore the surrounding nodes
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        var pos = current.Pos + dirs[i];
                        if (GetNode(pos, out var neighbor))
                        {
                            // Can't pass through solids
                            if (neighbor.Closed == false && isSolid(pos))
                            {
                                neighbor.Closed = true;
                                neighbor.Solid = true;
                                continue;
                            }

                            // Step cost is the extra terrain cost of the target tile plus the move
                            // length, so a diagonal step costs more than a straight one.
                            float newCost = current.Cost + getCost(pos) + Point2.Distance45(current.Pos, pos);

                            // Remove it from open because we're about to update its score
                            if (neighbor.Open && newCost < neighbor.Cost)
                            {
                                neighbor.Open = false;
                                open.Remove(neighbor);
                            }

                            // A closed node that is not solid may be reached more cheaply later, so reopen it
                            if (neighbor.Closed && neighbor.Solid == false && newCost < neighbor.Cost)
                            {
                                neighbor.Closed = false;
                            }

                            // If the node isn't in any list yet, calculate the cost and add it
                            if (neighbor.Open == false && neighbor.Closed == false)
                            {
                                open.Add(neighbor);
                                neighbor.Open = true;
                                neighbor.Cost = newCost;
                                neighbor.Score = newCost + Point2.Distance45(pos, goal);
                                neighbor.Parent = current;
                            }
                        }
                    }
                }
                else
                {
                    found = true;
                }
            }

            if (found == false)
            {
                /* If we never found the goal then we use the closest
                 * approximation */
                current = closest;
            }

            /* Trace the path backwards by following the parent pointers 
             * from the goal. */
            Path(current);
            return found;
        }

        /// <summary>
        /// Uses the level's solidity test with no extra terrain cost.
        /// </summary>
        public static bool FindPath(Point2 from, Point2 to, List<Point2> path)
        {
            return FindPath(from, to, path, Game.Level.IsSolidUnsafe, p => 0f);
        }

        internal static bool InBounds(Point2 p)
        {
            return p.X >= 0 && p.Y >= 0 && p.X < Level.MaxW && p.Y < Level.MaxH;
        }
        /// <summary>
        /// Returns false and a null node for positions outside the 25 by 21 grid.
        /// </summary>
        internal static bool GetNode(Point2 p, out Node node)
        {
            if (InBounds(p) == false)
            {
                node = null; return false;
            }
            node = grid[p.X, p.Y];
            return true;
        }
    }
}
