using System;
using System.Collections;
using System.Configuration;
using System.Xml;
using GoldPocket.Util.Tracing;

namespace Admin
{
	/// <summary>
	/// Owns two tables. One holds producers by key. The other is a manager-wide room list keyed by
	/// producer key plus room name, as built by ChatProducer.lookupCompleteRoomName.
	/// </summary>
	public class roomManager
	{
        private FlashServer.SocketServer serverPointer;

        private IDictionaryEnumerator   myEnumerator;

        private Hashtable m_CompleteRoomsList = Hashtable.Synchronized( new Hashtable() );
        private Hashtable m_ProducersList = Hashtable.Synchronized( new Hashtable() );

		public roomManager(FlashServer.SocketServer myS)
	    {
            serverPointer = myS;
            // Producers come from configuration before any room can be added. Rooms added later
            // under a producer key that is not configured fall to "NoProducer".
            createProducersFromAlteViaDB();
        }

        #region Database Handling
        // Function to handle the creation of the ChatProducers
        // as defined in the entries published in the
        // application configuration file.
        public void createProducersFromAlteViaDB()
        {
            // using the ConfigurationSettings I can get settings from the configuration file.
            // in this case I use the key "producers".
            // This causes a XML string to be returned.
            // I load the XML string into a document, then for each node
            // that is named "ID", I'll create a new ChatProducer
            // with the attributes of that node.

            try
            {
                // A missing "producers" setting gives null, and LoadXml then throws; the catch
                // traces the error. The manager then starts with no configured producers.
                string produceString = ConfigurationSettings.AppSettings["producers"];

                XmlDocument xDoc = new XmlDocument();
                // With no resolver, the configuration XML cannot pull in external entities or
                // DTDs.
                xDoc.XmlResolver = null;
                xDoc.LoadXml( produceString );

                if (xDoc.HasChildNodes)
                {
                    // FirstChild must be the root element. A leading XML declaration or comment
                    // would become pNode, and no producers would be read.
                    XmlNode pNode = xDoc.FirstChild;
                    if (pNode.HasChildNodes)
                    {
                        XmlNodeList pNodeList = pNode.ChildNodes;
                        for( int i=0; i<pNodeList.Count; i++)
                        {
                            if(pNodeList[i].Name.Equals("ID"))
                            {
                                // All four attributes are required. A missing one gives null here,
                                // which throws and, through the catch, skips every producer after
                                // it as well; the error is traced.
                                string key = pNodeList[i].Attributes["value"].Value.ToString();
                                ChatProducer temp = new ChatProducer(key);

                                key = pNodeList[i].Attributes["allowUserCreatedRooms"].Value.ToString();
                                // Convert.ToBoolean accepts only "True" or "False", in any case.
                                // Any other text throws.
                                temp.AllowUserCreatedRooms = System.Convert.ToBoolean(key);

                                key = pNodeList[i].Attributes["allowFilteredMessages"].Value.ToString();
                                temp.AllowFilteredMessages = System.Convert.ToBoolean(key);

                                key = pNodeList[i].Attributes["sFilter"].Value.ToString();
                                temp.SFilter = new ChatSrv.stringFilter(key);
                                
                                // A duplicate ID value throws on Add, which stops loading at that
                                // point.
                                m_ProducersList.Add( pNodeList[i].Attributes["value"].Value.ToString() , temp );
                            }//if id node
                        }//for
                    }//if has nodes
                }//if has nodes
            }
            catch (Exception e)
            {
                TraceWrapper.TraceError("createProducersFromAlteViaDB: " + e.Message);
            }
        }
        #endregion

