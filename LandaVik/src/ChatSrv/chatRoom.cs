using System;
using System.Collections;
using System.Threading;
using System.Net.Sockets;

namespace ChatSrv
{
    // #######################################################
    // #### CHAT ROOM #### 
    // #######################################################
    public class chatRoom
    {
        /// <summary>
        /// Room settings plus its users keyed by their ClientKey. Single table calls are
        /// synchronized; compound steps also lock SyncRoot.
        /// </summary>
        private Hashtable chatUserTable = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Shared between methods, so it is only used under the lock.
        /// </summary>
        private IDictionaryEnumerator myEnumerator;
        private string roomTimeZone = ""; // added 10-13-04
        private string roomName = "";
        private string clientKey = null;
        private string roomType = "";  // may be public or private
        private string spawnedName = "";
        private string roomPassword = "";
        private bool isSpawned = false;
        private bool roomMaySpawn = true;
        private bool userCreated = false;
        private stringFilter sFilter = new stringFilter("");
        private int maxUsers= 25;
        /// <summary>
        /// Kept equal to the table count by joinRoom and leaveRoom, but capacity is checked on the
        /// table count.
        /// </summary>
        int currentUsers = 0;


        // **** CONSTRUCTORS ****
        //default
        public chatRoom()
        {
            maxUsers = 25;
            // Name and key come from the local time in the current culture's text form, with '/',
            // ' ' and ':' each replaced by 'a'.
            roomName = "Default" + System.DateTime.Now.ToString().Replace("/","a").Replace(" ","a").Replace(":","a");
            this.ClientKey = this.RoomName;
            roomType = "public";
        }
        //Clone room information but not users
        public chatRoom(chatRoom src, bool spawned)
        {
            this.RoomName = src.RoomName;
            this.ClientKey = src.ClientKey;
            this.RoomType = src.RoomType;
            // Set before the users are joined below, since joinRoom caps on maxUsers. Password and
            // UserCreated are not copied.
            this.MaxUsers = src.MaxUsers;
            this.roomMaySpawn = src.RoomMaySpawn;
            this.RoomTimeZone = src.RoomTimeZone;
            // A new filter built from the source's, not the same instance.
            this.sFilter = new stringFilter(src.SFilter);
            if (spawned)
            {
                this.isSpawned = true;
                // roomName was already copied from src above, so the spawned name is the source
                // name plus a time stamp. A spawned copy starts with no users.
                this.SpawnedName = this.roomName + System.DateTime.Now.ToString().Replace("/","a").Replace(" ","a").Replace(":","a");
                this.ClientKey = this.SpawnedName;
            }
            else
            {
                this.SpawnedName = src.SpawnedName;
                this.isSpawned = src.IsSpawned;
                chatUser[] users = src.returnUsers();
                foreach (chatUser user in users)
                {
                    joinRoom(user);
                }
                users = returnUsers();
                // Set to the number of users actually joined, which the cap may hold below the
                // source's.
                this.currentUsers = users.Length;
            }

        }
        //names rooms, assigns connection index
        public chatRoom(string name)
        {
            maxUsers = 25;
            roomName = name;
            this.ClientKey = this.RoomName;
            roomType = "public";
        }
        //names rooms, assigns connection index, set room type
        public chatRoom(string name, string type)
        {
            maxUsers = 25;
            roomName = name;
            this.ClientKey = this.RoomName;
            roomType = type;
        }
        //names rooms, assigns connection index, sets max users
        public chatRoom(string name, string type, int max)
        {
            maxUsers = max;
            roomName = name;
            this.ClientKey = this.RoomName;
            roomType = type;
        }

        //names rooms, assigns connection index, assigns password
        public chatRoom(string name, string type, string pass)
        {
            maxUsers = 25;
            roomName = name;
            this.ClientKey = this.RoomName;
            roomType = type;
            roomPassword = pass;
        }
        public chatRoom(string name, string type, string pass, int max)
        {
            maxUsers = max;
            roomName = name;
            this.ClientKey = this.RoomName;
            roomType = type;
            roomPassword = pass;
        }
        //names rooms, assigns connection index, sets max users
        public chatRoom(string name, int max)
        {
            maxUsers = max;
            roomName = name;
            this.ClientKey = this.RoomName;
            roomType = "public";
        }
        
