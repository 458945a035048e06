/*
 * Finds a route on the grid from Grid.Get() from a start cell to any cell of a destination
 * rectangle, using an A*-style search with integer costs. The constructor runs the search at once
 * and leaves the outcome in m_pathFound, m_path (cells from the start to the reached cell) and
 * m_pathCost. While searching, m_fullList maps each reached cell to its PathingSquare, and
 * m_openList holds the ones not yet closed. Scan keeps closing the cheapest open square using
 * moves from AdjacentPositions, and CreatePath then follows parent links back; the lists are not
 * reset, so each instance serves one search.
 */
using System.Collections.Generic;
using UnityEngine;

public enum PathingType { ground, flyer, grasshopper, dynamicGround, staticFull }
/// <summary>
/// The declared order sets tie-break priority, with lower values winning: up is preferred over
/// down, then left, then right, wherever costs are equal.
/// </summary>
public enum PathingDirection { up, down, left, right }


/// <summary>
/// A move candidate: the cell reached, the PathingDirection stored as its int value, and extra cost
/// added on top of the base step cost of 1.
/// </summary>
class AdjacentPosition {
    public GridCoords position;
    public int direction;
    public int additionalCost;

    public AdjacentPosition() {
        position = null;
        direction = 0;
        additionalCost = 0;
    }

    public AdjacentPosition(GridCoords position, PathingDirection direction) {
        this.position = position;
        this.direction = (int)direction;
        additionalCost = 0;
    }

    public AdjacentPosition(GridCoords position, PathingDirection direction, int additionalCost) {
        this.position = position;
        this.direction = (int)direction;
        this.additionalCost = additionalCost;
    }
}


/// <summary>
/// Search state for one cell. gCost is the cost so far from the start, hCost the Manhattan estimate
/// to the destination center, and direction the move that last reached it; parent is the previous
/// cell's position, looked up again through m_fullList.
/// </summary>
class PathingSquare {
    public GridCoords position;
    public GridCoords parent;
    public int gCost;
    public int hCost;
    public int direction;
    public bool closed;

    public PathingSquare() {
        position = null;
        parent = null;
        gCost = 0;
        hCost = 0;
        direction = 0;
        closed = false;
    }

    public PathingSquare(GridCoords position, GridCoords parent, int gCost, int hCost, int direction) {
        this.position = position;
        this.parent = parent;
        this.gCost = gCost;
        this.hCost = hCost;
        this.direction = direction;
        closed = false;
    }
}


public class Pathing {
    public bool m_pathFound;
    public List<GridCoords> m_path = new List<GridCoords>();
    public int m_pathCost;
    /// <summary>
    /// When a grasshopper's neighbour is refused, it may land up to this many cells further on,
    /// that is 2 or 3 cells from where it stands.
    /// </summary>
    const int C_GRASSHOPPER_MAX_JUMP = 2;
    /// <summary>
    /// Added to the base step of 1, so a jump costs 6.
    /// </summary>
    const int c_grasshopperJumpCost = 5;

    //Private members
    GridCoords m_start;
    GridCoords m_destinationOrigin;
    GridCoords m_destinationFootprint;
    GridCoords m_destinationCenter;
    PathingType m_pathingType;
    /// <summary>
    /// Every entry is either closed or also in m_openList, which is why Scan's Add never meets a
    /// key already present.
    /// </summary>
    Dictionary<GridCoords, PathingSquare> m_fullList = new Dictionary<GridCoords, PathingSquare>();
    List<PathingSquare> m_openList = new List<PathingSquare>();


    public Pathing() { }

    public Pathing(GridCoords start, GridCoords destinationOrigin, GridCoords destinationFootprint, PathingType pathingType = PathingType.ground) {
        CreatePath(start, destinationOrigin, destinationFootprint, pathingType);
    }

    void CreatePath(GridCoords start, GridCoords destinationOrigin, GridCoords destinationFootprint, PathingType pathingType) {
        m_start = start;
        m_destinationOrigin = destinationOrigin;
        m_destinationFootprint = destinationFootprint;
        m_pathingType = pathingType;
        // Integer division picks the center, e.g. origin (10, 4) with footprint (3, 2) gives (11,
        // 5). It only feeds hCost, while success is tested against the whole rectangle.
        m_destinationCenter = new GridCoords(m_destinationOrigin.x + m_destinationFootprint.x / 2, m_destinationOrigin.y + m_destinationFootprint.y / 2);

        // The start is closed at once and never put on the open list, so Scan's first pass expands
        // it directly.
        PathingSquare startSquare = new PathingSquare(m_start, null, 0, 0, 0);
        m_fullList.Add(m_start, startSquare);
        m_fullList[m_start].closed = true;

        PathingSquare destinationSquare = Scan(startSquare);

        // On failure m_path stays empty and m_pathCost keeps 0.
        if (destinationSquare == null) {
            m_pathFound = false;
            return;
        }

        m_pathCost = destinationSquare.gCost;

        PathingSquare scanningSquare = destinationSquare;
        // Walks parent links from the reached cell back to the start, whose parent is null,
        // inserting at the front so m_path runs start first. A start already inside the rectangle
        // yields a one-cell path of cost 0.
        while (true) {
            m_path.Insert(0, scanningSquare.position);
            if (scanningSquare.parent == null) { break; }
            scanningSquare = m_fullList[scanningSquare.parent];
        }
        m_pathFound = true;
    }

