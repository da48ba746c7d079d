/*
 * Watches game servers for players whose names contain a fixed substring and posts arrival and
 * departure messages to an IRC stream. Each Update call for a server collects the current matches
 * through FindPlayers and compares them with the matches stored from the previous call for that
 * same server. It then replaces the stored set with the current one.
 */
using System;
using System.Collections;
using Quabeto.Bot;

namespace Quabeto.ASE {
    public class BFMonitor {
        IrcStream mStream;
        string mMatch;
        /// <summary>
        /// Maps each server object to the name-keyed Hashtable of matches found on its last Update.
        /// </summary>
        Hashtable Found;
        public BFMonitor(IrcStream Stream, string Match) {
            mStream = Stream;
            mMatch = Match;
            Found = new Hashtable();
        }

        public void Update(ASEServer server) {
            Hashtable CurrFound = FindPlayers(server);
            Hashtable PrevFound = (Hashtable)Found[server];
            if(PrevFound != null) {
                foreach(DictionaryEntry entry in CurrFound) {
                    ASEPlayer player = (ASEPlayer)entry.Value;
                    // A name missing from the previous set means the player has just appeared.
                    if(!PrevFound.Contains(entry.Key)) {
                        mStream.Send(string.Format("{0} is on {1} - {2}", player.Name, server.Info["Name"], server.Info["Map"]));
                    }
                }
                foreach(DictionaryEntry entry in PrevFound) {
                    ASEPlayer player = (ASEPlayer)entry.Value;
                    // Present last time but absent now, so the player has left.
                    if(!CurrFound.Contains(entry.Key)) {
                        mStream.Send(string.Format("{0} has left {1}", player.Name, server.Info["Name"]));
                    }
                }

            }
            else {
                // On the first Update for a server, every match is reported as present and no
                // departures are possible.
                foreach(DictionaryEntry entry in CurrFound) {
                    ASEPlayer player = (ASEPlayer)entry.Value;
                    mStream.Send(string.Format("{0} is on {1} - {2}", player.Name, server.Info["Name"], server.Info["Map"]));
                }
            }

            Found[server] = CurrFound;
        }

        private Hashtable FindPlayers(ASEServer server) {
            Hashtable FoundList = new Hashtable();
            foreach(ASEPlayer player in server.Players) {
                // This is a case-sensitive substring test, so an empty match string matches every
                // player.
                if(player.Name.IndexOf(mMatch) > -1) {
                    FoundList.Add(player.Name, player);
                }
            }
            return FoundList;
        }
        public string Match {
            get { return mMatch; }
        }
        public string Dest {
            get { return mStream.Dest; }
        }
    }
}
