/*
 * Starts an IRC bot and turns channel and private messages into commands. Main picks the server,
 * nick and channel from the command line or the config file. The constructor builds the connection
 * and wires the event handlers, then start connects, and once the server confirms registration the
 * bot joins its default channel. OnPublic handles the game-server, monitor and weather commands,
 * and OnPrivate handles quit and relay. Both fall through to CommonCommands for translation, join
 * and player search.
 */
using System;
using Sharkbite.Irc;
using Quabeto.Bot;
using Quabeto.SOAP;
using Quabeto.ASE;

namespace Quabeto.Bot
{
	public class QuabetoBot
	{
		private const float BotVersion = 4.0f;
        /// <summary>
        /// Main loads this before anything else. BFQuery's static constructor reads server
        /// addresses from it, so it must be loaded before that class is first used.
        /// </summary>
        public static ConfigFile config;
		private Sharkbite.Irc.Connection connection;
		private string DefaultChannel;
        /// <summary>
        /// Created by the first monitor command and kept for the life of the bot.
        /// </summary>
        private BFMonitors Monitors;

		public QuabetoBot(string Server, string Nick, string Channel)
		{
			DefaultChannel = Channel;

			CreateConnection(Server, Nick);

			//Register the callback methods to get events
			connection.Listener.OnRegistered += new RegisteredEventHandler(OnRegistered);
			connection.Listener.OnPublic += new PublicMessageEventHandler(OnPublic);
			connection.Listener.OnPrivate += new PrivateMessageEventHandler(OnPrivate);
			connection.Listener.OnError += new ErrorMessageEventHandler(OnError);
			connection.Listener.OnDisconnected += new DisconnectedEventHandler(OnDisconnected);
		}

		/// <summary>
		/// Each positional argument overrides one config setting: the first sets the server, the
		/// second the nick and the third the channel. With two arguments, for example, the channel
		/// still comes from the config.
		/// </summary>
		public static void Main(string[] args)
		{
            config = new ConfigFile("QuabetoBot.xml");

			string Server, Nick, Channel;

			if (args.Length > 0)
				Server = args[0];
			else
                Server = config.Setting("Server");

			if (args.Length > 1)
				Nick = args[1];
			else
                Nick = config.Setting("Nick");

			if (args.Length > 2)
				Channel = args[2];
			else
                Channel = config.Setting("DefaultChannel");

			// A channel name given without its leading '#' gets one, e.g. "games" becomes
			// "#games".
			if (Channel[0] != '#')
				Channel = "#" + Channel;

			Console.WriteLine("Server: {0} Nick: {1} Default channel: {2}", Server, Nick, Channel);

			new QuabetoBot(Server, Nick, Channel).start();
		}

		private void CreateConnection(string Server, string Nick)
		{
			//Set up the ConnectionArgs
			ConnectionArgs cona = new ConnectionArgs(Nick, Server);

			connection = new Connection(cona, true, false);

			//Set up a CTCP Responder
			connection.CtcpResponder = new CtcpResponder(connection);
			// Version requests are answered with the bot name and BotVersion, which formats as
			// "QuabetoBot v4".
			connection.CtcpResponder.VersionResponse = String.Format("QuabetoBot v{0}", BotVersion);
		}

		public void start()
		{
			connection.Connect();
			Console.WriteLine("QuabetoBot connected.");
		}

		/// <summary>
		/// Joining waits for this event because an IRC server accepts JOIN only after registration.
		/// </summary>
		public void OnRegistered()
		{
			try
			{
				connection.Sender.Join(DefaultChannel);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error in OnRegistered(): " + e);
			}
		}

