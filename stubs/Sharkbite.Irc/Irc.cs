// Stand-in for the Thresher IRC library (namespace Sharkbite.Irc), which no registry serves:
// a small IRC client over TCP with only the members that QuabetoBot calls.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sharkbite.Irc
{
	public delegate void RegisteredEventHandler();
	public delegate void PublicMessageEventHandler(UserInfo user, string channel, string message);
	public delegate void PrivateMessageEventHandler(UserInfo user, string message);
	public delegate void ErrorMessageEventHandler(ReplyCode code, string message);
	public delegate void DisconnectedEventHandler();

	// The numeric code of a server reply
	public enum ReplyCode
	{
	}

	public class UserInfo
	{
		private string mNick;

		public UserInfo(string Prefix)
		{
			int index = Prefix.IndexOf('!');
			mNick = index == -1 ? Prefix : Prefix.Substring(0, index);
		}

		public string Nick
		{
			get { return mNick; }
		}
	}

	public class ConnectionArgs
	{
		public string Nick;
		public string Host;
		public int Port = 6667;

		// Server is a host name or address, or host:port
		public ConnectionArgs(string Nick, string Server)
		{
			this.Nick = Nick;
			Host = Server;
			int index = Server.IndexOf(':');
			if (index != -1)
			{
				Host = Server.Substring(0, index);
				Port = Convert.ToInt32(Server.Substring(index + 1));
			}
		}
	}

	public class Connection
	{
		private ConnectionArgs mArgs;
		private StreamReader mReader;
		private Listener mListener = new Listener();
		private Sender mSender;
		public CtcpResponder CtcpResponder;

		/// <summary>
		/// Ctcp and Dcc are ignored in this stub; in Thresher they turn CTCP and DCC handling on.
		/// </summary>
		public Connection(ConnectionArgs Args, bool Ctcp, bool Dcc)
		{
			mArgs = Args;
		}

		public Listener Listener
		{
			get { return mListener; }
		}

		public Sender Sender
		{
			get { return mSender; }
		}

		public void Connect()
		{
			TcpClient client = new TcpClient(mArgs.Host, mArgs.Port);
			Encoding encoding = new UTF8Encoding(false);
			mReader = new StreamReader(client.GetStream(), encoding);
			mSender = new Sender(new StreamWriter(client.GetStream(), encoding));
			mSender.Raw("NICK " + mArgs.Nick);
			mSender.Raw("USER " + mArgs.Nick + " 0 * :" + mArgs.Nick);
			new Thread(new ThreadStart(Read)).Start();
		}

		private void Read()
		{
			try
			{
				string line;
				while ((line = mReader.ReadLine()) != null)
				{
					try
					{
						Handle(line);
					}
					catch (Exception e)
					{
						Console.WriteLine(e);
					}
				}
			}
			catch (IOException)
			{
			}
			mListener.Disconnected();
		}

		// [:prefix] command params [:trailing]
		private void Handle(string Line)
		{
			string prefix = "";
			if (Line.StartsWith(':'))
			{
				int space = Line.IndexOf(' ');
				prefix = Line.Substring(1, space - 1);
				Line = Line.Substring(space + 1);
			}
			string trailing = "";
			int index = Line.IndexOf(" :");
			if (index != -1)
			{
				trailing = Line.Substring(index + 2);
				Line = Line.Substring(0, index);
			}
			string[] words = Line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int code;

			if (words[0] == "PING")
				mSender.Raw("PONG :" + (words.Length > 1 ? words[1] : trailing));
			else if (words[0] == "001")
				mListener.Registered();
			else if (words[0] == "PRIVMSG")
			{
				UserInfo user = new UserInfo(prefix);
				if (trailing.StartsWith('\u0001'))
				{
					if (trailing.Trim('\u0001') == "VERSION" && CtcpResponder != null)
						mSender.Raw("NOTICE " + user.Nick + " :\u0001VERSION " + CtcpResponder.VersionResponse + "\u0001");
				}
				else if (Sender.IsChannel(words[1]))
					mListener.Public(user, words[1], trailing);
				else
					mListener.Private(user, trailing);
			}
			else if (Int32.TryParse(words[0], out code) && code >= 400 && code < 600)
				mListener.Error((ReplyCode)code, trailing);
		}
	}

	public class Listener
	{
		public event RegisteredEventHandler OnRegistered;
		public event PublicMessageEventHandler OnPublic;
		public event PrivateMessageEventHandler OnPrivate;
		public event ErrorMessageEventHandler OnError;
		public event DisconnectedEventHandler OnDisconnected;

		internal void Registered()
		{
			if (OnRegistered != null)
				OnRegistered();
		}

		internal void Public(UserInfo User, string Channel, string Message)
		{
			if (OnPublic != null)
				OnPublic(User, Channel, Message);
		}

		internal void Private(UserInfo User, string Message)
		{
			if (OnPrivate != null)
				OnPrivate(User, Message);
		}

		internal void Error(ReplyCode Code, string Message)
		{
			if (OnError != null)
				OnError(Code, Message);
		}

		internal void Disconnected()
		{
			if (OnDisconnected != null)
				OnDisconnected();
		}
	}

	public class Sender
	{
		private StreamWriter mWriter;

		internal Sender(StreamWriter Writer)
		{
			mWriter = Writer;
		}

		internal static bool IsChannel(string Name)
		{
			return Name.Length > 1 && "#&+!".IndexOf(Name[0]) != -1;
		}

		public void Join(string Channel)
		{
			Join(Channel, null);
		}

		public void Join(string Channel, string Key)
		{
			if (!IsChannel(Channel))
				throw new ArgumentException("'" + Channel + "' is not a valid channel name");
			Raw(Key == null ? "JOIN " + Channel : "JOIN " + Channel + " " + Key);
		}

		public void PublicMessage(string Channel, string Text)
		{
			Raw("PRIVMSG " + Channel + " :" + Text);
		}

		public void PrivateMessage(string Nick, string Text)
		{
			Raw("PRIVMSG " + Nick + " :" + Text);
		}

		// One whole line per write, whatever thread sends it
		public void Raw(string Line)
		{
			lock (mWriter)
			{
				mWriter.Write(Line + "\r\n");
				mWriter.Flush();
			}
		}
	}

	public class CtcpResponder
	{
		public string VersionResponse;

		/// <summary>
		/// Does nothing in this stub, where Connection answers only VERSION from VersionResponse;
		/// Thresher's responder also answers other CTCP queries.
		/// </summary>
		public CtcpResponder(Connection Connection)
		{
		}
	}
}
