/*
 * Keeps one TCP connection to the admin server for a single room and shows that room's chat lines
 * in a RoomMonitor window. ConnectToAdminServer starts an asynchronous connect and blocks on the
 * shared allDone event until onJalbebexConnect signals it; that callback builds the receive and
 * send packets, sends the monitor request for the room and starts the first receive. Each
 * completed receive is checked for a 555 chat element and appended to the window's text box unless
 * paused, then a new receive starts, so at most one read is pending. RemoveMonitorRoomRequest
 * sends the 667 request for the same room, and DestroyResources closes the socket.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using System.Drawing;

namespace AdminTool
{
    public class RoomMonitorClient
    {
        /// <summary>
        /// Each receive reads at most 1024 bytes, and each read is handled as one complete message.
        /// </summary>
        private const uint RCVBUFFERBYTES = 1024;
        private const uint SENDBUFFERBYTES = 1024;
        /// <summary>
        /// Static, so every instance shares one event: a connect finishing in any client releases
        /// whichever thread is waiting.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);
        private IAsyncResult m_result;
        private AsyncCallback m_pfnCallBack;
        private AsyncCallback m_pfnCallBack2;
        private Socket m_clientSocket;
        private AdminToolManager m_Manager;
        private RoomMonitor myWindow;
        private adminPacket rcvSocPkt;
        private adminPacket sndSocPkt;
        private byte[] m_dataBuffer = new byte[10];        
        public string adminServerIP = "";
        public string adminServerPort = "";
        private MessageFactory m_MessageFactory = new MessageFactory();
        private string m_ProducerID = "";
        private string m_RoomName="";
        private string formattedMessages = "";

        // constructor
        public RoomMonitorClient(string ip, string port, AdminToolManager manager, string name,RoomMonitor window)
        {
            m_Manager = manager;
            adminServerIP = ip;
            adminServerPort = port;
            m_RoomName = name;
            myWindow = window;
            // m_CurrentUser and its client must already be set, or this throws; the producer id is
            // copied once, here.
            m_ProducerID = m_Manager.m_CurrentUser.M_Client.M_ProducerID;
           
        }

        public void ConnectToAdminServer()
        {
            try
            {
                // create the socket, closing the one it replaces
                if (m_clientSocket != null)
                    m_clientSocket.Close();
                m_clientSocket = new Socket(AddressFamily.InterNetwork,
                                            SocketType.Stream,
                                            ProtocolType.Tcp);

                // A malformed address throws FormatException, and so does a non-numeric port;
                // neither is a SocketException, so both leave this method to the caller.
                IPAddress ipAddress = IPAddress.Parse(adminServerIP);

                int iPortNo = System.Convert.ToInt32(adminServerPort);
                IPEndPoint ipEnd = new IPEndPoint(ipAddress, iPortNo);
                // connect to remote server
                allDone.Reset();
                m_clientSocket.BeginConnect(ipEnd, new
                                        System.AsyncCallback(onJalbebexConnect), m_clientSocket);
                Cursor.Current = Cursors.WaitCursor;
                // Blocks the calling thread until the callback sets the event, whether the connect
                // worked or failed; the wait cursor is set just before.
                allDone.WaitOne();
            }
            catch (SocketException se)
            {
                MessageBox.Show("\nConnection failed, is the server running?\n" + se.Message);
            }
        }

        public void onJalbebexConnect(IAsyncResult asyn)
        {
            Socket handler = (Socket) asyn.AsyncState;
            try
            {
                handler.EndConnect(asyn);
                // Set right after EndConnect so the blocked caller resumes; the setup below then
                // runs on the callback's thread.
                allDone.Set();
                if (m_clientSocket.Connected)
                {
                    rcvSocPkt = new adminPacket(RCVBUFFERBYTES);
                    rcvSocPkt.thisSocket = m_clientSocket;
                    sndSocPkt = new adminPacket(SENDBUFFERBYTES);
                    sndSocPkt.thisSocket = m_clientSocket;
                    // Order matters: the packets must exist before the request, which clears the
                    // send packet's buffer, and before WaitForData, which reads into the receive
                    // packet.
                    createMonitorRoomRequest();
                    WaitForData();
                }

            }
            catch (System.Exception)
            {
                // A failed connect also sets the event, so the waiting caller is released before
                // the error is shown.
                allDone.Set();
                System.Windows.Forms.MessageBox.Show(
                    "Unable To Connect - Please make sure you are using the correct server address and the server is up and running.", "Error");
            }

        }

        public void createMonitorRoomRequest()
        {
            try
            {
                // With no socket or a dropped one, this only reconnects; the connect callback then
                // calls this method again, and that call sends the request.
                if (null != m_clientSocket)
                {
                    if (!m_clientSocket.Connected)
                    {
                        ConnectToAdminServer();
                        return;
                    }
                    // The id is the producer id, "@", then the login session id: producer p1 with
                    // session s gives p1@s.
                    string toSend = m_MessageFactory.createMonitorRoomRequest(m_ProducerID + "@" + m_Manager.loginSessionId, m_RoomName);
                    
                    // One byte per character matches ASCII; any character outside ASCII is sent as
                    // '?'.
                    byte[] bytes = new byte[toSend.Length];
                    System.Text.Encoding.ASCII.GetBytes(toSend, 0, toSend.Length, bytes, 0);
                    
                    if (m_pfnCallBack2 == null)
                    {
                        m_pfnCallBack2 = new AsyncCallback(onDataSent);
                    }
                    Array.Clear(this.sndSocPkt.dataBuffer, 0, this.sndSocPkt.dataBuffer.Length);
                    // The bytes sent come from the local array; sndSocPkt is only the state handed
                    // to onDataSent.
                    m_clientSocket.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, m_pfnCallBack2, sndSocPkt);
                }
                else
                {
                    ConnectToAdminServer();
                    return;
                }
            }
            catch (Exception)
            {
            }
        }
        public void RemoveMonitorRoomRequest()
        {
            try
            {
                if (null != m_clientSocket)
                {
                    // On this reconnect path the connect callback sends the monitor request, not
                    // this one, so no 667 message goes out for this call.
                    if (!m_clientSocket.Connected)
                    {
                        ConnectToAdminServer();
                        return;
                    }
                    string toSend = m_MessageFactory.removeMonitorRoomRequest(m_ProducerID + "@" + m_Manager.loginSessionId, m_RoomName);
                    
                    byte[] bytes = new byte[toSend.Length];
                    System.Text.Encoding.ASCII.GetBytes(toSend, 0, toSend.Length, bytes, 0);
                    
                    if (m_pfnCallBack2 == null)
                    {
                        m_pfnCallBack2 = new AsyncCallback(onDataSent);
                    }
                    Array.Clear(this.sndSocPkt.dataBuffer, 0, this.sndSocPkt.dataBuffer.Length);
                    m_clientSocket.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, m_pfnCallBack2, sndSocPkt);
                }
                else
                {
                    ConnectToAdminServer();
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the buffer and starts one receive; OnDataReceived calls this again after each
        /// message, which keeps reading going. A SocketException here is ignored, and reading then
        /// stops.
        /// </summary>
        public void WaitForData()
        {
            try
            {
                if (m_pfnCallBack == null)
                {
                    m_pfnCallBack = new AsyncCallback(OnDataReceived);
                }
                Array.Clear(rcvSocPkt.dataBuffer, 0, rcvSocPkt.dataBuffer.Length);
                m_result = m_clientSocket.BeginReceive(rcvSocPkt.dataBuffer, 0, rcvSocPkt.dataBuffer.Length, SocketFlags.None, m_pfnCallBack, rcvSocPkt);
            }
            catch (SocketException)
            {
            }
        }


        public void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                adminPacket theSockId = (adminPacket) asyn.AsyncState;
                int iRx = theSockId.thisSocket.EndReceive(asyn);
                // Zero bytes: the server closed the connection, and there is nothing more to read.
                if (iRx == 0)
                    return;
                string response = System.Text.Encoding.ASCII.GetString(theSockId.dataBuffer, 0, iRx);
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                // IndexOf must be above zero, so the match cannot begin the text: <chat type="555"
                // .../> matches at index 1 and passes. Anything else is skipped, and the next read
                // starts.
                if(response.IndexOf("chat type=\"555\"") >0)
				{
                    try
                    {
                        // While Pause is checked, the line is dropped, not queued, and reading
                        // goes on.
                        if (!myWindow.checkBox_Pause.Checked)
                        {
                            xmlDoc.LoadXml(response);
                            // FirstChild must be the chat element with user and msg attributes;
                            // otherwise the exception is swallowed below.
                            string uName = xmlDoc.FirstChild.Attributes["user"].Value.ToString();
                            string msg = xmlDoc.FirstChild.Attributes["msg"].Value.ToString();
                            // The time shown is local time on arrival, not a time sent by the
                            // server.
                            string currDate = System.DateTime.Now.ToShortTimeString();
                            // The window's text box is written on the window's own thread.
                            myWindow.Invoke((MethodInvoker)delegate
                            {
                                myWindow.messagesRichTextBox.SelectionColor = Color.Red;
                                myWindow.messagesRichTextBox.AppendText(uName);
                                myWindow.messagesRichTextBox.AppendText("::");
                                myWindow.messagesRichTextBox.SelectionColor = Color.Blue;
                                myWindow.messagesRichTextBox.AppendText(currDate);
                                myWindow.messagesRichTextBox.AppendText(":: ");
                                myWindow.messagesRichTextBox.SelectionColor = Color.Black;
                                myWindow.messagesRichTextBox.AppendText(msg);
                                myWindow.messagesRichTextBox.AppendText("\r\n");
                                myWindow.messagesRichTextBox.BringToFront();
                                myWindow.messagesRichTextBox.Select();
                                // Moving the caret to the end and scrolling keeps the newest line
                                // in view.
                                myWindow.messagesRichTextBox.SelectionStart = myWindow.messagesRichTextBox.Text.Length;
                                myWindow.messagesRichTextBox.ScrollToCaret();
                            });
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // In finally, so the next read starts even when the line could not be
                        // parsed or shown.
                        WaitForData();
                    }
				}
                else
                {
                    WaitForData();
                }
            }
            catch (ObjectDisposedException)
            {
                // A closed socket, as after DestroyResources, lands here and ends reading with
                // only a debugger log.
                System.Diagnostics.Debugger.Log(0, "1", "\nOnDataReceived: Socket has been closed\n");
            }
            catch (SocketException se)
            {
               // A socket error is shown and ends reading; no new receive is started.
               MessageBox.Show(se.ToString());
            }
            catch (Exception)
            {
                        // Any other error reaching here also stops reading, after this notice is
                        // appended in dark red.
                        myWindow.messagesRichTextBox.SelectionColor = Color.DarkRed;
                        myWindow.messagesRichTextBox.AppendText("**** No More users Left in the room. Room has been destroyed since it was a user created room. Please close this window and watch another room ***");
            }
        }

        /// <summary>
        /// Runs when a send completes and does nothing with the result.
        /// </summary>
        public void onDataSent(IAsyncResult asyn)
        {
        }

        // close the socket connection explicitly
        public void DestroyResources()
        {
            // Setting the field to null makes a later createMonitorRoomRequest reconnect instead
            // of using the closed socket.
            if (null != m_clientSocket)
            {
                m_clientSocket.Close();
                m_clientSocket = null;
            }
        }
    }
}
