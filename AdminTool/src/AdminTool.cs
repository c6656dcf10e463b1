/*
 * Holds the admin tool's shared state and opens its windows: the constructor reads default message
 * texts and the ban address from the application settings, then builds the login page, passing
 * itself so every window reaches the same manager. Later windows are built through the createNew
 * methods, each replacing the reference its matching property returns. The manager also keeps the
 * current user, whose AdminToolUser wraps one AdminClient, and the login session id that room
 * monitoring appends to the producer id. Moderation helpers call external web addresses with a
 * user name, either by GET with the name in the address or by POST with it as the body.
 */
using System;
using System.Net;

namespace AdminTool
{
	public class AdminToolManager
	{	
		private LoginPage             m_LoginPage;
		private MainWindow            m_MainWindow;
		private SendMessage           m_SendMessage;
		private ChatRoomProperties    m_ChatRoomProperties;
        private ChatServerProperties  m_ChatServerProperties;
		private ProducerProperties    m_ProducerProperties;
		private UserMonitor           m_UserMonitor;
		private RoomMonitor           m_RoomMonitor;
		/// <summary>
		/// Set from outside through m_CurrentUser; RoomMonitorClient reads the producer id from
		/// this user's client when it is built, so it must be set first.
		/// </summary>
		private AdminToolUser         m_currentUser;
		private string[]              messageFavorites;
		private  ChatSrv.stringFilter       producerDefaultFilter;
		/// <summary>
		/// Empty until CreateNewSessionId runs; RoomMonitorClient sends it after the producer id
		/// and an "@" in its monitor requests.
		/// </summary>
		public  string                loginSessionId = "";
		/// <summary>
		/// Address and port are kept as text; nothing in this class parses them.
		/// </summary>
		public  string                m_IP = "192.168.2.103";
		public  string                m_Port = "8347";
		/// <summary>
		/// Only banURL is loaded in the constructor; kickURL and warnURL keep their empty values
		/// unless something assigns these public fields.
		/// </summary>
		public  string                banURL="";
		public  string                kickURL="";
		public  string                warnURL="";
		public  string                m_producerID="";
		public  string                defaultChatWarningMessage="";
		public  string                defaultChatKickMessage="";
		public  string                defaultChatBanMessage="";
		public  string                defaultEventMessage="";
		/// <summary>
		/// Action names held as public instance strings, not constants, so any holder of the
		/// manager can change them.
		/// </summary>
		public  string                ACTION_SENDMESSAGE="sendmessage";
		public  string                ACTION_KICK="kick";
		public  string                ACTION_BAN="ban";

		public AdminToolManager()
		{
			// AppSettings returns null for a missing key, so each of these fields is null, not
			// empty, when its key is absent from the configuration.
			defaultChatWarningMessage = System.Configuration.ConfigurationSettings.AppSettings["DefaultChatWarningMessage"];
			defaultChatKickMessage    = System.Configuration.ConfigurationSettings.AppSettings["DefaultChatKickMessage"];
			defaultChatBanMessage     = System.Configuration.ConfigurationSettings.AppSettings["DefaultChatBanMessage"];
			defaultEventMessage     = System.Configuration.ConfigurationSettings.AppSettings["DefaultEventMessage"];
			banURL     = System.Configuration.ConfigurationSettings.AppSettings["BanWebServiceURL"];
			

			// Built last so the login page's constructor already finds the defaults and banURL
			// loaded on the manager it receives.
			m_LoginPage = new LoginPage(this);
		}

		/// <summary>
		/// Each createNew method builds a new window with this manager and stores it, replacing the
		/// previous reference without closing that window here.
		/// </summary>
		public void createNewMainWindow()
		{
			m_MainWindow = new MainWindow(this);
		}
		/// <summary>
		/// The two overloads differ only in what is passed through to SendMessage: a text string or
		/// an event connection.
		/// </summary>
		public void createNewSendMessage(bool isWarning, string selectedText)
		{
			m_SendMessage = new SendMessage(this, isWarning, selectedText);
		}
		public void createNewSendMessage(bool isWarning, FlashServer.UserConnection selectedText)
		{
			m_SendMessage = new SendMessage(this, isWarning, selectedText);
		}
		public void createNewChatRoomProperties(ChatSrv.chatRoom val)
		{
			m_ChatRoomProperties = new ChatRoomProperties(this, val);
		}
		public void createNewProducerProperties()
		{
			m_ProducerProperties = new ProducerProperties(this);
		}

		public void createNewChatServerProperties()
		{
			m_ChatServerProperties = new ChatServerProperties(this);
		}
		public void createNewUserMonitor(ChatSrv.chatUser user, string action)
		{
			m_UserMonitor = new UserMonitor(this, user, action);
		}
		public void createNewRoomMonitor(ChatSrv.chatRoom room)
		{
			m_RoomMonitor = new RoomMonitor(this, room);
		}
		public void CreateNewSessionId()
		{
			DateTime dateandTime = DateTime.UtcNow;
			// UTC month, day, year, hour, minute and second, then the millisecond without padding,
			// so the id is 15 to 17 characters long: millisecond 7 adds "7", millisecond 250 adds
			// "250". Two calls within the same millisecond give the same id.
			loginSessionId = dateandTime.ToString("MMddyyyyHHmmss") + dateandTime.Millisecond.ToString();
		}
		public void SetProducerId(string producerID)
		{
			m_producerID = producerID;
		}

