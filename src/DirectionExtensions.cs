/*
 * Classifies Direction values by axis. The Is* methods match only the pure horizontal, vertical or
 * diagonal values, while the Has* methods also accept diagonals that contain that component.
 */
using UnityEngine;

public static class DirectionExtensions
{
    public static bool IsHorizontal(this Direction dir)
    {
        return dir == Direction.Left || dir == Direction.Right;
    }

    public static bool IsVertical(this Direction dir)
    {
        return dir == Direction.Up || dir == Direction.Down;
    }

    public static bool IsDiagonal(this Direction dir)
    {
        return dir == Direction.UpLeft || dir == Direction.UpRight ||
               dir == Direction.DownLeft || dir == Direction.DownRight;
    }

    /// <summary>
    /// Example: UpLeft and Left both give true, Up gives false, and any value outside the six
    /// listed gives false.
    /// </summary>
    public static bool HasHorizontal(this Direction dir)
    {
        return dir == Direction.UpLeft || dir == Direction.Left || dir == Direction.DownLeft ||
               dir == Direction.UpRight || dir == Direction.Right || dir == Direction.DownRight;
    }

    public static bool HasVertical(this Direction dir)
    {
        return dir == Direction.UpLeft || dir == Direction.Up || dir == Direction.UpRight ||
               dir == Direction.DownLeft || dir == Direction.Down || dir == Direction.DownRight;
    }
}
