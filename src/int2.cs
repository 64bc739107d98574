using System;

/// <summary>
/// Integer pair used for tile grid sizes, cell coordinates and atlas counts. A class, so stored
/// copies are taken with clone().
/// </summary>
[Serializable]
public class int2
{
    public int x;
    public int y;

    public int2()
    {
    }

    public int2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public int area
    {
        get { return x * y; }
    }

    public int2 clone()
    {
        return new int2(x, y);
    }

    public static int2 operator +(int2 a, int2 b)
    {
        return new int2(a.x + b.x, a.y + b.y);
    }

    public static int2 operator -(int2 a, int2 b)
    {
        return new int2(a.x - b.x, a.y - b.y);
    }

    /// <summary>
    /// Truncates toward zero: (5,3) * 0.5 gives (2,1).
    /// </summary>
    public static int2 operator *(int2 a, float f)
    {
        return new int2((int)(a.x * f), (int)(a.y * f));
    }
}
