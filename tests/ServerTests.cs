/*
 * Drives the socket server end to end over raw TCP, asserting on the exact text the server writes
 * back. Each test opens plain clients on the admin, chat and event ports that ServerFixture
 * supplies. Admin connections send XML commands that create rooms, list users and push messages.
 * Chat clients join a room through Joined before they talk. Each test uses its own room and user
 * names, because the rooms and users stay on the same listeners after a test ends.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using FlashServer;
using Xunit;

/// <summary>
/// The collection attribute keeps these tests from running in parallel with other classes in that
/// collection, which matters because they all talk to the same ports.
/// </summary>
[Collection("servers")]
public class ServerTests
{
    /// <summary>
    /// The placeholders take id, user and room in that order, and the trailing \0 ends the message
    /// on the chat socket.
    /// </summary>
    const string Join = "<chat type=\"000\" id=\"{0}\" user=\"{1}\" room=\"{2}\"/>\0";

    /// <summary>
    /// Builds an admin type 103 command that creates a room, using the key for n, c and s alike.
    /// The filter is a comma-separated word list, for example "darn,heck". Replacing 103 with 104
    /// turns it into the modify command.
    /// </summary>
    static string Room(string key, int max, string filter)
    {
        return "<admin type=\"103\" id=\"P1\"><r n=\"" + key + "\" c=\"" + key + "\" s=\"" + key + "\" maySpawn=\"True\" isSpawned=\"False\" max=\""
            + max + "\" time=\"X\" sFilter=\"" + filter + "\" t=\"public\"/></admin>";
    }

    /// <summary>
    /// The text goes into msg unescaped, so callers write entities such as &amp;amp; themselves.
    /// </summary>
    static string Say(string text)
    {
        return "<chat type=\"555\" msg=\"" + text + "\"/>\0";
    }

    // A chat client that has joined the room and had its answer.
    static RawClient Joined(string user, string room)
    {
        // The caller owns the returned client, and disposing it closes the socket, which later
        // tests treat as leaving the room.
        RawClient client = new RawClient(ServerFixture.ChatPort);
        client.Send(string.Format(Join, "P1", user, room));
        // Waiting for the room reply means a following Send is not raced against the join.
        Assert.True(client.WaitFor("<r n="));
        return client;
    }

    [Fact]
    public void ConsoleStartsTheThreeListenersAndStopsOnQ()
    {
        // Finds the console executable by rewriting the test assembly's path from the tests bin
        // folder to the console project's bin folder, so both projects must build to parallel
        // directory layouts.
        string exe = new Uri(typeof(SocketServer).Assembly.CodeBase).LocalPath
            .Replace("/tests/bin/", "/SocketServerConsole/bin/").Replace("LandaVik.dll", "SocketServerConsole.exe");
        // Standard input and output are redirected so the test can read the prompt and type q.
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        using (Process console = Process.Start(start))
        {
            Assert.Equal("Please enter q to quit", console.StandardOutput.ReadLine());
            // Each connect succeeds only if something is accepting on that port; TcpClient throws
            // otherwise.
            foreach (int port in new int[] { 8345, 8346, 8347 })
                new TcpClient("127.0.0.1", port).Close();
            console.StandardInput.WriteLine("q");
            Assert.True(console.WaitForExit(10000));
            Assert.Equal(0, console.ExitCode);
        }
        // A refused connection after exit shows the listener on 8345 was closed along with the
        // process.
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 8345));
    }

    [Fact]
    public void StartListeningGivesMinusOneWhenAPortIsTaken()
    {
        SocketServer second = new SocketServer();
        // The fixture's server already holds the ports, so the second server's StartListening
        // returns -1. The admin query afterward checks that stopping the second server left the
        // first one answering.
        Assert.Equal(-1, second.StartListening());
        second.StopListening();
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
            Assert.Contains("<admin type=\"102\">", admin.Ask("<admin type=\"102\" id=\"P1\"/>"));
    }

    [Fact]
    public void EventUserIsListedAndReachedByTheAdminUntilItCloses()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        {
            RawClient eve = new RawClient(ServerFixture.EventPort);
            // one read holds the login and the start of a second message
            eve.Send("<event type=\"000\" id=\"P2\" user=\"eve\"/>\0<event type=\"0");
            Assert.Contains("<u c=\"eve\"/>", admin.Ask("<admin type=\"102\" id=\"P2\"/>"));

            // Types 561, 562, 889 and 999 each target the event user by username. The asserts
            // below expect replies of type 60606060, 50505050, 70707070 and 71717171 respectively,
            // each carrying the admin's msg. The server writes "type =" with a space, and the
            // strings match that exactly.
            admin.Send("<admin type=\"561\" id=\"P2\" username=\"eve\" msg=\"warned\"/>");
            admin.Send("<admin type=\"562\" id=\"P2\" username=\"eve\" msg=\"hello eve\"/>");
            admin.Send("<admin type=\"889\" id=\"P2\" username=\"eve\" msg=\"kicked\"/>");
            admin.Send("<admin type=\"999\" id=\"P2\" username=\"eve\" msg=\"banned\"/>");
            // Waiting only for the last reply and then checking the rest in Text assumes the
            // replies arrive in the order sent.
            Assert.True(eve.WaitFor("<admin type =\"71717171\" msg=\"banned\" user=\"Administrator\"/>\0"));
            Assert.Contains("<admin type =\"60606060\" msg=\"warned\" user=\"Administrator\"/>\0", eve.Text);
            Assert.Contains("<admin type =\"50505050\" msg=\"hello eve\" user=\"Administrator\"/>\0", eve.Text);
            Assert.Contains("<admin type =\"70707070\" msg=\"kicked\" user=\"Administrator\"/>\0", eve.Text);

            eve.Dispose();
            // The pause gives the server time to drop eve after the socket closes, so the P2 list
            // comes back empty.
            Thread.Sleep(300);
            Assert.Equal("<admin type=\"102\"></admin>", admin.Ask("<admin type=\"102\" id=\"P2\"/>"));
        }
    }

    [Fact]
    public void ChatLinesReachTheRoomMaskedByItsFilter()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        {
            admin.Send(Room("XChat", 25, "darn,heck"));
            using (RawClient alice = Joined("alice", "XChat"))
            using (RawClient bob = Joined("bob", "XChat"))
            {
                Assert.Contains("<r n=\"Chat\" v=\"XChat\"/>\0", bob.Text);
                string users = admin.Ask("<admin type=\"101\" id=\"P1\" room=\"XChat\"/>");
                // Each joined user is listed with s="0" and e="True"; the moderation test shows e
                // turning False after a mute.
                Assert.Contains("<u c=\"alice\" s=\"0\" e=\"True\"/>", users);
                Assert.Contains("<u c=\"bob\" s=\"0\" e=\"True\"/>", users);

                alice.Send(Say("DARN it, what the Heck &amp; more"));
                // Filter matching ignores case, so DARN and Heck each become ****, while the &amp;
                // entity passes through unchanged.
                Assert.True(bob.WaitFor("<chat type=\"555\" user=\"alice\" msg=\"**** it, what the **** &amp; more\"/>\0"));

                alice.Dispose();
                Thread.Sleep(300);
                Assert.DoesNotContain("alice", admin.Ask("<admin type=\"101\" id=\"P1\" room=\"XChat\"/>"));
            }
        }
    }

    [Fact]
    public void JoiningAFullRoomPutsTheUserInASpawnedCopy()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        {
            // With max 1, the second join cannot fit in XSmall and lands in a spawned copy.
            admin.Send(Room("XSmall", 1, ""));
            using (RawClient first = Joined("first", "XSmall"))
            using (RawClient second = Joined("second", "XSmall"))
            {
                Assert.Contains("<r n=\"Small\" v=\"XSmall\"/>", first.Text);
                // The second user's room v begins with XSmall but differs from it, and the room
                // list then shows an entry with isSpawned True.
                Assert.Contains("<r n=\"Small\" v=\"XSmall", second.Text);
                Assert.DoesNotContain("v=\"XSmall\"", second.Text);
                Assert.Contains("isSpawned=\"True\"", admin.Ask("<admin type=\"100\" id=\"P1\"/>"));
            }
        }
    }

    [Fact]
    public void RoomsAreCreatedListedAndModified()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        {
            admin.Send(Room("PGarden", 25, "drat"));
            Assert.Contains("<r n=\"PGarden\" c=\"PGarden\" s=\"PGarden\" maySpawn=\"True\" isSpawned=\"False\" max=\"25\" time=\"X\" sFilter=\"drat\" t=\"public\"/>",
                admin.Ask("<admin type=\"100\" id=\"P1\"/>"));
            // Turning 103 into 104 makes this a modify command, and the listing afterward shows
            // max changed from 25 to 100.
            admin.Send(Room("PGarden", 100, "drat").Replace("103", "104"));
            Assert.Contains("c=\"PGarden\" s=\"PGarden\" maySpawn=\"True\" isSpawned=\"False\" max=\"100\"", admin.Ask("<admin type=\"100\" id=\"P1\"/>"));
            // An unknown room gives an empty list that still carries its r attribute, and an
            // unknown producer id gives an empty room list.
            Assert.Equal("<admin type=\"101\" r=\"Nowhere\"></admin>", admin.Ask("<admin type=\"101\" id=\"P1\" room=\"Nowhere\"/>"));
            Assert.Equal("<admin type=\"100\"></admin>", admin.Ask("<admin type=\"100\" id=\"Nobody\"/>"));

            // a command split over two reads, and two commands in one read
            string split = Room("PSplit", 25, "");
            // The first 40 characters end partway through the r element, so the server must hold
            // the partial command until the rest arrives. The rest then carries two complete
            // commands back to back.
            admin.Send(split.Substring(0, 40));
            admin.Send(split.Substring(40) + "<admin type=\"101\" id=\"P1\" room=\"PSplit\"/><admin type=\"100\" id=\"P1\"/>");
            // c="PSplit" comes from the type 100 listing, so seeing it means the room was created
            // and both trailing commands were handled.
            Assert.True(admin.WaitFor("c=\"PSplit\""));
            Assert.Contains("<admin type=\"101\" r=\"PSplit\"></admin>", admin.Text);
        }
    }

    [Fact]
    public void AdminModeratesAChatUser()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        using (RawClient watcher = new RawClient(ServerFixture.AdminPort))
        {
            admin.Send(Room("XModerated", 25, ""));
            using (RawClient carl = Joined("carl", "XModerated"))
            using (RawClient dora = Joined("dora", "XModerated"))
            {
                // Type 555 from a second admin connection makes that connection receive copies of
                // carl's chat lines.
                watcher.Send("<admin type=\"555\" id=\"P1\" username=\"carl\"/>");
                carl.Send(Say("watched"));
                Assert.True(watcher.WaitFor("<chat type=\"555\" user=\"carl\" msg=\"watched\"/>"));

                // Type 556 toggles carl's mute: this call mutes him and the second one unmutes
                // him.
                admin.Send("<admin type=\"556\" id=\"P1\" username=\"carl\"/>");
                Assert.Contains("<u c=\"carl\" s=\"0\" e=\"False\"/>", admin.Ask("<admin type=\"101\" id=\"P1\" room=\"XModerated\"/>"));
                carl.Send(Say("muted"));
                admin.Send("<admin type=\"556\" id=\"P1\" username=\"carl\"/>");
                carl.Send(Say("back"));
                Assert.True(dora.WaitFor("msg=\"back\""));
                // Checked only after "back" has arrived, so the absence of "muted" shows that line
                // was dropped rather than delayed.
                Assert.DoesNotContain("muted", dora.Text);

                // Types 558, 560, 888 and 998 reach carl as chat messages of type 50505050,
                // 60606060, 80808080 and 81818181, and dora sees none of them.
                admin.Send("<admin type=\"558\" id=\"P1\" username=\"carl\" msg=\"note\"/>");
                admin.Send("<admin type=\"560\" id=\"P1\" username=\"carl\" msg=\"careful\"/>");
                admin.Send("<admin type=\"888\" id=\"P1\" username=\"carl\" msg=\"out\"/>");
                admin.Send("<admin type=\"998\" id=\"P1\" username=\"carl\" msg=\"gone\"/>");
                Assert.True(carl.WaitFor("<chat type =\"81818181\" msg=\"gone\" user=\"Administrator\"/>\0"));
                Assert.Contains("<chat type =\"50505050\" msg=\"note\" user=\"Administrator\"/>\0", carl.Text);
                Assert.Contains("<chat type =\"60606060\" msg=\"careful\" user=\"Administrator\"/>\0", carl.Text);
                Assert.Contains("<chat type =\"80808080\" msg=\"out\" user=\"Administrator\"/>\0", carl.Text);
                Assert.DoesNotContain("Administrator", dora.Text);
            }
        }
    }

    [Fact]
    public void BroadcastsReachAllOfAProducersUsersAndRoomMessagesOneRoom()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        {
            admin.Send(Room("XNorth", 25, ""));
            admin.Send(Room("XSouth", 25, ""));
            using (RawClient north = Joined("nora", "XNorth"))
            using (RawClient south = Joined("sam", "XSouth"))
            {
                // Types 563 and 564 target one room, while 557 and 559 go to every user of
                // producer P1. Both clients therefore get the last two messages.
                admin.Send("<admin type=\"563\" id=\"P1\" room=\"XNorth\" msg=\"north only\"/>");
                admin.Send("<admin type=\"564\" id=\"P1\" room=\"XNorth\" msg=\"north warned\"/>");
                admin.Send("<admin type=\"557\" id=\"P1\" msg=\"to all\"/>");
                admin.Send("<admin type=\"559\" id=\"P1\" msg=\"all warned\"/>");
                foreach (RawClient client in new RawClient[] { north, south })
                {
                    Assert.True(client.WaitFor("<chat type =\"60606060\" msg=\"all warned\" user=\"Administrator\"/>\0"));
                    Assert.Contains("<chat type =\"50505050\" msg=\"to all\" user=\"Administrator\"/>\0", client.Text);
                }
                Assert.Contains("<chat type =\"50505050\" msg=\"north only\" user=\"Administrator\"/>\0", north.Text);
                Assert.Contains("<chat type =\"60606060\" msg=\"north warned\" user=\"Administrator\"/>\0", north.Text);
                // Both room messages contain "north", so its absence shows neither one reached the
                // other room.
                Assert.DoesNotContain("north", south.Text);
            }
        }
    }

    [Fact]
    public void RoomMonitorCopiesTheRoomsLinesUntilStopped()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        using (RawClient monitor = new RawClient(ServerFixture.AdminPort))
        {
            admin.Send(Room("XWatched", 25, "darn"));
            using (RawClient ella = Joined("ella", "XWatched"))
            using (RawClient fred = Joined("fred", "XWatched"))
            {
                // Type 666 starts copying XWatched's filtered lines to this connection, and the
                // copies come without \0 terminators.
                monitor.Send("<admin type=\"666\" id=\"P1@0101\" roomname=\"XWatched\"/>");
                ella.Send(Say("darn first"));
                Assert.True(monitor.WaitFor("<chat type=\"555\" user=\"ella\" msg=\"**** first\"/>"));
                Assert.DoesNotContain("\0", monitor.Text);

                // Type 667 stops the copying. The sleep after fred receives the next line gives a
                // stray copy time to arrive before the check.
                monitor.Send("<admin type=\"667\" id=\"P1@0101\" roomname=\"XWatched\"/>");
                ella.Send(Say("second"));
                Assert.True(fred.WaitFor("msg=\"second\""));
                Thread.Sleep(200);
                Assert.DoesNotContain("second", monitor.Text);
            }
        }
    }
}