        #region Producer Access methods
        /// <summary>
        /// The check and the read are not under one lock, so a concurrent change to the producers
        /// table can slip in between.
        /// </summary>
        public ChatProducer getProducer(string name)
        {
            if(m_ProducersList.ContainsKey( name ))
                return (ChatProducer)m_ProducersList[ name ];

            // else return null
            return null;
        }
        public ChatProducer[] getProducersList()
        {
            ChatProducer[] returnList = null;
            
            lock( m_ProducersList.SyncRoot )
            {
                returnList = new ChatProducer[ m_ProducersList.Count ];
                IDictionaryEnumerator myEnumerator = m_ProducersList.GetEnumerator();

                int i = 0;
                while( myEnumerator.MoveNext() )
                {
                    returnList[ i ] = (ChatProducer)myEnumerator.Value;
                    i++;
                }//while
            }
            return returnList;
        }
        public ChatSrv.chatRoom[] getProducersChatRoomsList(string producer)
        {
            ChatProducer tempProducer = null;
            
            lock( m_ProducersList.SyncRoot )
            {
               if( m_ProducersList.ContainsKey( producer ) )
                   tempProducer = (ChatProducer)m_ProducersList[ producer ];
            }

            ChatSrv.chatRoom[] returnList = null;
            if( tempProducer != null)
            {
                returnList = tempProducer.getCompleteList();
            }

            return returnList;
        }
        #endregion

        #region Room Management        
        /// <summary>
        /// Unlike the other overloads, this one does not record the room in the manager-wide list,
        /// so the room is missing from getCompleteList and currentRoomsCount. It returns true even
        /// when a room with the same key was already there.
        /// </summary>
        public bool addRoom(string roomName)
        {
            // this is a room without a defined user and producer
            ChatProducer tempProducer;
            ChatSrv.chatRoom newRoom = new ChatSrv.chatRoom(roomName);
            
            if(m_ProducersList.ContainsKey("NoProducer"))
            {
                tempProducer = (ChatProducer)m_ProducersList["NoProducer"];  
                if( !tempProducer.containsRoom( newRoom.ClientKey ))
                {
                    tempProducer.addRoom( newRoom );
                }//if contains room
            }
            else
            {
                // The default producer is created on first use and keeps ChatProducer's default
                // filter and rules.
                tempProducer = new ChatProducer("NoProducer");
                tempProducer.addRoom( newRoom );
                m_ProducersList.Add( tempProducer.ClientKey, tempProducer );
            }

            return true;
        }
        /// <summary>
        /// An unknown producer key silently places the room under the "NoProducer" producer, which
        /// is created on first use.
        /// </summary>
        public bool addRoom(string roomName, string producer)
        {

            ChatProducer tempProducer;
            ChatSrv.chatRoom newRoom = new ChatSrv.chatRoom(roomName);
            
            if(m_ProducersList.ContainsKey( producer ))
            {
                tempProducer = (ChatProducer)m_ProducersList[ producer ];
                // The room gets its own stringFilter built from the producer's filter, so each
                // room starts from the producer's word list.
                newRoom.SFilter = new ChatSrv.stringFilter(tempProducer.SFilter);

                // This checks by room name, while ChatProducer.addRoom stores rooms by ClientKey.
                if( !tempProducer.containsRoom( roomName ) )
                {
                    tempProducer.addRoom( newRoom );
                }//if so doesn't have room
            }
            else
            {
                tempProducer = getProducer("NoProducer") ?? new ChatProducer("NoProducer");
                tempProducer.addRoom( newRoom );
                m_ProducersList[ tempProducer.ClientKey ] = tempProducer;
            }
            // finally add it to the complete list
            addToCompleteList( tempProducer, newRoom );
            return true;
        }

