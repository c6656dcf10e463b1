using System;
using System.IO;

namespace LandaVik.Example
{
    /// <summary>
    /// Decodes each binary message file named on the command line and prints its item id and
    /// trigger XML.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            foreach (string file in args)
            {
                JalbebexMessage message = new JalbebexMessage(File.ReadAllBytes(file));
                Console.WriteLine(file + ": item " + message.getItemID());
                Console.WriteLine(message.ToString());
            }
        }
    }
}
