using UnityEngine;

/// <summary>
/// A box of its own, placed at (parent.x + x, parent.y + y); the parent's origin is not applied.
/// </summary>
public class Hitbox : Mask
{
    internal uint _width;
    internal uint _height;
    internal int _x;
    internal int _y;

    public Hitbox(int width, int height, int x = 0, int y = 0)
    {
        _width = (uint)width;
        _height = (uint)height;
        _x = x;
        _y = y;
        _check[typeof(Hitbox)] = CollideBox;
    }

    internal override Rect Box
    {
        get { return new Rect(parent.x + _x, parent.y + _y, _width, _height); }
    }

    public int x
    {
        get { return _x; }
        set { _x = value; }
    }

    public int y
    {
        get { return _y; }
        set { _y = value; }
    }

    public int width
    {
        get { return (int)_width; }
        set { _width = (uint)value; }
    }

    public int height
    {
        get { return (int)_height; }
        set { _height = (uint)value; }
    }
}