    /// <summary>
    /// Expands one cell per pass, looping until a footprint cell is closed or the open list
    /// empties.
    /// </summary>
    PathingSquare Scan(PathingSquare scanSquare) {
        while (true) {
            // The search succeeds only when the cell being expanded lies in the rectangle from
            // origin to origin + footprint - 1. Cells are tested when closed, the start included,
            // not when first reached.
            for (int x = 0; x < m_destinationFootprint.x; x++) {
                for (int y = 0; y < m_destinationFootprint.y; y++) {
                    if (scanSquare.position == m_destinationOrigin + new GridCoords(x, y)) {
                        return scanSquare;
                    }
                }
            }

            GridCoords position = scanSquare.position;
            List<AdjacentPosition> adjacentPositions = AdjacentPositions(position);
            for (int i = 0; i < adjacentPositions.Count; i++) {
                GridCoords adjacentPosition = adjacentPositions[i].position;

                if (SquareIsClosed(adjacentPosition)) { continue; }

                // Each step costs 1 plus the move's additionalCost, so a normal step adds 1 and a
                // grasshopper jump adds 6.
                int gCost = scanSquare.gCost + 1 + adjacentPositions[i].additionalCost;
                PathingSquare openListCorrespondingSquare = SquareInOpenListWithSamePosition(adjacentPosition);
                if (openListCorrespondingSquare != null) {
                    // A cheaper route to a still-open square re-parents it to the current cell. At
                    // an equal cost, non-flyers also re-parent when the new move's direction value
                    // is lower, e.g. up (0) replaces left (2), while flyers keep the first parent
                    // found.
                    if (openListCorrespondingSquare.gCost > gCost) {
                        openListCorrespondingSquare.gCost = gCost;
                        openListCorrespondingSquare.parent = scanSquare.position;
                        openListCorrespondingSquare.direction = adjacentPositions[i].direction;
                    }
                    //Account for direction priorities
                    else if (m_pathingType != PathingType.flyer && openListCorrespondingSquare.gCost == gCost && openListCorrespondingSquare.direction > adjacentPositions[i].direction) {
                        openListCorrespondingSquare.gCost = gCost;
                        openListCorrespondingSquare.parent = scanSquare.position;
                        openListCorrespondingSquare.direction = adjacentPositions[i].direction;
                    }
                }
                else {
                    // Computed once, when a cell is first reached, as the Manhattan distance to
                    // m_destinationCenter: with center (11, 5), cell (8, 9) gets 3 + 4 = 7.
                    int hCost = Mathf.Abs(adjacentPosition.x - m_destinationCenter.x) + Mathf.Abs(adjacentPosition.y - m_destinationCenter.y);
                    PathingSquare pSquare = new PathingSquare(adjacentPosition, scanSquare.position, gCost, hCost, adjacentPositions[i].direction);
                    m_fullList.Add(pSquare.position, pSquare);
                    m_openList.Add(pSquare);
                }
            }

            // Linear pass over the open list for the lowest gCost + hCost, for every pathing type.
            // Equal sums go to the lower direction value, and any remaining tie goes to the square
            // earlier in the list.
            int lowestCost = -1;
            PathingSquare lowestSquare = null;

            for (int i = 0; i < m_openList.Count; i++) {
                PathingSquare openSquare = m_openList[i];
                int cost = openSquare.gCost + openSquare.hCost;
                if (lowestSquare == null ||
                    cost < lowestCost ||
                    cost == lowestCost && openSquare.direction < lowestSquare.direction) {
                    lowestCost = cost;
                    lowestSquare = openSquare;
                }
            }

            // An empty open list means every reachable cell was closed without touching the
            // rectangle.
            if (lowestSquare == null) {
                return null;
            }

            // Removing the square as it is closed keeps the m_fullList invariant, and the square
            // becomes the cell tested and expanded on the next pass.
            m_openList.Remove(lowestSquare);
            lowestSquare.closed = true;

            scanSquare = lowestSquare;
        }
    }

    bool SquareIsClosed(GridCoords position) {
        return m_fullList.ContainsKey(position) && m_fullList[position].closed;
    }

    PathingSquare SquareInOpenListWithSamePosition(GridCoords position) {
        // Scan calls this only after SquareIsClosed was false, so an entry found here is still
        // open; Contains scans the list linearly.
        if (m_fullList.ContainsKey(position)) {
            PathingSquare openListCorrespondingSquare = m_fullList[position];
            if (m_openList.Contains(openListCorrespondingSquare)) { return openListCorrespondingSquare; }
        }
        return null;
    }