		public void OnPublic(UserInfo user, string channel, string message)
		{
            // Each message gets two reply targets: the channel it came from and a private
            // conversation with its sender. Full listings go privately, and short answers go to
            // the channel.
            IrcStream ChanStream = new IrcStream(connection.Sender, channel, true);
            IrcStream PMStream = new IrcStream(connection.Sender, user.Nick, false);

            if (message.StartsWith("!weather "))
            {
                string temp;
                string cityname = message.Substring(9);

                try
                {
                    Weather weather = new Weather();
                    temp = weather.GetWeather(cityname);
                    ChanStream.Send(String.Format("Temperature in {0} is {1}", cityname, temp));
                }
                catch (Exception e)
                {
                    ChanStream.Send(String.Format("An error occurred trying to get the weather: {0}", e.Message));
                    Console.WriteLine("Execption in Weather: {0}", e);
                }
            }
            else if (message == "!bfservers")
                BFQuery.QueryGA(PMStream, true);
            else if (message == "!bf")
                BFQuery.QueryGA(ChanStream, false);
            else if (message.StartsWith("!bfserver "))
            {
                int port;
                string IP;

                try
                {
                    // Expects "!bfserver host [port]", with a space before the port rather than
                    // the colon used in config. The search for that space starts at index 11, so
                    // the host keeps at least one character. E.g. "!bfserver host 16567" gives
                    // host "host" and port 16567, and with no port the default is 14567.
                    int portindex = message.IndexOf(" ", 11);
                    if (portindex == -1)
                    {
                        IP = message.Substring(10);
                        port = 14567;
                    }
                    else
                    {
                        IP = message.Substring(10, portindex - 10);
                        port = Convert.ToInt32(message.Substring(portindex + 1));
                    }

                    BFQuery.QueryServer(PMStream, IP, port);
                }
                catch (Exception e)
                {
                    PMStream.Send(String.Format("Error: {0}", e.Message));
                }
            }
            else if (message == "!pk")
                BFQuery.FindPlayer(ChanStream, "]PK[");
            else if (message == "!pkmonitor")
			{
				// Monitors is created lazily by any command that adds to it or reports on it.
				if (null == Monitors)
                    Monitors = new BFMonitors();

                Monitors.AddMonitor(ChanStream, "]PK[");
			}
			else if (message.StartsWith("!bfmonitor "))
			{
                if (null == Monitors)
                    Monitors = new BFMonitors();

                Monitors.AddMonitor(ChanStream, message.Substring(11));
			}
            else if (message.StartsWith("!killmonitor "))
            {
                // Without a BFMonitors instance there is nothing to remove, so the command is
                // ignored without a reply.
                if (null != Monitors)
                    Monitors.RemoveMonitor(ChanStream, message.Substring(13));
            }
			else if (message == "!monitorstatus")
			{
                if (null == Monitors)
                    Monitors = new BFMonitors();

                Monitors.ReportStatus(PMStream);
			}
			else
                CommonCommands(ChanStream, message, user);
        }//OnPublic

		public void OnPrivate(UserInfo user, string message)
		{
			IrcStream Stream = new IrcStream(connection.Sender, user.Nick, false);
            // Every private message is logged with its time and sender.
            Console.WriteLine("{0} <{1}> {2}", System.DateTime.Now, user.Nick, message);
 
			// The quit reason names the nick that sent the message. Relay through "say" is
			// honoured only for one fixed nick and goes to the default channel.
			if (message == "quit")
				connection.Sender.Raw("QUIT :" + user.Nick + " banished me!");
			else if (message.StartsWith("say ") && user.Nick == "Quabeto")
				connection.Sender.PublicMessage(DefaultChannel, message.Substring(4));
			else
				CommonCommands(Stream, message, user);
		}//OnPrivate

