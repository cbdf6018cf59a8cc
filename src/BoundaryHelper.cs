/*
 * Orders the non-zero cells of an int grid into one connected chain of points. GetColoredCorners
 * collects each non-zero cell as (x, y), scanning row by row. SortPoints then walks from a start
 * point through orthogonally adjacent points it has not yet visited. The walk ends when no such
 * neighbour is left, so cells off that single path are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class BoundaryHelper
{
    public static List<Vector2> GetColoredCorners(int[,] pattern)
    {
        List<Vector2> result = new();

        Vector2Int gridSize = new(pattern.GetLength(0), pattern.GetLength(1));

        for(int y = 0; y < gridSize.y; y++)
        {
            for (int x = 0; x < gridSize.x; x++)
            {
                if (pattern[x, y] != 0) result.Add(new Vector2(x, y));
            }
        }

        return SortPoints(result, ref pattern);
    }

    private static void AddToList(ref List<Vector2> cornersToConsider, Vector2 corner)
    {
        if (cornersToConsider.Contains(corner)) return;
        cornersToConsider.Add(corner);
    }


    private static List<Vector2> SortPoints(List<Vector2> points, ref int[,] pattern)
    {
        List<Vector2> sortedPoints = new();

        // Needs at least one point, since an empty list throws here. The start begins as the first
        // cell in row order and is replaced by any later point that is smaller in either x or y.
        Vector2 currentStarting = points[0];

        foreach(Vector2 p in points) if (p.x < currentStarting.x || p.y < currentStarting.y) currentStarting = p;

        sortedPoints.Add(currentStarting);

        Vector2 currentPoint = currentStarting;

        while (sortedPoints.Count < points.Count)
        {
            var found = points.FindAll(x =>
            {
                // Only the four neighbours one step away qualify: a diagonal cell is about 1.41
                // away, and points already in the chain are skipped.
                if (Vector2.Distance(x, currentPoint) <= 1)
                {
                    if (Mathf.Abs(x.x - currentPoint.x) < 0.1f || Mathf.Abs(x.y - currentPoint.y) < 0.1f)
                    {
                        return !sortedPoints.Contains(x);
                    }
                }

                return false;
            });

            if (found == null || found.Count <= 0) return sortedPoints;

            // Ties go to the larger y. For a filled 2x2 block the chain comes out as (0,0), (0,1),
            // (1,1), (1,0).
            var resultOrdered = from x in found orderby x.y descending select x;

            Vector2 next = resultOrdered.ToArray()[0];

            sortedPoints.Add(next);

            currentPoint = next;
        }

        return sortedPoints;
    }

    private static bool CheckAllowedMove(int[,] pattern, Vector2 startingCorner, Vector2 nextCorner)
    {
        Vector2Int gridSize = new(pattern.GetLength(0), pattern.GetLength(1));

        bool useX = startingCorner.x > nextCorner.x;

        Vector2Int startPos = new(Mathf.Clamp(Mathf.RoundToInt(useX ? startingCorner.x * 2 : startingCorner.x * 2 + 1), 0, gridSize.x - 1), Mathf.Clamp(Mathf.RoundToInt(-2 * startingCorner.y + gridSize.y), 0, gridSize.y - 1));
        Vector2Int endPos = new(Mathf.Clamp(Mathf.RoundToInt(useX ? nextCorner.x * 2 : nextCorner.x * 2 + 1), 0, gridSize.x - 1), Mathf.Clamp(Mathf.RoundToInt(-2 * nextCorner.y + gridSize.y), 0, gridSize.y - 1));

        if (startPos.x == endPos.x)
        {
            if (startPos.x == 0 || startPos.x == gridSize.x - 1) return true;
        }

        if (startPos.y == endPos.y)
        {
            if (startPos.y == 0 || startPos.y == gridSize.y - 1) return true;
        }

        return !(pattern[startPos.x, startPos.y] == pattern[endPos.x, endPos.y]);
    }
}
