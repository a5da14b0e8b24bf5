/*
 * Helpers for measuring and laying out station blocks on a grid whose x is a horizontal offset and
 * y a floor, where a larger floor value lies lower. The distance helpers score block pairs or
 * paths. DeterminateNew places a new block from the neighbour links it already has, then finds and
 * links its left and right neighbours, and its vertical ones for lift blocks, through the caller's
 * blockFinder. The conflict checks recompute the new position the same way and probe nearby cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Game
{
    using static GameSpaceStation;

    public static class StationBlockUtils
    {
        /// <summary>
        /// Widest block the leftward scans expect; it bounds how far DetermenateLeftBlock and
        /// IsBottomBlockConflict look.
        /// </summary>
        private const int MAX_BLOCK_SIZE = 5;

        /// <summary>
        /// Manhattan-style distance where each floor step counts twice, e.g. (1,0) and (4,2) give 3
        /// + 4 = 7; the same instance gives 0 at once.
        /// </summary>
        public static int CoordDistanceOf(StationBlockInfo a, StationBlockInfo b)
        {
            if (a == b) return 0;

            var posA = a.Position;
            var posB = b.Position;
            int row = Mathf.Abs(posA.x - posB.x);
            int col = Mathf.Abs(posA.y - posB.y) * 2;
            return row + col;
        }

        public static int DistanceOf(IEnumerable<StationBlockInfo> blocks, bool traffic = false)
        {
            if (traffic)
            {
                return DistanceOfWithTraffic(blocks);
            }

            var distance = 0;
            foreach (var blockInfo in blocks)
            {
                distance += blockInfo.Pattern.AIDistance;
            }

            return distance;
        }

        public static int DistanceOfWithTraffic(IEnumerable<StationBlockInfo> blocks)
        {
            // With no station, or for a block that FindLift does not match, a block costs its
            // plain AIDistance.
            var station = Deps.SpaceStation.GetOrDefault;
            return blocks.Sum(info =>
            {
                var lift = station?.FindLift(info);
                if (lift != null)
                {
                    // Lift blocks add 0.2 per FloorAmount and 0.3 per RequestFromFloorAmount
                    // before rounding, e.g. AIDistance 10 with 3 and 2 gives 11.2, rounded to 11.
                    return Mathf.RoundToInt(info.Pattern.AIDistance + (lift.FloorAmount * 0.2f + lift.RequestFromFloorAmount * 0.3f));
                }

                return info.Pattern.AIDistance;
            });
        }

        public static void DeterminateNew(StationBlockInfo blockInfo, Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            // Position must come first because the left and right lookups search relative to it,
            // and it is itself derived from links already set on the block.
            blockInfo.Position = DetermenatePositionOfNew(blockInfo);
            blockInfo.LeftBlock = DetermenateLeftBlock(blockInfo, blockFinder);
            blockInfo.RightBlock = DetermenateRightBlock(blockInfo, blockFinder);
            if (blockInfo.LeftBlock != null)
            {
                blockInfo.LeftBlock.RightBlock = blockInfo;
            }

            if (blockInfo.RightBlock != null)
            {
                blockInfo.RightBlock.LeftBlock = blockInfo;
            }

            // Vertical links are made only for lift blocks; a vertical neighbour without a lift is
            // dropped, so floors join only lift to lift.
            if (!blockInfo.HasLift) return;

            blockInfo.TopBlock = DetermenateTopBlock(blockInfo, blockFinder);
            if (blockInfo.TopBlock != null)
            {
                if (blockInfo.TopBlock.HasLift)
                {
                    blockInfo.TopBlock.BottomBlock = blockInfo;
                }
                else
                {
                    blockInfo.TopBlock = null;
                }
            }

            blockInfo.BottomBlock = DetermenateBottomBlock(blockInfo, blockFinder);
            if (blockInfo.BottomBlock != null)
            {
                if (blockInfo.BottomBlock.HasLift)
                {
                    blockInfo.BottomBlock.TopBlock = blockInfo;
                }
                else
                {
                    blockInfo.BottomBlock = null;
                }
            }
        }

        public static Vector2Int DetermenatePositionOfNew(StationBlockInfo blockInfo)
        {
            return new Vector2Int(DetermenateOffsetOfNew(blockInfo), DetemenateFloorOfNew(blockInfo));
        }

        /// <summary>
        /// A vertical neighbour shares its offset. A left neighbour at offset 2 with size 3 puts
        /// this block at 5, and a right neighbour at offset 8 puts a size-2 block at 6; with no
        /// links the offset is 0.
        /// </summary>
        public static int DetermenateOffsetOfNew(StationBlockInfo blockInfo)
        {
            if (blockInfo.TopBlock != null)
            {
                return blockInfo.TopBlock.Offset;
            }

            if (blockInfo.BottomBlock != null)
            {
                return blockInfo.BottomBlock.Offset;
            }

            if (blockInfo.LeftBlock != null)
            {
                return blockInfo.LeftBlock.Offset + blockInfo.LeftBlock.Size;
            }

            if (blockInfo.RightBlock != null)
            {
                return blockInfo.RightBlock.Offset - blockInfo.Size;
            }

            return 0;
        }

        /// <summary>
        /// Horizontal neighbours are checked first and share the floor; below a top neighbour the
        /// floor is top+1, above a bottom neighbour it is bottom-1.
        /// </summary>
        public static int DetemenateFloorOfNew(StationBlockInfo blockInfo)
        {
            if (blockInfo.LeftBlock != null)
            {
                return blockInfo.LeftBlock.Floor;
            }

            if (blockInfo.RightBlock != null)
            {
                return blockInfo.RightBlock.Floor;
            }

            if (blockInfo.TopBlock != null)
            {
                return blockInfo.TopBlock.Floor + 1;
            }

            if (blockInfo.BottomBlock != null)
            {
                return blockInfo.BottomBlock.Floor - 1;
            }

            return 0;
        }

        public static StationBlockInfo DetermenateTopBlock(StationBlockInfo blockInfo,
            Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            if (blockInfo.TopBlock != null) return blockInfo.TopBlock;

            // Floor values grow downward, so the block above sits at y - 1.
            var topBlockPosition = new Vector2Int(blockInfo.Position.x, blockInfo.Position.y - 1);
            return blockFinder(topBlockPosition);
        }

        public static StationBlockInfo DetermenateBottomBlock(StationBlockInfo blockInfo,
            Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            if (blockInfo.BottomBlock != null) return blockInfo.BottomBlock;

            var topBlockPosition = new Vector2Int(blockInfo.Position.x, blockInfo.Position.y + 1);
            return blockFinder(topBlockPosition);
        }

        public static StationBlockInfo DetermenateRightBlock(StationBlockInfo blockInfo,
            Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            if (blockInfo.RightBlock != null) return blockInfo.RightBlock;

            // Probes the first cell past this block's span, e.g. x 4 with size 2 probes x 6.
            var rightBlockPosition = new Vector2Int(blockInfo.Position.x + blockInfo.Size, blockInfo.Position.y);
            return blockFinder(rightBlockPosition);
        }

        public static bool IsRightBlockConflict(StationBlockInfo blockInfo, Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            var position = DetermenatePositionOfNew(blockInfo);
            // Probes only cells inside the block's own span after its first cell, so a size-1
            // block never conflicts here.
            for (var i = 1; i < blockInfo.Size; i++)
            {
                var targetPosition = new Vector2Int(position.x + i, position.y);
                var target = blockFinder(targetPosition);
                if (target != null)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsBottomBlockConflict(StationBlockInfo blockInfo, Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            var position = DetermenatePositionOfNew(blockInfo);
            // Walks left from the block's own cell for up to five cells, and the first block found
            // decides. It conflicts when that block's x + Size reaches this position, e.g. a
            // size-3 block at x 2 reaches 5.
            for (var i = 0; i < MAX_BLOCK_SIZE; i++)
            {
                var targetPosition = new Vector2Int(position.x - i, position.y);
                var target = blockFinder(targetPosition);
                if (target == null) continue;

                if (targetPosition.x + target.Size >= position.x)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public static bool IsBlockConflict(StationBlockInfo blockInfo, Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            var position = DetermenatePositionOfNew(blockInfo);
            var targetPosition = new Vector2Int(position.x, position.y);
            if (blockFinder(targetPosition) != null)
            {
                return true;
            }

            return false;
        }

        public static StationBlockInfo DetermenateLeftBlock(StationBlockInfo blockInfo,
            Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            if (blockInfo.LeftBlock != null) return blockInfo.LeftBlock;

            // A block found i cells to the left counts only if its Size is i, so that its span
            // ends exactly where this block starts; a size-3 block at x-3 qualifies, a size-2 one
            // there does not.
            var size = MAX_BLOCK_SIZE;
            for (var i = 1; i < size + 1; i++)
            {
                var leftBlockPosition = new Vector2Int(blockInfo.Position.x - i, blockInfo.Position.y);
                var leftBlock = blockFinder(leftBlockPosition);
                if (leftBlock != null && leftBlock.Size == i)
                {
                    return leftBlock;
                }
            }

            return null;
        }

        public static bool IsLeftBlockConflict(StationBlockInfo blockInfo, Func<Vector2Int, StationBlockInfo> blockFinder)
        {
            var position = DetermenatePositionOfNew(blockInfo);
            // A block found i cells left of the new position conflicts unless its Size is exactly
            // i, which is when it ends right at that position; a size-1 block checks nothing.
            for (var i = 1; i < blockInfo.Size; i++)
            {
                var targetPosition = new Vector2Int(position.x - i, position.y);
                var target = blockFinder(targetPosition);
                if (target != null && target.Size != i)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
