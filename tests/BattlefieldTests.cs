/*
 * Drives the bot's Battlefield commands over IRC through an IrcPeer, against the two game servers
 * that Hosts starts on game ports 14567 and 14568, and compares the exact lines the bot sends.
 * Hosts.Field reads private fields such as BFQuery.LastCalled and the monitor table by reflection,
 * so a test can reset the spam delay or update a monitor by hand. BFQuery.Servers is static and
 * shared by every test, so a test that edits a server's players puts them back before it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quabeto.ASE;
using Quabeto.Bot;
using Xunit;

namespace Quabeto.Tests
{
	// Against the two game servers of QuabetoBot.xml, stubs/GameServer with server1.xml and server2.xml
	public class BattlefieldTests
	{
		/// <summary>
		/// Bold name, map, then players over maximum. The counts come from the server files that
		/// the game servers read at each query.
		/// </summary>
		private const string Wake = "\u0002Quabeto Wake\u0002 - wake - [4/32]";
		private const string Alamein = "\u0002Quabeto El Alamein\u0002 - el_alamein - [3/16]";

		public BattlefieldTests()
		{
			// Start is empty; calling it runs the static constructor of Hosts once, before the
			// first test that needs the servers.
			Hosts.Start();
		}

		// Lets !bf and !bfservers answer again at once
		private static void EndSpamDelay()
		{
			// LastCalled is static, so the target is null; MinValue makes the last call look long
			// past.
			Hosts.Field(typeof(BFQuery), "LastCalled").SetValue(null, DateTime.MinValue);
		}

		private static void QueryAll()
		{
			// Fills each server's player list, for tests that read the last query instead of
			// making a new one.
			foreach (ASEServer server in BFQuery.Servers)
				server.Query();
		}

		[Fact]
		public void BfListsServersThenIgnoresSpam()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				EndSpamDelay();
				// A second !bf within the delay gives no line, and neither does !bfservers, so the
				// two commands share the one delay.
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :" + Wake, "PRIVMSG #quabeto :" + Alamein }, peer.Ask("#quabeto", "!bf"));
				Assert.Empty(peer.Ask("#quabeto", "!bf"));
				Assert.Empty(peer.Ask("#quabeto", "!bfservers"));
			}
		}

		[Fact]
		public void BfServersListsPlayersByTeamPrivately()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				EndSpamDelay();
				// Asked in the channel, yet answered to the asker alone; each team's players
				// follow on one line with IRC colour codes.
				Assert.Equal(new List<string> {
					"PRIVMSG Tester :" + Wake,
					"PRIVMSG Tester :Team 1: \u000312,07]PK[Emir\u0003 \u000306(AEF)Sniper",
					"PRIVMSG Tester :Team 2:\u0003 \u000308TOG_Tanker\u0003 Bob",
					"PRIVMSG Tester :" + Alamein,
					"PRIVMSG Tester :Team 1:\u0003 \u000302[OCAU]Digger",
					"PRIVMSG Tester :Team 2:\u0003 \u000304=[OzF]=Roo\u0003 Bobby" }, peer.Ask("#quabeto", "!bfservers"));
			}
		}

		[Fact]
		public void BfServerQueriesOneServer()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// Port 14568 is the El Alamein server: its line and one line per team.
				List<string> lines = peer.Ask("#quabeto", "!bfserver 127.0.0.1 14568");
				Assert.Equal(3, lines.Count);
				Assert.Equal("PRIVMSG Tester :" + Alamein, lines[0]);
				// With no port given, the bot is expected to query the Wake server on 14567.
				Assert.Equal("PRIVMSG Tester :" + Wake, peer.Ask("#quabeto", "!bfserver 127.0.0.1")[0]);

				// No server answers on 40000, and "abc" is not a number; both give a single error
				// line.
				lines = peer.Ask("#quabeto", "!bfserver 127.0.0.1 40000");
				Assert.Single(lines);
				Assert.StartsWith("PRIVMSG Tester :Error: ", lines[0]);
				Assert.StartsWith("PRIVMSG Tester :Error: ", peer.Ask("#quabeto", "!bfserver 127.0.0.1 abc")[0]);
			}
		}

		[Fact]
		public void BfFindSearchesTheLastQuery()
		{
			QueryAll();
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// Bob matches both Bob and Bobby, so the match is on part of the name; the
				// player's name follows two spaces.
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :" + Wake + "  Bob", "PRIVMSG #quabeto :" + Alamein + "  Bobby" }, peer.Ask("#quabeto", "!bffind Bob"));
				// Sent to the bot by name, so the reply goes to the asker.
				Assert.Equal(new List<string> { "PRIVMSG Tester :No matching players found" }, peer.Ask("QuabetoBot", "!bffind Zed"));
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :Search string must be at least 2 characters" }, peer.Ask("#quabeto", "!bffind B"));
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :" + Wake + "  ]PK[Emir" }, peer.Ask("#quabeto", "!pk"));
			}
		}

		[Fact]
		public void MonitorReportsJoinAndLeave()
		{
			QueryAll();
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// The first request adds the monitor without saying anything; the second finds it
				// already there.
				Assert.Empty(peer.Ask("#quabeto", "!bfmonitor Bob"));
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :I am already monitoring 'Bob'" }, peer.Ask("#quabeto", "!bfmonitor Bob"));

				object monitors = Hosts.Field(typeof(QuabetoBot), "Monitors").GetValue(peer.Bot);
				BFMonitor monitor = (BFMonitor)((Hashtable)Hosts.Field(typeof(BFMonitors), "Monitors").GetValue(monitors))["Bob"];
				ASEServer server = (ASEServer)BFQuery.Servers[0];
				// The fourth player of the Wake server, Bob.
				ASEPlayer bob = (ASEPlayer)server.Players[3];

				// Removes and adds Bob between updates. Only the add and the second removal are
				// expected to be reported, and the last Add leaves the shared list as it was.
				server.Players.Remove(bob);
				monitor.Update(server);
				server.Players.Add(bob);
				monitor.Update(server);
				server.Players.Remove(bob);
				monitor.Update(server);
				server.Players.Add(bob);
				// Collect takes all that the monitor sent since the last reply.
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :Bob is on Quabeto Wake - wake", "PRIVMSG #quabeto :Bob has left Quabeto Wake" }, peer.Collect());
			}
		}

		[Fact]
		public void KillMonitor()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				peer.Ask("#quabeto", "!bfmonitor Zed");
				// Removes the monitor, then a second removal finds nothing to remove.
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :Monitor for Zed has been removed" }, peer.Ask("#quabeto", "!killmonitor Zed"));
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :I am not monitoring Zed" }, peer.Ask("#quabeto", "!killmonitor Zed"));
			}
		}

		[Fact]
		public void MonitorStatusWithAndWithoutMonitors()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// The output of this command is not checked.
				peer.Ask("#quabeto", "!bfmonitors");
				Assert.Equal(new List<string> { "PRIVMSG Tester :I am not monitoring anything" }, peer.Ask("#quabeto", "!monitorstatus"));
				peer.Ask("#quabeto", "!pkmonitor");
				Assert.Equal(new List<string> { "PRIVMSG Tester :Monitoring ']PK[', reporting to #quabeto" }, peer.Ask("#quabeto", "!monitorstatus"));
			}
		}
	}
}
