/*
 * Builds and reads the XML strings exchanged with the admin server. Each create or request method
 * returns a single admin element whose type attribute selects the command and whose id carries the
 * producer id, with every string argument escaped for a double-quoted attribute; room create and
 * modify embed the room's own XML instead. The get methods work the other way on received bytes:
 * they decode them as ASCII, load an XmlDocument without a resolver, check that the root is admin,
 * and map child elements to chat objects, returning null when anything fails.
 */
using System;
using System.Xml;

namespace AdminTool
{
	public class MessageFactory
	{

		public MessageFactory()
		{
		}

		/// <summary>
		/// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entities, so a quote
		/// cannot end the attribute early: a"b becomes a&amp;quot;b. A null value comes back null
		/// and concatenates as nothing.
		/// </summary>
		private static string EscapeAttribute(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}
		
		
	 	public string createRoomListRequest(string producerID)
		{
            			return "<admin type=\"100\" id=\"" + EscapeAttribute(producerID) + "\"/>";
		}

		public string createUserListRequest(string producerID,string roomName)
		{
            			return "<admin type=\"101\" id=\"" + EscapeAttribute(producerID) + "\" room=\""  + EscapeAttribute(roomName) + "\"/>";
		}
		public string requestUserChatToggle(string producerID, string userName)
		{
			return "<admin type=\"556\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"/>";
		}
		public string createEventUserListRequest(string producerID)
		{
            			return "<admin type=\"102\" id=\"" + EscapeAttribute(producerID) + "\"/>";
		}

		
		public string createNewRoomRequest(string producerID, ChatSrv.chatRoom room)
		{
			// The XML from the room's ToXML is inserted as it is, with no escaping here; 103 and
			// 104 share this layout and differ only in type.
			return "<admin type=\"103\" id=\"" + EscapeAttribute(producerID) + "\">"+room.ToXML()+"</admin>";
		}
		
		public string createModifyRoomRequest(string producerID, ChatSrv.chatRoom room)
		{
			return "<admin type=\"104\" id=\"" + EscapeAttribute(producerID) + "\">"+room.ToXML()+"</admin>";
		}

		public string createMonitorUserRequest(string producerID, string userName)
		{
			return "<admin type=\"555\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"/>";
		}
		/// <summary>
		/// RoomMonitorClient passes as the id the producer id joined to the login session id by
		/// "@"; removeMonitorRoomRequest below builds the same shape with type 667.
		/// </summary>
		public string createMonitorRoomRequest(string producerSessionID,string roomName)
		{
			return "<admin type=\"666\" id=\"" + EscapeAttribute(producerSessionID) + "\" roomname=\""+ EscapeAttribute(roomName) + "\"/>";
		}
		public string removeMonitorRoomRequest(string producerSessionID,string roomName)
		{
			return "<admin type=\"667\" id=\"" + EscapeAttribute(producerSessionID) + "\" roomname=\""+ EscapeAttribute(roomName) + "\"/>";
		}
		
