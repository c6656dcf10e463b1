/*
 * Exercises the chat room manager and the event producer directly, without sockets. The room tests
 * build rooms and users and push them through roomManager for named producers. They then read back
 * filters, joins, spawned copies and listings, while the event test adds connections under one key
 * and removes them. The checks rely on producers P1 and P2 and their filters, which a roomManager
 * built with null is expected to provide.
 */
using Admin;
using ChatSrv;
using FlashServer;
using Xunit;

public class AdminLibraryTests
{
    [Fact]
    public void RoomManagerJoinsSpawnsLooksUpAndRemoves()
    {
        roomManager rooms = new roomManager(null);
        ChatProducer p1 = rooms.getProducer("P1");
        Assert.Equal("darn", p1.SFilter.ToString());
        Assert.Equal("heck,drat", rooms.getProducer("P2").SFilter.ToString());
        Assert.False(rooms.getProducer("P2").AllowUserCreatedRooms);

        chatRoom lobby = new chatRoom("XLobby", 1);
        lobby.SFilter = new stringFilter("darn");
        rooms.addRoom(lobby, "P1");
        Assert.Equal("P1XLobby", p1.lookupCompleteRoomName("XLobby"));
        // Adding the same room object again is expected to fail, because the producer already
        // holds it under P1XLobby.
        Assert.False(p1.addRoom(lobby));

        chatUser ann = new chatUser();
        ann.ClientKey = "ann";
        ann.MyProducer = "P1";
        chatUser ben = new chatUser();
        ben.ClientKey = "ben";
        ben.MyProducer = "P1";
        Assert.Equal("<r n=\"XLobby\" v=\"XLobby\"/>", rooms.joinRoom(ann, "P1", "XLobby"));
        // The lobby takes one user, so the second join is expected to spawn a copy whose value
        // starts with XLobby but differs, leaving two rooms in the spawned lookup.
        string spawned = rooms.joinRoom(ben, "P1", "XLobby");
        Assert.StartsWith("<r n=\"XLobby\" v=\"XLobby", spawned);
        Assert.NotEqual("<r n=\"XLobby\" v=\"XLobby\"/>", spawned);
        Assert.Equal(2, rooms.lookupSpawnedRooms("XLobby", "P1").Length);
        // Joining an unknown room, or joining under an unknown producer, yields an empty string
        // instead of a room element.
        Assert.Equal("", rooms.joinRoom(ann, "P1", "Nowhere"));
        Assert.Equal("", rooms.joinRoom(ann, "Nobody", "XLobby"));

        Assert.Same(ben, rooms.lookupUser("ben", "P1"));
        Assert.Same(ann, rooms.lookupUser("ann", "XLobby", "P1"));
        Assert.Same(lobby, rooms.lookupAllRoomsAUserIsIn(ann)[0]);
        rooms.removeUser(ann, "XLobby");
        Assert.Null(rooms.lookupUser("ann", "P1"));
        Assert.Empty(rooms.lookupAllRoomsAUserIsIn(ann));
        Assert.Null(rooms.getProducersChatRoomsList("Nobody"));
    }

    [Fact]
    public void RoomManagerListsEachRoomOnceUntilItIsRemoved()
    {
        roomManager rooms = new roomManager(null);
        chatUser ann = new chatUser();
        ann.ClientKey = "ann";
        ann.MyProducer = "Unknown";
        Assert.Empty(rooms.lookupAllRoomsAUserIsIn(ann));

        // unknown producers share the one NoProducer; a key it holds already is not added again
        Assert.True(rooms.addRoom("First", "Unknown"));
        Assert.True(rooms.addRoom(new chatRoom("Second"), "Unknown"));
        Assert.True(rooms.addRoom(new chatRoom("Second"), "Other"));
        // Three adds have returned true, yet the count is 2, so the add under Other returned true
        // while adding nothing.
        Assert.Equal(2, rooms.currentRoomsCount());
        chatRoom second = rooms.lookupRoom("Second", "NoProducer");
        Assert.Contains("sFilter=\"\"", second.ToXML());

        // a user creating a room that exists joins it
        ann.MyProducer = "NoProducer";
        Assert.Equal("<r n=\"Second\" v=\"Second\"/>", rooms.addRoom("Second", ann));
        Assert.True(second.containsUser("ann"));
        Assert.Equal(2, rooms.currentRoomsCount());

        rooms.removeRoom(second, "NoProducer");
        Assert.Equal(1, rooms.currentRoomsCount());
        Assert.True(rooms.addRoom(second, "NoProducer"));
        Assert.Equal(2, rooms.currentRoomsCount());

        // a spawned copy of a full room is listed too
        rooms.addRoom(new chatRoom("Tiny", 1), "P1");
        rooms.joinRoom(ann, "P1", "Tiny");
        chatUser ben = new chatUser();
        ben.ClientKey = "ben";
        rooms.joinRoom(ben, "P1", "Tiny");
        // Four rooms are counted: First, Second, Tiny and the copy spawned when the second user
        // found Tiny full, and getCompleteList is expected to hold the same four.
        Assert.Equal(4, rooms.currentRoomsCount());
        Assert.Equal(4, rooms.getCompleteList().Length);
    }

    [Fact]
    public void EventProducerKeepsTheFirstConnectionUnderAKey()
    {
        EventProducer producer = new EventProducer("P1");
        UserConnection first = new UserConnection();
        first.ClientKey = "eve";
        UserConnection again = new UserConnection();
        again.ClientKey = "eve";
        Assert.True(producer.addUser(first));
        Assert.False(producer.addUser(again));
        Assert.Same(first, producer.lookupUser("eve"));
        Assert.Equal("<u c=\"eve\"/>", producer.getCompleteList()[0].toXML());
        Assert.True(producer.removeUser("eve"));
        // Once the connection has been removed by key, removing the same object again fails, and
        // the list is left empty.
        Assert.False(producer.removeUser(first));
        Assert.Empty(producer.getCompleteList());
    }
}
