// Stand-in for Unity's engine (UnityEngine): gizmos and immediate-mode GUI (nothing drawn; the last label is kept).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class GUILayout
    {
        internal static string lastLabel;

        public static void Label(string text) => lastLabel = text;
    }

    public class GUISkin : ScriptableObject { }
}
