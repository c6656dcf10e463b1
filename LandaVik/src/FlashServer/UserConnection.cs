/*
 * Keeps the state of one client connection: its socket, a key under which a user table holds it, a
 * user name, a receive buffer and the text left over between reads. All members are plain get/set
 * pairs with no checks. toXML renders only the key, as a u element with a c attribute.
 */
using System;
using System.Net.Sockets;

namespace FlashServer
{
    // #######################################################
    // #### USER CONNECTION #### 
    // #######################################################
    public class UserConnection
    {
        private Socket thisSocket = null;
        private string clientKey = "";
        private string userName = "";
        /// <summary>
        /// Each instance starts with its own 1024-byte buffer, but the setter accepts any array, so
        /// the size is whatever was last assigned.
        /// </summary>
        private byte[] dataBuffer = new byte[1024];
        private string received = "";

        // **** CONSTRUCTORS ****
        public UserConnection()
        {
        }
        public UserConnection(Socket s)
        {
            thisSocket = s;
        }

        //creates a XMLstring for the admin's event user list
        public string toXML()
        {
            return "<u c=\"" + ClientKey + "\"/>";
        }

        //### ACCESSORS ###
        public Socket ThisSocket
        {
            set { thisSocket = value; }
            get { return thisSocket; }
        }
        //the key in the producer's user table
        public string ClientKey
        {
            set { clientKey = value; }
            get { return clientKey; }
        }
        public string UserName
        {
            set { userName = value; }
            get { return userName; }
        }
        public byte[] DataBuffer
        {
            set { dataBuffer = value; }
            get { return dataBuffer; }
        }
        //text read after the last complete message
        public string Received
        {
            set { received = value; }
            get { return received; }
        }
    }
}
