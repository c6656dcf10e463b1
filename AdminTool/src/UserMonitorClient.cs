/*
 * Connects to an admin server over TCP to watch one user's messages and show them in a window's
 * list box. ConnectToAdminServer starts an asynchronous connect. On success, onJalbebexConnect
 * sends a monitor-user request and starts the receive loop. OnDataReceived appends ASCII text to
 * m_Received, pulls out complete elements with nextElement, and parses each one as XML. It adds
 * each element's msg attribute to the list box on the window's thread, then posts the next
 * receive. The request methods share one pattern: if the socket is missing or not connected they
 * start a reconnect and drop the request, and otherwise they build a message and send it
 * asynchronously.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Text;
using ChatSrv;
using System.Xml;

namespace AdminTool
{
	public class UserMonitorClient
	{
		public string adminServerIP = "";
        public string adminServerPort = "";
        /// <summary>
        /// Holds the IAsyncResult of the most recent BeginReceive.
        /// </summary>
        private IAsyncResult m_result;
		private AsyncCallback m_pfnCallBack ;
		private AsyncCallback m_pfnCallBack2 ;
		private Socket m_clientSocket ;
        private AdminToolManager m_Manager;
        private byte[] m_dataBuffer = new byte[10];
        private MessageFactory m_MessageFactory = new MessageFactory();
        /// <summary>
        /// Every request carries this ID. It is set from the manager in the constructor and
        /// replaced by loginUser.
        /// </summary>
        private string m_ProducerID = ""; 
        UserMonitor myWindow;
        string m_UserName = "";
        // what has been received and not yet shown
        string m_Received = "";


		/// <summary>
		/// The constructor reads manager.m_CurrentUser.M_Client, so the manager must already have a
		/// current user with a client.
		/// </summary>
		public UserMonitorClient(string ip, string port, AdminToolManager manager, string name, UserMonitor window)
		{
            m_Manager = manager;
			adminServerIP = ip;
			adminServerPort = port;
			m_UserName = name;
			myWindow = window;
			m_ProducerID = m_Manager.m_CurrentUser.M_Client.M_ProducerID;
		}

		public bool loginUser(string username, string password)
		{
			// Replaces the producer ID taken in the constructor with a fixed value and returns
			// true without using username or password.
			m_ProducerID = "10102";

			return true;
		}

		public void ConnectToAdminServer()
		{
			try
			{
				// Create the socket instance, closing the one it replaces
				if (m_clientSocket != null)
					m_clientSocket.Close();
				// Each call makes a fresh socket, and the connect callback receives this instance
				// as its state.
				m_clientSocket = new Socket ( AddressFamily.InterNetwork, SocketType.Stream,ProtocolType.Tcp );

				// Cet the remote IP address
				IPAddress ip = IPAddress.Parse (adminServerIP);
				// Only SocketException is caught, so a malformed address or port throws
				// FormatException to the caller.
				int iPortNo = System.Convert.ToInt32 (adminServerPort);
				// Create the end point 
				IPEndPoint ipEnd = new IPEndPoint ( ip,iPortNo);
				// Connect to the remote host
				m_clientSocket.BeginConnect(ipEnd, new AsyncCallback(onJalbebexConnect), m_clientSocket);

            }
			catch(SocketException se)
			{
				MessageBox.Show("\nConnection failed, is the server running?\n" + se.Message);
			}
		}
		/// <summary>
		/// Runs on a thread-pool thread when the connect completes, so the error message box is
		/// shown from that thread.
		/// </summary>
		public void onJalbebexConnect(IAsyncResult asyn)
		{
			Socket s = (Socket)asyn.AsyncState;
			try
			{
				s.EndConnect(asyn);
			}
			catch(SocketException)
			{
				MessageBox.Show("Unable To Connect - Please make sure you are using the correct server address and the server is up and running.", "Error");
				return;
			}
			// The monitor request is sent before the first receive is posted, and it is sent only
			// after a successful connect.
			if(m_clientSocket.Connected)
			{
				createMonitorUserRequest();
	            WaitForData();
            }

		}

        /// <summary>
        /// Each call posts exactly one receive with a new adminPacket and its own 1024-byte buffer,
        /// so a single read returns at most 1024 bytes. The callback delegate is created once and
        /// reused.
        /// </summary>
        public void WaitForData()
		{
			try
			{
				if  ( m_pfnCallBack == null ) 
				{
					m_pfnCallBack = new AsyncCallback (OnDataReceived);
				}
				adminPacket theSocPkt = new adminPacket ();
				theSocPkt.thisSocket = m_clientSocket;
				// Start listening to the data asynchronously
				m_result = m_clientSocket.BeginReceive (
				theSocPkt.dataBuffer ,
					0,theSocPkt.dataBuffer.Length,
					SocketFlags.None,
					m_pfnCallBack ,
					theSocPkt
					);
			}
			catch(SocketException)
			{
			}
		}

		/// <summary>
		/// Completion callback shared by every BeginSend; it does nothing with the result.
		/// </summary>
		public void onDataSent(IAsyncResult asyn)
        {
			
		}

		/// <summary>
		/// Runs when a posted receive completes. The next receive is posted only at the end, so at
		/// most one receive is outstanding at a time.
		/// </summary>
		public void OnDataReceived(IAsyncResult asyn)
		{
			try
			{
				adminPacket theSockId = (adminPacket)asyn.AsyncState ;
				int iRx  = theSockId.thisSocket.EndReceive (asyn);
				// Zero bytes: the server closed the connection
				if (iRx == 0)
					return;

				// A read may hold part of a message or several; each whole one is shown
				m_Received += System.Text.Encoding.ASCII.GetString(theSockId.dataBuffer,0,iRx);
				string receivedMessage;
				// m_Received is passed to nextElement by reference, and the loop ends when it
				// returns an empty string. Text that nextElement leaves in m_Received waits for
				// later reads.
				while ((receivedMessage = AdminSrv.adminUser.nextElement(ref m_Received)).Length > 0)
				{
					XmlDocument doc = new XmlDocument();		
					// Only ObjectDisposedException and SocketException are caught below. An
					// XmlException from a malformed element, or an exception from a missing msg
					// attribute, therefore leaves the method without reaching WaitForData, and no
					// further receive is posted.
					doc.LoadXml(receivedMessage);

					// The list box is filled on the window's own thread
					myWindow.Invoke((MethodInvoker)delegate { myWindow.userMessageListBox.Items.Add(doc.FirstChild.Attributes["msg"].Value.ToString()); });
				}
				// Continue the waiting for data on the Socket
				WaitForData();
			}
			catch (ObjectDisposedException )
			{
				// Closing the socket, for example in DisconnectFromSocketServer, makes the pending
				// receive end here.
				System.Diagnostics.Debugger.Log(0,"1","\nOnDataReceived: Socket has been closed\n");
			}
			catch (SocketException)
			{
            }
		}

		/// <summary>
		/// Asks the server for the room list.
		/// </summary>
		public void requestRoomList()
		{
            try
            {
                if (m_clientSocket != null)
                {
                    // not connect
                    if (!m_clientSocket.Connected)
                    {
                        // Starting a reconnect does not queue this request. After connecting, only
                        // the monitor request is sent, so the caller must ask again.
                        ConnectToAdminServer();
                        return;
                    }

                    // Request room list
                    string sMsg = m_MessageFactory.createRoomListRequest(m_ProducerID);
                    // Convert to byte array and send it.
                    Byte[] byData = Encoding.ASCII.GetBytes(sMsg.ToCharArray(), 0, sMsg.Length);

                    if (m_pfnCallBack2 == null)
                    {
                        m_pfnCallBack2 = new AsyncCallback(onDataSent);
                    }
                    adminPacket theSocPkt = new adminPacket();
                    theSocPkt.thisSocket = m_clientSocket;
                    m_clientSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None, m_pfnCallBack2, theSocPkt);
                }
                else
                {
                    ConnectToAdminServer();
                    return;
                }
            }
			catch(Exception)
			{}
		}
        /// <summary>
        /// Same pattern as requestRoomList, for the event user list.
        /// </summary>
        public void requestEventUserList()
        {
            try
            {
                if (m_clientSocket != null)
                {
                    // not connect
                    if (!m_clientSocket.Connected)
                    {
                        ConnectToAdminServer();
                        return;
                    }

                    // Request event user list
                    string sMsg = m_MessageFactory.createEventUserListRequest(m_ProducerID);
                    // Convert to byte array and send it.
                    Byte[] byData = Encoding.ASCII.GetBytes(sMsg.ToCharArray(), 0, sMsg.Length);

                    if (m_pfnCallBack2 == null)
                    {
                        m_pfnCallBack2 = new AsyncCallback(onDataSent);
                    }
                    adminPacket theSocPkt = new adminPacket();
                    theSocPkt.thisSocket = m_clientSocket;
                    m_clientSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None, m_pfnCallBack2, theSocPkt);
                }
                else
                {
                    ConnectToAdminServer();
                    return;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// A null lookupRoom throws when ClientKey is read, and the catch below swallows that
        /// exception.
        /// </summary>
        public void requestUsersList(chatRoom lookupRoom)
        {
            try
            {
                if (m_clientSocket != null)
                {
                    // not connect
                    if (!m_clientSocket.Connected)
                    {
                        ConnectToAdminServer();
                        return;
                    }

                    // Request user list of the room
                    string sMsg = m_MessageFactory.createUserListRequest(m_ProducerID, lookupRoom.ClientKey);
                    // Convert to byte array and send it.
                    Byte[] byData = Encoding.ASCII.GetBytes(sMsg.ToCharArray(), 0, sMsg.Length);

                    if (m_pfnCallBack2 == null)
                    {
                        m_pfnCallBack2 = new AsyncCallback(onDataSent);
                    }
                    adminPacket theSocPkt = new adminPacket();
                    theSocPkt.thisSocket = m_clientSocket;
                    m_clientSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None, m_pfnCallBack2, theSocPkt);
                }
                else
                {
                    ConnectToAdminServer();
                    return;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Also called from the connect callback, and asks the server to monitor m_UserName.
        /// </summary>
        public void createMonitorUserRequest()
        {
            try
            {
                if (m_clientSocket != null)
                {
                    // not connect
                    if (!m_clientSocket.Connected)
                    {
                        ConnectToAdminServer();
                        return;
                    }

                    // Request monitoring of the user
                    string sMsg = m_MessageFactory.createMonitorUserRequest(m_ProducerID,m_UserName);
                    // Convert to byte array and send it.
                    Byte[] byData = Encoding.ASCII.GetBytes(sMsg.ToCharArray(), 0, sMsg.Length);

                    if (m_pfnCallBack2 == null)
                    {
                        m_pfnCallBack2 = new AsyncCallback(onDataSent);
                    }
                    adminPacket theSocPkt = new adminPacket();
                    theSocPkt.thisSocket = m_clientSocket;
                    m_clientSocket.BeginSend(byData, 0, byData.Length, SocketFlags.None, m_pfnCallBack2, theSocPkt);
                }
                else
                {
                    ConnectToAdminServer();
                    return;
                }
            }
            catch (Exception)
            { }
        }
		public void sendMyId()
		{
			try
			{
				if (m_clientSocket != null)
				{
					// not connect
					if (!m_clientSocket.Connected) 
					{
						ConnectToAdminServer();
						return;
					}
                    // Unlike the other requests, this message is built inline rather than by
                    // MessageFactory. For ID 10102 it reads <admin type="000" id="10102"/>.
                    string sMsg = "<admin type=\"000\"" + " id=\"" + m_ProducerID + "\"/>";
					// Convert to byte array and send it.
					Byte[] byData = Encoding.ASCII.GetBytes(sMsg.ToCharArray(), 0, sMsg.Length);

					if(m_pfnCallBack2 == null )
					{
						m_pfnCallBack2 = new AsyncCallback (onDataSent);
					}
					adminPacket theSocPkt = new adminPacket ();
					theSocPkt.thisSocket = m_clientSocket;
					m_clientSocket.BeginSend (
						byData, 0, byData.Length,
						SocketFlags.None,
						m_pfnCallBack2,
						theSocPkt);

					
				}
				else
				{
					ConnectToAdminServer();
					return;
				}
				
			}
			catch(Exception)
			{

			}
		}
        /// <summary>
        /// Shutdown on a socket that is not connected throws SocketException, which shows the
        /// message box. The socket is still closed in the finally block.
        /// </summary>
        public void DisconnectFromSocketServer()
		{
			try
			{
				// Close the socket if it is still open
				m_clientSocket.Shutdown(SocketShutdown.Both);
			}
			catch(SocketException se)
			{
				MessageBox.Show("\nConnection failed, is the server running?\n" + se.Message);
			}
			finally
			{
				// closed whether or not the shutdown worked
				m_clientSocket.Close();
			}
        }
        /// <summary>
        /// State object for each async operation, pairing the socket with the buffer that a receive
        /// fills.
        /// </summary>
        public class adminPacket
        {
            public Socket thisSocket;
            public byte[] dataBuffer = new byte[1024];
        }
    }

}     
