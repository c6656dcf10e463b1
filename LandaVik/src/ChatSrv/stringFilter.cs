using System;
using System.Text.RegularExpressions;

namespace ChatSrv
{
    // #######################################################
    // #### STRING FILTER #### 
    // #######################################################
    public class stringFilter
    {
        private string[] words;

        // **** CONSTRUCTORS ****
        //words separated by ","
        public stringFilter(string list)
        {
            words = list.Split(',');
        }
        public stringFilter(string[] list)
        {
            words = (string[])list.Clone();
        }
        //copies another filter's words
        public stringFilter(stringFilter src)
        {
            words = (string[])src.words.Clone();
        }

        //### PUBLIC METHODS ###
        //replaces each word of the list, in any case, by as many '*'
        public string filterMessage(string msg)
        {
            foreach (string word in words)
            {
                if (word.Length > 0)
                    msg = Regex.Replace(msg, Regex.Escape(word), new string('*', word.Length), RegexOptions.IgnoreCase);
            }
            return msg;
        }

        //the words joined by ","
        public override string ToString()
        {
            return String.Join(",", words);
        }
    }
}
