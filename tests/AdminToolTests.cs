using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AdminTool;
using Xunit;

[Collection("servers")]
public class AdminToolTests : IDisposable
{
    // Once Mono's web service client has run, the test host's settings are the host program's, and
    // MainWindow_Load finds no Servers setting (AdminTool.exe keeps its own). Unhandled, that error
    // would close every window.
    public AdminToolTests()
    {
        Application.ThreadException += IgnoreLoadError;
    }

    public void Dispose()
    {
        Application.ThreadException -= IgnoreLoadError;
    }

    static void IgnoreLoadError(object sender, ThreadExceptionEventArgs e)
    {
    }

    // Pumps the window messages until the condition holds.
    static bool Until(Func<bool> condition, int ms = 15000)
    {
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

    // The sign-in stand-in from stubs/, unless one already answers on port 80.
    static Process StartStandIn()
    {
        string root = new Uri(typeof(AdminToolTests).Assembly.CodeBase).LocalPath;
        root = root.Substring(0, root.IndexOf("/tests/bin/"));
        Process standIn = Process.Start(new ProcessStartInfo("python3", "\"" + root + "/stubs/webservices.py\"") { UseShellExecute = false, RedirectStandardError = true });
        Assert.True(Until(() => { try { new TcpClient("127.0.0.1", 80).Close(); return true; } catch (SocketException) { return false; } }, 5000));
        return standIn;
    }

    [Fact]
    public void MessageFactoryReadsTheListReplies()
    {
        MessageFactory factory = new MessageFactory();
        Func<string, byte[]> received = reply => { byte[] buffer = new byte[1000]; Encoding.ASCII.GetBytes(reply, 0, reply.Length, buffer, 0); return buffer; };

        byte[] rooms = received("<admin type=\"100\"><r n=\"PLobby\" c=\"PLobby\" s=\"PLobby2\" maySpawn=\"True\" isSpawned=\"False\" max=\"30\" time=\"P\" sFilter=\"darn,heck\" t=\"public\"/></admin>");
        Assert.Equal("100", factory.getMessageType(rooms));
        ChatSrv.chatRoom room = factory.getRoomList(rooms)[0];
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

            // the error box is modal: a timer in its message loop closes it
            string box = null;
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
            closer.Interval = 200;
            closer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form != page)
                    {
                        box = form.Text;
                        form.Close();
                        closer.Stop();
                        return;
                    }
            };
            closer.Start();
            Find<Button>(page, "button_Login").PerformClick();
            Assert.Equal("Error", box);
            Assert.Null(manager.M_MainWindow);
            Assert.True(page.Visible);

            Find<TextBox>(page, "textBox_Password").Text = "secret";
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
                Assert.Contains("Listed (X)", Array.ConvertAll(window.MyChatRooms, room => room.DisplayName + " (" + room.RoomTimeZone + ")"));
                Assert.Equal("hal", window.listView_EventUsers.Items[0].Text);

                foreach (ListViewItem item in rooms.Items)
                    if (item.Text == "Listed (X)")
                        item.Selected = true;
                Assert.True(Until(() => window.listView_ChatUsers.Items.Count > 0));
                Assert.Equal("gus", window.listView_ChatUsers.Items[0].Text);
            }
            finally
            {
                client.DestroyResources();
                window.Close();
            }
        }
    }
}
