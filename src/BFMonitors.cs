/*
 * Polls every configured server once a minute and hands each fresh result to the registered
 * monitors. Monitors are keyed by their match string, so the same string can be watched only once.
 * The first AddMonitor turns the timer on, and RemoveMonitor turns it off when no monitors are
 * left.
 */
using System;
using Quabeto.Bot;
using System.Collections;
using System.Timers;
using Quabeto.ASE;

namespace Quabeto.ASE
{
	public class BFMonitors
	{
		private System.Timers.Timer mTimer;
		private Hashtable Monitors;

		public BFMonitors()
		{
			// A System.Timers.Timer starts disabled, so nothing polls until a monitor is added.
			mTimer = new System.Timers.Timer(60000);
			mTimer.Elapsed += new ElapsedEventHandler(OnTimer);
			mTimer.AutoReset = true;

			Monitors = new Hashtable();
		}

		private void OnTimer(object source, ElapsedEventArgs e)
		{
			foreach (ASEServer server in BFQuery.Servers)
			{
                // Any failure, whether in the query or in a monitor's Update, skips the rest of
                // that server and moves on to the next server.
                try
                {
                    server.Query();
                    foreach (DictionaryEntry entry in Monitors)
                    {
                        BFMonitor monitor = (BFMonitor)entry.Value;
                        monitor.Update(server);
                    }
                }
                catch { }
			}		
		}

		public void AddMonitor(IrcStream Stream, string Match)
		{
			if (Monitors.Contains(Match))
			{
				Stream.Send(String.Format("I am already monitoring '{0}'", Match));
				return;
			}
			BFMonitor m = new BFMonitor(Stream, Match);
			Monitors.Add(Match, m);
			mTimer.Enabled = true;
		}

		public void RemoveMonitor(IrcStream Stream, string Match)
		{
			if (Monitors.Contains(Match))
			{
				Monitors.Remove(Match);
				Stream.Send(String.Format("Monitor for {0} has been removed", Match));
			}
			else
				Stream.Send(String.Format("I am not monitoring {0}", Match));

			if (Monitors.Count == 0)
				mTimer.Enabled = false;
		}

		public void ReportStatus(IrcStream Stream)
		{
			if (Monitors.Count == 0)
				Stream.Send("I am not monitoring anything");

			foreach (BFMonitor monitor in Monitors.Values)
				Stream.Send(String.Format("Monitoring '{0}', reporting to {1}", monitor.Match, monitor.Dest));
		}
	}
}
