/*
 * Queries a game server over UDP and turns its reply into server info, rules and player records.
 * ASEServer.Query opens an ASEStringReader, which sends a one-byte request and then hands out the
 * reply one byte at a time, pulling further datagrams as needed. Process is called in a loop over
 * that reader to fill the Info, Rules and Players collections, and ASEPlayer reads one player
 * record from the same reader. ToXML renders the collected data, and ASEDebug prints buffers and
 * tables to the console.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;

namespace Quabeto.ASE
{
	public class ASEStringReader
	{
        /// <summary>
        /// Connects the UDP socket so that Send and Receive use the given endpoint, sends the
        /// request, then reads the first reply packet, which must carry the EYE1 header. A timeout
        /// or a bad header throws from here, so a reader that exists is ready to read.
        /// </summary>
        public ASEStringReader(IPAddress address, int port)
		{
            s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint ep = new IPEndPoint(address, port);
            s.Connect(ep);
            s.Send(Query);
            ReadBuffer(1);
		}

		/// <summary>
		/// Waits half a second (500000 microseconds) for a datagram, reads it whole into buffer and
		/// checks that its first four bytes are "EYE" plus Expect, e.g. "EYE2" for Expect 2.
		/// Reading then resumes just after that header.
		/// </summary>
		private void ReadBuffer(int Expect)
		{
            if (s.Poll(500000, SelectMode.SelectRead))
            {
                int length = s.Available;
                // A socket that reports readable but has no bytes available is treated as a
                // refused connection.
                if (length == 0)
                    throw new Exception("Connection refused");

                buffer = new byte[length];
                s.Receive(buffer);

                string request = "EYE" + Expect;
                if (Encoding.ASCII.GetString(buffer, 0, 4) != request)
                {
                    Console.WriteLine("Expecting packet {0}", Expect);
                    ASEDebug.DumpBuffer(buffer);
                    throw new Exception("Invalid ASE data packet");
                }

                //Offset should be 4 to account for "EYE1" and "EYE2"
                offset = 4;

                // Continuation packets, and a first packet of exactly 1364 bytes, lose their last
                // four bytes, so reads stop before them.
                if (Expect > 1 || length == 1364)
                {
                    byte[] actual = new byte[length - 4];
                    System.Buffer.BlockCopy(buffer, 0, actual, 0, length - 4);
                    buffer = actual;
                }
            }
            else
                throw new Exception("Request timed out");
        }

		//Read next byte. Reads the next packet if nessesary
		public byte ReadByte()
        {
            // Every packet after the first is read with Expect 2, so it must be headed "EYE2";
            // ReadBuffer replaces buffer and resets offset to 4.
            if (offset >= buffer.Length)
                ReadBuffer(2);
			return buffer[offset++];
		}

		//Read a string: a length byte that counts itself, then the text. 0 gives null
		public string ReadString()
		{
			// Example: a length byte of 6 reads five more bytes, and 1 gives an empty string. A
			// string can span two packets because each byte goes through ReadByte.
			int length = ReadByte();
			if (length == 0)
				return null;

			byte[] text = new byte[length - 1];
			for (int i = 0; i < text.Length; i++)
				text[i] = ReadByte();
			return Encoding.ASCII.GetString(text);
		}

		private byte[] buffer;
		private int offset;
		private Socket s;

		/// <summary>
		/// The single-byte request datagram sent when a reader is constructed.
		/// </summary>
		private static byte[] Query = { 0x73 }; //s
	}

	public partial class ASEServer
	{
		public Hashtable Info;
		public Hashtable Rules;
		public ArrayList Players;
		private DateTime LastQueried;
		private IPAddress mAddress;
		private int mPort;

		public ASEServer(IPAddress Address, int Port)
		{
			mAddress = Address;
			mPort = Port;
		}

		/// <summary>
		/// Returns silently within 10 seconds of the last completed query, leaving the previous
		/// Info, Rules and Players in place. LastQueried starts at DateTime.MinValue, so the first
		/// call always proceeds. It is set only after the loop finishes, so a query that throws can
		/// be retried at once.
		/// </summary>
		public void Query()
		{
            TimeSpan SpamDelta = DateTime.Now - LastQueried;
            if (SpamDelta.TotalSeconds < 10)
                return;

			// The collections are replaced before any reading, so a failed query leaves them empty
			// or partly filled.
			Info = new Hashtable();
			Rules = new Hashtable();
			Players = new ArrayList();

			// The query port is the game port plus 123; e.g. 14567 gives 14690.
			ASEStringReader sr = new ASEStringReader(mAddress, mPort + 123);

			int num = 0;
			int state = 0;
			// Process receives the running item number and a state value it can change between
			// calls; the loop ends when it returns false.
			while (Process(sr, num, ref state))
				num++;
			LastQueried = System.DateTime.Now;
		}

        /// <summary>
        /// The Info keys that ToXML writes, in this order. Spaces become underscores in the element
        /// names, e.g. "Max players" becomes Max_players.
        /// </summary>
        static string [] Keys = new string [] {
                    "Game", "Port", "Name", "Game type", "Map",
                    "Version", "Password", "Players", "Max players"};
        /// <summary>
        /// Builds one bfserver element holding an element for each Keys entry, then a Rule element
        /// per rule with the rule's name as an attribute, then a Player element per player.
        /// </summary>
        public string ToXML()
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter tw = new XmlTextWriter(sw);

            tw.WriteStartDocument(true);
                tw.WriteStartElement("bfserver");

                    //Write out server info
                    foreach (string key in Keys)
                        tw.WriteElementString(key.Replace(' ', '_'), (string)Info[key]);

                    //Write out rules
                    foreach (DictionaryEntry entry in Rules)
                    {
                        tw.WriteStartElement("Rule");
                            tw.WriteAttributeString("Name", (string)entry.Key);
                            tw.WriteString((string)entry.Value);
                        tw.WriteEndElement();
                    }

                    //Write out players
                    foreach (ASEPlayer player in Players)
                    {
                        tw.WriteStartElement("Player");
                            tw.WriteElementString("Name", player.Name);
                            tw.WriteElementString("Team", player.Team);
                            tw.WriteElementString("Skin", player.Skin);
                            tw.WriteElementString("Score", player.Score);
                            tw.WriteElementString("Ping", player.Ping);
                            tw.WriteElementString("Time", player.Time);
                        tw.WriteEndElement();
                    }

                tw.WriteEndElement();
            tw.WriteEndDocument();
            tw.Close();

            return sw.ToString();
        }
    }

	/// <summary>
	/// Reads one player record. A flag byte comes first, and its bits 1, 2, 4, 8, 16 and 32 say
	/// which of the six strings follow, in that order. Fields whose bits are clear stay null.
	/// </summary>
	public class ASEPlayer
	{
		public byte Flags;
		public string Name, Team, Skin, Score, Ping, Time;

		public ASEPlayer(ASEStringReader sr)
		{
			Flags = sr.ReadByte();
			if ((Flags & 1) > 0)
			{
                Name = sr.ReadString();
                  
				// A name field that is present but has a zero length byte is rejected as malformed
				// data.
				if (Name == null)
					throw new Exception("Invalid player data");
			}
			if ((Flags & 2) > 0)
				Team = sr.ReadString();
			if ((Flags & 4) > 0)
				Skin = sr.ReadString();
			if ((Flags & 8) > 0)
				Score = sr.ReadString();
			if ((Flags & 16) > 0)
				Ping = sr.ReadString();
			if ((Flags & 32) > 0)
				Time = sr.ReadString();
		}
	}

	public class ASEDebug
	{
		public ASEDebug()
		{
		}

		/// <summary>
		/// Simpler dump: eight hex bytes per line, beginning with an empty line.
		/// </summary>
		public static void DumpBuffer1(byte[] buffer)
		{
			for (int i = 0; i < buffer.Length; i++)
			{
				if (i % 8 == 0)
					Console.WriteLine();
				Console.Write("{0:X2} ", buffer[i]);
			}
			Console.WriteLine();
		}

		/// <summary>
		/// Prints a hex dump with 16 bytes per row: the row offset as eight hex digits, then the
		/// bytes in hex padded to full width, then the bytes as text, with 32 to 126 shown as
		/// characters and all others as dots. A 20-byte buffer gives one full row and one row of
		/// four bytes.
		/// </summary>
		public static void DumpBuffer(byte [] buffer)
		{
			int rowoffset = 0;

			while (true)
			{
				int count = buffer.Length - rowoffset;
				if (count > 16)
					count = 16;
				else if (count < 1)
					break;

				Console.Write("{0:X8} - ", rowoffset);
				int i;
				for (i = 0; i < 16; i++)
				{
					if (i < count)
						Console.Write("{0:X2} ", buffer[rowoffset + i]);
					else
						Console.Write("   ");
				}
				for (i = 0; i < count; i++)
				{
					byte b = buffer[rowoffset + i];
					if (b < 32 || b > 126)
						Console.Write(".");
					else
						Console.Write((char)b);
				}
				Console.Write(Environment.NewLine);
				rowoffset += 16;
			}
		}

		/// <summary>
		/// Prints each key and value separated by a tab, then the number of entries.
		/// </summary>
		public static void DumpHashTable(Hashtable table)
		{
			IDictionaryEnumerator e = table.GetEnumerator();

			while (e.MoveNext())
			{
				Console.WriteLine("{0}\t{1}", e.Key, e.Value);
			}
			Console.WriteLine("----- Count = {0}", table.Count);
		}
	}
}
