/*
 * Pixel-accurate collision mask built from a texture's 32-bit pixels, where a pixel counts as
 * solid when its alpha meets the threshold. The constructor registers one collide handler per
 * other-mask type in _check. Each handler takes both positions as parent plus local offset and
 * calls a HitTest overload. That overload moves the other shape into this mask's pixel space,
 * clips it to the mask, then scans the overlap until it finds one solid pixel. The scratch
 * Rectangle fields are overwritten by every test, and the static fields are shared by all
 * instances.
 */
using System;
using UnityEngine;

public class PixelMask:Hitbox
{

    /// <summary>
    /// Laid out as GetPixels32 returns it, row by row from the bottom-left, and indexed y *
    /// MaskWidth + x.
    /// </summary>
    protected Color32[] pixelData;
  
    protected int MaskWidth;
 
    protected int MaskHeight;

    private Vector2 _p1;
    private Vector2 _p2;
    /// <summary>
    /// Alpha cut-off from 0 to 255. With the default of 1, any pixel with alpha of at least 1
    /// counts, or above 1 for the single-point test.
    /// </summary>
    public int threshold = 1;
    private Rectangle diff = new Rectangle(0, 0, 0, 0);
    private Rectangle _boundingBox = new Rectangle(0, 0, 0, 0);
    private Rectangle _rec2 = new Rectangle(0, 0, 0, 0);
    private Rectangle _recB2 = new Rectangle(0, 0, 0, 0);
    private Rectangle _recA2 = new Rectangle(0, 0, 0, 0);
    private Rectangle _rectA = new Rectangle(0, 0, 0, 0);
    private Rectangle _rectB = new Rectangle(0, 0, 0, 0);

    protected static Rect _rect = new Rect(0, 0, 0, 0);
    protected static Vector2 _point = new Vector2(0, 0);
    protected static Vector2 _point2 = new Vector2(0, 0);

 
    protected PixelMask():base(1, 1)
    {
     
    }

   
    /// <summary>
    /// Copies the texture's pixels and size, so the texture must be readable for GetPixels32. x and
    /// y become the offset from the parent position that every collide method adds.
    /// </summary>
    public PixelMask(Texture2D source,int x=0,int y=0):base(1,1)
    {
        this.pixelData = source.GetPixels32();
        this._x = x;
        this._y = y;
        _width = (uint)source.width;
        _height = (uint)source.height;
        MaskWidth = (int)_width;
        MaskHeight = (int)_height;
        _check[typeof(Mask)] = CollideMask;
        _check[typeof(PixelMask)] = CollidePixelmask;
        _check[typeof(Hitbox)] = CollideHitbox;
        _check[typeof(Circle)] = CollideCircle;
    }

    /// <summary>
    /// Swaps in another texture's pixels and size; unlike the constructor, it registers no collide
    /// handlers.
    /// </summary>
    public void SetData(Texture2D source) {
        this.pixelData = source.GetPixels32();
        this._x = x;
        this._y = y;
        _width = (uint)source.width;
        _height = (uint)source.height;
        MaskWidth = (int)_width;
        MaskHeight = (int)_height;
    }
    /// <summary>
    /// No bounds check: x must be in [0, MaskWidth) and y in [0, MaskHeight), or the index leaves
    /// pixelData or wraps into the next row.
    /// </summary>
    public void SetPixel(int x, int y, Color32 color)
    {
        pixelData[y * MaskWidth + x] = color;
    }
   
    public int GetPixel(int x, int y)
    {
        // The byte alpha is compared with 0.5, so any alpha of 1 or more returns 1, whatever
        // threshold is set.
        return pixelData[y * MaskWidth + x].a > 0.5f ? 1 : 0;
    }

    public Color32[] GetPixelData() { return pixelData; }

    private bool CollidePoint(Mask other)
    {
        _p1.x = parent.x+ _x ;
        _p1.y = parent.y+ _y;
        // The other mask counts only as a single point, its parent position minus its origin.
        _p2.x = other.parent.x-other.parent.originX;
        _p2.y = other.parent.y - other.parent.originY;
        return HitTest(_p1,threshold,_p2);
    }

    public bool CollidePoint(Vector2 p2)
    {
        _p1.x = parent.x + _x;
        _p1.y = parent.y + _y;
        return HitTest(_p1, threshold, p2);
    }

