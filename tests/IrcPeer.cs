using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quabeto.Bot;
using Xunit;

namespace Quabeto.Tests
{
	// Plays the IRC server for one bot on a free loopback port
	public class IrcPeer : IDisposable
	{
		private TcpListener mListener;
		private TcpClient mClient;
		private StreamReader mReader;
		private StreamWriter mWriter;
		public QuabetoBot Bot;

		public IrcPeer()
		{
			mListener = new TcpListener(IPAddress.Loopback, 0);
			mListener.Start();
		}

		public string Address
		{
			get { return "127.0.0.1:" + ((IPEndPoint)mListener.LocalEndpoint).Port; }
		}

		// A bot joined as Main joins it, registered and in #quabeto
		public static IrcPeer StartBot()
		{
			IrcPeer peer = new IrcPeer();
			peer.Bot = new QuabetoBot(peer.Address, "QuabetoBot", "#quabeto");
			peer.Bot.start();
			// The listener is already open, so the bot's connection waits in its backlog until
			// Register accepts it.
			peer.Register();
			return peer;
		}

		public void Register()
		{
			mClient = mListener.AcceptTcpClient();
			// A bot that stops sending fails the test after 10 s instead of hanging it.
			mClient.ReceiveTimeout = 10000;
			mReader = new StreamReader(mClient.GetStream(), Encoding.UTF8);
			mWriter = new StreamWriter(mClient.GetStream(), new UTF8Encoding(false));
			Assert.Equal("NICK QuabetoBot", mReader.ReadLine());
			Assert.StartsWith("USER QuabetoBot ", mReader.ReadLine());
			// The bot joins only after this 001 reply.
			Send(":irc.test 001 QuabetoBot :Welcome");
			Assert.Equal("JOIN #quabeto", mReader.ReadLine());
		}

		public void Send(string Line)
		{
			mWriter.Write(Line + "\r\n");
			mWriter.Flush();
		}

		// What the bot sends for a message from Nick to Target
		public List<string> Ask(string Target, string Text, string Nick = "Tester")
		{
			Send(":" + Nick + "!user@host PRIVMSG " + Target + " :" + Text);
			return Collect();
		}

		// What the bot has sent until it answers a PING sent now
		public List<string> Collect()
		{
			// Marks the end of the answer; lines the bot sends after its PONG show up in the next
			// Collect.
			Send("PING :done");
			List<string> lines = new List<string>();
			string line;
			while ((line = mReader.ReadLine()) != "PONG :done")
				lines.Add(line);
			return lines;
		}

		public void Dispose()
		{
			if (mClient != null)
				mClient.Close();
			mListener.Stop();
		}
	}
}
