/*
 * Checks that a TCP port is free on the IPv4 loopback address; Bind throws a SocketException if
 * the port is taken.
 */
using System.Net;
using System.Net.Sockets;

namespace torrirex.appserver.cfg.network {
  class tcpip_port_tester {

    public static void test(int port) {
       IPEndPoint ep = new IPEndPoint(IPAddress.Parse("127.0.0.1"),port);
       using(Socket s = new Socket(ep.AddressFamily,SocketType.Stream, ProtocolType.Tcp)){
         s.Bind(ep);
         s.Close(1);
       }
    }
  }
}