		// Commands that work both public and in a private conversation
		public void CommonCommands(IrcStream stream, string message, UserInfo user)
		{
            // Each translation command strips its prefix, and nothing is sent when the service
            // returns an empty string.
            if (message.StartsWith("!french "))
            {
                string fresult = Translate.ToFrench(message.Substring(8));
                if (fresult.Length > 0)
                    stream.Send(fresult);
            }
            else if (message.StartsWith("!german "))
            {
                string gresult = Translate.ToGerman(message.Substring(8));
                if (gresult.Length > 0)
                    stream.Send(gresult);
			}
            else if (message.StartsWith("!spanish "))
            {
                string result = Translate.ToSpanish(message.Substring(9));
                if (result.Length > 0)
                    stream.Send(result);
            }
            else if (message.StartsWith("!swedish "))
            {
                string result = Translate.ToSwedish(message.Substring(9));
                if (result.Length > 0)
                    stream.Send(result);
            }
            else if (message.StartsWith("!fromgerman "))
            {
                string fresult = Translate.FromGerman(message.Substring(12));
                if (fresult.Length > 0)
                    stream.Send(fresult);
            }
            else if (message.StartsWith("!translate "))
            {
                // The rest of the message is "<pair> <text>"; e.g. "!translate en_fr hello"
                // translates "hello" with the pair en_fr.
                string fresult = Translate.ToAny(message.Substring(11));
                if (fresult.Length > 0)
                    stream.Send(fresult);
            }
			else if (message.StartsWith("!join "))
			{
				//Join another channel.
				if (message.Length > 6)
				{
					// "!join #chan key" is split at the first space into channel "#chan" and key
					// "key"; with no space, the whole rest is the channel. Join failures are
					// reported privately to the requester.
					string ChanCmd = message.Substring(6);
					int KeyIndex = ChanCmd.IndexOf(" ");
					if (KeyIndex == -1)
					{
						Console.WriteLine(user.Nick + " told me to join " + ChanCmd);
                        try
                        {
                            connection.Sender.Join(ChanCmd);
                        }
                        catch (Exception e)
                        {
                            connection.Sender.PrivateMessage(user.Nick, "Unable to join channel: " + e.Message);
                        }
					}
					else
					{
                        string key = ChanCmd.Substring(KeyIndex + 1);
						ChanCmd = ChanCmd.Substring(0, KeyIndex);
                        try
                        {
                            connection.Sender.Join(ChanCmd, key);
                        }
                        catch (Exception e)
                        {
                            connection.Sender.PrivateMessage(user.Nick, "Unable to join channel: " + e.Message);
                        } 
					}
				}
			}
            else if (message.StartsWith("!bffind "))
                BFQuery.FindPlayer(stream, message.Substring(8));
			else if (message == "help")
			{
				// The help list always goes privately to the requester, one line per message.
				connection.Sender.PrivateMessage(user.Nick, "Supported Commands:");
				connection.Sender.PrivateMessage(user.Nick, "!sms <name> <message>  - Send an SMS");
				connection.Sender.PrivateMessage(user.Nick, "!add <name> <number>   - Add an entry to the SMS database");
				connection.Sender.PrivateMessage(user.Nick, "!list                  - List entries in the SMS database");
				connection.Sender.PrivateMessage(user.Nick, "!join <channel>        - Get the bot to join a channel");
			}
		}//CommonCommands
				
		public void OnError(ReplyCode code, string message)
		{
			// Errors and disconnection are only logged, and no reconnect is attempted here.
			Console.WriteLine("Error #{0} - {1}", code, message);
		}

		public void OnDisconnected()
		{
			Console.WriteLine("Connection to the server has been closed.");
		}
	}//QuabetoBot

	/// <summary>
	/// Holds a sender, a destination and whether that destination is a channel, so command handlers
	/// can reply without knowing where the command came from.
	/// </summary>
	public class IrcStream
	{
		public IrcStream(Sender sender, string Dest, bool Channel)
		{
			mSender = sender;
			mDest = Dest;
			mChannel = Channel;
		}//IrcStream
		
		public void Send(string Text)
		{
			// Empty text sends nothing. Otherwise each line split at '\n' becomes its own message,
			// and a failure on one line is logged while the remaining lines still go out.
			if (Text.Length == 0)
				return;

			char[] splitchar = { '\n' };
			foreach (string text in Text.Split(splitchar))
				try
				{
					if (mChannel)
						mSender.PublicMessage(mDest, text);
					else
						mSender.PrivateMessage(mDest, text);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
		}//Send

		private Sender mSender;
		private string mDest;
		private bool mChannel;

		public string Dest
		{
			get { return mDest; }
		}
	}//IrcStream
}//namespace Quabeto.Bot
