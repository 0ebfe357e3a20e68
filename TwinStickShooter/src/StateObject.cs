/*
 * Holds state for one socket read: a fixed 1024-byte receive buffer and a builder that collects
 * the text received so far.
 */
using System.Net.Sockets;
using System.Text;

namespace TwinStickShooter
{
    public class StateObject
    {
        // Size of receive buffer.
        public const int BufferSize = 1024;
        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();
    } 

}
