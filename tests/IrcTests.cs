/*
 * Checks the bot's general IRC behaviour against an IrcPeer: registration, the CTCP VERSION reply,
 * help, join, quit and say.
 */
using System.Collections.Generic;
using Quabeto.Bot;
using Xunit;

namespace Quabeto.Tests
{
	public class IrcTests
	{
		[Fact]
		public void MainRegistersJoinsAndAnswersVersion()
		{
			using (IrcPeer peer = new IrcPeer())
			{
				// The channel is given without '#', yet Register expects "JOIN #quabeto", so Main
				// adds the prefix.
				QuabetoBot.Main(new string[] { peer.Address, "QuabetoBot", "quabeto" });
				peer.Register();
				// A CTCP VERSION request is answered with a NOTICE to the sender.
				Assert.Equal(new List<string> { "NOTICE Tester :\u0001VERSION QuabetoBot v4\u0001" }, peer.Ask("QuabetoBot", "\u0001VERSION\u0001"));
			}
		}

		[Fact]
		public void HelpIsSentPrivately()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				List<string> lines = peer.Ask("#quabeto", "help");
				// Help is five lines sent to the asker, though it was asked in the channel.
				Assert.Equal(5, lines.Count);
				Assert.Equal("PRIVMSG Tester :Supported Commands:", lines[0]);
				Assert.Equal("PRIVMSG Tester :!join <channel>        - Get the bot to join a channel", lines[4]);
			}
		}

		[Fact]
		public void JoinWithAndWithoutKeyAndBadName()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				Assert.Equal(new List<string> { "JOIN #other" }, peer.Ask("#quabeto", "!join #other"));
				// A key is the second word, and join works from a private message too.
				Assert.Equal(new List<string> { "JOIN #secret key" }, peer.Ask("QuabetoBot", "!join #secret key"));
				List<string> lines = peer.Ask("#quabeto", "!join other");
				Assert.Single(lines);
				// "other" has no channel prefix, so Sender.Join throws and the bot reports the
				// error to the asker.
				Assert.StartsWith("PRIVMSG Tester :Unable to join channel: ", lines[0]);
			}
		}

		[Fact]
		public void QuitIsPrivate()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// Quit in a channel is ignored; only a private request makes the bot quit.
				Assert.Empty(peer.Ask("#quabeto", "quit"));
				Assert.Equal(new List<string> { "QUIT :Tester banished me!" }, peer.Ask("QuabetoBot", "quit"));
			}
		}

		[Fact]
		public void SayOnlyFromQuabeto()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// Say is obeyed only from the nick Quabeto, and the text goes to #quabeto.
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :hello all" }, peer.Ask("QuabetoBot", "say hello all", "Quabeto"));
				Assert.Empty(peer.Ask("QuabetoBot", "say hello all"));
			}
		}
	}
}