		public string createBroadcastMessage(string producerID, string msg)
		{
			return "<admin type=\"557\" id=\"" + EscapeAttribute(producerID) + "\" msg=\""  + EscapeAttribute(msg) + "\"/>";
		}
		public string createUserMessage(string producerID, string userName, string msg)
		{
			// The doubled space before msg is harmless in XML, and attribute order carries no
			// meaning, so the kick and ban builders that put msg first parse the same way.
			return "<admin type=\"558\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}
		public string createBroadcastWarning(string producerID, string msg)
		{
			return "<admin type=\"559\" id=\"" + EscapeAttribute(producerID) + "\" msg=\""  + EscapeAttribute(msg) + "\"/>";
		}
		public string createUserWarning(string producerID, string userName, string msg)
		{
			return "<admin type=\"560\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}	
		public string createEventUserWarning(string producerID, string userName, string msg)
		{
			return "<admin type=\"561\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}
		public string createEventUserMessage(string producerID, string userName, string msg)
		{
			return "<admin type=\"562\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}
		public string createRoomMessage(string producerID, string roomName, string msg)
		{
			return "<admin type=\"563\" id=\"" + EscapeAttribute(producerID) + "\" room=\""  + EscapeAttribute(roomName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}
		public string createRoomWarning(string producerID, string roomName, string msg)
		{
			return "<admin type=\"564\" id=\"" + EscapeAttribute(producerID) + "\" room=\""  + EscapeAttribute(roomName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}
		
		public string createChatUserKick(string producerID, string userName, string msg)
		{
			return "<admin type=\"888\" id=\"" + EscapeAttribute(producerID) + "\" msg=\""  + EscapeAttribute(msg) + "\" username=\""  + EscapeAttribute(userName) + "\" />";
		}
		
		public string createChatUserBan(string producerID, string userName,string msg)
		{
			return "<admin type=\"998\" id=\"" + EscapeAttribute(producerID) + "\" msg=\""  + EscapeAttribute(msg) + "\" username=\""  + EscapeAttribute(userName) + "\" />";
		}
		public string createEventUserKick(string producerID, string userName, string msg)
		{
			return "<admin type=\"889\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}
		public string createEventUserBan(string producerID, string userName, string msg)
		{
			return "<admin type=\"999\" id=\"" + EscapeAttribute(producerID) + "\" username=\""  + EscapeAttribute(userName) + "\"  msg=\"" + EscapeAttribute(msg) + "\"/>";
		}
		
		
		/// <summary>
		/// Returns the root's type value as text, an empty string when the first child node is not
		/// named admin, or null when decoding, parsing or the type lookup fails, since a missing
		/// type attribute throws and is caught.
		/// </summary>
		public string getMessageType(byte[] dataBuffer)
		{
			try
			{
				// The whole buffer is decoded, so it must hold exactly one message; ASCII turns
				// any byte above 127 into '?'.
				string response = System.Text.Encoding.ASCII.GetString(dataBuffer, 0, dataBuffer.Length);
				string messageType = "";
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				// With no resolver, LoadXml does not fetch external DTDs or entities.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response);
				if(xmlDoc.HasChildNodes)
				{
					// ChildNodes[0] is the first node of any kind, so a document that starts with
					// an XML declaration or a comment fails the admin check.
					System.Xml.XmlNodeList xmlNodes = xmlDoc.ChildNodes;
					if(xmlNodes[0].Name.Equals("admin"))
					{
						messageType = xmlNodes[0].Attributes["type"].Value.ToString();
					}
				}
				return messageType;
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Reads each r child of the admin root into a chatRoom from its attributes n, c, s,
		/// maySpawn, isSpawned, max, time, sFilter and t.
		/// </summary>
		public ChatSrv.chatRoom[] getRoomList(byte[] dataBuffer)
		{
			
			try
			{
				string response = System.Text.Encoding.ASCII.GetString(dataBuffer, 0, dataBuffer.Length);
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response);
				if(xmlDoc.HasChildNodes)
				{
					System.Xml.XmlNodeList xmlNodes = xmlDoc.ChildNodes;
					if(xmlNodes[0].Name.Equals("admin") && xmlNodes[0].HasChildNodes)
					{	
						System.Xml.XmlNodeList xmlRooms = xmlNodes[0].ChildNodes;
						// The array has one slot per child node of any name, and slot i stays null
						// when child i is not r: children r, x, r give a three-slot array with a
						// null in the middle.
						ChatSrv.chatRoom[] rooms = new ChatSrv.chatRoom[xmlRooms.Count];
						for(int i=0;i<xmlRooms.Count;++i)
						{
							
							if(xmlRooms[i].Name.Equals("r"))
							{
								ChatSrv.chatRoom room = new ChatSrv.chatRoom();
								room.RoomName = xmlRooms[i].Attributes["n"].Value.ToString();
								room.ClientKey = xmlRooms[i].Attributes["c"].Value.ToString();
								room.SpawnedName =  xmlRooms[i].Attributes["s"].Value.ToString();
								// Convert.ToBoolean accepts True or False in any case; any other
								// text, a missing attribute or a non-numeric max throws, and the
								// whole list becomes null.
								room.RoomMaySpawn =  Convert.ToBoolean(xmlRooms[i].Attributes["maySpawn"].Value.ToString());
								room.IsSpawned =  Convert.ToBoolean(xmlRooms[i].Attributes["isSpawned"].Value.ToString());
								room.MaxUsers =  Convert.ToInt32(xmlRooms[i].Attributes["max"].Value.ToString());
								room.RoomTimeZone =  xmlRooms[i].Attributes["time"].Value.ToString();
								room.SFilter =  new ChatSrv.stringFilter(xmlRooms[i].Attributes["sFilter"].Value.ToString());
								room.RoomType = xmlRooms[i].Attributes["t"].Value.ToString();
								rooms[i]=room;
							}
						}
						return rooms;
					}

					
				}
			}
			catch(Exception)
			{
				return null;
			}
			// A root that is not admin, or an admin root with no children, reaches this null, the
			// same result as a parse failure.
			return null;
		}

		/// <summary>
		/// Same layout for users: each u child maps s, c and e to score, client key and chat
		/// permission. Slots for other child names stay null, and any bad or missing attribute
		/// returns null.
		/// </summary>
		public ChatSrv.chatUser[] getUserList(byte[] dataBuffer)
		{
			try
			{
				string response = System.Text.Encoding.ASCII.GetString(dataBuffer, 0, dataBuffer.Length);
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response);
				if(xmlDoc.HasChildNodes)
				{
					System.Xml.XmlNodeList xmlNodes = xmlDoc.ChildNodes;
					if(xmlNodes[0].Name.Equals("admin") && xmlNodes[0].HasChildNodes)
					{	
						
						System.Xml.XmlNodeList xmlUsers = xmlNodes[0].ChildNodes;
						ChatSrv.chatUser[] users = new ChatSrv.chatUser[xmlUsers.Count];
						for(int i=0;i<xmlUsers.Count;++i)
						{
							
							if(xmlUsers[i].Name.Equals("u"))
							{
								ChatSrv.chatUser user = new ChatSrv.chatUser();
								user.UserScore = xmlUsers[i].Attributes["s"].Value.ToString();
								user.ClientKey = xmlUsers[i].Attributes["c"].Value.ToString();
								user.CanChat = Convert.ToBoolean(xmlUsers[i].Attributes["e"].Value.ToString());
								users[i]=user;
							}
						}
						return users;
					}
				}
			}
			catch(Exception)
			{
				return null;
			}
			return null;
		}

		
		/// <summary>
		/// Event users carry only the c attribute, copied to ClientKey; the sizing and null rules
		/// match getUserList.
		/// </summary>
		public FlashServer.UserConnection[] getEventUserList(byte[] dataBuffer)
		{
			try
			{
				string response = System.Text.Encoding.ASCII.GetString(dataBuffer, 0, dataBuffer.Length);
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response);
				if(xmlDoc.HasChildNodes)
				{
					System.Xml.XmlNodeList xmlNodes = xmlDoc.ChildNodes;
					if(xmlNodes[0].Name.Equals("admin") && xmlNodes[0].HasChildNodes)
					{	
						
						System.Xml.XmlNodeList xmlUsers = xmlNodes[0].ChildNodes;
						FlashServer.UserConnection[] users = new FlashServer.UserConnection[xmlUsers.Count];
						for(int i=0;i<xmlUsers.Count;++i)
						{
							
							if(xmlUsers[i].Name.Equals("u"))
							{
								FlashServer.UserConnection user = new FlashServer.UserConnection();
								user.ClientKey = xmlUsers[i].Attributes["c"].Value.ToString();
								users[i]=user;
							}
						}
						return users;
					}
				}
			}
			catch(Exception)
			{
				return null;
			}
			return null;
		}
	}
}