    private bool CollideMask(Mask other)
    {
        _point.x = parent.x+_x;
        _point.y = parent.y+_y;
        // The other side is its parent's full rectangle, placed at position minus origin.
        _rect.x= other.parent.x- other.parent.originX;
        _rect.y = other.parent.y- other.parent.originY;
        _rect.width = other.parent.width;
        _rect.height = other.parent.height;
        return HitTest(_point, this.threshold, _rect);
       
    }

    private bool CollideHitbox(Mask other)
    {
        if (!(other is Hitbox)) return false;
        Hitbox hitbox = other as Hitbox;
        _point.x = parent.x+_x;
        _point.y = parent.y+_y;
        _rect.x = hitbox.parent.x+hitbox._x;
        _rect.y = hitbox.parent.y + hitbox._y;
        _rect.width = hitbox._width;
        _rect.height = hitbox._height;
        return HitTest(_point, threshold, _rect);
    }
    private bool CollidePixelmask(Mask other)
    {
        if (!(other is PixelMask)) return false;
        PixelMask m = other as PixelMask;
        _point.x = parent.x+_x;
        _point.y = parent.y+_y;
        _point2.x = m.parent.x+m._x;
        _point2.y = m.parent.y+m._y;

        // Each mask keeps its own threshold, so a shared pixel collides only if both alphas meet
        // their thresholds.
        return HitTest(_point,threshold,m,_point2, m.threshold);
    }
    /// <summary>
    /// 以像素精度检测某点是否落在遮罩上。该点所在像素的透明度必须超过 firstAlphaThreshold 才算发生碰撞。
    /// </summary>
    internal bool HitTest(Vector2 firstPoint, int firstAlphaThreshold, Vector2 point)
    {
        // Converts the point to mask pixel coordinates, rounding to the nearest pixel; a mask at
        // (100, 50) and a point at (103.4, 52.6) give pixel (3, 3). Unlike the rectangle tests,
        // alpha must be strictly above the threshold.
        var p_x = Mathf.RoundToInt(point.x - firstPoint.x);
        var p_y = Mathf.RoundToInt(point.y - firstPoint.y);
        if (p_x >= 0 && p_y >= 0 && p_x < MaskWidth && p_y < MaskHeight)
        {
            
            int index = p_y * MaskWidth + p_x;
            if ((int)pixelData[index].a - firstAlphaThreshold > 0)
            {
                return true;
            }

        }
        return false;
        
    }

    private bool CollideCircle(Mask other)
    {
        if (!(other is Circle)) return false;
        Circle c = other as Circle;
        _point.x = parent.x + _x;
        _point.y = parent.y + _y;
        _rect.x = c.parent.x + c._x;
        _rect.y = c.parent.y + c._y;
        _rect.width = c._width;
        _rect.height = c._height;
        return HitTestCircle(_point, threshold, _rect, c.radius);
    }