        /// <summary>
        /// The creator joins the room before it is registered. When a same-named room already
        /// exists, the creator joins that room and the join message comes from it.
        /// </summary>
        public string addRoom(string roomName, ChatSrv.chatUser user)
        {
            ChatProducer tempProducer;
            ChatSrv.chatRoom newRoom = lookupRoom( roomName, "NoProducer" ) ?? new ChatSrv.chatRoom(roomName);
            newRoom.joinRoom( user );
            
            if(m_ProducersList.ContainsKey("NoProducer"))
            {
                tempProducer = (ChatProducer)m_ProducersList["NoProducer"];
                if( !tempProducer.containsRoom( roomName ) )
                {
                    tempProducer.addRoom( newRoom );
                }//if not has room
            }
            else
            {
                tempProducer = new ChatProducer("NoProducer");
                tempProducer.addRoom( newRoom );
                m_ProducersList.Add( tempProducer.ClientKey, tempProducer );
            }
            // finally add it to the complete list
            addToCompleteList( tempProducer, newRoom );
            return newRoom.joinMsgReturnString();
        }

        /// <summary>
        /// Always files the room under "NoProducer". When the producer already holds this
        /// ClientKey, the existing room stays and the new one is not listed.
        /// </summary>
        public bool addRoom(ChatSrv.chatRoom newRoom)
        {
            ChatProducer tempProducer;
            
            //if the default producer is there,
            if(m_ProducersList.ContainsKey("NoProducer"))
            { 
                // grab it
                tempProducer = (ChatProducer)m_ProducersList["NoProducer"];
                // but only add if the room doesn't exist there
                if( !tempProducer.containsRoom( newRoom.ClientKey ) )
                {
                    tempProducer.addRoom( newRoom );
                }//if not has room
            }
            else // else create a default producer and add to it
            {
                tempProducer = new ChatProducer("NoProducer");
                tempProducer.addRoom( newRoom );
                m_ProducersList.Add( tempProducer.ClientKey, tempProducer );
            }

            // finally add it to the complete list
            addToCompleteList( tempProducer, newRoom );
                     
            return true;
        }
        /// <summary>
        /// An unknown producer key falls back to the "NoProducer" producer, which is created on
        /// first use. A room whose ClientKey the producer holds already is not added again.
        /// </summary>
        public bool addRoom(ChatSrv.chatRoom newRoom, string producer)
        {
            ChatProducer tempProducer;
            
            if(m_ProducersList.ContainsKey( producer ))
            {
                tempProducer = (ChatProducer)m_ProducersList[ producer ];
                if( !tempProducer.containsRoom( newRoom.ClientKey ) )
                {
                    tempProducer.addRoom( newRoom );
                }//if not has room
            }
            else
            {
                tempProducer = getProducer("NoProducer") ?? new ChatProducer("NoProducer");
                tempProducer.addRoom( newRoom );
                m_ProducersList[ tempProducer.ClientKey ] = tempProducer;
            }

            // finally add it to the complete list
            addToCompleteList( tempProducer, newRoom );
            return true;
        }//addRoom

        // Lists the room the producer holds under the room's ClientKey in the manager-wide list,
        // unless it is listed there already.
        private void addToCompleteList(ChatProducer producer, ChatSrv.chatRoom room)
        {
            string completeName = producer.lookupCompleteRoomName( room.ClientKey );
            lock( m_CompleteRoomsList.SyncRoot )
            {
                if( !m_CompleteRoomsList.ContainsKey( completeName ) )
                    m_CompleteRoomsList.Add( completeName, producer.lookupRoom( room.ClientKey ) );
            }
        }

