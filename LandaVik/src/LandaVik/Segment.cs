/*
 * Holds one timed segment: an id, start and end time strings, an on-the-fly flag and an ordered
 * array of triggers. addTrigger places each new trigger using the private toMs and stores a copy
 * of it. ToString writes the segment element and then its triggers in that stored order. Callers
 * read and replace the trigger array through the Triggers property.
 */
using System;

namespace LandaVik
{
    public class Segment
    {
        private LandaVik.Trigger[] triggers;
        private string id;
        private string starttime;
        private string endtime;
        private string onthefly;
        public Segment()
        {
            this.starttime = "";
            this.endtime = "";
            this.id = "";
            // The flag is a string; Event.addSegment sets it to "true" on segments ending at
            // "23:59:59" before copying them.
            this.onthefly = "0";
            this.triggers = null;
        }
        public Segment(string s, string e, string i, string o)
        {
            this.starttime = s;
            this.endtime = e;
            this.id = i;
            this.onthefly = o;
            this.triggers = null;
        }
        public Segment(Segment i)
        {
            this.starttime = i.Starttime;
            this.endtime = i.Endtime;
            this.id = i.Id;
            this.onthefly = i.Onthefly;
            // When the source has no triggers, this copy's triggers stay null as well.
            if (i.Triggers != null)
            {
                this.triggers = new Trigger[i.Triggers.Length];
                // Copies the array only. The new segment shares the same Trigger objects with the
                // source.
                i.Triggers.CopyTo(this.triggers, 0);
            }
        }
        /// <summary>
        /// Same rule as in Event: "H:M:S" becomes milliseconds, "" gives -10 and any other shape a
        /// huge value.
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
            // The name attribute is always empty, and stored values are inserted exactly as they
            // are held.
            String a = String.Format("<segment name=\"\" ID=\"{0}\" starttime=\"{1}\" endtime=\"{2}\" onthefly=\"{3}\">",
                id, starttime, endtime, onthefly);
            a += "<triggers>\n";
            if (triggers != null)
                foreach (Trigger t in triggers)
                    a += t.ToString();
            a += "</triggers>\n</segment>\n";
            return a;
        }
        /// <summary>
        /// Keeps triggers ordered by start time. Equal times keep the order they were added in, and
        /// each trigger is stored as a copy.
        /// </summary>
        public void addTrigger(Trigger i)
        {
            if (triggers == null)
            {
                triggers = new Trigger[1];
                triggers[0] = new Trigger(i);
            }
            else
            {
                // Each call allocates a new array one longer than the old one and copies every
                // entry across.
                Trigger[] tt = new Trigger[triggers.Length + 1];
                triggers.CopyTo(tt, 0);
                triggers = tt;
                // The last slot is still empty, so only the existing entries are compared.
                for (int x = 0; x < triggers.Length - 1; x++)
                {
                    // Example: with triggers at "00:00:10" and "00:00:30", a new "00:00:20" fails
                    // at x=0, succeeds at x=1 (20000 < 30000), shifts the later entry right and
                    // lands at index 1.
                    if (toMs(i.Starttime) < toMs(triggers[x].Starttime))
                    {
                        for (int y = triggers.Length - 1; y > x; y--)
                            triggers[y] = triggers[y - 1];
                        triggers[x] = new Trigger(i);
                        return;
                    }
                }
                // Reached when no stored start is later, including equal times, so the new trigger
                // goes last.
                triggers[triggers.Length - 1] = new Trigger(i);
            }
        }
        public string Starttime
        {
            get
            {
                return starttime;
            }
            set
            {
                starttime = value;
            }
        }
        public string Endtime
        {
            get
            {
                return endtime;
            }
            set
            {
                endtime = value;
            }
        }
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public string Onthefly
        {
            get
            {
                return onthefly;
            }
            set
            {
                onthefly = value;
            }
        }
        public LandaVik.Trigger[] Triggers
        {
            get
            {
                // Returns the live array, so changing its elements changes this segment.
                return triggers;
            }
            set
            {
                // The array is cloned shallowly, so the Trigger objects are shared; a null value
                // throws, because Clone is called on it.
                triggers = (Trigger[])value.Clone();
            }
        }
    }
}
