/*
 * Models one episode's event: an episode and tape identifier plus an array of Segment objects,
 * which ToString writes as an event element wrapping the segments' own text. addSegment keeps the
 * array ordered by start time: it parses "h:m:s" strings with toMs and shifts later entries right
 * to make room. Segments ending at "23:59:59" are exempt from ordering and are flagged on the fly.
 * addTriggerToSegment routes a Trigger to segments by Id.
 */
using System;

namespace LandaVik
{
    public class Event
    {
        /// <summary>
        /// Grows by one element per addSegment call; null until the first segment is added.
        /// </summary>
        private LandaVik.Segment[] segments;
        private string episodeID;
        private string tapeID;
        public Event()
        {
            this.episodeID = "";
            this.tapeID = "";
            this.segments = null;
        }
        public Event(string e, string t)
        {
            this.episodeID = e;
            this.tapeID = t;
            this.segments = null;
        }

        /// <summary>
        /// The new array holds the same Segment objects as the source, so changes to a segment are
        /// seen through both events.
        /// </summary>
        public Event(Event i)
        {
            this.episodeID = i.EpisodeID;
            this.tapeID = i.TapeID;
            if (i.Segments != null)
            {
                this.segments = new Segment[i.Segments.Length];
                i.Segments.CopyTo(this.segments, 0);
            }
        }
        /// <summary>
        /// "01:02:03" gives 3723000. An empty string gives -10, which sorts before any parsed time.
        /// Any other form gives a very large value, which sorts after it.
        /// </summary>
        private double toMs(string t)
        {
            string[] ss = t.Split(':');
            if (ss.Length == 3)
                return Convert.ToDouble(ss[0]) * 3600000 + Convert.ToDouble(ss[1]) * 60000 + Convert.ToDouble(ss[2]) * 1000;
            else if (t.Equals(""))
                return -10;
            return 99999999999;
        }

        public override string ToString()
        {
            string a = String.Format("<event>\n<segments>\n");
            if (segments != null)
                foreach (Segment s in segments)
                    a += s.ToString();
            a += "</segments>\n</event>\n";
            return a;
        }
        
        public Segment lookUpByID(string id)
        {
            if (segments != null)
                foreach (Segment s in segments)
                    if (s.Id.Equals(id))
                        return s;
            return null;
        }

        /// <summary>
        /// Each stored entry is a new Segment built from the argument, not the argument itself. The
        /// first segment is stored without any ordering check.
        /// </summary>
        public void addSegment(Segment i)
        {
            if (segments == null)
            {
                segments = new Segment[1];
                segments[0] = new Segment(i);
            }
            else if (i.Endtime.Equals("23:59:59"))
            {
                // Appended at the end regardless of its start time.
                Segment[] iis = new Segment[segments.Length + 1];
                segments.CopyTo(iis, 0);
                segments = iis;
                // Sets the flag on the caller's object before the copy is made, so the caller sees
                // the change too.
                i.Onthefly = "true";
                segments[segments.Length - 1] = new Segment(i);
            }
            else
            {
                Segment[] iis = new Segment[segments.Length + 1];
                segments.CopyTo(iis, 0);
                segments = iis;
                // With starts 00:00:10 and 00:00:30, a new 00:00:20 first beats index 1. It shifts
                // the 30-second entry right and lands at index 1. Equal start times go after
                // existing ones because the test is strict.
                for (int x = 0; x < segments.Length - 1; x++)
                {
                    if (toMs(i.Starttime) < toMs(segments[x].Starttime))
                    {
                        for (int y = segments.Length - 1; y > x; y--)
                            segments[y] = segments[y - 1];
                        segments[x] = new Segment(i);
                        return;
                    }
                }
                // No existing segment starts later, so the new one fills the empty last slot.
                Segments[Segments.Length - 1] = new Segment(i);
            }
        }
        /// <summary>
        /// "0" always means the first array entry. Any other id adds the trigger to every segment
        /// with that Id, and to none if nothing matches.
        /// </summary>
        public void addTriggerToSegment(Trigger i,string segID)
        {
            if (segID.Equals("0"))
                Segments[0].addTrigger(i);
            else
            {
                foreach (Segment s in Segments)
                {
                    if (s.Id.Equals(segID))
                        s.addTrigger(i);
                }
            }
        }
        public string EpisodeID
        {
            get
            {
                return episodeID;
            }
            set
            {
                episodeID = value;
            }
        }
        public string TapeID
        {
            get
            {
                return tapeID;
            }
            set
            {
                tapeID = value;
            }
        }
        public LandaVik.Segment[] Segments
        {
            get
            {
                return segments;
            }
            set
            {
                // A shallow copy, so later changes to the caller's array do not reorder or replace
                // this event's segments.
                segments = (Segment[])value.Clone();
            }
        }
    }
}