        //for creating new rooms from admin
        public chatRoom(string name, string type, int maxusers, bool roomsSpawn, string[] rPhrases)
        {
            // Unlike the other named constructors, ClientKey is left null here.
            this.RoomName = name;
            this.roomType = type;
            this.maxUsers = maxusers;
            this.roomMaySpawn = roomsSpawn;
            sFilter = new stringFilter(rPhrases);
        }


        //### PUBLIC METHODS ###
        //joins a room
        public bool joinRoom(chatUser user)
        //bool = true is success, bool = false if fail
        {
            lock(chatUserTable.SyncRoot) 
            {
                // Full means the table count reached maxUsers. A user already present is still
                // replaced and succeeds. Example: with 25 of 25, a new key is refused but an
                // existing key is swapped in.
                if (chatUserTable.Count < maxUsers) 
                {
                    if(!chatUserTable.ContainsKey(user.ClientKey)) 
                    {
                        // Counted only for a new key; a replacement leaves the count unchanged.
                        Interlocked.Increment(ref currentUsers);
                        chatUserTable.Add(user.ClientKey, user);
                        return true;
                    }
                    else
                    {
                        chatUserTable.Remove(user.ClientKey);
                        chatUserTable.Add(user.ClientKey, user);
                        return true;
                    }
                } else
                {
                    if (chatUserTable.ContainsKey(user.ClientKey))
                    {
                        chatUserTable.Remove(user.ClientKey);
                        chatUserTable.Add(user.ClientKey, user);
                        return true;
                    }
                    return false;
                }
            }
        }

        //leaves a room
        public bool leaveRoom(chatUser user)
        //bool = true is success, bool = false if fail
        {
            lock(chatUserTable.SyncRoot) 
            {
                if (chatUserTable.ContainsKey(user.ClientKey)) 
                {
                    // Decremented only when the user was present, so the counter stays equal to
                    // the table count.
                    Interlocked.Decrement(ref currentUsers);
                    chatUserTable.Remove(user.ClientKey);
                    return true;
                } else return false;
            }
        }

        //shows if a user is in this room
        public bool containsUser(string name)
        //bool = true contains user, bool = false if not
        {
            lock(chatUserTable.SyncRoot) 
            {
                return chatUserTable.ContainsKey(name);
            }
        }
        //overload if want to check by chatUser
        public bool containsUser(chatUser user)
        //bool = true contains user, bool = false if not
        {
            lock(chatUserTable.SyncRoot) 
            {
                // A linear scan by value rather than a key lookup.
                return chatUserTable.ContainsValue(user);
            }
        }

        //returns a user
        public chatUser returnUser(string name)
        {
            lock(chatUserTable.SyncRoot) 
            {
                // Null when no user has that key.
                return (chatUser)chatUserTable[name];
            }
        }
        //overload if want to return by chatUser
        public chatUser returnUser(chatUser user)
        {
            lock(chatUserTable.SyncRoot) 
            {
                return (chatUser)chatUserTable[user.ClientKey];
            }
        }

        //returns array of ALL users
        public chatUser[] returnUsers()
        {
            lock(chatUserTable.SyncRoot) 
            {
                // Sized and filled under one lock, so the count cannot change between the two.
                chatUser[] users = new chatUser[chatUserTable.Count];
                myEnumerator = chatUserTable.GetEnumerator();
                int i = 0;
                while(myEnumerator.MoveNext()) 
                {
                    users[i] = (chatUser) myEnumerator.Value;
                    i ++;
                }
                return users;
            }
        }

        //creates a list of both Userid and ScoreCounter for updating purposes
        //specific to bingo or bamboozled games
        public string createScoreList()
        {
            lock(chatUserTable.SyncRoot) 
            {
                string users = "<chat type=\"101\">";
                myEnumerator = chatUserTable.GetEnumerator();
                while(myEnumerator.MoveNext()) 
                {
                    chatUser user = (chatUser)myEnumerator.Value;
                    users += "<u n=\"" + user.ClientKey + "\" s=\"" + user.UserScore + "\"/>";
                }
                users += "</chat>";
                return users;
            }
        }

