using System;
using System.Net.Sockets;

namespace ChatSrv
{
    // #######################################################
    // #### CHAT USER #### 
    // #######################################################
    public class chatUser
    {
        private Socket thisSocket = null;
        private string clientKey = "";
        private string myProducer = "";
        private string userScore = "0";
        private bool canChat = true;
        private byte[] dataBuffer = new byte[1024];
        private string received = "";

        // **** CONSTRUCTORS ****
        public chatUser()
        {
        }
        public chatUser(Socket s)
        {
            thisSocket = s;
        }

        //### PUBLIC METHODS ###
        public void EndConnections()
        {
            if (thisSocket != null)
                thisSocket.Close();
        }

        //creates a XMLstring for the admin's user list
        public string toXML()
        {
            return "<u c=\"" + ClientKey + "\" s=\"" + UserScore + "\" e=\"" + CanChat.ToString() + "\"/>";
        }

        //### ACCESSORS ###
        public Socket ThisSocket
        {
            set { thisSocket = value; }
            get { return thisSocket; }
        }
        //the user's name, and its key in the rooms
        public string ClientKey
        {
            set { clientKey = value; }
            get { return clientKey; }
        }
        //the producer whose room the user joined
        public string MyProducer
        {
            set { myProducer = value; }
            get { return myProducer; }
        }
        public string UserScore
        {
            set { userScore = value; }
            get { return userScore; }
        }
        //false when an admin took the user's chat away
        public bool CanChat
        {
            set { canChat = value; }
            get { return canChat; }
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
