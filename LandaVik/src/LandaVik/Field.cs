using System;

namespace LandaVik
{
    public class Field
    {
        private string name;
        private string val;
        public Field()
        {
            Name = "";
            Val = "";
        }
        public Field(string n, string v)
        {
            Name = n;
            Val = v;
        }
        /// <summary>
        /// Copies the stored values as they are: i.Val is escaped already.
        /// </summary>
        public Field(Field i)
        {
            this.name = i.Name;
            this.val = i.Val;
        }
        /// <summary>
        /// Values are written as given. Name and Val have already been escaped by their setters.
        /// </summary>
        public override string ToString()
        {
            return String.Format("<field n=\"{0}\" v=\"{1}\"/>", name, val);
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                name = name.Replace("&", "&amp;");
                name = name.Replace("\"", "&quot;");
                // A string holding only a single NUL character is stored as empty.
                name = (name.Equals("\0"))?"":name;
            }
        }
        public string Val
        {
            get
            {
                return val;
            }
            set
            {
                val = value;
                // The ampersand is replaced first so that the "&quot;" added next is not escaped
                // again.
                val = val.Replace("&", "&amp;");
                val = val.Replace("\"", "&quot;");
                val = val.Replace("<", "&lt;");
                val = (val.Equals("\0")) ? "" : val;
            }
        }
    }
}
