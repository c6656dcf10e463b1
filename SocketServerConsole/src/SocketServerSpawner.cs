/*
 * Starts and stops listening on one SocketServer created with the spawner; a StartListening result
 * of -1 leads straight to StopListening.
 */
using FlashServer;

namespace Jalvemex.Flash.SocketServerConsole
{
    class SocketServerSpawner
    {
        private SocketServer newServer = new SocketServer();

        public void OnStart()
        {
            if (newServer.StartListening() == -1)
                OnStop();
        }

        public void OnStop()
        {
            newServer.StopListening();
        }
    }
}