    internal bool HitTestCircle(Vector2 firstPoint, int firstAlphaThreshold, Rect rect, int radius)
    {
        // Moves the circle's box into mask space and takes its centre as box origin plus radius; a
        // box at (10, 20) with radius 5 gives centre (15, 25).
        rect.x -= firstPoint.x;
        rect.y -= firstPoint.y;

        int p_x = Mathf.RoundToInt(rect.x + radius);
        int p_y = Mathf.RoundToInt(rect.y + radius);
        int radius2 = radius * radius;
        _rec2.x = rect.x;
        _rec2.y = rect.y;
        _rec2.width = rect.width;
        _rec2.height = rect.height;

        // clipRect trims _rec2 in place because Rectangle is a class, which is why rect is read
        // back from _rec2 afterwards. A null result means the box misses the mask.
        if (clipRect(_rec2) == null) return false;

        rect.x = _rec2.x;
        rect.y = _rec2.y;
        rect.width = _rec2.width;
        rect.height = _rec2.height;


        _boundingBox.x = 0;
        _boundingBox.y = 0;
        _boundingBox.width = _width;
        _boundingBox.height = _height;

        Rectangle other = _boundingBox;
        if (!_rec2.intersects(other)) return false;
        // intersection2 writes into the reused diff object instead of allocating a new one.
        diff = _rec2.intersection2(other, diff);
        rect.x = diff.x;
        rect.y = diff.y;
        rect.width = diff.width;
        rect.height = diff.height;


        int x = (int)Math.Round(rect.x);
        int y = (int)Math.Round(rect.y);
        int x1 = (int)Math.Round(rect.x + rect.width);
        int y1 = (int)Math.Round(rect.y + rect.height);
        int dx = 0;
        int dy = 0;

        // Stops at the first pixel in the overlap that lies inside the circle (squared distance to
        // the centre at most radius²) and whose alpha is at or above the threshold.
        for (int ix = x; ix < x1; ix++)
        {
            for (int iy = y; iy < y1; iy++)
            {
                int p_pixel = iy * MaskWidth + ix;

                dx = (ix - p_x);
                dy = (iy - p_y);


                if ((dx * dx) + (dy * dy) <= radius2 && p_pixel < pixelData.Length && pixelData[p_pixel].a - firstAlphaThreshold >= 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// True when any mask pixel under the rectangle has alpha at or above the threshold. Example:
    /// an 8×8 mask at (0, 0) and a rectangle (6, 6, 4, 4) clip to (6, 6, 2, 2), so pixels 6 and 7
    /// are checked on each axis.
    /// </summary>
    internal bool HitTest(Vector2 firstPoint, int firstAlphaThreshold, Rect rect)
    {
        rect.x -= firstPoint.x;
        rect.y -= firstPoint.y;

        _rec2.x = rect.x;
        _rec2.y = rect.y;
        _rec2.width = rect.width;
        _rec2.height = rect.height;

        if (clipRect(_rec2) == null) return false;

        rect.x = _rec2.x;
        rect.y = _rec2.y;
        rect.width = _rec2.width;
        rect.height = _rec2.height;
        _boundingBox.x = _boundingBox.y = 0;
        _boundingBox.width = _width;
        _boundingBox.height = _height;
        if (!_rec2.intersects(_boundingBox))
        {
            return false;
        }
        diff = _rec2.intersection2(_boundingBox, diff);
        rect.x = diff.x;
        rect.y = diff.y;
        rect.width = diff.width;
        rect.height = diff.height;

        int x = (int)Math.Round(rect.x);
        int y = (int)Math.Round(rect.y);
        int x1 = (int)Math.Round(rect.x + rect.width);
        int y1 = (int)Math.Round(rect.y + rect.height);
        for (int ix = x; ix < x1; ix++)
        {
            for (int iy = y; iy < y1; iy++)
            {
                int p = iy * MaskWidth + ix;


                if (p < pixelData.Length && pixelData[p].a - firstAlphaThreshold >= 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Each mask's box is expressed in the other mask's pixel space and clipped by that mask.
    /// _recB2 gives where the overlap starts in this mask, and _recA2 where it starts in the other.
    /// Both clips must be equal in size, otherwise Debug.Break pauses the editor. The loop then
    /// walks that size through both pixel arrays together.
    /// </summary>
    internal bool HitTest(Vector2 firstPoint, int firstAlphaThreshold, PixelMask other, Vector2 secondBitmapDataPoint, int secondAlphaThreshold = 1)
    {

        _rectA.x = firstPoint.x;
        _rectA.y = firstPoint.y;
        _rectA.width = _width;
        _rectA.height = _height;
        _rectB.x = secondBitmapDataPoint.x;
        _rectB.y = secondBitmapDataPoint.y;
        _rectB.width = other._width;
        _rectB.height = other._height;
        var rectAInB = _rectA;
        var rectBInA = _rectB;
        rectBInA.x -= firstPoint.x;
        rectBInA.y -= firstPoint.y;
        rectAInB.x -= secondBitmapDataPoint.x;
        rectAInB.y -= secondBitmapDataPoint.y;

        _recB2.x = rectBInA.x;
        _recB2.y = rectBInA.y;
        _recB2.width = rectBInA.width;
        _recB2.height = rectBInA.height;
        _recA2.x=rectAInB.x;
        _recA2.y= rectAInB.y;
        _recA2.width=rectAInB.width;
        _recA2.height= rectAInB.height;
        Rectangle clippedB = clipRect(_recB2);
        Rectangle clippedA = other.clipRect(_recA2);
  
        if (clippedB == null || clippedA == null) return false;

        if (_recB2.width != _recA2.width || _recB2.height != _recA2.height)
        {
            Debug.Break();
        }
        // Example: this 10×10 mask at (0, 0) and an 8×8 mask at (6, 4) clip to (6, 4, 4, 6) here
        // and (0, 0, 4, 6) there. So a 4×6 block is compared, starting at pixel (6, 4) in this
        // mask and (0, 0) in the other.
        int bdx = (int)Math.Round(_recA2.x);
        int bdy = (int)Math.Round(_recA2.y);
        int bax = (int)Math.Round(_recB2.x);
        int bay = (int)Math.Round(_recB2.y);
        int w = (int)Math.Round(_recB2.width);
        int h = (int)Math.Round(_recB2.height);
        for (int i = 0; i < w; ++i)
        {
            for (int j = 0; j < h; ++j)
            {
                var b_p = (bdy + j) * other.MaskWidth + (i + bdx); //BitmapDatab
                var a_p = (bay + j) * MaskWidth + (i + bax);
                bool b =((int)other.pixelData[b_p].a - secondAlphaThreshold >= 0); //BitmapDataB
                bool a =((int)pixelData[a_p].a - firstAlphaThreshold >= 0); //BitmapDataA

                if (b && a)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Trims r in place to this mask's width and height and returns the same object, or null when
    /// nothing is left. Example: with width 8, r = (-3, 2, 5, 4) becomes (0, 2, 2, 4).
    /// </summary>
    private Rectangle clipRect(Rectangle r)
    {
        if (r.x < 0)
        {
            r.width -= -r.x;
            r.x = 0;
            if ((r.x + r.width) <= 0)
            {
                return null;
            }
        }
        if (r.y < 0)
        {
            r.height -= -r.y;
            r.y = 0;
            if ((r.y + r.height) <= 0)
            {
                return null;
            }
        }
        if ((r.x + r.width) >= this.width)
        {
            r.width -= (r.x + r.width) - this.width;
            if (r.width <= 0)
            {
                return null;
            }
        }
        if ((r.y + r.height) >= this.height)
        {
            r.height -= (r.y + r.height) - this.height;
            if (r.height <= 0)
            {
                return null;
            }
        }
        return r;
    }
}

/// <summary>
/// Mutable float rectangle whose top and left are its origin, with bottom and right adding height
/// and width. intersection returns the shared vazio instance when there is no overlap, so that
/// result must not be modified.
/// </summary>
class Rectangle
{
    public static Rectangle vazio = new Rectangle(0,0,0,0);
    public float x;
    public float y;
    public float width;
    public float height;

    public Rectangle(float x=0,float y=0,float width=0,float height=0)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
    public float top
    {
        get
        {
            return this.y;
        }
    }

    public float bottom
    {
        get
        {
            return this.y + this.height;
        }
    }

    public float left
    {
        get
        {
            return this.x;
        }
    }
    public float right
    {
        get
        {
            return this.x + this.width;
        }
    }
    /// <summary>
    /// Determina se o retangulo atual possui interseções com outro. 
    /// </summary>
    /// <param name="toIntersect">O retangulo que será testado.</param>
    public bool intersects (Rectangle toIntersect)
    {

        // The overlap needs strictly positive width and height, so rectangles that only touch do
        // not intersect; (0, 0, 4, 4) and (4, 0, 4, 4) give left 4 and right 4.
        float left = (x < toIntersect.x ? toIntersect.x : x);
        float right = (this.right > toIntersect.right ? toIntersect.right : this.right);
        if (right <= left)
        {
            return false;
        }
        float top = (y < toIntersect.y ? toIntersect.y : y);
        float bottom = (this.bottom > toIntersect.bottom ? toIntersect.bottom : this.bottom);
        return (bottom > top);
    }

    public Rectangle intersection(Rectangle toIntersect)
    {
        float left = (x < toIntersect.x ? toIntersect.x : x);
        float right = (this.right > toIntersect.right ? toIntersect.right : this.right);
        if (right <= left)
        {
            return vazio;
        }
        float top = (y < toIntersect.y ? toIntersect.y : y);
        float bottom = (this.bottom > toIntersect.bottom ? toIntersect.bottom : this.bottom);
        if (bottom <= top)
        {
            return vazio;
        }
        return new Rectangle(left, top, right - left, bottom - top);
    }
    /// <summary>
    /// Same as intersection, but fills and returns the caller's result object, zeroed when there is
    /// no overlap, so nothing is allocated.
    /// </summary>
    public Rectangle intersection2(Rectangle toIntersect,Rectangle result)
    {
        float left = (x < toIntersect.x ? toIntersect.x : x);
        float right = (this.right > toIntersect.right ? toIntersect.right : this.right);
        if (right <= left)
        {
            result.x = result.y = result.width = result.height = 0;
            return result;
        }
        float top = (y < toIntersect.y ? toIntersect.y : y);
        float bottom = (this.bottom > toIntersect.bottom ? toIntersect.bottom : this.bottom);
        if (bottom <= top)
        {
            result.x = result.y = result.width = result.height = 0;
            return result;
        }
        result.x = left;
        result.y = top;
        result.width = right - left;
        result.height = bottom - top;
        return result;
    }

}
