/// <summary>
/// A circle in a square hitbox: x and y place the square's corner, the centre is corner + radius.
/// Against boxes and circles it tests as its square; PixelMask tests the round shape.
/// </summary>
public class Circle : Hitbox
{
    public Circle(int radius) : base(radius * 2, radius * 2, 0, 0)
    {
    }

    public int radius
    {
        get { return (int)_width / 2; }
        set { _width = _height = (uint)(value * 2); }
    }
}
