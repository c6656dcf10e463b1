/*
 * Reads three ports from the app settings, listens for Flash event clients on one of them and
 * starts chatSrv and adminSrv on the other two. Event clients use the same accept and receive loop
 * as chatSrv: NUL-ended ASCII XML, with partial messages held in UserConnection.Received by
 * splitMessages, which chatSrv also calls. A join message attaches the connection to its
 * producer's EventProducer, created on demand in m_ProducersList. SendMsg sends to every user of a
 * producer. StopListening closes all three servers and the event connections.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using GoldPocket.Util.Tracing;
using Admin;
using AdminSrv;
using ChatSrv;

namespace FlashServer
{
    //========================================================================
    // The event server for Flash clients. It also starts the chat and admin servers.
    public class SocketServer
    {
        private Socket m_mainSocket;
        private AsyncCallback pfnWorkerCallBack;
        private AsyncCallback m_pfnCallBack2;
        /// <summary>
        /// Producer key to EventProducer; getProducer and closeConnection each lock SyncRoot before
        /// using it.
        /// </summary>
        private Hashtable m_ProducersList = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Open event connections; synchronized because the callbacks run on pool threads.
        /// </summary>
        private ArrayList m_Connections = ArrayList.Synchronized(new ArrayList());
        private chatSrv myChatServer;
        private adminSrv myAdminServer;
        private int eventPort;
        private int chatPort;
        private int adminPort;

        public SocketServer()
        {
            // Convert.ToInt32 returns 0 for a missing setting, and port 0 binds to any free port;
            // a non-numeric value throws FormatException from the constructor.
            eventPort = Convert.ToInt32(ConfigurationSettings.AppSettings["EventServerPort"]);
            chatPort = Convert.ToInt32(ConfigurationSettings.AppSettings["ChatServerPort"]);
            adminPort = Convert.ToInt32(ConfigurationSettings.AppSettings["AdminServerPort"]);
        }

        // Returns 0 once the event, chat and admin listeners are up, -1 when a port can't be bound.
        public int StartListening()
        {
            try
            {
                m_mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_mainSocket.Bind(new IPEndPoint(IPAddress.Any, eventPort));
                m_mainSocket.Listen(4);
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);

                // The chatSrv constructor binds at once, so a busy chat port raises the
                // SocketException caught below.
                myChatServer = new chatSrv(new IPEndPoint(IPAddress.Any, chatPort), this);

                // adminSrv keeps its bind error to itself, so its port is tried here first.
                IPEndPoint adminEndPoint = new IPEndPoint(IPAddress.Any, adminPort);
                // The probe socket is disposed at the end of the using statement, which frees the
                // port before adminSrv binds it.
                using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    probe.Bind(adminEndPoint);
                myAdminServer = new adminSrv(adminEndPoint, this, myChatServer);
            }
            catch (SocketException)
            {
                // The listeners already bound before the failure stay open.
                return -1;
            }
            return 0;
        }

        public void StopListening()
        {
            // Null when StartListening never ran or failed before creating the socket.
            if (m_mainSocket != null)
                m_mainSocket.Close();
            // Iterates a snapshot, because the receive callbacks these closes trigger remove
            // entries from the list.
            foreach (UserConnection connection in m_Connections.ToArray())
                connection.ThisSocket.Close();
            if (myChatServer != null)
                myChatServer.StopListening();
            if (myAdminServer != null)
                myAdminServer.StopListening();
            // Closing completes the pending accepts and receives on the thread pool, within a few
            // milliseconds. Mono aborts pool threads that still run when the program ends, so let
            // those callbacks finish before returning.
            Thread.Sleep(250);
        }

        public void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                UserConnection connection = new UserConnection(m_mainSocket.EndAccept(asyn));
                m_Connections.Add(connection);
                WaitForData(connection);
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (ObjectDisposedException)
            {
                // Reached once StopListening has closed the socket; the accept loop stops here.
                TraceWrapper.TraceError("OnClientConnection: Socket has been closed");
            }
            catch (SocketException)
            {
                // this connection failed; the listener goes on accepting
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
        }

        //========================================================================
        public void WaitForData(UserConnection connection)
        {
            try
            {
                if (pfnWorkerCallBack == null)
                {
                    pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
                }
                // The connection is the async state, so OnDataReceived can find its buffer and
                // leftover text.
                connection.ThisSocket.BeginReceive(connection.DataBuffer, 0, connection.DataBuffer.Length, SocketFlags.None, pfnWorkerCallBack, connection);
            }
            catch (SocketException)
            {
                closeConnection(connection);
            }
        }

        //========================================================================
        public void OnDataReceived(IAsyncResult asyn)
        {
            UserConnection connection = (UserConnection)asyn.AsyncState;
            try
            {
                int iRx = connection.ThisSocket.EndReceive(asyn);
                // Zero bytes means the client closed its end.
                if (iRx == 0)
                {
                    closeConnection(connection);
                    return;
                }
                string rest;
                // Leftover partial text is put in front of the new bytes before splitting, so a
                // message split across reads is rebuilt.
                string[] messages = splitMessages(connection.Received + Encoding.ASCII.GetString(connection.DataBuffer, 0, iRx), out rest);
                connection.Received = rest;
                foreach (string msg in messages)
                    readMessage(connection, msg);
                // Posted after handling, so one connection's messages are processed in order.
                WaitForData(connection);
            }
            catch (ObjectDisposedException)
            {
                closeConnection(connection);
            }
            catch (SocketException)
            {
                closeConnection(connection);
            }
        }

        /// <summary>
        /// Each message is ended by a NUL byte. Returns the complete messages in text; rest is what
        /// follows the last NUL, the start of a message still to come.
        /// </summary>
        public static string[] splitMessages(string text, out string rest)
        {
            // Example: "a\0b\0c" gives end 3, rest "c" and messages "a" and "b". "a\0" gives rest
            // "" and messages "a". Text with no NUL returns no messages, and the whole text
            // becomes the rest.
            int end = text.LastIndexOf('\0');
            rest = text.Substring(end + 1);
            if (end < 0)
                return new string[0];
            // Two NULs in a row yield an empty message, which readMessage fails to parse and
            // drops.
            return text.Substring(0, end).Split('\0');
        }

        // <event type="000" id="PRODUCER" user="NAME"/> makes the connection PRODUCER's user NAME.
        private void readMessage(UserConnection connection, string msg)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(msg);
                XmlNode xNode = xDoc.FirstChild;
                // Other roots or types are ignored; parse errors and missing attributes fall into
                // the empty catch.
                if (xNode.Name.Equals("event") && xNode.Attributes["type"].Value.Equals("000"))
                {
                    connection.ClientKey = xNode.Attributes["user"].Value;
                    // The user name is simply the client key.
                    connection.UserName = connection.ClientKey;
                    // A new producer id creates its EventProducer here.
                    getProducer(xNode.Attributes["id"].Value).addUser(connection);
                }
            }
            catch (Exception)
            {
            }
        }

        private void closeConnection(UserConnection connection)
        {
            m_Connections.Remove(connection);
            // Held while enumerating Values, so getProducer can't add a producer mid-loop.
            lock (m_ProducersList.SyncRoot)
            {
                foreach (EventProducer producer in m_ProducersList.Values)
                    if (producer.lookupUser(connection.ClientKey) == connection)
                        producer.removeUser(connection);
            }
            // Closing the socket ends any pending receive on it.
            connection.ThisSocket.Close();
        }

        // The producer's EventProducer, created on first use.
        private EventProducer getProducer(string key)
        {
            // Check-and-add under one lock, so concurrent joins for a new producer get the same
            // EventProducer.
            lock (m_ProducersList.SyncRoot)
            {
                if (!m_ProducersList.ContainsKey(key))
                    m_ProducersList.Add(key, new EventProducer(key));
                return (EventProducer)m_ProducersList[key];
            }
        }

        //========================================================================
        public void onDataSent(IAsyncResult asyn)
        {
            // The socket was passed as state by SendMsgToClient.
            Socket workerSocket = (Socket)asyn.AsyncState;
            try
            {
                workerSocket.EndSend(asyn);
            }
            catch
            {
            }
        }

        //### SEND TO EVERY USER OF A PRODUCER ###
        public void SendMsg(string msg, string producer)
        {
            // An unknown producer is created empty by getProducer, so nothing is sent.
            foreach (UserConnection connection in getProducersUserList(producer))
                SendMsgToClient(msg, connection);
        }

        public void SendMsgToClient(string msg, UserConnection connection)
        {
            // The NUL terminator is added here, unlike in chatSrv, where callers append it.
            byte[] byData = Encoding.ASCII.GetBytes(msg + '\0');
            if (m_pfnCallBack2 == null)
            {
                m_pfnCallBack2 = new AsyncCallback(onDataSent);
            }
            try
            {
                // Failures to start the send are swallowed; a dead client is cleaned up by its
                // receive callback.
                connection.ThisSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None, m_pfnCallBack2, connection.ThisSocket);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public UserConnection lookupUserName(string key, string producer)
        {
            // The lookup also creates the producer if it is unknown.
            return getProducer(producer).lookupUser(key);
        }

        // Takes the user out of the producer and closes its connection.
        public void removeUser(string key, string producer)
        {
            UserConnection connection = lookupUserName(key, producer);
            // Unknown keys are ignored.
            if (connection != null)
                closeConnection(connection);
        }

        public UserConnection[] getProducersUserList(string producer)
        {
            // Goes through getProducer, so asking for an unknown producer creates an empty entry.
            return getProducer(producer).getCompleteList();
        }
    }
}
