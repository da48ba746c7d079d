using System;

namespace Quabeto.ASE
{
	public partial class ASEServer
	{
		//Reads the next item of the answer: state 0 the server values, 1 the rules, 2 the players.
		//Returns false after the last one
		private bool Process(ASEStringReader sr, int num, ref int state)
		{
			if (state == 0)
			{
				Info[Keys[num]] = sr.ReadString();
				if (num == Keys.Length - 1)
					state = 1;
				return true;
			}

			if (state == 1)
			{
				string name = sr.ReadString();
				if (!String.IsNullOrEmpty(name))
				{
					Rules[name] = sr.ReadString();
					return true;
				}
				state = 2;
			}
			else
				Players.Add(new ASEPlayer(sr));

			// Also reached when the rules end, so a server reporting 0 players stops there before
			// any player is read.
			return Players.Count < Convert.ToInt32(Info["Players"]);
		}
	}
}
