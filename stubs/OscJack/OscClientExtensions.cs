// Stand-in addition to OscJack (npm jp.keijiro.osc-jack): IsConnected(), which the package's OscClient lacks.
using System.Net.Sockets;
using System.Reflection;

namespace OscJack
{
    public static class OscClientExtensions
    {
        static readonly FieldInfo socketField = typeof(OscClient).GetField("_socket", BindingFlags.NonPublic | BindingFlags.Instance);

        public static bool IsConnected(this OscClient client)
        {
            Socket s = client == null ? null : (Socket)socketField.GetValue(client);
            return s != null && s.Connected;
        }
    }
}
