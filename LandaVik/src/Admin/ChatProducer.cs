using System;
using System.Collections;

namespace Admin
{
    // This class is a trickle down effect of the hierarchy...
    // The ChatProducers hold chatRooms
    // which hold chatUsers... which, as of this moment now...
    // are all contained in TelteRoConnections.
    public class ChatProducer
    {
        private IDictionaryEnumerator   myEnumerator;
        //this is a private list of rooms that are creaded through the administration module
        private Hashtable m_RoomTable = Hashtable.Synchronized( new Hashtable() );
        private ChatSrv.stringFilter sFilter = new ChatSrv.stringFilter("shit");
        private bool allowUserCreatedRooms = true;
        private bool allowFilteredMessages = false;
        private string clientKey = "";

        #region Constructor
        public ChatProducer(string key)
        {
            ClientKey = key;
        }
        #endregion

        #region Room Management
        public bool addRoom(ChatSrv.chatRoom newRoom)
        {
            lock( m_RoomTable.SyncRoot )
            {
                // Rooms are keyed by the room's ClientKey, not by RoomName, so two rooms with the
                // same name can sit here side by side. A duplicate key returns false and leaves
                // the existing room in place.
                if( m_RoomTable.ContainsKey( newRoom.ClientKey ) )
                {
                    return false;
                }
                else
                {
                    m_RoomTable.Add( newRoom.ClientKey, newRoom );
                }//if has key
            }//lock
            return true;
        }
        /// <summary>
        /// Removal goes by the room's ClientKey. False means no room with that key was held, and
        /// the table is left unchanged.
        /// </summary>
        public bool removeRoom(ChatSrv.chatRoom oldRoom)
        {
            lock( m_RoomTable.SyncRoot )
            {
                if( m_RoomTable.ContainsKey( oldRoom.ClientKey ) )
                {
                    m_RoomTable.Remove( oldRoom.ClientKey );
                }
                else
                {
                    return false;
                }//if key
            }//lock
            return true;
        }
        /// <summary>
        /// This overload matches against the table key, the room's ClientKey, and not against
        /// RoomName.
        /// </summary>
        public bool containsRoom( string roomName )
        {
            lock( m_RoomTable.SyncRoot )
            {
                return m_RoomTable.ContainsKey( roomName );
            }//syncronized code
        }
        public bool containsRoom ( ChatSrv.chatRoom room )
        {
            lock( m_RoomTable.SyncRoot )
            {
                return m_RoomTable.ContainsKey( room.ClientKey );
            }//lock
        }
        public ChatSrv.chatRoom lookupRoom( string key)
        {
            lock( m_RoomTable.SyncRoot )
            {
                if( m_RoomTable.ContainsKey( key ) )
                {
                    return (ChatSrv.chatRoom)m_RoomTable[key];
                }
                else
                {
                    return null;
                }//if has key
            }//end lock
        }
        /// <summary>
        /// Matches on RoomName rather than the table key, so it also returns rooms spawned under
        /// the same name. Each found slot is filled; with no match the result is an empty array,
        /// never null.
        /// </summary>
        public ChatSrv.chatRoom[] lookupRooms(string key)
        {
            // This one is tricky because of the way hash tables
            // work and lock.  Because ChatRooms may repeat names
            // we must keep an instance holder to say how
            // many we will be returning

            ChatSrv.chatRoom[]  returnList = null;
            int             myIterator = 0;

            // The count is taken under the same lock as the filling loop (the lock is re-entrant),
            // so no room can be added or removed in between.
            lock( m_RoomTable.SyncRoot )
            {
                returnList = new ChatSrv.chatRoom[ returnRoomCountWithSameRoomName( key ) ];

                // myEnumerator is an instance field, so two threads walking this producer share
                // one enumerator. Each walk is correct only while the SyncRoot lock is held.
                myEnumerator = m_RoomTable.GetEnumerator();

                while( myEnumerator.MoveNext() )
                {
                    // A room with a null RoomName throws here and aborts the whole lookup.
                    if( ((ChatSrv.chatRoom)myEnumerator.Value).RoomName.Equals( key ) )
                    {
                        returnList[ myIterator ] = ((ChatSrv.chatRoom)myEnumerator.Value);
                        myIterator++;
                    }//if equals key
                }//while
            }//lock
            return returnList;
        }
        public int returnRoomCountWithSameRoomName(string key)
        {
            int returnCount = 0;
            lock( m_RoomTable.SyncRoot )
            {
                myEnumerator = m_RoomTable.GetEnumerator();

                while( myEnumerator.MoveNext() )
                {
                    if( ((ChatSrv.chatRoom)myEnumerator.Value).RoomName.Equals( key ) )
                    {
                        returnCount++;
                    }
                }//while
            }//lock
            return returnCount;
        }
        /// <summary>
        /// The complete name is the producer's ClientKey followed directly by the room name (a
        /// spawned room's SpawnedName), with no separator. For example, key "P1" and room "Lobby"
        /// give "P1Lobby". Callers use this
        /// string as the key into the manager-wide room list, and null means no room is held under
        /// this key.
        /// </summary>
        public string lookupCompleteRoomName(string key)
        {
            lock( m_RoomTable.SyncRoot )
            {
                if( m_RoomTable.ContainsKey( key ) )
                {
                    return this.ClientKey + ((ChatSrv.chatRoom)m_RoomTable[key]).SpawnedName;
                }
                else
                {
                    return null;
                }//if has key
            }//end lock
        }
        public int currentRoomCount()
        {
            lock( m_RoomTable.SyncRoot )
            {
                return m_RoomTable.Count;
            }//lock
        }
        #endregion

        #region GetList && Cleanup
        public ChatSrv.chatRoom[] getCompleteList()
        {
            ChatSrv.chatRoom[] returnList = null;
            lock( m_RoomTable.SyncRoot )
            {
                returnList = new ChatSrv.chatRoom[ m_RoomTable.Count ];
                myEnumerator = m_RoomTable.GetEnumerator();
                int myIterator = 0;

                while( myEnumerator.MoveNext() )
                {
                    returnList[myIterator] = (ChatSrv.chatRoom)myEnumerator.Value;
                    myIterator++;
                }//while
            }
            return returnList;
        }
        /// <summary>
        /// The SyncRoot lock is re-entrant on the same thread, so the nested locks taken in
        /// getCompleteList and removeRoom do not deadlock. Rooms are removed from this table only,
        /// and no room is otherwise closed here.
        /// </summary>
        public void terminateProducer()
        {
            lock( m_RoomTable.SyncRoot )
            {
                // A snapshot is taken first because removing entries while enumerating the
                // Hashtable itself would throw.
                ChatSrv.chatRoom[] rooms = getCompleteList();

                foreach( ChatSrv.chatRoom room in rooms )
                {
                    this.removeRoom( room );
                }//foreach
            }//lock
        }
        #endregion

        #region Properties
        public string ClientKey
        {
            get { return clientKey; }
            set { clientKey = value; }
        }
        public bool AllowUserCreatedRooms
        {
            get{ return allowUserCreatedRooms; }
            set{ allowUserCreatedRooms = value; }
        }
        public bool AllowFilteredMessages
        {
            get{ return allowFilteredMessages; }
            set{ allowFilteredMessages = value; }
        }
        public ChatSrv.stringFilter SFilter
        {
            get { return sFilter; }
            set { sFilter = value; }
        }
        #endregion
    }
}
