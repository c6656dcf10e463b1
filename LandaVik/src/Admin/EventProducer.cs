/*
 * Keeps a table of FlashServer.UserConnection objects keyed by each connection's ClientKey, under
 * a producer key given at construction. Add and remove calls report a duplicate or missing key by
 * returning false, and lookups return null when the key is absent. Every method works inside a
 * lock on the table's SyncRoot, so getCompleteList can take a snapshot array and terminateProducer
 * can empty the table from that snapshot while holding the same lock.
 */
using System;
using System.Collections;

namespace Admin
{

	public class EventProducer
	{
        public EventProducer(System.String key)
        {
            ClientKey = key;
        }

        /// <summary>
        /// Only getCompleteList uses this shared enumerator, and it fills it while holding the
        /// table lock.
        /// </summary>
        private IDictionaryEnumerator   myEnumerator;

        /// <summary>
        /// Even though the table is a synchronized wrapper, the methods still lock SyncRoot so that
        /// a ContainsKey check and the Add or Remove after it happen as one step.
        /// </summary>
        private Hashtable m_UserTable = Hashtable.Synchronized( new Hashtable() );

        #region User Management
        public bool addUser(FlashServer.UserConnection newUser)
        {
            lock( m_UserTable.SyncRoot )
            {
                // A duplicate key returns false and leaves the connection already stored there in
                // place.
                if( m_UserTable.ContainsKey( newUser.ClientKey ) )
                {
                    return false;
                }
                else
                {
                    m_UserTable.Add( newUser.ClientKey, newUser );
                }//if has key
            }//lock

            return true;
        }
        public bool removeUser(FlashServer.UserConnection oldUser)
        {
            lock( m_UserTable.SyncRoot )
            {
                if( m_UserTable.ContainsKey( oldUser.ClientKey ) )
                {
                    m_UserTable.Remove( oldUser.ClientKey );
                }
                else
                {
                    return false;
                }//if key
            }//lock
            return true;
        }
        /// <summary>
        /// Removes by key alone, for callers that hold no connection object; an absent key gives
        /// false.
        /// </summary>
        public bool removeUser(string ClientKey)
        {
            lock( m_UserTable.SyncRoot )
            {
                if( m_UserTable.ContainsKey( ClientKey ) )
                {
                    m_UserTable.Remove( ClientKey );
                }
                else
                {
                    return false;
                }//if key
            }//lock
            return true;
        }
        public bool containsUser( FlashServer.UserConnection user )
        {
            lock( m_UserTable.SyncRoot )
            {
                return m_UserTable.ContainsKey( user.ClientKey );
            }//syncronized code
        }
        public bool containsUser(string key)
        {
            lock( m_UserTable.SyncRoot )
            {
                return m_UserTable.ContainsKey( key );
            }//syncronized code
        }
        public FlashServer.UserConnection lookupUser( string key)
        {
            lock( m_UserTable.SyncRoot )
            {
                if( m_UserTable.ContainsKey( key ) )
                {
                    return (FlashServer.UserConnection)m_UserTable[key];
                }
                else
                {
                    return null;
                }//if has key
            }//end lock
        }
        #endregion

        #region Get List & Cleanup
        public FlashServer.UserConnection[] getCompleteList()
        {
            FlashServer.UserConnection[] returnList = null;
            lock( m_UserTable.SyncRoot )
            {
                // The array is sized from Count under the same lock, so the loop fills exactly
                // that many slots; an empty table gives a zero-length array.
                returnList = new FlashServer.UserConnection[ m_UserTable.Count ];
                myEnumerator = m_UserTable.GetEnumerator();
                int myIterator = 0;

                while( myEnumerator.MoveNext() )
                {
                    returnList[ myIterator ] = (FlashServer.UserConnection)myEnumerator.Value;
                    myIterator++;
                }//while
            }

            return returnList;
        }
        public void terminateProducer()
        {
            lock( m_UserTable.SyncRoot )
            {
                // The lock is re-entrant, so getCompleteList and removeUser can take it again;
                // looping over the snapshot keeps the Hashtable from being changed while it is
                // enumerated.
                FlashServer.UserConnection[] users = getCompleteList();

                foreach( FlashServer.UserConnection user in users )
                {
                    this.removeUser( user );
                }//foreach
            }//lock
        }
        #endregion

        #region Properties
        public string ClientKey
        {
            get{ return clientKey; }
            set{ clientKey = value; }
        }
        private string clientKey="";
        #endregion

	}
}
