/*
 * Checks the weather, translate and Swedish Chef commands against the WebServices service, which
 * the bot reaches through the proxy that Hosts sets.
 */
using System.Collections.Generic;
using Xunit;

namespace Quabeto.Tests
{
	// Against stubs/WebServices, reached through the proxy setting
	public class WebServiceTests
	{
		public WebServiceTests()
		{
			// Runs the static constructor of Hosts, which starts the services, before the first
			// test.
			Hosts.Start();
		}

		[Fact]
		public void Weather()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// London is in weather.txt. Atlantis is not, so the service sends a fault with
				// status 500 and the bot reports an error.
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :Temperature in London is 9 C" }, peer.Ask("#quabeto", "!weather London"));
				List<string> lines = peer.Ask("#quabeto", "!weather Atlantis");
				Assert.Single(lines);
				Assert.StartsWith("PRIVMSG #quabeto :An error occurred trying to get the weather: ", lines[0]);
			}
		}

		[Fact]
		public void TranslateWithAndWithoutPair()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// Words missing from the dictionary are kept, as "my" is here.
				Assert.Equal(new List<string> { "PRIVMSG #quabeto :bonjour my ami" }, peer.Ask("#quabeto", "!french hello my friend"));
				// The command with only one word is expected to give no reply.
				Assert.Empty(peer.Ask("#quabeto", "!translate hello"));
				// There is no en_ja data file, so the service sends a fault.
				Assert.StartsWith("PRIVMSG #quabeto :An error occurred trying to translate: ", peer.Ask("#quabeto", "!translate en_ja hello")[0]);
			}
		}

		[Fact]
		public void Swedish()
		{
			using (IrcPeer peer = IrcPeer.StartBot())
			{
				// "the" becomes "zee" and each w becomes v, giving "vindov".
				Assert.Equal(new List<string> { "PRIVMSG Tester :zee vindov Bork Bork Bork!" }, peer.Ask("QuabetoBot", "!swedish the window"));
			}
		}
	}
}
