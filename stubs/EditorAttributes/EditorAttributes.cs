// Stand-in for the editor-only attributes [EditorButton], [SortingLayer] and [Expandable]: markers only.
using System;

[AttributeUsage(AttributeTargets.Method)]
public class EditorButtonAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public class SortingLayerAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public class ExpandableAttribute : Attribute
{
}
