using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// A board position. Board y grows downward, so up is (0,-1) and down is (0,1). Points compare by
/// value.
/// </summary>
public class Point
{
    public int x;
    public int y;

    public Point(int nx, int ny)
    {
        x = nx;
        y = ny;
    }

    // Each direction is a new point, so moving one with add never changes another.
    public static Point up { get { return new Point(0, -1); } }
    public static Point right { get { return new Point(1, 0); } }
    public static Point down { get { return new Point(0, 1); } }
    public static Point left { get { return new Point(-1, 0); } }
    public static Point zero { get { return new Point(0, 0); } }

    /// <summary>
    /// Moves this point by p.
    /// </summary>
    public void add(Point p)
    {
        x += p.x;
        y += p.y;
    }

    public static Point add(Point p, Point o)
    {
        return new Point(p.x + o.x, p.y + o.y);
    }

    public static Point mult(Point p, int m)
    {
        return new Point(p.x * m, p.y * m);
    }

    public static Point clone(Point p)
    {
        return new Point(p.x, p.y);
    }

    /// <summary>
    /// The straight-line distance; (0,0) to (3,4) is 5.
    /// </summary>
    public static float distance(Point p, Point o)
    {
        return (float)Math.Sqrt((p.x - o.x) * (p.x - o.x) + (p.y - o.y) * (p.y - o.y));
    }

    public Vector2 ToVector()
    {
        return new Vector2(x, y);
    }

    /// <summary>
    /// Saved as [x, y], read back by Match3.SetBoard as Position[0] and Position[1].
    /// </summary>
    public JArray Save()
    {
        return new JArray(x, y);
    }

    public override bool Equals(object obj)
    {
        Point p = obj as Point;
        return !ReferenceEquals(p, null) && p.x == x && p.y == y;
    }

    public override int GetHashCode()
    {
        return x * 397 ^ y;
    }

    public static bool operator ==(Point p, Point o)
    {
        if (ReferenceEquals(p, null)) return ReferenceEquals(o, null);
        return p.Equals(o);
    }

    public static bool operator !=(Point p, Point o)
    {
        return !(p == o);
    }
}
