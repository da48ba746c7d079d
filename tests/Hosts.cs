using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Quabeto.Bot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quabeto.Tests
{
	// The stand-ins from stubs/ that the bot runs against, started once: the game servers of
	// QuabetoBot.xml and the web services, which the bot reaches through the proxy setting
	public static class Hosts
	{
		static Hosts()
		{
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			QuabetoBot.config = new ConfigFile("QuabetoBot.xml");
			Run(delegate { Quabeto.GameServer.GameServer.Main(new string[] { "14567", "server1.xml" }); });
			Run(delegate { Quabeto.GameServer.GameServer.Main(new string[] { "14568", "server2.xml" }); });

			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			// Port 0 gets a free port, released so the web services can bind it.
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			Run(delegate { Quabeto.WebServices.WebServices.Main(new string[] { "http://127.0.0.1:" + port }); });
			// Requests to the fixed service URIs reach the stub through this proxy.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			// Waits at most 100 × 100 ms = 10 s for the web services to accept.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					break;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		public static void Start()
		{
		}

		private static void Run(ThreadStart Main)
		{
			Thread thread = new Thread(Main);
			// Background, so the endless server loops never keep the test process alive.
			thread.IsBackground = true;
			thread.Start();
		}

		// A private field of the bot's own code
		public static FieldInfo Field(Type Type, string Name)
		{
			return Type.GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
		}
	}
}