    List<AdjacentPosition> AdjacentPositions(GridCoords startPosition) {
        // Candidates are listed left, right, down, up, and single steps stay inside 0 to m_size on
        // each axis. Horizontal steps need the row inside the grid and vertical steps need the
        // column, so a start outside the grid on one axis gets no moves along the other.
        List<AdjacentPosition> positions = new List<AdjacentPosition>();
        GridCoords adjacentPosition;
        Grid grid = Grid.Get();
        switch (m_pathingType) {
            case PathingType.ground:
                if (startPosition.y >= 0 && startPosition.y < grid.m_size.y) {
                    if (startPosition.x > 0) {
                        adjacentPosition = new GridCoords(startPosition.x - 1, startPosition.y);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.left));
                        }
                    }
                    if (startPosition.x + 1 < grid.m_size.x) {
                        adjacentPosition = new GridCoords(startPosition.x + 1, startPosition.y);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.right));
                        }
                    }
                }
                if (startPosition.x >= 0 && startPosition.x < grid.m_size.x) {
                    if (startPosition.y > 0) {
                        adjacentPosition = new GridCoords(startPosition.x, startPosition.y - 1);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.down));
                        }
                    }
                    if (startPosition.y + 1 < grid.m_size.y) {
                        adjacentPosition = new GridCoords(startPosition.x, startPosition.y + 1);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.up));
                        }
                    }
                }
                break;

            // Same neighbour pattern as ground, with FlyerPathingAllowedFast as the test.
            case PathingType.flyer:
                if (startPosition.y >= 0 && startPosition.y < grid.m_size.y) {
                    if (startPosition.x > 0) {
                        adjacentPosition = new GridCoords(startPosition.x - 1, startPosition.y);
                        if (grid.FlyerPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.left));
                        }
                    }
                    if (startPosition.x + 1 < grid.m_size.x) {
                        adjacentPosition = new GridCoords(startPosition.x + 1, startPosition.y);
                        if (grid.FlyerPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.right));
                        }
                    }
                }
                if (startPosition.x >= 0 && startPosition.x < grid.m_size.x) {
                    if (startPosition.y > 0) {
                        adjacentPosition = new GridCoords(startPosition.x, startPosition.y - 1);
                        if (grid.FlyerPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.down));
                        }
                    }
                    if (startPosition.y + 1 < grid.m_size.y) {
                        adjacentPosition = new GridCoords(startPosition.x, startPosition.y + 1);
                        if (grid.FlyerPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.up));
                        }
                    }
                }
                break;

            // When the adjacent cell is refused, the grasshopper tries cells further out in the
            // same direction and adds the first one GroundPathingAllowed accepts, at
            // c_grasshopperJumpCost. No jump is offered when the adjacent cell itself is accepted.
            case PathingType.grasshopper:
                if (startPosition.y >= 0 && startPosition.y < grid.m_size.y) {
                    if (startPosition.x > 0) {
                        adjacentPosition = new GridCoords(startPosition.x - 1, startPosition.y);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.left));
                        }
                        else {
                            // From (5, 5) with (4, 5) refused, it tries (3, 5) and then (2, 5).
                            // These landing cells get no bounds check here and are tested with
                            // GroundPathingAllowed rather than the Fast variant.
                            for (int i = 1; i <= C_GRASSHOPPER_MAX_JUMP; i++) {
                                adjacentPosition += new GridCoords(-1, 0);
                                if (grid.GroundPathingAllowed(adjacentPosition)) {
                                    positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.left, c_grasshopperJumpCost));
                                    break;
                                }
                            }
                        }
                    }
                    if (startPosition.x + 1 < grid.m_size.x) {
                        adjacentPosition = new GridCoords(startPosition.x + 1, startPosition.y);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.right));
                        }
                        else {
                            for (int i = 1; i <= C_GRASSHOPPER_MAX_JUMP; i++) {
                                adjacentPosition += new GridCoords(1, 0);
                                if (grid.GroundPathingAllowed(adjacentPosition)) {
                                    positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.right, c_grasshopperJumpCost));
                                    break;
                                }
                            }
                        }
                    }
                }
                if (startPosition.x >= 0 && startPosition.x < grid.m_size.x) {
                    if (startPosition.y > 0) {
                        adjacentPosition = new GridCoords(startPosition.x, startPosition.y - 1);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.down));
                        }
                        else {
                            for (int i = 1; i <= C_GRASSHOPPER_MAX_JUMP; i++) {
                                adjacentPosition += new GridCoords(0, -1);
                                if (grid.GroundPathingAllowed(adjacentPosition)) {
                                    positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.down, c_grasshopperJumpCost));
                                    break;
                                }
                            }
                        }
                    }
                    if (startPosition.y + 1 < grid.m_size.y) {
                        adjacentPosition = new GridCoords(startPosition.x, startPosition.y + 1);
                        if (grid.GroundPathingAllowedFast(adjacentPosition)) {
                            positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.up));
                        }
                        else {
                            for (int i = 1; i <= C_GRASSHOPPER_MAX_JUMP; i++) {
                                adjacentPosition += new GridCoords(0, 1);
                                if (grid.GroundPathingAllowed(adjacentPosition)) {
                                    positions.Add(new AdjacentPosition(adjacentPosition, PathingDirection.up, c_grasshopperJumpCost));
                                    break;
                                }
                            }
                        }
                    }
                }
                break;
        }
        return positions;
    }
}
