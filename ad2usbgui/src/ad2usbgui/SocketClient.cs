using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ad2usbgui
{
	/// <summary>
	/// Reaches the device through a server that shares it over TCP. Run, called from the idle
	/// loop, connects when not connected and queues what arrives; GetData hands it out a byte at a
	/// time.
	/// </summary>
	public class SocketClient
	{
		MainWindow m_window;
		string m_host;
		ushort m_port;
		X509Certificate2 m_cert;
		bool m_secure;
		TcpClient m_client;
		Stream m_stream;
		DateTime m_lastattempt = DateTime.MinValue;
		Queue<byte> m_received = new Queue<byte>();
		public bool connected;

		public SocketClient(MainWindow window, string host, ushort port, X509Certificate2 cert, bool secure)
		{
			m_window = window;
			m_cert = cert;
			m_secure = secure;
			sethostport(host, port);
		}

		public void connect()
		{
			m_lastattempt = DateTime.Now;
			try
			{
				m_client = new TcpClient(m_host, m_port);
				m_stream = m_client.GetStream();
				if (m_secure)
				{
					SslStream ssl = new SslStream(m_stream, false, (sender, certificate, chain, errors) => true);
					X509CertificateCollection certs = new X509CertificateCollection();
					if (m_cert != null)
					{
						certs.Add(m_cert);
					}
					ssl.AuthenticateAsClient(m_host, certs, System.Security.Authentication.SslProtocols.Tls12, false);
					m_stream = ssl;
				}
				connected = true;
				m_window.InsertTextView("Connected to " + m_host + ":" + m_port, false, true, true);
			}
			catch (Exception e)
			{
				Close();
				m_window.InsertTextView("Could not connect to " + m_host + ":" + m_port + " " + e.Message, false, true, true);
			}
		}

		/// <summary>
		/// The new endpoint is used from the next connection on; an open connection is closed.
		/// </summary>
		public void sethostport(string host, ushort port)
		{
			if (connected && (host != m_host || port != m_port))
			{
				Close();
			}
			m_host = host;
			m_port = port;
		}

		public void Run()
		{
			if (!connected)
			{
				if ((DateTime.Now - m_lastattempt).TotalSeconds > 5)
				{
					connect();
				}
				return;
			}
			try
			{
				int available = m_client.Available;
				if (available == 0 && m_client.Client.Poll(0, SelectMode.SelectRead) && m_client.Available == 0)
				{
					// Readable with nothing to read, asked after the poll: the server has closed.
					Close();
					return;
				}
				if (available > 0)
				{
					byte[] data = new byte[available];
					int count = m_stream.Read(data, 0, data.Length);
					for (int i = 0; i < count; i++)
					{
						m_received.Enqueue(data[i]);
					}
				}
			}
			catch (Exception)
			{
				Close();
			}
		}

		public bool DataReady()
		{
			return m_received.Count > 0;
		}

		public int GetData()
		{
			if (m_received.Count == 0)
			{
				return -1;
			}
			return m_received.Dequeue();
		}

		public void SendText(string text)
		{
			if (!connected)
			{
				return;
			}
			try
			{
				byte[] data = Encoding.ASCII.GetBytes(text);
				m_stream.Write(data, 0, data.Length);
			}
			catch (Exception)
			{
				Close();
			}
		}

		void Close()
		{
			connected = false;
			if (m_client != null)
			{
				m_client.Close();
			}
		}
	}
}
