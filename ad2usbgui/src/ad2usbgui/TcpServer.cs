/*
 * Serves TCP clients from the GUI's idle loop without blocking. Run first accepts every pending
 * connection, wrapping it in TLS when secure is set. It then reads whatever each client has sent
 * and passes that text to the window's SendKeys. SendToAll writes one byte to each client's
 * stream. Both Run and SendToAll drop a client whose stream fails, so the client list and the
 * stream map always change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ad2usbgui
{
	/// <summary>
	/// Shares the device over TCP. Run, called from the idle loop, accepts new clients and hands
	/// what they send to the device; SendToAll passes each device byte to every client.
	/// </summary>
	public class TcpServer
	{
		MainWindow m_window;
		TcpListener m_listener;
		X509Certificate2 m_cert;
		bool m_secure;
		List<TcpClient> m_clients = new List<TcpClient>();
		/// <summary>
		/// Keeps each client's stream, which is the SslStream wrapper when secure is set, so reads
		/// and writes go through TLS.
		/// </summary>
		Dictionary<TcpClient, Stream> m_streams = new Dictionary<TcpClient, Stream>();

		public TcpServer(MainWindow window, string host, ushort port, X509Certificate2 cert, bool secure)
		{
			m_window = window;
			m_cert = cert;
			m_secure = secure;
			// A null or empty host, or "ANY", binds all interfaces. Any other value must be a
			// literal IP address, since IPAddress.Parse does not resolve host names.
			IPAddress address = (String.IsNullOrEmpty(host) || host == "ANY") ? IPAddress.Any : IPAddress.Parse(host);
			m_listener = new TcpListener(address, port);
		}

		public void StartListening()
		{
			m_listener.Start();
			m_window.InsertTextView("Socket server listening on " + m_listener.LocalEndpoint, false, true, true);
		}

		public void Run()
		{
			// Pending is checked first so AcceptTcpClient is only called when a connection is
			// waiting and the idle loop never blocks.
			while (m_listener.Pending())
			{
				TcpClient client = m_listener.AcceptTcpClient();
				Stream stream = client.GetStream();
				if (m_secure)
				{
					SslStream ssl = new SslStream(stream, false);
					// The TLS handshake runs inline, so the idle loop waits until it completes.
					ssl.AuthenticateAsServer(m_cert);
					stream = ssl;
				}
				m_clients.Add(client);
				m_streams[client] = stream;
				m_window.InsertTextView("Socket client connected from " + client.Client.RemoteEndPoint, false, true, true);
			}

			// Iterates over a copy because Drop removes clients from m_clients during the loop.
			foreach (TcpClient client in m_clients.ToArray())
			{
				try
				{
					if (client.Available > 0)
					{
						byte[] data = new byte[client.Available];
						int count = m_streams[client].Read(data, 0, data.Length);
						// Only the bytes actually read are decoded, since Read may return fewer
						// than Available reported.
						m_window.SendKeys(Encoding.ASCII.GetString(data, 0, count));
					}
					else if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
					{
						// Readable with nothing to read, asked after the poll: the client has closed.
						Drop(client);
					}
				}
				catch (Exception)
				{
					Drop(client);
				}
			}
		}

		/// <summary>
		/// The (object, byte) signature lets this be attached directly as a per-byte event handler.
		/// </summary>
		public void SendToAll(object sender, byte b)
		{
			foreach (TcpClient client in m_clients.ToArray())
			{
				try
				{
					m_streams[client].WriteByte(b);
				}
				catch (Exception)
				{
					Drop(client);
				}
			}
		}

		void Drop(TcpClient client)
		{
			m_clients.Remove(client);
			m_streams.Remove(client);
			// Closing the TcpClient comes after both removals, so no later pass finds a closed
			// client in either collection.
			client.Close();
		}
	}
}
