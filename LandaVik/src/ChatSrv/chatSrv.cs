/*
 * Listens on a TCP port for chat clients, wraps each accepted socket in a chatUser and reads its
 * NUL-ended ASCII XML messages asynchronously. Each accept callback posts the next accept, and
 * each receive callback posts the next receive once its messages are handled. Joins go to
 * roomManager. Chat lines are masked by each room's filter and sent to that room's members and to
 * admin connections in the two watcher tables. The public methods send, look up, remove, watch and
 * create or modify rooms on the admin side. Closing a connection removes it from the connection
 * list, the user-watch table and every room it is in.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;
using GoldPocket.Util.Tracing;
using Admin;
using AdminSrv;
using FlashServer;

namespace ChatSrv
{
    //========================================================================
    // The chat server: chat clients join rooms and chat; adminSrv hands it its chat requests.
    public class chatSrv
    {
        /// <summary>
        /// Listening socket; once closed, the pending accept fails with ObjectDisposedException and
        /// the accept loop ends.
        /// </summary>
        private Socket m_mainSocket;
        /// <summary>
        /// Receive and send callbacks are made on first use and reused for every socket.
        /// </summary>
        private AsyncCallback pfnWorkerCallBack;
        private AsyncCallback m_pfnCallBack2;
        /// <summary>
        /// Holds the rooms grouped by producer; joins, lookups and removals all go through it.
        /// </summary>
        private roomManager myRoomManager;
        /// <summary>
        /// Every accepted chatUser until closeConnection; synchronized because the callbacks run on
        /// thread-pool threads.
        /// </summary>
        private ArrayList m_Connections = ArrayList.Synchronized(new ArrayList());
        // admin connections watching a chat user (admin 555), keyed by the chatUser
        private Hashtable m_UserWatchers = Hashtable.Synchronized(new Hashtable());
        // admin connections watching a room (admin 666), keyed by producer key plus room key
        private Hashtable m_RoomWatchers = Hashtable.Synchronized(new Hashtable());

        public chatSrv(IPEndPoint ipLocal, SocketServer eventServer)
        {
            // The room manager exists before any socket is bound, so connections never see it
            // unset.
            myRoomManager = new roomManager(eventServer);
            startConnect(ipLocal);
        }

        // A port that can't be bound throws, so that SocketServer.StartListening fails.
        public void startConnect(IPEndPoint ipLocal)
        {
            m_mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_mainSocket.Bind(ipLocal);
            // Backlog of 4 pending connections.
            m_mainSocket.Listen(4);
            // Posts the first accept; from then on OnClientConnect posts each next one.
            m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
        }

        public void StopListening()
        {
            m_mainSocket.Close();
            // Iterates a snapshot, because closing sockets can run closeConnection from receive
            // callbacks, which removes entries from the live list.
            foreach (chatUser user in m_Connections.ToArray())
                user.EndConnections();
        }

        public void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                chatUser user = new chatUser(m_mainSocket.EndAccept(asyn));
                m_Connections.Add(user);
                // The new user's first receive is posted before the next accept.
                WaitForData(user);
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (ObjectDisposedException)
            {
                // Reached after StopListening closes the socket; no new accept is posted.
                TraceWrapper.TraceError("OnClientConnection: Socket has been closed");
            }
            catch (SocketException)
            {
                // this connection failed; the listener goes on accepting
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
        }

        //========================================================================
        public void WaitForData(chatUser user)
        {
            try
            {
                if (pfnWorkerCallBack == null)
                {
                    pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
                }
                // The user travels as the async state, so OnDataReceived knows whose buffer was
                // filled.
                user.ThisSocket.BeginReceive(user.DataBuffer, 0, user.DataBuffer.Length, SocketFlags.None, pfnWorkerCallBack, user);
            }
            catch (SocketException)
            {
                closeConnection(user);
            }
        }

        //========================================================================
        public void OnDataReceived(IAsyncResult asyn)
        {
            chatUser user = (chatUser)asyn.AsyncState;
            try
            {
                // Zero bytes means the peer closed its end.
                int iRx = user.ThisSocket.EndReceive(asyn);
                if (iRx == 0)
                {
                    closeConnection(user);
                    return;
                }
                string rest;
                // Leftover text from earlier reads is put in front. Example: Received "<chat ty"
                // plus new bytes "pe=\"555\" msg=\"hi\"/>\0<c" yields one message and a rest of
                // "<c".
                string[] messages = SocketServer.splitMessages(user.Received + Encoding.ASCII.GetString(user.DataBuffer, 0, iRx), out rest);
                user.Received = rest;
                foreach (string msg in messages)
                    readMessage(user, msg);
                // Re-armed only after this batch is handled, so each user's messages are processed
                // one at a time and in order.
                WaitForData(user);
            }
            catch (ObjectDisposedException)
            {
                closeConnection(user);
            }
            catch (SocketException)
            {
                closeConnection(user);
            }
        }

        // type 000 joins a room, type 555 is a chat line.
        private void readMessage(chatUser user, string msg)
        {
            // Bad XML, a missing attribute or an unknown root all end here, and the message is
            // dropped without a reply.
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(msg);
                XmlNode xNode = xDoc.FirstChild;
                if (!xNode.Name.Equals("chat"))
                    return;
                switch (xNode.Attributes["type"].Value)
                {
                    case "000":
                        // A later join overwrites the name and producer set by an earlier one.
                        user.ClientKey = xNode.Attributes["user"].Value;
                        user.MyProducer = xNode.Attributes["id"].Value;
                        string joinMsg = myRoomManager.joinRoom(user, user.MyProducer, xNode.Attributes["room"].Value);
                        // An empty answer from joinRoom means there is nothing to send back;
                        // otherwise the answer is NUL-terminated.
                        if (!joinMsg.Equals(""))
                            SendMsg(joinMsg + '\0', user);
                        break;
                    case "555":
                        // While CanChat is false, the line is dropped without notice.
                        if (user.CanChat)
                            sendChatLine(user, xNode.Attributes["msg"].Value);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        // Each room the user is in gets the line masked by its own filter, and so do the admin
        // connections watching the user or that room.
        private void sendChatLine(chatUser user, string text)
        {
            // The line is built once per room, because each room masks the text with its own
            // filter.
            foreach (chatRoom room in myRoomManager.lookupAllRoomsAUserIsIn(user))
            {
                // Escaping keeps quotes and angle brackets in names or text from breaking the
                // attribute syntax.
                string line = "<chat type=\"555\" user=\"" + SecurityElement.Escape(user.ClientKey)
                    + "\" msg=\"" + SecurityElement.Escape(room.SFilter.filterMessage(text)) + "\"/>";
                foreach (chatUser member in room.returnUsers())
                    SendMsg(line + '\0', member);
                // User watchers get the line once per room. A user in two rooms gives each watcher
                // two lines, each masked by that room's filter.
                sendToWatchers(line, (ArrayList)m_UserWatchers[user]);
                // Same key scheme as placeWatchOnRoom: the producer string directly followed by
                // the room key.
                sendToWatchers(line, (ArrayList)m_RoomWatchers[user.MyProducer + room.ClientKey]);
            }
        }

        // A watcher whose socket is gone is dropped.
        private void sendToWatchers(string msg, ArrayList watchers)
        {
            if (watchers == null)
                return;
            // Iterates a snapshot, because dead watchers are removed from the live list inside the
            // loop.
            foreach (adminUser watcher in watchers.ToArray())
            {
                // Connected reflects the socket's last operation, so a watcher is dropped only
                // after a send or receive on it has failed.
                if (watcher.ThisSocket.Connected)
                    send(msg, watcher.ThisSocket);
                else
                    watchers.Remove(watcher);
            }
        }

        private void closeConnection(chatUser user)
        {
            m_Connections.Remove(user);
            // Watches on this user go with the user; room watches are kept.
            m_UserWatchers.Remove(user);
            // Rooms are searched only when roomManager knows the user's producer; a user who never
            // sent a join still has an empty MyProducer.
            if (myRoomManager.getProducer(user.MyProducer) != null)
            {
                foreach (chatRoom room in myRoomManager.lookupAllRoomsAUserIsIn(user))
                    myRoomManager.removeUser(user, room.ClientKey);
            }
            user.EndConnections();
        }

        //========================================================================
        public void onDataSent(IAsyncResult asyn)
        {
            Socket workerSocket = (Socket)asyn.AsyncState;
            try
            {
                // Send errors are ignored; a broken peer shows up on its receive side instead.
                workerSocket.EndSend(asyn);
            }
            catch
            {
            }
        }

        private void send(string msg, Socket socket)
        {
            // ASCII encoding turns characters outside 0–127 into '?'. No terminator is added here,
            // so callers must pass the NUL themselves.
            byte[] byData = Encoding.ASCII.GetBytes(msg);
            if (m_pfnCallBack2 == null)
            {
                m_pfnCallBack2 = new AsyncCallback(onDataSent);
            }
            try
            {
                // Fire and forget; failures to start a send are swallowed.
                socket.BeginSend(byData, 0, byData.Length, SocketFlags.None, m_pfnCallBack2, socket);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        //### SEND TO EVERY CHAT USER OF A PRODUCER ###
        public void SendMsg(string msg, string producer)
        {
            // A user who is in several of the producer's rooms still receives the message only
            // once.
            ArrayList sentTo = new ArrayList();
            foreach (chatRoom room in getRoomList(producer))
                foreach (chatUser user in room.returnUsers())
                    if (!sentTo.Contains(user))
                    {
                        sentTo.Add(user);
                        SendMsg(msg, user);
                    }
        }

        public void SendMsg(string msg, chatUser user)
        {
            send(msg, user.ThisSocket);
        }

        public void SendMsg(string msg, string roomName, string producer)
        {
            // An unknown room yields an empty array, so nothing is sent.
            foreach (chatUser user in getRoomUsersList(producer, roomName))
                SendMsg(msg, user);
        }

        public chatUser lookupUser(string name, string producer)
        {
            return myRoomManager.lookupUser(name, producer);
        }

        public void removeUser(string clientKey, string roomName, string producer)
        {
            chatUser user = myRoomManager.lookupUser(clientKey, roomName, producer);
            if (user != null)
                myRoomManager.removeUser(user, roomName);
        }

        public chatUser[] getRoomUsersList(string producer, string roomName)
        {
            chatRoom room = myRoomManager.lookupRoom(roomName, producer);
            // An empty array rather than null, so callers can loop without checking.
            if (room == null)
                return new chatUser[0];
            return room.returnUsers();
        }

        public chatRoom[] getRoomList(string producer)
        {
            chatRoom[] rooms = myRoomManager.getProducersChatRoomsList(producer);
            if (rooms == null)
                return new chatRoom[0];
            return rooms;
        }

        //### WATCHES ###
        public void placeWatchOnUser(adminUser admin, chatUser user)
        {
            addWatcher(m_UserWatchers, user, admin);
        }

        public void placeWatchOnRoom(adminUser admin, string producer, string roomName)
        {
            addWatcher(m_RoomWatchers, producer + roomName, admin);
        }

        public void removeWatchOnRoom(adminUser admin, string producer, string roomName)
        {
            // The list stays in the table even when it becomes empty.
            ArrayList watchers = (ArrayList)m_RoomWatchers[producer + roomName];
            if (watchers != null)
                watchers.Remove(admin);
        }

        private void addWatcher(Hashtable watchTable, object key, adminUser admin)
        {
            // The lock makes check-and-create atomic, so two admins watching the same key share
            // one list.
            lock (watchTable.SyncRoot)
            {
                if (!watchTable.ContainsKey(key))
                    watchTable.Add(key, ArrayList.Synchronized(new ArrayList()));
                ((ArrayList)watchTable[key]).Add(admin);
            }
        }

        public void toggleUserCanChat(chatUser user)
        {
            // The flag is read by readMessage for each incoming chat line.
            user.CanChat = !user.CanChat;
        }

        //### ROOMS ###
        public void createChatRoom(chatRoom newRoom, string producer)
        {
            myRoomManager.addRoom(newRoom, producer);
        }

        public void createChatRoom(string name, string type, int maxusers, bool roomsSpawn, string[] sFilter)
        {
            chatRoom newRoom = new chatRoom(name, type, maxusers, roomsSpawn, sFilter);
            // The room's key is its name; this overload adds the room without a producer.
            newRoom.ClientKey = newRoom.RoomName;
            myRoomManager.addRoom(newRoom);
        }

        // Updates the held room that has the new room's ClientKey.
        public void modifyRoom(chatRoom newRoom, string producer)
        {
            // Found by ClientKey, which is never reassigned here, so the room keeps its key even
            // when its name changes.
            chatRoom room = myRoomManager.lookupRoom(newRoom.ClientKey, producer);
            if (room != null)
            {
                room.RoomName = newRoom.RoomName;
                room.RoomType = newRoom.RoomType;
                room.MaxUsers = newRoom.MaxUsers;
                room.RoomMaySpawn = newRoom.RoomMaySpawn;
                room.RoomTimeZone = newRoom.RoomTimeZone;
                // The filter object is shared with newRoom, not copied.
                room.SFilter = newRoom.SFilter;
            }
        }

        public void modifyRoom(string originalRoomName, string producer,
            string name, string type, int maxusers, bool roomsSpawn, string[] sFilter)
        {
            // Found by its old name. Unlike the other overload, this builds a fresh stringFilter
            // and leaves RoomTimeZone unchanged.
            chatRoom room = myRoomManager.lookupRoom(originalRoomName, producer);
            if (room != null)
            {
                room.RoomName = name;
                room.RoomType = type;
                room.MaxUsers = maxusers;
                room.RoomMaySpawn = roomsSpawn;
                room.SFilter = new stringFilter(sFilter);
            }
        }
    }
}