		/// <summary>
		/// Returns true, after showing an error box, when the message contains a '&lt;' or a double
		/// quote; an empty message returns false and a null message throws before the search.
		/// </summary>
		public bool ContainsXMLCharacters(string message)
		{
			if(message.IndexOfAny(new char[] {'<','\"'},0,message.Length)>-1)
			{
				System.Windows.Forms.MessageBox.Show("Invalid characters detected - < and \" are not allowed. Please edit your message and send again", "Error");
				return true;
			}
			return false;
		}
		
		public LoginPage M_LoginPage
		{
			get{return m_LoginPage;}	
		}

		public MainWindow M_MainWindow
		{
			get{return m_MainWindow;}
		}
		
		public SendMessage M_SendMessage
		{
			get{return m_SendMessage;}
		}

		public AdminToolUser m_CurrentUser
		{		
			get{return m_currentUser;}
			set{m_currentUser = value;}		
		}
		
		public ChatRoomProperties M_ChatRoomProperties
		{
			get{return m_ChatRoomProperties;}	
		}

		public ProducerProperties M_ProducerProperties
		{
			get{return m_ProducerProperties;}	
		}

		public ChatServerProperties M_ChatServerProperties
		{
			get{return m_ChatServerProperties;}	
		}

		public string[] MessageFavorites
		{ 	
			get{return messageFavorites;}
			set{messageFavorites = value ;}
		}

		public ChatSrv.stringFilter ProducerDefaultFilter
		{ 	
			get{return producerDefaultFilter;}
			set{producerDefaultFilter = value ;}
		}

		public UserMonitor M_UserMonitor
		{
			get{return m_UserMonitor;}	
		}

		public RoomMonitor M_RoomMonitor
		{
			get{return m_RoomMonitor;}	
		}
		/// <summary>
		/// Issues a GET to the configured address with every "%n" replaced by the URL-encoded user
		/// name; a failure is shown in an error box.
		/// </summary>
		public void sendBanWebService(string name)
		{
			WebClient webClient = new WebClient();
			try
			{
				// Example: the name "a b" becomes "a%20b" before it replaces "%n". If banURL has
				// no "%n", the name is not sent, and a null banURL throws inside the try and ends
				// in the error box.
				webClient.DownloadData(banURL.Replace( "%n", Uri.EscapeDataString(name)));
			}
			catch(Exception ee)
			{
				System.Windows.Forms.MessageBox.Show("The ban web service could not be called: " + ee.Message, "Error");
			}
		}
		/// <summary>
		/// Like the ban call (the name URL-encoded) but uses kickURL, which starts empty here, so
		/// the request fails, silently, unless it is set elsewhere.
		/// </summary>
		public void sendKickWebService(string name)
		{
			WebClient webClient = new WebClient();
			try
			{
				webClient.DownloadData(kickURL.Replace( "%n", Uri.EscapeDataString(name)));
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Same pattern with warnURL, which also starts empty and is not loaded from the settings;
		/// any failure is ignored.
		/// </summary>
		public void sendWarnWebService(string name)
		{
			WebClient webClient = new WebClient();
			try
			{
				webClient.DownloadData(warnURL.Replace( "%n", Uri.EscapeDataString(name)));
			}
			catch(Exception)
			{
			}
		}

		
		/// <summary>
		/// Posts the raw UTF-8 name as the request body to banURL; ContentLength must be set before
		/// the request stream is opened. A failure is shown in an error box.
		/// </summary>
		public void callBanWebService(string name)
		
		{
			try
			{
				System.Net.WebRequest request = System.Net.WebRequest.Create(banURL);
				request.Method = "POST";

				byte[] formData = System.Text.Encoding.UTF8.GetBytes(name);
				request.ContentType = "application/x-www-form-urlencoded";
				// The length counts bytes, not characters: the name "é" is one character but two
				// UTF-8 bytes.
				request.ContentLength = formData.Length;
				
				// Send the form data to the request.
				System.IO.Stream post = request.GetRequestStream();
				post.Write(formData, 0, formData.Length);
				post.Close();
				
				// Read server response.
				System.Net.WebResponse response = request.GetResponse();
				post = response.GetResponseStream();
				System.IO.StreamReader reader = new System.IO.StreamReader(post);
				// The response body is read to the end and discarded; only a failure somewhere in
				// the exchange is reported.
				reader.ReadToEnd();
				reader.Close();
				post.Close();
				response.Close();
			}
			catch(Exception ee)
			{
				System.Windows.Forms.MessageBox.Show("The ban web service could not be called: " + ee.Message, "Error");
			}
		}
	
	}
	
	/// <summary>
	/// Pairs the signed-in user with one AdminClient built for the given address and port; the
	/// manager reference is kept and also handed to that client.
	/// </summary>
	public class AdminToolUser
	{
		private AdminToolManager m_Manager;
		private AdminClient		 m_Client;
		private Boolean CanConfigureChat = true;
		private Boolean CanConfigureEvent = true;

		public AdminToolUser(AdminToolManager manager, string ip, string port)
		{
			m_Manager = manager;
			m_Client = new AdminClient(ip,port, manager);			
		}

		public AdminClient M_Client
		{
			get{return m_Client;}			
		}

	}
}
