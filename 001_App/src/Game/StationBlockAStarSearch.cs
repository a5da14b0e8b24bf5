/*
 * Finds a route between two station blocks with A*, stepping only along the links that
 * GetJointBlocks reports. FindPath keeps expanding the cheapest open node and records the best
 * Parent for each node it reaches. BuildPath then walks those parents back from the goal. nodeMap
 * holds the per-search nodes and is cleared at the start of each call.
 */
using System;
using System.Collections.Generic;

namespace App.Game
{
    using static GameSpaceStation;

    public class StationBlockAStarSearch
    {
        /// <summary>
        /// Per-search record: GCost sums the AIDistance of the blocks entered after the start, and
        /// HCost is the estimate to the goal.
        /// </summary>
        private class Node
        {
            public StationBlockInfo Room { get; set; }
            public double GCost { get; set; }
            public double HCost { get; set; }
            public double FCost => GCost + HCost;
            public Node Parent { get; set; }
        }

        private readonly Dictionary<StationBlockInfo, Node> nodeMap = new();

        public List<StationBlockInfo> FindPath(StationBlockInfo start, StationBlockInfo end,
            ISet<StationBlockInfo> excludes = null, StationBlockAStarSearchAccessibleFunc accessibleFunc = null)
        {
            nodeMap.Clear();
            var openList = new List<Node>();
            var closeSet = new HashSet<StationBlockInfo>();

            var startNode = GetOrCreateNode(start);
            startNode.GCost = 0;
            startNode.HCost = CalculateDistance(start, end);
            openList.Add(startNode);

            while (openList.Count > 0)
            {
                var currentNode = GetLowestFCostNode(openList);

                // The goal is tested when a node is picked, not when it is first reached; if start
                // equals end, the result holds only the start.
                if (currentNode.Room == end)
                {
                    return BuildPath(currentNode);
                }

                openList.Remove(currentNode);
                closeSet.Add(currentNode.Room);

                foreach (var block in currentNode.Room.GetJointBlocks())
                {
                    if (closeSet.Contains(block))
                    {
                        continue;
                    }

                    // The callback gets the candidate block first and the current block second;
                    // false skips only this step, so the block can still be reached from another
                    // neighbour.
                    if (accessibleFunc != null && !accessibleFunc(block, currentNode.Room))
                    {
                        continue;
                    }

                    if (excludes != null && excludes.Contains(block))
                    {
                        continue;
                    }

                    var neighborNode = GetOrCreateNode(block);
                    // Entering a block costs its own AIDistance and the start's is never counted,
                    // so start followed by blocks of 4 and 6 gives the last one a GCost of 10.
                    var tentativeGCost = currentNode.GCost + block.Pattern.AIDistance;

                    if (!openList.Contains(neighborNode) || tentativeGCost < neighborNode.GCost)
                    {
                        neighborNode.GCost = tentativeGCost;
                        neighborNode.HCost = CalculateDistance(block, end);
                        neighborNode.Parent = currentNode;

                        if (!openList.Contains(neighborNode))
                        {
                            openList.Add(neighborNode);
                        }
                    }
                }
            }

            return null; // 如果没有找到路径，返回 null
        }

        private Node GetOrCreateNode(StationBlockInfo room)
        {
            if (!nodeMap.ContainsKey(room))
            {
                nodeMap[room] = new Node { Room = room };
            }

            return nodeMap[room];
        }

        /// <summary>
        /// Strict less-than keeps the earliest node on ties, e.g. F costs 5, 3, 3 pick the second.
        /// </summary>
        private Node GetLowestFCostNode(List<Node> openList)
        {
            var lowestNode = openList[0];
            for (var i = 1; i < openList.Count; i++)
            {
                if (openList[i].FCost < lowestNode.FCost)
                {
                    lowestNode = openList[i];
                }
            }

            return lowestNode;
        }

        private List<StationBlockInfo> BuildPath(Node goal)
        {
            var path = new List<StationBlockInfo>();
            var currentNode = goal;
            while (currentNode != null)
            {
                path.Add(currentNode.Room);
                currentNode = currentNode.Parent;
            }

            path.Reverse();
            return path;
        }

        /// <summary>
        /// Absolute difference of the two AIDistance values, e.g. 7 and 3 give 4; block positions
        /// are not used.
        /// </summary>
        private double CalculateDistance(StationBlockInfo a, StationBlockInfo b)
        {
            return Math.Abs(a.Pattern.AIDistance - b.Pattern.AIDistance);
        }
    }
}
