/*
 * Holds one data channel for a session. Create opens a listener on a port chosen by the system,
 * Port reports that port, AcceptClient or AcceptClientAsync waits for the peer and exposes its
 * stream, and Close shuts down all three. IsAvailable becomes true only once a peer has connected,
 * and false again on Close.
 */
using System.Net;
using System.Net.Sockets;

namespace DearFTP.Connection
{
    class DataConnection
    {
        public TcpListener Listener { get; private set; }
        public TcpClient Client { get; private set; }
        public NetworkStream Stream { get; private set; }

        public int Port => ((IPEndPoint) Listener.LocalEndpoint).Port;
        public bool IsAvailable { get; private set; }

        public DataConnection() 
        {
            IsAvailable = false;
        }

        public void Create()
        {
            // An earlier channel that is still connected is closed first, so each Create starts
            // from a fresh listener.
            if (Client?.Connected == true)
            {
                Close();
            }

            // Port 0 lets the system pick any free port.
            Listener = new TcpListener(IPAddress.Any, 0);
            Listener.Start();
        }

        public void AcceptClient()
        {
            Client = Listener.AcceptTcpClient();
            Stream = Client.GetStream();
            IsAvailable = true;
        }

        public async void AcceptClientAsync()
        {
            Client = await Listener.AcceptTcpClientAsync();
            Stream = Client.GetStream();
            IsAvailable = true;
        }

        public void Close()
        {
            IsAvailable = false;
            Stream.Close();
            Client.Close();
            Listener.Stop();
        }
    }
}
