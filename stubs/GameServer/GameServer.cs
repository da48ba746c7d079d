// Stand-in for a Battlefield 1942 server's query port, not the game: answers the All-Seeing Eye
// query "s" on UDP 127.0.0.1, game port + 123, from a file in the form that ASEServer.ToXML writes,
// read anew at every query. Usage: GameServer <game port> <file>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace Quabeto.GameServer
{
	public class GameServer
	{
		private static string[] Keys = { "Game", "Port", "Name", "Game_type", "Map", "Version", "Password", "Players", "Max_players" };
		private static string[] PlayerFields = { "Name", "Team", "Skin", "Score", "Ping", "Time" };

		public static void Main(string[] args)
		{
			UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Convert.ToInt32(args[0]) + 123));
			while (true)
			{
				IPEndPoint from = null;
				byte[] query = udp.Receive(ref from);
				if (query.Length != 1 || query[0] != 's')
					continue;

				byte[] answer = Answer(args[1]);
				udp.Send(answer, answer.Length, from);
			}
		}

		// "EYE1", the server values, the rules, an empty string, then the players
		private static byte[] Answer(string Filename)
		{
			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(Filename);
			XmlNodeList players = xdoc.GetElementsByTagName("Player");

			MemoryStream answer = new MemoryStream();
			answer.Write(Encoding.ASCII.GetBytes("EYE1"), 0, 4);
			foreach (string key in Keys)
				WriteString(answer, key == "Players" ? players.Count.ToString() : xdoc.DocumentElement[key].InnerText);

			foreach (XmlElement rule in xdoc.GetElementsByTagName("Rule"))
			{
				WriteString(answer, rule.GetAttribute("Name"));
				WriteString(answer, rule.InnerText);
			}
			WriteString(answer, "");

			foreach (XmlElement player in players)
			{
				answer.WriteByte(63); //All six fields
				foreach (string field in PlayerFields)
					WriteString(answer, player[field].InnerText);
			}
			return answer.ToArray();
		}

		// A length byte that counts itself, then the text
		private static void WriteString(MemoryStream Stream, string Text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(Text);
			Stream.WriteByte((byte)(bytes.Length + 1));
			Stream.Write(bytes, 0, bytes.Length);
		}
	}
}