        /// <summary>
        /// The join order is the named room, then same-named spawned rooms, then a new spawned
        /// room. "" means no room was joined.
        /// </summary>
        public string joinRoom(ChatSrv.chatUser user, string producerName, string roomName)
        {
            ChatProducer tempProducer  = null;
            ChatSrv.chatRoom tempRoom = null;
            
            lock( m_ProducersList.SyncRoot )
            {
                if(m_ProducersList.ContainsKey( producerName ))
                {
                    tempProducer = (ChatProducer)m_ProducersList[ producerName ];
                    tempRoom = tempProducer.lookupRoom( roomName );
                }
            }//lock 
            if( tempRoom != null)
            {
                if( tempRoom.joinRoom(user) ) return tempRoom.joinMsgReturnString();
                else
                {
                    // lookupSpawnedRooms returns the room already tried as well, so that room is
                    // tried a second time. The result is null only when the producer is missing,
                    // which cannot happen once tempRoom was found.
                    ChatSrv.chatRoom[] allRoomsWithSameName = lookupSpawnedRooms(roomName, producerName);

                    foreach (ChatSrv.chatRoom testRoom in allRoomsWithSameName)
                        if (testRoom.joinRoom(user)) return testRoom.joinMsgReturnString();
               
                    //if that room's not full, hey, I give up!
                    if( tempRoom.CurrentUsers < tempRoom.MaxUsers )
                        return "";
                    else // well, I gave up,
                    {
                        // The spawned copy goes into the producer and the manager-wide list.
                        ChatSrv.chatRoom spawnedRoom = new ChatSrv.chatRoom(tempRoom, true);
                        spawnedRoom.joinRoom(user);
                        tempProducer.addRoom(spawnedRoom);
                        addToCompleteList(tempProducer, spawnedRoom);
                        
                        return spawnedRoom.joinMsgReturnString();
                    }//gaveup
                }//if join fails
            }//noroom    
            return "";
        }//joinRoom

        /// <summary>
        /// Removes the room from the producer and the manager-wide list. Always returns true, even
        /// when nothing was removed.
        /// </summary>
        public bool removeRoom(ChatSrv.chatRoom oldRoom, string producer)
        {
            ChatProducer tempProducer;

            lock( m_ProducersList.SyncRoot )
            {
                if( m_ProducersList.ContainsKey( producer ) )
                {
                    tempProducer = (ChatProducer)m_ProducersList[ producer ];
                    string completeName = tempProducer.lookupCompleteRoomName( oldRoom.ClientKey );
                    if( completeName != null )
                        m_CompleteRoomsList.Remove( completeName );
                    tempProducer.removeRoom( oldRoom );
                }
            }//lock

            return true;
        }
        /// <summary>
        /// Null means the producer is unknown or holds no room under this key.
        /// </summary>
        public ChatSrv.chatRoom lookupRoom(string key, string producer)
        {
            ChatProducer tempProducer;
            ChatSrv.chatRoom returnRoom = null;
            
            lock( m_ProducersList.SyncRoot )
            {
                if(m_ProducersList.ContainsKey( producer ))
                {
                    tempProducer = (ChatProducer)m_ProducersList[ producer ];
                    returnRoom = tempProducer.lookupRoom( key );
                }
            }//lock 

            return returnRoom;
        }
        /// <summary>
        /// Null means the producer is unknown; otherwise the result is an array, possibly empty.
        /// </summary>
        public ChatSrv.chatRoom[] lookupSpawnedRooms(string roomName, string producer)
        {
            ChatProducer tempProducer;
            ChatSrv.chatRoom[] returnRooms = null;
            
            lock( m_ProducersList.SyncRoot )
            {
                if(m_ProducersList.ContainsKey( producer ))
                {
                    tempProducer = (ChatProducer)m_ProducersList[ producer ];
                    returnRooms = tempProducer.lookupRooms( roomName );
                }
            }//lock 

            return returnRooms;
        }
        public ChatSrv.chatRoom[] getCompleteList()
        {
            ChatSrv.chatRoom[] returnList = null;

            lock( m_CompleteRoomsList.SyncRoot)
            {
                returnList = new ChatSrv.chatRoom[ m_CompleteRoomsList.Count ];

                IDictionaryEnumerator myEnumerator = m_CompleteRoomsList.GetEnumerator();

                int i=0;
                while( myEnumerator.MoveNext() )
                {
                    returnList[ i ] = ((ChatSrv.chatRoom)myEnumerator.Value);
                    i++;
                }//while
            }//lock
            return returnList;
        }
        public int currentRoomsCount()
        {
            lock( m_CompleteRoomsList.SyncRoot )
            {
                return m_CompleteRoomsList.Count;
            }//lock
        }
        #endregion

