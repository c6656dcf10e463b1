/*
 * Runs a TCP listener for administration clients and turns each accepted connection into an
 * adminUser whose socket is read in 1024-byte chunks. Each chunk is decoded as ASCII into that
 * user's Received text, from which whole XML elements are taken one at a time and dispatched by
 * the "type" attribute of an "admin" root element. Each handled command stores the sender's "id"
 * as the adminUser's ClientKey, then either forwards work to the chat or event server given to the
 * constructor, or builds an XML reply sent back on the admin's own socket. The accept loop and
 * each connection's receive loop re-arm themselves from their callbacks, so listening lasts until
 * StopListening and a connection lasts until the peer closes or its socket fails.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;
using GoldPocket.Util.Tracing;
using FlashServer;
using ChatSrv;

namespace AdminSrv
{
	//========================================================================
	public class adminSrv
	{
		/// <summary>
		/// Listening socket created by startConnect, read again by every accept callback to post
		/// the next accept, and closed by StopListening.
		/// </summary>
		private Socket m_mainSocket;
		/// <summary>
		/// Receive-completion callback, made once by the first WaitForData call and then shared by
		/// every admin connection.
		/// </summary>
		private AsyncCallback pfnWorkerCallBack;
		/// <summary>
		/// Send-completion callback shared by the three reply builders; the first reply sent
		/// creates it.
		/// </summary>
		private AsyncCallback m_pfnCallBack2 ;
		/// <summary>
		/// Event server that event-side commands are forwarded to; only the three-argument
		/// constructor sets it.
		/// </summary>
		private SocketServer myEventServer;
		/// <summary>
		/// Chat server that chat-side commands are forwarded to; the parameterless constructor sets
		/// neither server nor starts listening.
		/// </summary>
		private chatSrv myChatServer;
		
		public adminSrv()
		{
		}
		
		/// <summary>
		/// Both servers are stored before startConnect, because once the accept is posted a
		/// client's commands can be dispatched on a pool thread at any time.
		/// </summary>
		public adminSrv(IPEndPoint ipLocal, SocketServer eventServer, chatSrv chatServer)
		{
			myEventServer = eventServer;
			myChatServer = chatServer;
			startConnect(ipLocal);
		}
		
		public void startConnect(IPEndPoint ipLocal)
		{
			try
			{
				// An IPv4 TCP stream socket, so ipLocal has to be an IPv4 endpoint.
				m_mainSocket = new Socket(AddressFamily.InterNetwork , SocketType.Stream, ProtocolType.Tcp);
				m_mainSocket.Bind(ipLocal);
				// Up to 4 connections may wait in the queue before they are accepted.
				m_mainSocket.Listen(4);
				// Returns at once; OnClientConnect runs later on a pool thread when a client
				// connects.
				m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
			}
			catch(SocketException e)
			{
				// A socket error here is only traced, and no accept is pending afterwards.
				TraceWrapper.TraceError("startConnect: " + e.Message);
			}
		}
		
		/// <summary>
		/// Closing the listener makes the pending EndAccept throw ObjectDisposedException, which
		/// ends the accept loop; connections already accepted stay open.
		/// </summary>
		public void StopListening()
		{
			if (m_mainSocket != null)
				m_mainSocket.Close();
		}
		
		/// <summary>
		/// Completes one accept, starts reading from the new client, and then posts the next
		/// accept, so that one accept is always pending while the listener is open.
		/// </summary>
		public void OnClientConnect(IAsyncResult asyn)
		{
			try
			{
				Socket workerSocket = m_mainSocket.EndAccept (asyn);
				// The key starts as "0" and is replaced by the "id" attribute of the first command
				// handled.
				adminUser admin = new adminUser(workerSocket, "0");
				WaitForData(admin);
				// Posted after the new client's receive, so the accept loop keeps going for the
				// next client.
				m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
			}
			catch(ObjectDisposedException)
			{
				// No new accept is posted here, so the loop ends once StopListening has closed the
				// socket.
				TraceWrapper.TraceError("OnClientConnection: Socket has been closed");
			}
			catch(SocketException)
			{
				// this connection failed; the listener goes on accepting
				m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
			}
		}
		
		//========================================================================
		public  void WaitForData(adminUser admin)
		{
			// Posts one asynchronous receive for the admin, passing the adminUser as state so that
			// OnDataReceived knows whose bytes arrived; if the socket is closed or failing, the
			// exception is swallowed, no receive is posted, and that connection's loop ends
			// quietly.
			try
			{  
				if  (pfnWorkerCallBack == null)
				{
					// Built lazily once; later calls and all connections reuse the same delegate.
					pfnWorkerCallBack = new AsyncCallback (OnDataReceived);
				}
				// A fresh buffer each time is enough, because the previous read was already
				// decoded into Received before this call.
				admin.DataBuffer = new byte[1024];
				admin.ThisSocket.BeginReceive(admin.DataBuffer, 0,  admin.DataBuffer.Length, SocketFlags.None, pfnWorkerCallBack, admin);
			}      
			catch(SocketException)
			{
			}
			catch(ObjectDisposedException)
			{
			}
		}
		
		//========================================================================
		public void OnDataReceived(IAsyncResult asyn)
		{
            // The adminUser given as state by WaitForData.
            adminUser admin = (adminUser)asyn.AsyncState ;
			try
			{
				// Count of bytes read into DataBuffer; 0 means the peer has shut down its side.
				int iRx  = admin.ThisSocket.EndReceive (asyn);
				if (iRx == 0)
				{
					// Closes the socket and returns without posting a new receive, which ends this
					// connection's loop.
					admin.EndConnections();
					return;
				}
				// One read may hold part of a command, or several: each whole command is handled
				// in turn, and a part waits in Received for the rest.
				admin.Received += System.Text.Encoding.ASCII.GetString(admin.DataBuffer, 0, iRx);
				// nextCommand yields "" once no whole element is buffered. Example: with Received
				// = <admin type="100" id="a"/><admin ty, the first pass takes the whole first
				// element, the second pass gets "" and <admin ty waits for the next read.
				System.String szData;
				// The try block below is the loop body, so a command that throws is traced and the
				// loop moves on to the next command.
				while ((szData = admin.nextCommand()).Length > 0)
				try
				{
					XmlDocument xDoc = new XmlDocument();
					// Any parse error is caught by the per-command catch below.
					xDoc.LoadXml(szData);
					if (xDoc.HasChildNodes)
					{
						XmlNodeList xNodeList = xDoc.ChildNodes;
						// ChildNodes[0] is the first top-level node; a command that begins with an
						// XML declaration or a comment fails this check and is ignored.
						if (xNodeList[0].Name.Equals("admin"))
						{
							// If "type" is missing, this throws and the command is only traced; a
							// type that no case matches is silently ignored.
							string msgType = xNodeList[0].Attributes["type"].Value.ToString();
							string roomName = "";
							string user = "";
							string msg = "";
                            switch (msgType)
                            {
                                // Only records the sender's id; every other case also starts by
                                // doing this.
                                case "000":
                                    // The id becomes the producer key that the chat and event
                                    // server calls below use, and it stays on the adminUser until
                                    // the next command replaces it.
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    break;
                                case "100":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    // Replies with the rooms that the chat server lists for this
                                    // key.
                                    returnChatRoomsList(admin);
                                    break;
                                case "101":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    roomName = xNodeList[0].Attributes["room"].Value.ToString();
                                    returnChatRoomUsersList(admin, roomName);
                                    break;
                                case "102":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    returnEventProducersUserList(admin);
                                    break;
                                case "103":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    if (xNodeList[0].HasChildNodes)
                                    {
                                        // Only children named "r" are read, and each one must
                                        // carry every attribute used below; a missing attribute or
                                        // a bad boolean or integer throws, so rooms before it in
                                        // this command stay created and the rest are skipped.
                                        XmlNodeList xRoomList = xNodeList[0].ChildNodes;
                                        for (int i = 0; i < xRoomList.Count; i++)
                                        {
                                            if (xRoomList[i].Name.Equals("r"))
                                            {
                                                chatRoom newRoom = new chatRoom();
                                                // These attribute names match the ones
                                                // chatRoom.ToXML writes, so a room list from a type
                                                // 100 reply can be sent back as is.
                                                newRoom.RoomName = xRoomList[i].Attributes["n"].Value.ToString();
                                                newRoom.ClientKey = xRoomList[i].Attributes["c"].Value.ToString();
                                                newRoom.SpawnedName = xRoomList[i].Attributes["s"].Value.ToString();
                                                // Convert.ToBoolean accepts "True" or "False" in any
                                                // case, which is how ToXML writes booleans.
                                                newRoom.RoomMaySpawn = Convert.ToBoolean(xRoomList[i].Attributes["maySpawn"].Value.ToString());
                                                newRoom.IsSpawned = Convert.ToBoolean(xRoomList[i].Attributes["isSpawned"].Value.ToString());
                                                newRoom.MaxUsers = Convert.ToInt32(xRoomList[i].Attributes["max"].Value.ToString());
                                                newRoom.RoomTimeZone = xRoomList[i].Attributes["time"].Value.ToString();
                                                newRoom.SFilter = new stringFilter(xRoomList[i].Attributes["sFilter"].Value.ToString());
                                                newRoom.RoomType = xRoomList[i].Attributes["t"].Value.ToString();
                                                // The room is created under the admin's key as
                                                // producer, not under the room's own "c" value.
                                                createChatRoom(newRoom, admin.ClientKey);
                                            }
                                        }
                                    }
                                    break;
                                case "104":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    if (xNodeList[0].HasChildNodes)
                                    {
                                        // Parsed in the same way as for type 103, but each room is
                                        // passed on as a modification.
                                        XmlNodeList xRoomList = xNodeList[0].ChildNodes;
                                        for (int i = 0; i < xRoomList.Count; i++)
                                        {
                                            if (xRoomList[i].Name.Equals("r"))
                                            {
                                                chatRoom newRoom = new chatRoom();
                                                newRoom.RoomName = xRoomList[i].Attributes["n"].Value.ToString();
                                                newRoom.ClientKey = xRoomList[i].Attributes["c"].Value.ToString();
                                                newRoom.SpawnedName = xRoomList[i].Attributes["s"].Value.ToString();
                                                newRoom.RoomMaySpawn = Convert.ToBoolean(xRoomList[i].Attributes["maySpawn"].Value.ToString());
                                                newRoom.IsSpawned = Convert.ToBoolean(xRoomList[i].Attributes["isSpawned"].Value.ToString());
                                                newRoom.MaxUsers = Convert.ToInt32(xRoomList[i].Attributes["max"].Value.ToString());
                                                newRoom.RoomTimeZone = xRoomList[i].Attributes["time"].Value.ToString();
                                                newRoom.SFilter = new stringFilter(xRoomList[i].Attributes["sFilter"].Value.ToString());
                                                newRoom.RoomType = xRoomList[i].Attributes["t"].Value.ToString();
                                                // The room's "n" value here is the name that
                                                // modifyRoom receives.
                                                modifyChatRoom(newRoom, admin.ClientKey);

                                            }
                                        }
                                    }
                                    break;
                                case "555":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    // The username that the chat server looks up under the admin's
                                    // key.
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    placeWatchOnUser(admin, user);
                                    break;
                                case "556":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    toggleUserCanChat(admin, user);
                                    break;
                                case "557":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    // sendChatServerMsg does its own formatting, so the raw text
                                    // is passed; the to-client and to-room senders don't format,
                                    // so the cases below wrap the text first.
                                    sendChatServerMsg(msg, admin.ClientKey);
                                    break;
                                case "558":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    // Chat message sent to one user; the sender adds the NUL
                                    // terminator.
                                    sendChatServerMsgToClient(formatAdminChatMessage(msg), user, admin.ClientKey);
                                    break;
                                case "559":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    // Chat warning broadcast under the admin's key.
                                    sendChatServerWarning(msg, admin.ClientKey);
                                    break;
                                case "560":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    sendChatServerMsgToClient(formatAdminChatWarning(msg), user, admin.ClientKey);
                                    break;
                                case "561":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    // Event-server sends add no NUL terminator, unlike the
                                    // chat-server sends.
                                    sendEventServerMsgToClient(formatAdminEventWarning(msg), user, admin.ClientKey);
                                    break;
                                case "562":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    sendEventServerMsgToClient(formatAdminEventMessage(msg), user, admin.ClientKey);
                                    break;
                                case "563":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    roomName = xNodeList[0].Attributes["room"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    // Message wrapped as a chat message and sent to every user of
                                    // the named room.
                                    sendChatServerMsgToRoom(formatAdminChatMessage(msg), roomName, admin.ClientKey);
                                    break;
                                case "564":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    roomName = xNodeList[0].Attributes["room"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    sendChatServerMsgToRoom(formatAdminChatWarning(msg), roomName, admin.ClientKey);
                                    break;
                                case "666":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    roomName = xNodeList[0].Attributes["roomname"].Value.ToString();
                                    // Passes the part of the id before the first '@', or the whole
                                    // id if it has none; for example "abc@x" gives "abc".
                                    myChatServer.placeWatchOnRoom(admin, admin.ClientKey.Split('@')[0], roomName);
                                    break;
                                case "667":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    roomName = xNodeList[0].Attributes["roomname"].Value.ToString();
                                    myChatServer.removeWatchOnRoom(admin, admin.ClientKey.Split('@')[0], roomName);
                                    break;
                                case "888":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    sendChatServerMsgToClient(formatAdminChatKickMessage(msg), user, admin.ClientKey);
                                    break;
                                case "889":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    sendEventServerMsgToClient(formatAdminEventKickMessage(msg), user, admin.ClientKey);
                                    break;
                                case "998":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    sendChatServerMsgToClient(formatAdminChatBanMessage(msg), user, admin.ClientKey);
                                    break;
                                case "999":
                                    admin.ClientKey = xNodeList[0].Attributes["id"].Value.ToString();
                                    user = xNodeList[0].Attributes["username"].Value.ToString();
                                    msg = xNodeList[0].Attributes["msg"].Value.ToString();
                                    sendEventServerMsgToClient(formatAdminEventBanMessage(msg), user, admin.ClientKey);
                                    break;
                            }
						}
					}
				}
				catch (Exception e)
				{
					// Failure of one command only; the loop goes on with whatever is left in
					// Received.
					TraceWrapper.TraceError("OnDataReceived: " + e.Message);
				}
				// Re-armed only after every whole command in this read has been handled, so one
				// connection's commands run in the order they were sent.
				WaitForData(admin);
			}
			catch(ObjectDisposedException)
			{
				// When the socket was closed, for example by EndConnections, the WaitForData below
				// also hits the closed socket and swallows the error, so the loop ends.
				TraceWrapper.TraceError("OnDataReceived: Socket has been closed");
				WaitForData(admin);
			}
			catch(SocketException)
			{
			}
		}
		
		//========================================================================
		public void onDataSent(IAsyncResult asyn)
		{
			// The socket that the reply builders pass as state.
			Socket workerSocket = (Socket)asyn.AsyncState;
			try
			{
				// Any send error is ignored.
				workerSocket.EndSend(asyn);
			}
			catch
			{
			}
		}
		
		
		//========================================================================
		public void sendEventServerMsg(string msg, string producerId)
		{
			myEventServer.SendMsg(msg, producerId);
		}
		
		public void sendEventServerMsgToClient(string msg, string clientKey, string producerId)
		{
			// Looks up the user by name under the producer and hands the result on to
			// SendMsgToClient unchecked.
			UserConnection connection = myEventServer.lookupUserName(clientKey, producerId);
			myEventServer.SendMsgToClient(msg, connection);
		}
        
        private string formatAdminEventKickMessage(string msg)
        {
            // Event-side builders use the "admin" root; 50505050 and 60606060 also appear in the
            // chat builders, which differ from these only in the root name "chat".
            return "<admin type =\"70707070\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }
        
        private string formatAdminEventBanMessage(string msg)
        {
            return "<admin type =\"71717171\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }

        
        private string formatAdminEventWarning(string msg)
        {
            return "<admin type =\"60606060\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }
        
        private string formatAdminEventMessage(string msg)
        {
            return "<admin type =\"50505050\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }
	    
	    private string formatAdminChatKickMessage(string msg)
        {
            return "<chat type =\"80808080\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }

	    private string formatAdminChatBanMessage(string msg)
        {
            return "<chat type =\"81818181\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }
        
        /// <summary>
        /// Event-side removal by user key and producer; the chat-side overload below takes a
        /// message and a room.
        /// </summary>
        public void kickUser(string clientKey, string producer)
        {
            myEventServer.removeUser(clientKey, producer);
        }

        //### RETURN EVENT PRODUCERS USER TABLE ###
        public void returnEventProducersUserList(adminUser user)
        {
            // The admin's current key is the producer whose users are listed.
            UserConnection[] connections = myEventServer.getProducersUserList(user.ClientKey);
            // The reply carries the same type number as the command, 102.
            string msg = "<admin type=\"102\">";
            foreach (UserConnection connection in connections)
            {
                msg += connection.toXML();
            }
            msg += "</admin>";
            // Sized by character count: ASCII gives one byte per character and turns any non-ASCII
            // character into '?', so msg of length 40 fills exactly 40 bytes.
            byte[] byData = new byte[msg.Length];
            ASCIIEncoding objEncoding = new ASCIIEncoding();
            objEncoding.GetBytes(msg, 0, msg.Length, byData, 0);
            if (m_pfnCallBack2 == null)
            {
                m_pfnCallBack2 = new AsyncCallback (onDataSent);
            }
            // Sent asynchronously with no terminator appended; onDataSent completes it.
            user.ThisSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None, 
                m_pfnCallBack2, user.ThisSocket);
        }
	    
        
	    private string formatAdminChatMessage(string msg)
        {
            return "<chat type =\"50505050\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }
        
        private string formatAdminChatWarning(string msg)
        {
            return "<chat type =\"60606060\" msg=\"" + msg + "\" user=\"Administrator\"/>";
        }
        
        public void sendChatServerMsg(string msg, string producer)
        {
            // Formats and then appends a NUL character as terminator before broadcasting under the
            // producer key.
            msg = formatAdminChatMessage(msg);
            msg = msg + '\0';
            myChatServer.SendMsg(msg, producer);
        }
        
        public void sendChatServerMsgToClient(string msg, string clientKey, string producer)
        {
            // The caller supplies text that is already formatted; only the NUL terminator is added
            // here.
            msg = msg + '\0'; 
            // Finds the user by name under the producer; the result goes to SendMsg unchecked.
            chatUser connection = myChatServer.lookupUser(clientKey, producer);
            myChatServer.SendMsg(msg, connection);
        }
        
        public void sendChatServerMsgToRoom(string msg, string roomName, string producer)
        {
            msg = msg + '\0'; 
            // Room broadcast: the message, the room name and the producer are passed through.
            myChatServer.SendMsg(msg, roomName, producer);
        }
        
        public void sendChatServerWarning(string msg, string producer)
        {
            msg = formatAdminChatWarning(msg);
            msg = msg + '\0';
            myChatServer.SendMsg(msg, producer);
        }

	    public void sendChatServerWarningToClient(string msg, string clientKey, string producer)
        {
            // Unlike sendChatServerMsgToClient, this formats the text as a warning itself.
            msg = formatAdminChatWarning(msg);
            msg = msg + '\0';
            chatUser connection = myChatServer.lookupUser(clientKey, producer);
            myChatServer.SendMsg(msg, connection);

        }

        /// <summary>
        /// Formats as a warning, adds the terminator, and sends to the named room.
        /// </summary>
        public void sendChatServerWarningToRoom(string msg, string roomName, string producer)
        {
            msg = formatAdminChatWarning(msg);
            msg = msg + '\0';
            myChatServer.SendMsg(msg, roomName, producer);
        }
        
        public void kickUser(string kickMsg, string clientKey, string roomName, string producer)
        {
            // The message is sent before removeUser, while the user is still registered; kickMsg
            // goes out exactly as given, with no formatting or terminator.
            chatUser connection = myChatServer.lookupUser(clientKey, producer);
            myChatServer.SendMsg(kickMsg, connection);
            myChatServer.removeUser(clientKey, roomName, producer);
        }

        //### RETURN CHAT ROOM USER TABLE ###
        public void returnChatRoomUsersList(adminUser user, string roomName)
        {
            // Room users listed for the admin's key and the given room name.
            chatUser[] chatusers = myChatServer.getRoomUsersList(user.ClientKey, roomName);
            // The room name is echoed in the "r" attribute so the reply names its room.
            string msg = "<admin type=\"101\" r=\"" + roomName + "\">";
            foreach (chatUser chatuser in chatusers)
            {
                msg += chatuser.toXML();
            }
            msg += "</admin>";
            // One byte per character under ASCII, as in returnEventProducersUserList.
            byte[] byData = new byte[msg.Length];
            ASCIIEncoding objEncoding = new ASCIIEncoding();
            objEncoding.GetBytes(msg, 0, msg.Length, byData, 0);
            if (m_pfnCallBack2 == null)
            {
                m_pfnCallBack2 = new AsyncCallback (onDataSent);
            }
            user.ThisSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None,
                m_pfnCallBack2, user.ThisSocket);
        }

        //### RETURN CHAT ROOM LIST ###
        public void returnChatRoomsList(adminUser user)
        {
            // Rooms listed for the admin's key; each one is serialised by chatRoom.ToXML.
            chatRoom[] chatrooms = myChatServer.getRoomList(user.ClientKey);
            string msg = "<admin type=\"100\">";
            foreach (chatRoom chatroom in chatrooms)
            {
                msg += chatroom.ToXML();
            }
            msg += "</admin>";
            byte[] byData = new byte[msg.Length];
            ASCIIEncoding objEncoding = new ASCIIEncoding();
            objEncoding.GetBytes(msg, 0, msg.Length, byData, 0);
            if (m_pfnCallBack2 == null)
            {
                m_pfnCallBack2 = new AsyncCallback (onDataSent);
            }
            user.ThisSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None,
                m_pfnCallBack2, user.ThisSocket);
        }
        
        /// <summary>
        /// Name lookup scoped by producer id, shared by the watch and toggle helpers.
        /// </summary>
        public chatUser lookupChatUser(string name, string producerId)
        {
            return myChatServer.lookupUser(name, producerId);
        }
        
        //### PLACE WATCH ON USER ###
        public void placeWatchOnUser(adminUser user, string name)
        {
            // The watch is registered for this adminUser object; the lookup result is passed on
            // whether or not a user was found.
            myChatServer.placeWatchOnUser(user, lookupChatUser(name, user.ClientKey));
        }

        //### TOGGLE USER CAN CHAT ###
        public void toggleUserCanChat(adminUser user, string name)
        {
            // Forwards the looked-up user to the chat server's toggle.
            myChatServer.toggleUserCanChat(lookupChatUser(name, user.ClientKey));
        }
        
        //### BROADCAST MESSSAGE ###
        public void BroadcastMessage(adminUser user, string msg)
        {
            // Same as sendChatServerMsg, but takes the producer from the admin's current key.
            myChatServer.SendMsg(formatAdminChatMessage(msg) + '\0', user.ClientKey);
        }

        //### CREATE NEW CHATROOM ###
        public void createChatRoom(chatRoom newRoom, string producer)
        {
            // Forwards to the chat server with the producer key given by the dispatcher.
            myChatServer.createChatRoom(newRoom, producer);
        }

        public void createChatRoom(string name, string type, int maxusers, bool roomsSpawn,
            string[] sFilter)
        {
            // This overload passes no producer key.
            myChatServer.createChatRoom(name, type, maxusers, roomsSpawn, sFilter);
        }

        //### MODIFY CHATROOM ###
        public void modifyChatRoom(chatRoom newRoom, string producer)
        {
            // Matched to an existing room by the chat server's modifyRoom.
            myChatServer.modifyRoom(newRoom, producer);
        }

        public void modifyChatRoom(string originalRoomName, string producer, 
            string name, string type, int maxusers, bool roomsSpawn, string[] sFilter){
            // The original name identifies the room to change; the other values are the new
            // settings.
            myChatServer.modifyRoom(originalRoomName, producer, name, type, maxusers, roomsSpawn, sFilter);
        }
    }

    //========================================================================
    public class adminUser
    {
        /// <summary>
        /// One admin client's socket, together with the state that the receive loop keeps for it.
        /// </summary>
        private Socket thisSocket;
        private string clientKey = null;
        /// <summary>
        /// Replaced by a fresh buffer on every WaitForData call.
        /// </summary>
        private byte[] dataBuffer = new Byte[1024]; 
        /// <summary>
        /// Decoded text that has not yet been taken by nextCommand; it starts as "" so appending
        /// works.
        /// </summary>
        private string received = "";
    
        
        /// <summary>
        /// k is the starting key, later overwritten by each command's id.
        /// </summary>
        public adminUser(Socket s, string k)
        {
            thisSocket = s;
            this.ClientKey = k;
        }

        public Socket ThisSocket
        {
            get { return thisSocket; }
            set { thisSocket = value;}
        }

        public string ClientKey
        {
            get { return clientKey; }
            set { clientKey = value; }
        }

        public byte[] DataBuffer
        {
            get { return dataBuffer; }
            set { dataBuffer = value; }
        }

        //what has been received and not yet handled
        public string Received
        {
            get { return received; }
            set { received = value; }
        }

        /// <summary>
        /// Closing makes any pending receive complete with an exception; the field keeps the closed
        /// socket.
        /// </summary>
        public void EndConnections()
        {
            if (thisSocket != null)
                thisSocket.Close();
        }

        //takes the first whole command (one XML element) out of Received; "" while there is none
        public string nextCommand()
        {
            // received is passed by ref, so the element taken is removed from the field itself.
            return nextElement(ref received);
        }

        //takes the first whole XML element out of text; "" while text holds none yet. What comes
        //before a later "<admin" can't be a command and is dropped.
        public static string nextElement(ref string text)
        {
            // Tries each '>' in turn as the end of a candidate, shortest first, and returns the
            // first prefix that parses. Example: for <admin type="103" id="k"><r
            // .../></admin><adm, the prefixes ending at the first '>' and at '/>' fail as
            // unclosed, the one ending at </admin> parses and is returned, and text becomes <adm.
            for (int end = text.IndexOf('>') + 1; end > 0; end = text.IndexOf('>', end) + 1)
            {
                try
                {
                    // LoadXml throws XmlException for an unclosed or malformed prefix, which sends
                    // the loop on to the next '>'.
                    new XmlDocument().LoadXml(text.Substring(0, end));
                    string element = text.Substring(0, end);
                    // Only the taken element is removed; anything after it stays for the next
                    // call.
                    text = text.Substring(end);
                    return element;
                }
                catch (XmlException)
                {
                }
            }
            // When no prefix parses, text is cut at the next "<admin" after its first character
            // and tried again. Example: garbage<admin type becomes <admin type, which has no '>',
            // so "" is returned and it waits. Text under 2 characters can hold no later start.
            int next = (text.Length < 2) ? -1 : text.IndexOf("<admin", 1);
            if (next < 0)
                return "";
            text = text.Substring(next);
            // Each recursion starts from a shorter text, so it ends once no later "<admin"
            // remains.
            return nextElement(ref text);
        }
    }
}
