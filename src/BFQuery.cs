/*
 * Keeps the static list of game servers read from configuration and answers chat commands about
 * them. QueryGA queries every listed server and posts a summary line, optionally followed by
 * players grouped by team. QueryServer queries any host once. FindPlayer searches the player lists
 * left by earlier queries. All output goes through an IrcStream and uses the IRC bold (0x02) and
 * colour (0x03) control characters.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using Quabeto.ASE;

namespace Quabeto.Bot
{
	public class BFQuery
	{
		/// <summary>
		/// Shared by every caller of QueryGA, so the 10-second guard applies across all channels
		/// and users, not to each one separately.
		/// </summary>
		private static DateTime LastCalled;
		public static ArrayList Servers;

		public BFQuery()
		{
		}
		
		/// <summary>
		/// Runs once, before the class is first used. Each BFServer setting is resolved and added
		/// in configuration order.
		/// </summary>
		static BFQuery()
		{
			Servers = new ArrayList();
            string[] IPs = QuabetoBot.config.Settings("BFServer");
            foreach (string ip in IPs)
                AddServer(ip);
		}

		public static void QueryGA(IrcStream Stream, bool ListPlayers)
		{
			TimeSpan SpamDelta = (DateTime.Now - LastCalled);
            if (SpamDelta.TotalSeconds < 10)
            {
                Console.WriteLine("Spam protected: {0} seconds", SpamDelta.TotalSeconds);
                return;
            }

            // Set before any query runs, so even a run in which every query fails blocks the next
            // call for 10 seconds.
            LastCalled = System.DateTime.Now;

            foreach (ASEServer server in Servers)
            {
                // Errors are reported for each server separately, and the loop goes on with the
                // remaining servers.
                try
                {
			        server.Query();
			        DisplayResult(Stream, server, ListPlayers);
		        }
                catch (Exception e)
                {
                    Stream.Send(String.Format("Error: {0}", e.Message));
                }
            }
		}

        /// <summary>
        /// Accepts "host" or "host:port"; e.g. "host:16567" gives port 16567, and a bare host gets
        /// 14567. Only the first address returned by DNS is used.
        /// </summary>
        private static void AddServer(string FullAddress)
        {
            int port;
            int index = FullAddress.IndexOf(":");
            string IP;

            if (index == -1)
            {
                port = 14567;
                IP = FullAddress;
            }
            else
            {
                port = Convert.ToInt32(FullAddress.Substring(index + 1));
                IP = FullAddress.Substring(0, index);
            }
            IPAddress ipaddress = Dns.GetHostByName(IP).AddressList[0];
            ASEServer server = new ASEServer(ipaddress, port);
            Servers.Add(server);
        }

        private static void AddServer(long Address, int Port)
        {
            IPAddress ipaddress = new IPAddress(Address);
            ASEServer server = new ASEServer(ipaddress, Port);
            Servers.Add(server);
        }

        public static void QueryServer(IrcStream Stream, string IP, int Port)
        {
            IPAddress ipaddress = Dns.GetHostByName(IP).AddressList[0];
            // The address is passed on as a long and rebuilt into an IPAddress in QueryAndDisplay.
            QueryAndDisplay(ipaddress.Address, Port, Stream, true);
        }

        private static void QueryAndDisplay(long Address, int Port, IrcStream Stream, bool ListPlayers)
        {
            IPAddress ipaddress = new IPAddress(Address);
		    try
		    {
			    // A new ASEServer has never been queried, so its 10-second guard never blocks
			    // here. It is dropped afterwards and never added to Servers.
			    ASEServer server = new ASEServer(ipaddress, Port);
			    server.Query();
			    DisplayResult(Stream, server, ListPlayers);
		    }
		    catch (Exception e)
		    {
			    Stream.Send(String.Format("Error: {0}", e.Message));
			    Console.WriteLine(e);
		    }
        }

		/// <summary>
		/// Does not query any server. It relies on the Players lists left by earlier QueryGA calls
		/// or monitor polls, so servers that were never queried are skipped. Matching is a
		/// case-sensitive substring test.
		/// </summary>
		public static void FindPlayer(IrcStream Stream, string Search)
		{
			bool found = false;

            if (Search.Length < 2)
            {
                Stream.Send("Search string must be at least 2 characters");
                return;
            }

            foreach (ASEServer server in Servers)
            {
                if (FindPlayer(Stream, Search, server))
                    found = true;
            }

			if (!found)
				Stream.Send("No matching players found");
		}

		/// <summary>
		/// Gathers every name on this server that contains Search into one line, headed by the
		/// server's bold name, its map and its player count. Returns whether that line was sent.
		/// </summary>
		public static bool FindPlayer(IrcStream Stream, string Search, ASEServer server)
		{
            StringBuilder message = new StringBuilder();

            if (server == null) return false;
			if (server.Players == null) return false;

			foreach (ASEPlayer player in server.Players)
			{
				if (player.Name != null && player.Name.IndexOf(Search) > -1)
					message.AppendFormat(" {0}", player.Name);
			} 

			if (message.Length > 0)
			{
                string result = String.Format("\u0002{0}\u0002 - {1} - [{2}/{3}] {4}", server.Info["Name"], server.Info["Map"], server.Info["Players"], server.Info["Max players"], message.ToString());
				Stream.Send(result);
				return true;
			}
            return false;
		}

		private static void DisplayResult(IrcStream Stream, ASEServer server, bool ListPlayers)
		{
			if (server == null) return;

            string result = String.Format("\u0002{0}\u0002 - {1} - [{2}/{3}]", server.Info["Name"], server.Info["Map"], server.Info["Players"], server.Info["Max players"]);
			Stream.Send(result);

			if (!ListPlayers)
				return;
		
			// The player count comes from Info. Convert.ToInt32 turns a missing value into 0,
			// which skips the listing.
			int players = Convert.ToInt32(server.Info["Players"]);
			if (players > 0)
			{
				StringBuilder team0 = new StringBuilder();
				StringBuilder team1 = new StringBuilder();
				StringBuilder team2 = new StringBuilder();

				foreach (ASEPlayer player in server.Players)
				{
					// Teams "1" and "2" each get their own line. Any other value, including null,
					// goes to the general Players line.
					if (player.Team == "1")
						team1.Append(FormatPlayer(player));
					else if (player.Team == "2")
						team2.Append(FormatPlayer(player));
					else
						team0.Append(FormatPlayer(player));
				}

				if (team0.Length > 0)
				{
					team0.Insert(0, "Players:");
					Stream.Send(team0.ToString());
				}
				if (team1.Length > 0)
				{
					team1.Insert(0, "Team 1:");
					Stream.Send(team1.ToString());
				}
				if (team2.Length > 0)
				{
					team2.Insert(0, "Team 2:");
					Stream.Send(team2.ToString());
				}
			}
		}

        /// <summary>
        /// Picks a colour from the name's prefix. The first matching prefix wins, and only the
        /// first case also sets a background.
        /// </summary>
        private static string FormatPlayer(ASEPlayer Player)
        {
            int FG;
            int BG = 0;

            string PlayerName = Player.Name;
            if (PlayerName == null)
                PlayerName = "*ERROR*";

            // Flag the emirs in PK
            if (PlayerName.StartsWith("]PK["))
            {
                FG = 12;
                BG = 7;
            }
            else if (PlayerName.StartsWith("(AEF"))
                FG = 6;
            else if (PlayerName.StartsWith("TOG"))
                FG = 8;
            else if (PlayerName.StartsWith("[-LT"))
                FG = 13;
            else if (PlayerName.StartsWith("ac."))
                FG = 9;
            else if (PlayerName.StartsWith("(FR)"))
                FG = 5;
            else if (PlayerName.StartsWith("=[OzF]="))
                FG = 4;
            else if (PlayerName.StartsWith("-[IB]-"))
                FG = 3;
            else if (PlayerName.StartsWith("[OCAU]"))
                FG = 2;
            else if (PlayerName.StartsWith("|NmE|"))
                FG = 11;
            else if (PlayerName.StartsWith("|6P"))
                FG = 10;
            else if (PlayerName.StartsWith("[1st]"))
                FG = 14;
            else if (PlayerName.StartsWith("[ACE]"))
                FG = 15;
            else if (PlayerName.StartsWith("[101st]"))
                FG = 5; //Brown doesn't exist :(
            else
                FG = 0;

            // Each entry starts with a space and an IRC colour code. With a background, FG 12 and
            // BG 7 give 0x03 followed by "12,07" and then the name. With a foreground only, a bare
            // 0x03 first clears the previous entry's colour. Otherwise the bare 0x03 alone leaves
            // the name uncoloured.
            if (BG > 0)
                return String.Format(" \u0003{0:d2},{1:d2}{2}", FG, BG, PlayerName);
            else if (FG > 0)
                return String.Format("\u0003 \u0003{0:d2}{1}", FG, PlayerName);
            else
                return String.Format("\u0003 {0}", PlayerName);
        }
	}
}