        /// <summary>
        /// Looks only in the producer named by user.MyProducer, and only in the room whose key
        /// equals roomName.
        /// </summary>
        public void removeUser(ChatSrv.chatUser user, string roomName)
        {
            ChatProducer tempProducer;

            lock( m_ProducersList.SyncRoot )
            {
                if( m_ProducersList.ContainsKey( user.MyProducer ))
                {
                    tempProducer = (ChatProducer)m_ProducersList[ user.MyProducer ];
                    if( tempProducer.containsRoom( roomName ) )
                    {
                        ChatSrv.chatRoom tempRoom = tempProducer.lookupRoom(roomName);
                        if( tempRoom.containsUser( user.ClientKey ) )
                        {
                            tempRoom.leaveRoom( user );
                        }//if room contains the user
                    }//if producer contains the room
                }//if the proucer contains the user's producer
            }//lock
        }//leaveRoom
        /// <summary>
        /// Returns the first room, in hash order, that holds the name. Users with the same name in
        /// other rooms are not reached.
        /// </summary>
        public ChatSrv.chatUser lookupUser(string name, string producer)
        {
            ChatProducer tempProducer;
            ChatSrv.chatRoom[] roomList;

            lock (m_ProducersList.SyncRoot)
            {
                if (m_ProducersList.ContainsKey(producer))
                {
                    tempProducer = (ChatProducer)m_ProducersList[producer];
                    roomList = tempProducer.getCompleteList();

                    foreach (ChatSrv.chatRoom testRoom in roomList)
                    {
                        if (testRoom.containsUser(name))
                            return testRoom.returnUser(name);
                    }//for each room, check if it contains user, return user if so
                }//if the proucer contains the user's producer
            }//lock

            return null;
        }//lookUpUser
        public ChatSrv.chatUser lookupUser(string name, string roomName, string producer)
        {
            ChatProducer tempProducer;

            lock( m_ProducersList.SyncRoot )
            {
                if( m_ProducersList.ContainsKey( producer ))
                {
                    tempProducer = (ChatProducer)m_ProducersList[ producer ];
                    if( tempProducer.containsRoom( roomName ) )
                    {
                        ChatSrv.chatRoom tempRoom = tempProducer.lookupRoom( roomName );
                        if( tempRoom.containsUser( name ) )
                        {
                            return tempRoom.returnUser( name );
                        }//if room contains the user
                    }//if producer contains the room
                }//if the proucer contains the user's producer
            }//lock

            return null;
        }
        public System.Collections.ArrayList lookupAllRoomsAUserIsIn(ChatSrv.chatUser user)
        {
            System.Collections.ArrayList returnArray = new System.Collections.ArrayList();

            lock( m_CompleteRoomsList.SyncRoot )
            {
                // An unknown MyProducer gives no rooms. The lock is on the room list, while the
                // producer table is read without its own lock.
                ChatProducer tempProducer = getProducer( user.MyProducer );
                ChatSrv.chatRoom[] testArray = (tempProducer == null) ? new ChatSrv.chatRoom[0] : tempProducer.getCompleteList();
                foreach( ChatSrv.chatRoom tempRoom in testArray)
                    if (tempRoom.containsUser (user))
                        returnArray.Add(tempRoom);
            }//lock

            return returnArray;
        }//lookupAllRoomsAUserIsIn

        #region Cleanup Methods
        public void endAllConnections()
        {
        }
        public void cleanUpLists()
        {
            lock( m_CompleteRoomsList.SyncRoot )
            {
                IDictionaryEnumerator myEnumerator = m_CompleteRoomsList.GetEnumerator();
                while( myEnumerator.MoveNext() )
                  ((ChatSrv.chatRoom)myEnumerator.Value).gcConnections();

            }//lock
        }
        #endregion

	}//class
}//namespace
