// Stand-in for the outside SocketLibs library, which no package registry serves: it holds one
// connected socket and carries only the members this project calls.
using System.Net.Sockets;

namespace SocketLibs
{
    public class TcpSocket
    {
        readonly Socket m_socket;

        public TcpSocket(Socket socket)
        {
            m_socket = socket;
        }

        public void Disconnect()
        {
            m_socket.Close();
        }
    }
}
