/*
 * Keeps one TCP connection from the admin tool to an admin server and turns user actions into XML
 * requests sent over it. ConnectToAdminServer blocks on the shared allDone event until
 * onJalbebexConnect finishes the connect. That callback builds the receive and send packets, sends
 * the producer id, posts the first receive and starts the refresh timers. Each request method
 * builds its message with MessageFactory, encodes it as ASCII and sends it asynchronously,
 * connecting first when the socket is missing or down. OnDataReceived reads one reply per receive,
 * hands room, user and event user lists to the main window, then posts the next receive.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using ChatSrv;

namespace AdminTool
{
	/// <summary>
	/// loginUser fills m_ProducerID, which sendMyId and every request carry, so until it runs they
	/// carry an empty id.
	/// </summary>
	public class AdminClient
	{
		//Creates event so that we know when we got a connection
		public static ManualResetEvent allDone = new ManualResetEvent(false);

		/// <summary>
		/// Handle of the most recent BeginReceive, overwritten each time WaitForData posts a
		/// receive.
		/// </summary>
		private IAsyncResult m_result;

        /// <summary>
        /// Entity strings that EscapeXml puts in place of the five XML special characters in
        /// free-text message bodies.
        /// </summary>
        public const string ESCAPE_APOS = "&apos;";
        public const string ESCAPE_QUOT = "&quot;";
        public const string ESCAPE_AMP = "&amp;";
        public const string ESCAPE_LT = "&lt;";
        public const string ESCAPE_GT = "&gt;";

		/// <summary>
		/// m_pfnCallBack is the receive callback and m_pfnCallBack2 the send callback; each is
		/// created on first use and reused by every later receive or send.
		/// </summary>
		private AsyncCallback m_pfnCallBack, m_pfnCallBack2;
        /// <summary>
        /// Replaced by ConnectToAdminServer and set to null by DestroyResources; every request
        /// method treats null as a cue to connect and send nothing.
        /// </summary>
        private Socket m_clientSocket;

		private byte [] m_dataBuffer = new byte[10];
		private AdminToolManager m_Manager;
		private MessageFactory m_MessageFactory = new MessageFactory();
		/// <summary>
		/// Sent as the id in the first message after connecting and in every request; empty until
		/// loginUser copies it from the manager.
		/// </summary>
		private string m_ProducerID = "";
		/// <summary>
		/// Replaced by the ContactID app setting in loginUser and exposed through M_Config.
		/// </summary>
		private string m_Config = "111";
		/// <summary>
		/// Size of the receive buffer, so one BeginReceive reads at most 166000 bytes of a reply.
		/// </summary>
		private const uint RCVBUFFERBYTES = 166000;
		/// <summary>
		/// Size of the send packet's buffer; requests are sent from their own byte array of exactly
		/// the message length, not from this buffer.
		/// </summary>
		private const uint SENDBUFFERBYTES = 8162;
		/// <summary>
		/// Created anew on each successful connect and bound to that connect's socket; rcvSocPkt is
		/// the state handed back to OnDataReceived.
		/// </summary>
		private adminPacket rcvSocPkt, sndSocPkt;
		public string adminServerIP = "";
		public string adminServerPort ="";
		private System.Timers.Timer roomListTimer;
		private System.Timers.Timer eventUserListTimer;
		/// <summary>
		/// Timer interval in milliseconds, applied to both timers by StartTimers; 10000 means a
		/// refresh every ten seconds.
		/// </summary>
		public uint TimerFrequency = 10000;
		/// <summary>
		/// While false, StartTimers sends one room list and one event user list request but starts
		/// neither timer.
		/// </summary>
		public bool refreshEnabled = false;

		/// <summary>
		/// Only stores the address, port and manager and makes idle timers; no socket is opened
		/// until ConnectToAdminServer runs.
		/// </summary>
		public AdminClient(string ip, string port,AdminToolManager manager)
		{
			m_Manager = manager;
			adminServerIP = ip;
			adminServerPort = port;

			// create timer objects
			roomListTimer = new System.Timers.Timer();
			eventUserListTimer = new System.Timers.Timer();

		}


		/// <summary>
		/// Neither username nor password is read; the method copies the producer id from the
		/// manager, loads the ContactID setting and returns true in every case.
		/// </summary>
		public bool loginUser(string username, string password)
		{

			m_ProducerID = m_Manager.m_producerID;
			// The AppSettings indexer returns null when the key is absent, and that null then
			// replaces the default of 111.
			m_Config = System.Configuration.ConfigurationSettings.AppSettings["ContactID"];
			return true;
			
		}

		/// <summary>
		/// Blocks the calling thread until the connect callback signals allDone. With an empty ip
		/// or port it returns at once without touching the socket.
		/// </summary>
		public void ConnectToAdminServer()
		{
			try
			{
			
				//make sure ip and port are filled in
				if (!adminServerIP.Equals(string.Empty) && !adminServerPort.Equals(string.Empty))
				{

					//Start up our socket and ip/port
						
					//Create the socket, closing the one it replaces
					if (m_clientSocket != null)
						m_clientSocket.Close();
					// An IPv4 TCP socket; the address family is fixed here whatever text
					// adminServerIP holds.
					m_clientSocket = new Socket(AddressFamily.InterNetwork,
						SocketType.Stream,ProtocolType.Tcp);

					//Adress init for connection
					IPAddress ipAddress = IPAddress.Parse(adminServerIP);
					// Convert.ToInt32 throws FormatException on non-numeric text, and
					// IPAddress.Parse throws FormatException on a bad address; neither is a
					// SocketException, so neither is caught by this method.
					int nPortNumber = Convert.ToInt32(adminServerPort);

					//Create IPEndpoint
					IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, nPortNumber);

					//Reset ManualResetEvent since it is signalled.
					allDone.Reset();

					//Establish connection to server
					m_clientSocket.BeginConnect(ipEndPoint,new AsyncCallback(onJalbebexConnect), m_clientSocket);

					// Shows the wait cursor while the calling thread blocks below.
					Cursor.Current = Cursors.WaitCursor;

					//now wait
					allDone.WaitOne();

				}


			}
			catch (SocketException se)
			{
				// Only SocketException lands here, for instance when BeginConnect itself throws; a
				// connect that fails later surfaces in onJalbebexConnect instead.
				MessageBox.Show("\nConnection failed, is the server running?\n" + se.Message);
			}

		}

		/// <summary>
		/// Runs on a thread pool thread when the connect completes. On success it wires both
		/// packets to the socket, sends the id, posts the first receive and starts the timers. Any
		/// exception from EndConnect or from that setup releases the waiting caller, tears the
		/// connection down and shows an error box.
		/// </summary>
		public void onJalbebexConnect(IAsyncResult asyn)
		{
			// The socket passed as state to BeginConnect.
			Socket client = (Socket)asyn.AsyncState;

			try
			{

				// Throws if the connect failed, which jumps to the catch below.
				client.EndConnect(asyn);

				// Released before the setup below, so the caller in ConnectToAdminServer may
				// return while the packets and first send are still being prepared on this thread.
				allDone.Set();

				if (m_clientSocket.Connected)
				{

					// Create data packets
					rcvSocPkt = new adminPacket(RCVBUFFERBYTES);
					// OnDataReceived later reads and, on a zero byte read, closes the connection
					// through rcvSocPkt.thisSocket.
					rcvSocPkt.thisSocket = m_clientSocket;

					sndSocPkt = new adminPacket(SENDBUFFERBYTES);
					sndSocPkt.thisSocket = m_clientSocket;

					// First message on every new connection, carrying m_ProducerID.
					sendMyId(); 

					// Waiting for data
					WaitForData();

					// Start the timers
					StartTimers();
				}
			}
			catch (Exception)
			{
				
				//Unblock the thread
				allDone.Set();
				// Closes the socket and replaces the timers, so m_clientSocket is null and the
				// next request method calls ConnectToAdminServer.
				DestroyResources();
				MessageBox.Show("Unable To Connect - Please make sure you are using the correct server address and the server is up and running.", "Error");

			}

		}

		/// <summary>
		/// Posts one asynchronous receive into rcvSocPkt, which onJalbebexConnect creates before
		/// its first call. OnDataReceived calls this again after each handled message so a receive
		/// stays outstanding.
		/// </summary>
		public void WaitForData()
		{
			
			try
			{
				if  (m_pfnCallBack == null) 
				{
					m_pfnCallBack = new AsyncCallback(OnDataReceived);
				}
				
				// clear the buffer
				Array.Clear(rcvSocPkt.dataBuffer,0,rcvSocPkt.dataBuffer.Length);
				// start the asynchronous call
				m_result = m_clientSocket.BeginReceive(rcvSocPkt.dataBuffer, 0, rcvSocPkt.dataBuffer.Length, SocketFlags.None, m_pfnCallBack, rcvSocPkt);
				
			}
			catch(SocketException)
			{
				/*Socket exception we ignore this as the client read must still be blocking. 
				This happens when the user presses the X on the GUI form and shuts down all 
				the forms whilst we are still waiting for a call back message from the 
				socket server*/
			}
			
		}

		public bool IsSocketConnected()
		{
			
			// Connected reports the state as of the last socket operation, so a peer that went
			// away may still read as connected until a send or receive fails.
			return (m_clientSocket != null) && m_clientSocket.Connected;
		}

		/// <summary>
		/// Called after each successful connect. The -= before += keeps a single handler per timer
		/// however often this runs, and the two direct requests fetch both lists at once instead of
		/// after a full interval.
		/// </summary>
		public void StartTimers()
		{
				
			if (refreshEnabled)
			{
				// Create Events, once however often the timers start
				roomListTimer.Elapsed -= new ElapsedEventHandler(getRoomList);
				roomListTimer.Elapsed += new ElapsedEventHandler(getRoomList);
				// Each timer then raises Elapsed on a thread pool thread every TimerFrequency
				// milliseconds.
				roomListTimer.Interval = TimerFrequency;
				roomListTimer.Start();

				eventUserListTimer.Elapsed -= new ElapsedEventHandler(geteventUserList);
				eventUserListTimer.Elapsed += new ElapsedEventHandler(geteventUserList);
				eventUserListTimer.Interval = TimerFrequency;
				eventUserListTimer.Start();
			}

			// Sent regardless of refreshEnabled, so every connect refreshes both lists once.
			requestRoomList();
			requestEventUserList();

		}

		/// <summary>
		/// The timers keep their handlers and interval; a later StartTimers restarts them only if
		/// refreshEnabled has been set true again.
		/// </summary>
		public void PauseTimers()
		{
			roomListTimer.Stop();
			eventUserListTimer.Stop();
			refreshEnabled = false;
		}
			
		/// <summary>
		/// Called on connect failure; afterwards the client is ready for a fresh
		/// ConnectToAdminServer.
		/// </summary>
		public void DestroyResources()
		{

			if (roomListTimer != null)
			{
				roomListTimer.Stop();
				// Close disposes the timer, so a fresh one takes its place for StartTimers to
				// configure.
				roomListTimer.Close();
				// a later connect starts the timers again
				roomListTimer = new System.Timers.Timer();
			}

			if (eventUserListTimer != null)
			{
				eventUserListTimer.Stop();
				eventUserListTimer.Close();
				eventUserListTimer = new System.Timers.Timer();
			}

			if (m_clientSocket != null)
			{
				m_clientSocket.Close();
				// Null makes IsSocketConnected return false and sends the next request method to
				// its connect branch.
				m_clientSocket = null;
			}
		}
			
		/// <summary>
		/// Elapsed handler of roomListTimer; it runs on a thread pool thread, so the one second
		/// sleep in requestRoomList blocks only that thread.
		/// </summary>
		public void getRoomList(System.Object source, ElapsedEventArgs e)
		{
			requestRoomList();
					
		}



		/// <summary>
		/// Elapsed handler of eventUserListTimer, sending an event user list request on each tick.
		/// </summary>
		public void geteventUserList(System.Object source, ElapsedEventArgs e)
		{
			requestEventUserList();
					
		}
		

		/// <summary>
		/// Completion callback shared by every BeginSend; it reads nothing from the result.
		/// </summary>
		public void onDataSent(IAsyncResult asyn)
		{
			
		}
		
		/// <summary>
		/// Handles one completed receive. A zero byte read closes the socket and posts no further
		/// receive; otherwise the reply type picks which window list to refill and a new receive is
		/// posted. Types other than 100, 101 and 102 are read and dropped.
		/// </summary>
		public void OnDataReceived(IAsyncResult asyn)
		{
			
			try
			{
				// The packet given to BeginReceive, so its buffer holds the bytes just read, with
				// zeros after them from the clear in WaitForData.
				adminPacket theSockId = (adminPacket)asyn.AsyncState;
				if (theSockId.thisSocket.EndReceive(asyn) == 0)
				{
					// the server closed the connection: the next request connects again
					theSockId.thisSocket.Close();
					return;
				}
				// The type is read from the whole buffer, so each receive is handled as one
				// complete reply.
				string messageType = m_MessageFactory.getMessageType(theSockId.dataBuffer);
				// The window's lists are filled on the window's own thread.

				switch(messageType)
				{
						
					case "100":  // a room list message
						// With no main window the list is dropped, but receiving goes on.
						if (m_Manager.M_MainWindow != null)
						{
							// The list is parsed inside the delegate; because Invoke waits for it,
							// the next WaitForData cannot clear the buffer before the list is
							// built.
							m_Manager.M_MainWindow.Invoke((MethodInvoker)delegate { m_Manager.M_MainWindow.UpdateRoomList(m_MessageFactory.getRoomList(theSockId.dataBuffer)); });
						}
						break;

					case "101": // the user's room list message
						if (m_Manager.M_MainWindow != null)
						{
							// Same pattern as the room list, for the users of one room asked for
							// through requestUsersList.
							m_Manager.M_MainWindow.Invoke((MethodInvoker)delegate { m_Manager.M_MainWindow.UpdateUserList(m_MessageFactory.getUserList(theSockId.dataBuffer)); });
						}
						break;

					case "102": // an event user list message
						if (m_Manager.M_MainWindow != null)
						{
							// Same pattern for the event user list, which eventUserListTimer
							// requests repeatedly.
							m_Manager.M_MainWindow.Invoke((MethodInvoker)delegate { m_Manager.M_MainWindow.UpdateEventUserList(m_MessageFactory.getEventUserList(theSockId.dataBuffer)); });
						}
						break;


				}

				// Posts the next receive for every message type, unknown ones included.
				WaitForData();

			}
			catch (ObjectDisposedException)
			{
				// Raised when the socket was closed while this receive was pending, such as after
				// DestroyResources; the note goes to an attached debugger and no new receive is
				// posted.
				System.Diagnostics.Debugger.Log(0,"1","\nOnDataReceived: Socket has been closed\n");
			}
			catch(SocketException)
			{
			}

		}

		/// <summary>
		/// Every request method follows this pattern: with no socket it connects and sends nothing,
		/// with a closed socket it reconnects, otherwise it builds the XML, encodes it as ASCII and
		/// starts an asynchronous send of that byte array, with sndSocPkt passed only as callback
		/// state. This one waits one second first and, unlike the others, still sends after a
		/// reconnect. All exceptions are swallowed.
		/// </summary>
		public void requestRoomList()
		{
			
			try
			{
				if (m_clientSocket != null)
				{
						
					// Blocks the calling thread for one second before each room list request,
					// whether a timer or a caller started it.
					Thread.Sleep(1000);

					if (!m_clientSocket.Connected)
					{
						// ConnectToAdminServer blocks until the connect completes and replaces
						// m_clientSocket, so the send below goes out on the new socket.
						ConnectToAdminServer();
					}

					string xmlMsg = m_MessageFactory.createRoomListRequest(m_ProducerID);
					// ASCII gives one byte per character, so the array length equals the string
					// length; characters outside ASCII are encoded as question marks.
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					// With no socket, a connect is made but this request is not sent.
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Returns right after a reconnect, so the list arrives only when the next timer tick or
		/// call sends the request again.
		/// </summary>
		public void requestEventUserList()
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

					string xmlMsg = m_MessageFactory.createEventUserListRequest(m_ProducerID);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception) 
			{
			}

		}
		


		/// <summary>
		/// A null lookupRoom throws when its ClientKey is read, and the catch-all below drops the
		/// request.
		/// </summary>
		public void requestUsersList(chatRoom lookupRoom)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

					// Only the room's ClientKey identifies the room in this request.
					string xmlMsg = m_MessageFactory.createUserListRequest(m_ProducerID, lookupRoom.ClientKey);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// The name goes into the request as given, without EscapeXml.
		/// </summary>
		public void requestUserChatToggle(string name)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

					string xmlMsg = m_MessageFactory.requestUserChatToggle(m_ProducerID, name);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}


		/// <summary>
		/// Sends one message to all users; only msg passes through EscapeXml before the factory
		/// places it in the XML.
		/// </summary>
		public void createBroadcastMessage(string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);

					// For example, Tom & "Jerry" reaches the factory as Tom &amp;
					// &quot;Jerry&quot;.
					string xmlMsg = m_MessageFactory.createBroadcastMessage(m_ProducerID, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception) 
			{
			}

		}

		/// <summary>
		/// msg is escaped but name is not, so name reaches the factory unchanged.
		/// </summary>
		public void createUserMessage(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);
					
					string xmlMsg = m_MessageFactory.createUserMessage(m_ProducerID, name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Same send pattern as createUserMessage, built by createEventUserMessage for a named
		/// event user.
		/// </summary>
		public void createEventUserMessage(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);
					
					string xmlMsg = m_MessageFactory.createEventUserMessage(m_ProducerID, name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}


		/// <summary>
		/// Sends a warning to all users with an escaped body; it returns without sending when it
		/// had to reconnect.
		/// </summary>
		public void createBroadcastWarning(string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);
					
					string xmlMsg = m_MessageFactory.createBroadcastWarning(m_ProducerID,msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Warning to one named user; the body is escaped, the name is not.
		/// </summary>
		public void createUserWarning(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);
					
					string xmlMsg = m_MessageFactory.createUserWarning(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}
		
					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Warning to one named event user, built by createEventUserWarning.
		/// </summary>
		public void createEventUserWarning(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);
					
					string xmlMsg = m_MessageFactory.createEventUserWarning(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}
		
					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// The reason text is escaped; the name picks the event user to kick.
		/// </summary>
		public void createEventUserKick(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);

					string xmlMsg = m_MessageFactory.createEventUserKick(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Same shape as createEventUserKick, built by createEventUserBan.
		/// </summary>
		public void createEventUserBan(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}


                    //Escape and convert XML characters
                    msg = EscapeXml(msg);

					string xmlMsg = m_MessageFactory.createEventUserBan(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Kick for a chat user; the reason text is escaped, the name is not.
		/// </summary>
		public void createChatUserKick(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);

					
					string xmlMsg = m_MessageFactory.createChatUserKick(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Same shape as createChatUserKick, built by createChatUserBan.
		/// </summary>
		public void createChatUserBan(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);

					
					string xmlMsg = m_MessageFactory.createChatUserBan(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}

		/// <summary>
		/// Here name is passed to createRoomMessage alongside the escaped text.
		/// </summary>
		public void createRoomMessage(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);

					
					string xmlMsg = m_MessageFactory.createRoomMessage(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						 m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception) 
			{
			}

		}

		/// <summary>
		/// Same shape as createRoomMessage, built by createRoomWarning.
		/// </summary>
		public void createRoomWarning(string name, string msg)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

                    //Escape and convert XML characters
                    msg = EscapeXml(msg);

					
					string xmlMsg = m_MessageFactory.createRoomWarning(m_ProducerID,name, msg);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception) 
			{
			}

		}

		/// <summary>
		/// The whole chatRoom goes to createNewRoomRequest; no field of it is escaped here.
		/// </summary>
		public void createNewRoom(chatRoom newRoom)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

					string xmlMsg = m_MessageFactory.createNewRoomRequest(m_ProducerID, newRoom);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception) 
			{
			}

		}



		/// <summary>
		/// Same as createNewRoom but built by createModifyRoomRequest.
		/// </summary>
		public void modifyRoom(chatRoom newRoom)
		{
			
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

					string xmlMsg = m_MessageFactory.createModifyRoomRequest(m_ProducerID, newRoom);
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception) 
			{
			}

		}

		/// <summary>
		/// Called from onJalbebexConnect right after each connect; the XML is built here rather
		/// than by MessageFactory.
		/// </summary>
		public void sendMyId()
		{
			  
			try
			{
				if (m_clientSocket != null)
				{

					if (!m_clientSocket.Connected)
					{
						ConnectToAdminServer();
						return;
					}

				
					// With a producer id of P1 this reads <admin type="000" id="P1"/>, 27
					// characters and so 27 bytes; the id is not escaped.
					string xmlMsg = "<admin type=\"000\" id=\"" + m_ProducerID + "\"/>";
					byte[] byData = new byte[xmlMsg.Length];
					Encoding.ASCII.GetBytes(xmlMsg,0,xmlMsg.Length,byData,0);

					// create the asynchronous call back
					if(m_pfnCallBack2 == null)
					{
						m_pfnCallBack2 = new AsyncCallback(onDataSent);
					}

					// clear our send buffer
					Array.Clear(sndSocPkt.dataBuffer,0,sndSocPkt.dataBuffer.Length);

					// start the send
					m_clientSocket.BeginSend(byData,0,byData.Length,SocketFlags.None,m_pfnCallBack2,sndSocPkt);


				}
				else
				{
					ConnectToAdminServer();
				}
			}
			catch (System.Exception)
			{
			}

		}
	
		/// <summary>
		/// Empty until loginUser has run.
		/// </summary>
		public string M_ProducerID
		{
			get
			{
				return m_ProducerID;
			}
		}

		/// <summary>
		/// 111 until loginUser replaces it with the ContactID setting, which may be null.
		/// </summary>
		public string M_Config
		{
			get
			{
				return m_Config;
			}
		}

        /// <summary>
        /// &amp; is replaced first so the ampersands inside entities added by later steps stay
        /// intact: a&lt;b&amp;c becomes a&lt;b&amp;amp;c and then a&amp;lt;b&amp;amp;c. A null msg
        /// throws, which the calling request method swallows.
        /// </summary>
        private string EscapeXml(string msg)
        {
            msg = msg.Replace("&", ESCAPE_AMP);
            msg = msg.Replace("'", ESCAPE_APOS);
            msg = msg.Replace("\"", ESCAPE_QUOT);
            msg = msg.Replace("<", ESCAPE_LT);
            msg = msg.Replace(">", ESCAPE_GT);

            return msg;
        }

	}
}
