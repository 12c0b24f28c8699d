using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collision mask of a DPEntity. Collide looks the other mask's exact type up in _check, then its
/// own type in the other's _check; with no handler either way the two boxes are tested. A plain
/// Mask is its parent's box (x - originX, y - originY, width, height), y up.
/// </summary>
public class Mask
{
    public DPEntity parent;

    protected Dictionary<Type, Func<Mask, bool>> _check = new Dictionary<Type, Func<Mask, bool>>();

    public Mask()
    {
        _check[typeof(Mask)] = CollideBox;
    }

    public void AssignTo(DPEntity parent)
    {
        this.parent = parent;
    }

    public bool Collide(Mask other)
    {
        Func<Mask, bool> check;
        if (_check.TryGetValue(other.GetType(), out check))
        {
            return check(other);
        }
        if (other._check.TryGetValue(GetType(), out check))
        {
            return check(this);
        }
        return CollideBox(other);
    }

    internal virtual Rect Box
    {
        get { return new Rect(parent.x - parent.originX, parent.y - parent.originY, parent.width, parent.height); }
    }

    /// <summary>
    /// Boxes that only touch at an edge do not collide.
    /// </summary>
    protected bool CollideBox(Mask other)
    {
        Rect overlap;
        return Tools.Intersects(Box, other.Box, out overlap);
    }

    public void DebugDraw()
    {
        if (parent == null)
        {
            return;
        }
        Rect b = Box;
        Gizmos.color = Color.red;
        Gizmos.DrawLine(new Vector3(b.x, b.y, 0), new Vector3(b.x + b.width, b.y, 0));
        Gizmos.DrawLine(new Vector3(b.x, b.y + b.height, 0), new Vector3(b.x + b.width, b.y + b.height, 0));
        Gizmos.DrawLine(new Vector3(b.x, b.y, 0), new Vector3(b.x, b.y + b.height, 0));
        Gizmos.DrawLine(new Vector3(b.x + b.width, b.y, 0), new Vector3(b.x + b.width, b.y + b.height, 0));
    }
}
