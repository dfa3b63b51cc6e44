// Stand-in only (no Unity counterpart): runs the plug-in stand-ins' answers (billing, adverts,
// Everyplay) on a later frame, from the frame loop, after the given unscaled time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
	internal static class Deferred
	{
		class Entry
		{
			public int Frame;
			public float Left;
			public Action Action;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();
		static bool s_Hooked;

		/// <summary>Runs the action on a later frame, once the given seconds (unscaled) have passed; 0 means the next frame.</summary>
		internal static void After(float seconds, Action action)
		{
			if (!s_Hooked)
			{
				Engine.Frame += Advance;
				s_Hooked = true;
			}
			s_Entries.Add(new Entry { Frame = Engine.FrameCount, Left = seconds, Action = action });
		}

		static void Advance()
		{
			foreach (Entry e in s_Entries.ToArray())
			{
				if (e.Frame == Engine.FrameCount) continue;
				e.Left -= Time.unscaledDeltaTime;
				if (e.Left > 1e-4f) continue;
				s_Entries.Remove(e);
				try
				{
					e.Action();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}

		internal static void Reset()
		{
			s_Entries.Clear();
			s_Hooked = false;
		}
	}
}
