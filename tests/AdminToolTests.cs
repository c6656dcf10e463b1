/*
 * Drives the Windows Forms admin tool on the test thread. Helpers pump messages until a condition
 * holds, close the next modal box, and play the admin server on a system-given port. Some tests
 * use the fixture's event, chat and admin servers, and one starts a python web service script on
 * port 80. Each test opens windows through an AdminToolManager, clicks or selects, and checks the
 * controls and the text sent over the wire, cleaning up in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AdminTool;
using Xunit;

/// <summary>
/// Joining the servers collection means the fixture's listeners on fixed ports are running and no
/// other server test runs at the same time.
/// </summary>
[Collection("servers")]
public class AdminToolTests : IDisposable
{
    // Once Mono's web service client has run, the test host's settings are the host program's, and
    // MainWindow_Load finds no Servers setting (AdminTool.exe keeps its own). Unhandled, that error
    // would close every window.
    public AdminToolTests()
    {
        // xUnit builds a new instance for each test, so this handler covers exactly one test and
        // Dispose unhooks it.
        Application.ThreadException += IgnoreLoadError;
    }

    public void Dispose()
    {
        Application.ThreadException -= IgnoreLoadError;
    }

    /// <summary>
    /// With a handler attached, Windows Forms routes UI-thread exceptions here instead of its
    /// default handling, and the empty body keeps the windows open.
    /// </summary>
    static void IgnoreLoadError(object sender, ThreadExceptionEventArgs e)
    {
    }

    // Pumps the window messages until the condition holds.
    static bool Until(Func<bool> condition, int ms = 15000)
    {
        // Checks every 20 ms against a wall-clock deadline and returns false after ms
        // milliseconds. DoEvents runs window messages, timers and pending Invoke calls, which the
        // code under test needs because this thread is the UI thread.
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
        {
            Application.DoEvents();
            if (condition())
                return true;
        }
        return false;
    }

    static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    // Message boxes are modal: a timer in their message loop closes the next window that opens
    // and tells its title.
    static void CloseNextBox(Action<string> seen)
    {
        List<Form> open = new List<Form>();
        foreach (Form form in Application.OpenForms)
            open.Add(form);
        System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
        closer.Interval = 200;
        // Stops after closing the first new form, so each call handles one box; if no form
        // appears, the timer keeps ticking.
        closer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms)
                if (!open.Contains(form))
                {
                    seen(form.Text);
                    form.Close();
                    closer.Stop();
                    return;
                }
        };
        closer.Start();
    }

    // An admin server played by the test, on a port the system gives (above 32767 here).
    class FakeAdminServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and Port reads it back from the bound
        /// endpoint after Start.
        /// </summary>
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        StringBuilder received = new StringBuilder();
        public Socket Peer;

        public FakeAdminServer()
        {
            listener.Start();
        }

        public string Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port.ToString(); }
        }

        public string Text
        {
            get { return received.ToString(); }
        }

        // Accepts the client and reads what it sends until the text has come.
        public bool WaitFor(string text, int ms = 15000)
        {
            // Accepting happens inside the polling loop because the client connects only after the
            // test asks it to. Checking Pending keeps AcceptSocket from blocking the UI thread.
            return Until(() =>
            {
                if (Peer == null && listener.Pending())
                    Peer = listener.AcceptSocket();
                // Each pass reads everything available into a buffer sized to Available, and only
                // the count Receive returns is decoded.
                while (Peer != null && Peer.Available > 0)
                {
                    byte[] data = new byte[Peer.Available];
                    received.Append(Encoding.ASCII.GetString(data, 0, Peer.Receive(data)));
                }
                return Text.Contains(text);
            }, ms);
        }

        public void Send(string text)
        {
            Peer.Send(Encoding.ASCII.GetBytes(text));
            Thread.Sleep(150);
        }

        public void Dispose()
        {
            if (Peer != null)
                Peer.Close();
            listener.Stop();
        }
    }

    // The sign-in stand-in from stubs/, unless one already answers on port 80.
    static Process StartStandIn()
    {
        // CodeBase is a file URI. Its local path is cut at /tests/bin/ to reach the repository
        // root, which relies on forward slashes, and the python script path is built from there.
        string root = new Uri(typeof(AdminToolTests).Assembly.CodeBase).LocalPath;
        root = root.Substring(0, root.IndexOf("/tests/bin/"));
        Process standIn = Process.Start(new ProcessStartInfo("python3", "\"" + root + "/stubs/webservices.py\"") { UseShellExecute = false, RedirectStandardError = true });
        // Polls for up to 5 seconds until a TCP connect to port 80 succeeds, so the login click
        // does not race the script's start-up.
        Assert.True(Until(() => { try { new TcpClient("127.0.0.1", 80).Close(); return true; } catch (SocketException) { return false; } }, 5000));
        return standIn;
    }

    [Fact]
    public void MessageFactoryReadsTheListReplies()
    {
        MessageFactory factory = new MessageFactory();
        // Copies each reply into a zero-padded 1000-byte array, so the factory sees the trailing
        // zeros that a partly filled receive buffer would hold.
        Func<string, byte[]> received = reply => { byte[] buffer = new byte[1000]; Encoding.ASCII.GetBytes(reply, 0, reply.Length, buffer, 0); return buffer; };

        byte[] rooms = received("<admin type=\"100\"><r n=\"PLobby\" c=\"PLobby\" s=\"PLobby2\" maySpawn=\"True\" isSpawned=\"False\" max=\"30\" time=\"P\" sFilter=\"darn,heck\" t=\"public\"/></admin>");
        Assert.Equal("100", factory.getMessageType(rooms));
        ChatSrv.chatRoom room = factory.getRoomList(rooms)[0];
        // The expected display name drops the leading P that matches the room's time attribute,
        // while ClientKey keeps the full PLobby.
        Assert.Equal("Lobby", room.DisplayName);
        Assert.Equal("PLobby", room.ClientKey);
        Assert.Equal(30, room.MaxUsers);
        Assert.Equal("darn,heck", room.SFilter.ToString());

        byte[] users = received("<admin type=\"101\" r=\"PLobby\"><u c=\"ann\" s=\"7\" e=\"False\"/></admin>");
        Assert.Equal("101", factory.getMessageType(users));
        ChatSrv.chatUser user = factory.getUserList(users)[0];
        Assert.Equal("ann", user.ClientKey);
        Assert.Equal("7", user.UserScore);
        Assert.False(user.CanChat);

        byte[] eventUsers = received("<admin type=\"102\"><u c=\"eve\"/></admin>");
        Assert.Equal("102", factory.getMessageType(eventUsers));
        Assert.Equal("eve", factory.getEventUserList(eventUsers)[0].ClientKey);
        Assert.Equal("", factory.getEventUserList(eventUsers)[0].UserName);

        // A reply without its closing tag is expected to give no type. A maySpawn value that is
        // not a boolean makes the whole room list null.
        Assert.Null(factory.getMessageType(received("<admin type=\"100\">")));
        Assert.Null(factory.getRoomList(received("<admin type=\"100\"><r n=\"a\" c=\"a\" s=\"a\" maySpawn=\"maybe\"/></admin>")));
    }

    [Fact]
    public void LoginPageOpensTheMainWindowOnlyForAKnownUser()
    {
        Process standIn = StartStandIn();
        try
        {
            AdminToolManager manager = new AdminToolManager();
            LoginPage page = manager.M_LoginPage;
            page.Show();
            Find<TextBox>(page, "textBox_UserName").Text = "admin";
            Find<TextBox>(page, "textBox_Password").Text = "wrong";

            string box = null;
            CloseNextBox(title => box = title);
            // The wrong password must bring up a box titled Error and leave the login page
            // showing, with no main window created.
            Find<Button>(page, "button_Login").PerformClick();
            Assert.Equal("Error", box);
            Assert.Null(manager.M_MainWindow);
            Assert.True(page.Visible);

            Find<TextBox>(page, "textBox_Password").Text = "secret";
            // With the password the script accepts, the manager is expected to take P1 as producer
            // id, and the main window should show within 3 seconds while the page hides. The
            // assertion message carries both windows' state.
            Find<Button>(page, "button_Login").PerformClick();
            Assert.Equal("P1", manager.m_producerID);
            Assert.True(Until(() => manager.M_MainWindow.Visible, 3000), "main " + manager.M_MainWindow.Visible + " " + manager.M_MainWindow.IsHandleCreated + " " + page.Visible);
            Assert.False(page.Visible);
            manager.M_MainWindow.Close();
        }
        finally
        {
            if (!standIn.HasExited)
                standIn.Kill();
        }
    }

    [Fact]
    public void AdminClientFillsTheMainWindowsLists()
    {
        using (RawClient admin = new RawClient(ServerFixture.AdminPort))
        using (RawClient chat = new RawClient(ServerFixture.ChatPort))
        using (RawClient events = new RawClient(ServerFixture.EventPort))
        {
            // Seeds the fixture servers before the tool connects: an admin 103 message with room
            // XListed for P1, a chat 000 joining a user to it, and an event 000 for an event user.
            // The chat and event messages end in a NUL; the admin one does not.
            admin.Send("<admin type=\"103\" id=\"P1\"><r n=\"XListed\" c=\"XListed\" s=\"XListed\" maySpawn=\"True\" isSpawned=\"False\" max=\"25\" time=\"X\" sFilter=\"\" t=\"public\"/></admin>");
            chat.Send("<chat type=\"000\" id=\"P1\" user=\"gus\" room=\"XListed\"/>\0");
            events.Send("<event type=\"000\" id=\"P1\" user=\"hal\"/>\0");

            AdminToolManager manager = new AdminToolManager();
            manager.SetProducerId("P1");
            manager.createNewMainWindow();
            MainWindow window = manager.M_MainWindow;
            window.Show();
            manager.m_CurrentUser = new AdminToolUser(manager, "127.0.0.1", ServerFixture.AdminPort.ToString());
            AdminClient client = manager.m_CurrentUser.M_Client;
            try
            {
                Assert.True(client.loginUser("", ""));
                client.refreshEnabled = true;
                client.TimerFrequency = 1000;
                client.ConnectToAdminServer();

                ListView rooms = Find<ListView>(window, "listView_ChatRooms");
                Assert.True(Until(() => rooms.Items.Count > 0 && window.listView_EventUsers.Items.Count > 0));
                // The list text joins the display name and the time zone, so XListed in zone X
                // appears as Listed (X).
                Assert.Contains("Listed (X)", Array.ConvertAll(window.MyChatRooms, room => room.DisplayName + " (" + room.RoomTimeZone + ")"));
                Assert.Equal("hal", window.listView_EventUsers.Items[0].Text);

                foreach (ListViewItem item in rooms.Items)
                    if (item.Text == "Listed (X)")
                        item.Selected = true;
                Assert.True(Until(() => window.listView_ChatUsers.Items.Count > 0));
                Assert.Equal("gus", window.listView_ChatUsers.Items[0].Text);

                // the row selected before may be gone from a refreshed list
                ChatSrv.chatRoom[] two = { new ChatSrv.chatRoom("XA"), new ChatSrv.chatRoom("XB") };
                // A room built from its name alone has an empty zone and keeps its whole name, so
                // the label is expected to read XA followed by empty parentheses.
                window.UpdateRoomList(two);
                rooms.Items[1].Selected = true;
                window.UpdateRoomList(new ChatSrv.chatRoom[] { two[0] });
                rooms.Items[0].Selected = true;
                Assert.Equal("Users for Room: XA ()", Find<LinkLabel>(window, "linkLabel_ChatUsers").Text);
            }
            finally
            {
                client.DestroyResources();
                window.Close();
            }
        }
    }

    [Fact]
    public void AdminClientSendsItsIdAndNoticesTheServerClosing()
    {
        using (FakeAdminServer server = new FakeAdminServer())
        {
            AdminToolManager manager = new AdminToolManager();
            manager.SetProducerId("P1");
            AdminClient client = new AdminClient("127.0.0.1", server.Port, manager);
            try
            {
                client.loginUser("", "");
                client.ConnectToAdminServer();
                // The 102 request arriving shows the client got past its opening message, which
                // must be the very first text on the wire and carry the producer id.
                Assert.True(server.WaitFor("<admin type=\"102\""));
                Assert.StartsWith("<admin type=\"000\" id=\"P1\"/>", server.Text);

                server.Peer.Close();
                Assert.True(Until(() => !client.IsSocketConnected(), 3000));
            }
            finally
            {
                client.DestroyResources();
            }
        }
    }

    [Fact]
    public void MainWindowChecksTheRefreshFrequencyAndNeedsNoConnectionForApply()
    {
        AdminToolManager manager = new AdminToolManager();
        manager.createNewMainWindow();
        MainWindow window = manager.M_MainWindow;
        window.Show();
        try
        {
            Find<Button>(window, "Button_AutoRefreshApply").PerformClick();

            Find<ComboBox>(window, "comboBox_ServerIP").Text = "127.0.0.1 - Local server";
            Find<CheckBox>(window, "AutoRefresh_CheckBox").Checked = true;
            // With auto refresh on, a non-numeric frequency is expected to stop the connect with
            // an Error box before any user is created.
            Find<TextBox>(window, "frequencyTextBox").Text = "often";
            string box = null;
            CloseNextBox(title => box = title);
            Find<Button>(window, "button_Connect").PerformClick();
            Assert.Equal("Error", box);
            Assert.Null(manager.m_CurrentUser);
        }
        finally
        {
            window.Close();
        }
    }

    [Fact]
    public void RoomWindowsRefuseATakenNameAndOpenLargeRooms()
    {
        using (FakeAdminServer server = new FakeAdminServer())
        {
            AdminToolManager manager = new AdminToolManager();
            manager.SetProducerId("P1");
            manager.createNewMainWindow();
            // The 150-user room in zone P gives the create window a taken name to find, and it is
            // above NumericUpDown's default Maximum of 100.
            ChatSrv.chatRoom lobby = new ChatSrv.chatRoom("PLobby", 150);
            lobby.RoomTimeZone = "P";
            manager.M_MainWindow.UpdateRoomList(new ChatSrv.chatRoom[] { lobby });
            manager.m_CurrentUser = new AdminToolUser(manager, "127.0.0.1", server.Port);
            manager.m_CurrentUser.M_Client.loginUser("", "");
            manager.m_CurrentUser.M_Client.ConnectToAdminServer();
            try
            {
                Assert.True(server.WaitFor("<admin type=\"102\""));
                manager.createNewChatRoomProperties(null);
                ChatRoomProperties create = manager.M_ChatRoomProperties;
                create.Show();
                Find<TextBox>(create, "roomNameTextBox").Text = "Lobby";
                ComboBox zones = Find<ComboBox>(create, "comboBox_TimeZone");
                // Lobby in the Pacific zone is expected to collide with the listed PLobby in zone
                // P. The commit must then show a box and send no 103 message within 500 ms.
                zones.SelectedIndex = zones.FindString("Pacific");
                string box = null;
                CloseNextBox(title => box = title);
                Find<Button>(create, "CommitButton").PerformClick();
                Assert.NotNull(box);
                Assert.False(server.WaitFor("type=\"103\"", 500));
                create.Close();

                manager.createNewChatRoomProperties(lobby);
                manager.M_ChatRoomProperties.Show();
                // Setting Value above Maximum throws, so reading 150 shows the edit window raised
                // the limit for this room.
                Assert.Equal(150, Find<NumericUpDown>(manager.M_ChatRoomProperties, "maxUsersNumeric").Value);
                manager.M_ChatRoomProperties.Close();
            }
            finally
            {
                manager.m_CurrentUser.M_Client.DestroyResources();
            }
        }
    }

    [Fact]
    public void RoomMonitorShowsTheWatchedRoomsLines()
    {
        using (FakeAdminServer server = new FakeAdminServer())
        {
            AdminToolManager manager = new AdminToolManager();
            manager.SetProducerId("P1");
            manager.createNewMainWindow();
            manager.m_CurrentUser = new AdminToolUser(manager, "127.0.0.1", server.Port);
            manager.m_CurrentUser.M_Client.loginUser("", "");
            ChatSrv.chatRoom room = new ChatSrv.chatRoom("XWatched");
            room.RoomTimeZone = "X";
            // Creating the monitor is expected to send a 666 request naming the room, without any
            // ConnectToAdminServer call in this test.
            manager.createNewRoomMonitor(room);
            RoomMonitor monitor = manager.M_RoomMonitor;
            monitor.Show();
            try
            {
                Assert.True(server.WaitFor("type=\"666\""));
                Assert.Contains("roomname=\"XWatched\"", server.Text);
                // A 555 chat line is expected to appear as the user, a double colon, then the
                // message text.
                server.Send("<chat type=\"555\" user=\"ella\" msg=\"first\"/>");
                Assert.True(Until(() => monitor.messagesRichTextBox.Text.Contains("ella::")));
                Assert.Contains(":: first", monitor.messagesRichTextBox.Text);
            }
            finally
            {
                monitor.Close();
            }
        }
    }

    [Fact]
    public void UserMonitorClientShowsEachWholeMessage()
    {
        using (FakeAdminServer server = new FakeAdminServer())
        {
            AdminToolManager manager = new AdminToolManager();
            manager.m_CurrentUser = new AdminToolUser(manager, "127.0.0.1", server.Port);
            ChatSrv.chatUser bob = new ChatSrv.chatUser();
            bob.ClientKey = "bob";
            UserMonitor window = new UserMonitor(manager, bob, manager.ACTION_SENDMESSAGE);
            window.Show();
            UserMonitorClient client = new UserMonitorClient("127.0.0.1", server.Port, manager, "bob", window);
            try
            {
                client.ConnectToAdminServer();
                Assert.True(server.WaitFor("username=\"bob\""));
                // The second message is split inside an attribute across two sends. Exactly two
                // entries, with the second being two, show the client holds partial text until the
                // rest arrives and shows no fragment.
                server.Send("<chat type=\"555\" user=\"bob\" msg=\"one\"/><chat type=\"555\" user=\"bob\" ms");
                server.Send("g=\"two\"/>");
                Assert.True(Until(() => window.userMessageListBox.Items.Count == 2));
                Assert.Equal("two", window.userMessageListBox.Items[1]);
            }
            finally
            {
                window.Close();
            }
        }
    }

    [Fact]
    public void EventUserWindowAndBanServiceTakeTheSelectedName()
    {
        AdminToolManager manager = new AdminToolManager();
        manager.createNewMainWindow();
        manager.createNewSendMessage(false, "eve");
        manager.M_SendMessage.Show();
        Assert.Equal("eve", Find<TextBox>(manager.M_SendMessage, "textBox_UserName").Text);
        manager.M_SendMessage.Close();

        using (FakeAdminServer server = new FakeAdminServer())
        {
            // %n in the ban URL is replaced by the user name, which is expected to be
            // percent-encoded, so spaces become %20 and the ampersand becomes %26.
            manager.banURL = "http://127.0.0.1:" + server.Port + "/ban?user=%n";
            // The call blocks until it gets a reply, and the fake server only reads while this
            // thread polls, so the call runs on its own thread and is joined after the reply is
            // sent and the socket closed.
            Thread ban = new Thread(() => manager.sendBanWebService("eve & co"));
            ban.Start();
            Assert.True(server.WaitFor("HTTP/1.1"));
            Assert.Contains("GET /ban?user=eve%20%26%20co HTTP/1.1", server.Text);
            server.Send("HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n");
            server.Peer.Close();
            Assert.True(ban.Join(5000));
        }
    }
}