        //### ACCESSORS ###
        //set the displayed room name
        public string RoomName
        {
            set  { roomName = value; }
            get { return roomName; }
        }
        //the name of the room displayed to the user
        public string DisplayName
        {
            // The setter prefixes the time zone and the getter strips that many leading
            // characters. Example: zone "EST", display "Lobby" gives RoomName "ESTLobby". The
            // getter throws when RoomName is shorter than RoomTimeZone.
            set { roomName = roomTimeZone + value; }
            get { return this.RoomName.Remove(0,this.RoomTimeZone.Length); }
        }
        //set the actual name of a spawned Room
        public string SpawnedName
        {
            set { spawnedName = value; }
            // Falls back to RoomName unless the room is spawned.
            get { return (isSpawned)? spawnedName : RoomName; }
        }
        //sets the room type
        public string RoomType
        {
            set  { roomType = value; }
            get { return roomType; }
        }
        //sets max users
        public int MaxUsers
        {
            set { maxUsers = value; }
            get { return maxUsers; }
        }
        //gets the number of users
        public int CurrentUsers
        {
            get { return currentUsers; }
        }
        //sets whether a room is spawned
        public bool IsSpawned
        {
            set { isSpawned = value; }
            get { return isSpawned; }
        }
        //sets if the room has the capability for spawning
        public bool RoomMaySpawn
        {
            set { roomMaySpawn = value; }
            get { return roomMaySpawn; }
        }
        //sets whether a chat user, not an admin, created the room
        public bool UserCreated
        {
            set { userCreated = value; }
            get { return userCreated; }
        }
        //sets the censorship for the room
        public stringFilter SFilter
        {
            set { sFilter = value; }
            get { return sFilter; }
        }
        //sets or gets the key for the room.
        public string ClientKey
        {
            set { clientKey = value; }
            get { return clientKey; }
        }
        //sets or gets the TimeZone name
        public string RoomTimeZone
        {
            set { roomTimeZone = value; }
            get { return roomTimeZone; }
        }
        
        //creates a string that is needed for populating the 
        //room list on the client side(as of 17 Aug 04, all clients must
        //parse this string!)
        public override string ToString()
        {
            // Only non-spawned public rooms are listed; others give "".
            if (!isSpawned && this.RoomType.Equals("public"))
                return "<r n=\"" + this.DisplayName +"\"/>";
            else
                return "";
        }
        //createa a XMLstring for returning this room
        public string ToXML()
        {
            // Attribute names match those read for admin types "103" and "104". Bools are written
            // as "True"/"False".
            return "<r n=\"" + RoomName + "\" c=\"" + ClientKey +"\" s=\"" + SpawnedName
                    + "\" maySpawn=\"" + roomMaySpawn.ToString() +
                    "\" isSpawned=\"" + IsSpawned.ToString() + "\" max=\"" + maxUsers + "\" " +
                    "time=\"" + roomTimeZone + "\" sFilter=\"" + sFilter.ToString() + 
                    "\" t=\"" + RoomType + "\"/>";
        }
        //creates XML string to return on joining a room
        public string joinMsgReturnString()
        {
            return "<r n=\"" + this.DisplayName +"\" v=\"" + this.SpawnedName + "\"/>";
        }
        
        
        //called during a GC for clearing terminated connections from the
        //contained users
	    public void gcConnections()
	    {
            chatUser[] tempUsers;
            lock(chatUserTable.SyncRoot)
            {
                // Sized for every user; slots not filled stay null and are skipped below. A user
                // with no socket or a disconnected socket counts as terminated.
                tempUsers = new chatUser[chatUserTable.Count];
                myEnumerator = chatUserTable.GetEnumerator();
                int i = 0;
                while(myEnumerator.MoveNext()) 
                {
			        if (((chatUser)myEnumerator.Value).ThisSocket != null)
			        {
				        if (((chatUser)myEnumerator.Value).ThisSocket.Connected == false)
				        {
                            tempUsers[i] = (chatUser)myEnumerator.Value;
                            i++;
				        }
			        }
                    else
                    {
				        tempUsers[i] = (chatUser)myEnumerator.Value;
                        i++;
                    }
                }
		    }

            //after finding all the terminated players, remove them from the table
            //outlined so that if for some reason lock is held on for a long period 
            //of time, a deadlock will not persist.
            foreach (chatUser i in tempUsers)
                if (i != null)
                {
                    // Done outside the lock because leaveRoom takes the same lock again.
                    i.EndConnections();
                    this.leaveRoom(i);
                }

	    }
	
    }
}
