/*
 * Holds one timed trigger's attributes and a growing list of Field entries, and writes them as a
 * trigger element with a nested fields element. Alias is XML-escaped in its setter; the other
 * attributes are written as stored. Each property setter turns a lone "\0" into an empty string.
 */
using System;

namespace LandaVik
{
    public class Trigger
    {
        private Field[] fields;
        private string alias;
        private string starttime;
        private string duration;
        private string typeID;
        private string itemID;
        public Trigger()
        {
            this.alias = "";
            this.starttime = "";
            this.duration = "";
            this.typeID = "";
            this.itemID = "";
            this.fields= null;
        }
        /// <summary>
        /// Only the alias goes through its setter and is escaped. The other values are stored
        /// directly, so a "\0" there is kept as is.
        /// </summary>
        public Trigger(string a, string s, string d, string t, string i)
        {
            this.Alias = a;
            this.starttime = s;
            this.duration = d;
            this.typeID = t;
            this.itemID = i;
            this.fields= null;
        }
        /// <summary>
        /// The new array references the same Field objects as the source trigger.
        /// </summary>
        public Trigger(Trigger i)
        {
            this.alias = i.Alias;
            this.starttime = i.Starttime;
            this.duration = i.Duration;
            this.typeID = i.TypeID;
            this.itemID = i.ItemID;
            if (i.Fields != null)
            {
                this.fields = new Field[i.Fields.Length];
                i.Fields.CopyTo(this.fields, 0);
            }
        }
        /// <summary>
        /// A field with an empty Val is silently dropped. Otherwise a copy of it is appended, so
        /// the stored fields keep insertion order.
        /// </summary>
        public void addField (Field i)
        {
            if (!i.Val.Equals(""))
                if (fields == null)
                {
                    fields = new Field[1];
                    fields[0] = new Field(i);
                }
                else
                {
                    Field[] ii = new Field[fields.Length + 1];
                    fields.CopyTo(ii, 0);
                    fields = ii;
                    fields[fields.Length - 1] = new Field(i);
                }
        }
        public override string ToString()
        {
            // Starttime, duration, typeID and itemID are inserted unescaped. Only alias has been
            // escaped, by its setter.
            string a = String.Format("<trigger alias=\"{0}\" starttime=\"{1}\" duration=\"{2}\" typeID=\"{3}\" itemID=\"{4}\">",
                alias, starttime, duration, typeID, itemID);
            a += "<fields>";
            if (fields != null)
                foreach (Field f in fields)
                    a += f.ToString();
            a += "</fields></trigger>";
            return a;
        }
        public string Alias
        {
            get
            {
                return alias;
            }
            set
            {
                alias = value;
                // The ampersand is replaced first so that the "&quot;" added next is not escaped
                // again.
                alias = alias.Replace("&", "&amp;");
                alias = alias.Replace("\"", "&quot;");
                alias = (alias.Equals("\0"))?"":alias;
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
                // A lone "\0" is treated as no value.
                starttime = (starttime.Equals("\0")) ? "" : starttime;
            }
        }
        public string Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
                duration = (duration.Equals("\0")) ? "" : duration;
            }
        }
        public string TypeID
        {
            get
            {
                return typeID;
            }
            set
            {
                typeID = value;
                typeID = (typeID.Equals("\0")) ? "" : typeID;
            }
        }
        public string ItemID
        {
            get
            {
                return itemID;
            }
            set
            {
                itemID = value;
                itemID = (itemID.Equals("\0")) ? "" : itemID;
            }
        }
        public LandaVik.Field[] Fields
        {
            get
            {
                return fields;
            }
            set
            {
                // Assigning null clears all fields; an array replaces them with a copy of it.
                if (value == null)
                    fields = null;
                else
                    fields = (Field[])value.Clone();
            }
        }
    }
}
