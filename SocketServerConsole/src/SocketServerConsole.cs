using System;

namespace Jalvemex.Flash.SocketServerConsole
{
    class SocketServerConsole
    {
        [STAThread]
        static void Main(string[] args)
        {
            SocketServerSpawner myServerSpawner = new SocketServerSpawner();
            myServerSpawner.OnStart();
            Console.WriteLine("Please enter q to quit");
            string cmd = Console.ReadLine();
            // Only an exact lowercase "q", or the end of standard input, stops the server; any
            // other input lets Main return without calling OnStop.
            if (cmd == null || cmd.Equals("q"))
                myServerSpawner.OnStop();
        }
    }
}
