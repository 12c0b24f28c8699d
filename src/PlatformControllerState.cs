/*
 * Holds a facing direction plus a last and a current position as one serializable record, and
 * ToString prints all three on one bracketed line.
 */
using System;
using UnityEngine;

[Serializable]
public class PlatformControllerState
{
    public int FACING_DIR;
    public Vector3 lastPosition;
    public Vector3 currentPosition;

    public PlatformControllerState()
    {
    }

    public override string ToString()
    {
        return string.Format("[ currentPosition: {0}, FACING_DIR: {1}, lastPosition:{2} ]", this.currentPosition, this.FACING_DIR, this.lastPosition);
    }
}
