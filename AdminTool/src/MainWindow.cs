/*
 * Windows Forms window for administering a chat and event server: the admin connects to a server
 * from the configured list, then sees chat rooms, the selected room's users and the event users in
 * three list views. The Update methods copy and sort each fresh array into a private field, then
 * rebuild the matching list view and reselect the previous choice by ClientKey.
 * refreshChatRoomList also rebuilds roomList, the row-to-key map the room handlers use to turn a
 * selected row back into a room. Actions hand the chosen room or user to the parent manager, which
 * creates and shows the secondary windows. Server requests go through
 * myParent.m_CurrentUser.M_Client, which the Connect handler creates.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace AdminTool
{
	/// <summary>
	/// Summary description for MainWindow.
	/// </summary>
	public class MainWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Manager that owns the current user and the secondary windows; every action in this
		/// window ends in a call on it. It is set once by the constructor and never replaced here.
		/// </summary>
		private AdminToolManager	myParent			= null;

		/// <summary>
		/// Sorted private copy of the last room array given to UpdateRoomList, or null before the
		/// first update or after a null one. refreshChatRoomList numbers the rows in this array's
		/// order.
		/// </summary>
		private ChatSrv.chatRoom[]				myChatRooms		= null;
		/// <summary>
		/// Sorted copy of the users of the selected room, set by UpdateUserList. Handlers find a
		/// user here by comparing ClientKey with the text of the selected row.
		/// </summary>
		private ChatSrv.chatUser[]				myChatUsers		= null;
		/// <summary>
		/// Sorted copy of the event users, set by UpdateEventUserList and searched by ClientKey in
		/// the same way.
		/// </summary>
		private FlashServer.UserConnection[]	myEventUsers	= null;
				
		private System.Windows.Forms.ContextMenu	ChatRoomContextMenu;
		private System.Windows.Forms.MenuItem		menuItem_MonitorRoomChat;
		private System.Windows.Forms.Panel			MainPanel;
		private System.Windows.Forms.Panel			panel_ConnectionInfo;
		private System.Windows.Forms.Panel			panel_AutoRefresh;
		private System.Windows.Forms.Panel			panel_Monitor;
		private System.Windows.Forms.Panel			panel_InnerMonitor;
		private System.Windows.Forms.GroupBox		groupBox_ChatMonitor;
		private System.Windows.Forms.Splitter		splitter_Monitor;
		private System.Windows.Forms.GroupBox		groupBox_EventMonitor;
		private System.Windows.Forms.Panel			panel_ChatRoomMonitorLabel;
		private System.Windows.Forms.Panel			panel1;
        private System.Windows.Forms.GroupBox		groupBox_ChatRoom;
		private System.Windows.Forms.Splitter		splitter_ChatMonitor;
		private System.Windows.Forms.ToolBar		toolBar_Room;
		private System.Windows.Forms.ToolBarButton	toolBarButton_CreateRoom;
		private System.Windows.Forms.GroupBox		groupBox_ChatUserMonitor;
		private System.Windows.Forms.GroupBox		groupBox_EventUserMonitor;
		private System.Windows.Forms.ToolBar		toolBar_EventUserMonitor;
		private System.Windows.Forms.ToolBarButton	toolBarButton_EventUser;
		private System.Windows.Forms.LinkLabel		linkLabel_EventUsers;
		public  System.Windows.Forms.ListView		listView_EventUsers;
		private System.Windows.Forms.LinkLabel		linkLabel_Room;
		private System.Windows.Forms.ListView		listView_ChatRooms;
		private System.Windows.Forms.Label			label_Port;
		private System.Windows.Forms.Label			label_Server;
          private System.Windows.Forms.TextBox textBox_Port;
          private System.Windows.Forms.Button			button_Connect;
		private System.Windows.Forms.ComboBox		comboBox_ServerIP;
		private System.Windows.Forms.CheckBox		AutoRefresh_CheckBox;
		private System.Windows.Forms.ComboBox		UnitComboBox;
		private System.Windows.Forms.TextBox		frequencyTextBox;
		private System.Windows.Forms.Label			label_Every;
		private System.Windows.Forms.Button			Button_AutoRefreshApply;
		private System.Windows.Forms.Label			label_RefreshEvery;
		private System.Windows.Forms.Label			label_ChatRoomMonitor;
		private System.Windows.Forms.Label			label_EventUserMonitor;
		private System.Windows.Forms.Panel				panel2;
		private System.Windows.Forms.Button				button_SendMessage;
		private System.Windows.Forms.Button				button_Kick;
		private System.Windows.Forms.Button				button_Ban;
		private System.Windows.Forms.Panel				panel3;
		private System.Windows.Forms.LinkLabel			linkLabel_ChatUsers;
		public  System.Windows.Forms.ListView			listView_ChatUsers;
		private System.Windows.Forms.Panel				panel4;

		/// <summary>
		/// Each flag records the last sort direction of one list. Each column click flips it, so
		/// the first click gives ascending order.
		/// </summary>
		private bool	m_EventUsersSortDescending = true;
		private bool	m_ChatUsersSortDescending = true;
		private bool	m_ChatRoomsSortDescending = true;

		/// <summary>
		/// Separates the entries of the Servers app setting, so "a;b" becomes two items in the
		/// server box.
		/// </summary>
		private const char			SERVER_DELIMITER_CHAR		= ';';
		/// <summary>
		/// Splits a server entry into address and description. Only the first token is used, so a
		/// description that itself contains '-' still leaves the address token intact.
		/// </summary>
		private const char			IP_DESCRIPTION_DELIMITER	= '-';
            
		/// <summary>
		/// Orders event users by ClientKey, which is also the text shown in their list.
		/// </summary>
		public class SortEventUserLists : IComparer
		{
			public int Compare(object x, object y)
			{
				string xStr = ((FlashServer.UserConnection)x).ClientKey;
				string yStr = ((FlashServer.UserConnection)y).ClientKey;
				
				// String.CompareTo compares with the current culture and returns negative, zero or
				// positive; Array.Sort uses that to build ascending order.
				return (xStr.CompareTo(yStr));
			}
		}

 		/// <summary>
 		/// Orders chat users by ClientKey, which is also the text shown in their list.
 		/// </summary>
 		public class SortChatUserLists : IComparer
		{
			public int Compare(object x, object y)
			{
				string xStr = ((ChatSrv.chatUser)x).ClientKey;
				string yStr = ((ChatSrv.chatUser)y).ClientKey;
				
				return (xStr.CompareTo(yStr));
			}
		}
		
		/// <summary>
		/// Orders rooms by the same "Name (TimeZone)" text that ConstructDisplayRoomName shows.
		/// This keeps the array order consistent with the visible text.
		/// </summary>
		public class SortChatRoomLists : IComparer
		{
			public int Compare(object x, object y)
			{
				// Builds the same text as ConstructDisplayRoomName, which is an instance method
				// and so is not reachable here without a form. Change both together, or the array
				// order and the row text drift apart.
				string xStr = ((ChatSrv.chatRoom)x).DisplayName + " (" + ((ChatSrv.chatRoom)x).RoomTimeZone + ")";
				string yStr = ((ChatSrv.chatRoom)y).DisplayName + " (" + ((ChatSrv.chatRoom)y).RoomTimeZone + ")";
				
				return (xStr.CompareTo(yStr));
			}
		}

        /// <summary>
        /// Maps row number, stored as a boxed int, to room ClientKey. Looking up a number that is
        /// not a key gives null.
        /// </summary>
        private Hashtable roomList = null;

        /// <summary>
        /// Row whose blue highlight was last painted by hand, or -1 before any room is selected.
        /// Only listView_ChatRooms_SelectedIndexChanged sets it.
        /// </summary>
        private int		selectedChatRoom	= -1;
        
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainWindow( AdminToolManager parent)
		{
			myParent = parent;
			// roomList exists from the start, so refreshChatRoomList can read and clear it even on
			// the first rebuild.
			roomList = new Hashtable();
			
			// Creates the controls and wires the designer's event handlers to them.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are disposed only on an explicit Dispose, not during finalization.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.MainPanel = new System.Windows.Forms.Panel();
			this.panel_Monitor = new System.Windows.Forms.Panel();
			this.panel_InnerMonitor = new System.Windows.Forms.Panel();
			this.groupBox_EventMonitor = new System.Windows.Forms.GroupBox();
			this.groupBox_EventUserMonitor = new System.Windows.Forms.GroupBox();
			this.listView_EventUsers = new System.Windows.Forms.ListView();
			this.linkLabel_EventUsers = new System.Windows.Forms.LinkLabel();
			this.toolBar_EventUserMonitor = new System.Windows.Forms.ToolBar();
			this.toolBarButton_EventUser = new System.Windows.Forms.ToolBarButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label_EventUserMonitor = new System.Windows.Forms.Label();
			this.splitter_Monitor = new System.Windows.Forms.Splitter();
			this.groupBox_ChatMonitor = new System.Windows.Forms.GroupBox();
			this.groupBox_ChatUserMonitor = new System.Windows.Forms.GroupBox();
			this.panel4 = new System.Windows.Forms.Panel();
			this.listView_ChatUsers = new System.Windows.Forms.ListView();
			this.panel3 = new System.Windows.Forms.Panel();
			this.linkLabel_ChatUsers = new System.Windows.Forms.LinkLabel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.button_Ban = new System.Windows.Forms.Button();
			this.button_Kick = new System.Windows.Forms.Button();
			this.button_SendMessage = new System.Windows.Forms.Button();
			this.splitter_ChatMonitor = new System.Windows.Forms.Splitter();
			this.groupBox_ChatRoom = new System.Windows.Forms.GroupBox();
			this.listView_ChatRooms = new System.Windows.Forms.ListView();
			this.ChatRoomContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem_MonitorRoomChat = new System.Windows.Forms.MenuItem();
			this.linkLabel_Room = new System.Windows.Forms.LinkLabel();
			this.toolBar_Room = new System.Windows.Forms.ToolBar();
			this.toolBarButton_CreateRoom = new System.Windows.Forms.ToolBarButton();
			this.panel_ChatRoomMonitorLabel = new System.Windows.Forms.Panel();
			this.label_ChatRoomMonitor = new System.Windows.Forms.Label();
			this.panel_AutoRefresh = new System.Windows.Forms.Panel();
			this.label_Every = new System.Windows.Forms.Label();
			this.Button_AutoRefreshApply = new System.Windows.Forms.Button();
			this.AutoRefresh_CheckBox = new System.Windows.Forms.CheckBox();
			this.UnitComboBox = new System.Windows.Forms.ComboBox();
			this.frequencyTextBox = new System.Windows.Forms.TextBox();
			this.label_RefreshEvery = new System.Windows.Forms.Label();
			this.panel_ConnectionInfo = new System.Windows.Forms.Panel();
			this.label_Port = new System.Windows.Forms.Label();
			this.label_Server = new System.Windows.Forms.Label();
			this.textBox_Port = new System.Windows.Forms.TextBox();
			this.button_Connect = new System.Windows.Forms.Button();
			this.comboBox_ServerIP = new System.Windows.Forms.ComboBox();
			this.MainPanel.SuspendLayout();
			this.panel_Monitor.SuspendLayout();
			this.panel_InnerMonitor.SuspendLayout();
			this.groupBox_EventMonitor.SuspendLayout();
			this.groupBox_EventUserMonitor.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox_ChatMonitor.SuspendLayout();
			this.groupBox_ChatUserMonitor.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.groupBox_ChatRoom.SuspendLayout();
			this.panel_ChatRoomMonitorLabel.SuspendLayout();
			this.panel_AutoRefresh.SuspendLayout();
			this.panel_ConnectionInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainPanel
			// 
			this.MainPanel.BackColor = System.Drawing.Color.White;
			this.MainPanel.Controls.Add(this.panel_Monitor);
			this.MainPanel.Controls.Add(this.panel_AutoRefresh);
			this.MainPanel.Controls.Add(this.panel_ConnectionInfo);
			this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainPanel.Location = new System.Drawing.Point(0, 0);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(808, 654);
			this.MainPanel.TabIndex = 0;
			// 
			// panel_Monitor
			// 
			this.panel_Monitor.BackColor = System.Drawing.Color.White;
			this.panel_Monitor.Controls.Add(this.panel_InnerMonitor);
			this.panel_Monitor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel_Monitor.DockPadding.Bottom = 20;
			this.panel_Monitor.DockPadding.Left = 20;
			this.panel_Monitor.DockPadding.Right = 20;
			this.panel_Monitor.DockPadding.Top = 10;
			this.panel_Monitor.Location = new System.Drawing.Point(0, 104);
			this.panel_Monitor.Name = "panel_Monitor";
			this.panel_Monitor.Size = new System.Drawing.Size(808, 550);
			this.panel_Monitor.TabIndex = 2;
			// 
			// panel_InnerMonitor
			// 
			this.panel_InnerMonitor.BackColor = System.Drawing.Color.LightGray;
			this.panel_InnerMonitor.Controls.Add(this.groupBox_EventMonitor);
			this.panel_InnerMonitor.Controls.Add(this.splitter_Monitor);
			this.panel_InnerMonitor.Controls.Add(this.groupBox_ChatMonitor);
			this.panel_InnerMonitor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel_InnerMonitor.Location = new System.Drawing.Point(20, 10);
			this.panel_InnerMonitor.Name = "panel_InnerMonitor";
			this.panel_InnerMonitor.Size = new System.Drawing.Size(768, 520);
			this.panel_InnerMonitor.TabIndex = 0;
			// 
			// groupBox_EventMonitor
			// 
			this.groupBox_EventMonitor.BackColor = System.Drawing.Color.White;
			this.groupBox_EventMonitor.Controls.Add(this.groupBox_EventUserMonitor);
			this.groupBox_EventMonitor.Controls.Add(this.panel1);
			this.groupBox_EventMonitor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox_EventMonitor.Location = new System.Drawing.Point(512, 0);
			this.groupBox_EventMonitor.Name = "groupBox_EventMonitor";
			this.groupBox_EventMonitor.Size = new System.Drawing.Size(256, 520);
			this.groupBox_EventMonitor.TabIndex = 2;
			this.groupBox_EventMonitor.TabStop = false;
			// 
			// groupBox_EventUserMonitor
			// 
			this.groupBox_EventUserMonitor.Controls.Add(this.listView_EventUsers);
			this.groupBox_EventUserMonitor.Controls.Add(this.linkLabel_EventUsers);
			this.groupBox_EventUserMonitor.Controls.Add(this.toolBar_EventUserMonitor);
			this.groupBox_EventUserMonitor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox_EventUserMonitor.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox_EventUserMonitor.Location = new System.Drawing.Point(3, 56);
			this.groupBox_EventUserMonitor.Name = "groupBox_EventUserMonitor";
			this.groupBox_EventUserMonitor.Size = new System.Drawing.Size(250, 461);
			this.groupBox_EventUserMonitor.TabIndex = 1;
			this.groupBox_EventUserMonitor.TabStop = false;
			// 
			// listView_EventUsers
			// 
			this.listView_EventUsers.BackColor = System.Drawing.SystemColors.Window;
			this.listView_EventUsers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView_EventUsers.FullRowSelect = true;
			this.listView_EventUsers.GridLines = true;
			this.listView_EventUsers.Location = new System.Drawing.Point(3, 68);
			this.listView_EventUsers.MultiSelect = false;
			this.listView_EventUsers.Name = "listView_EventUsers";
			this.listView_EventUsers.Size = new System.Drawing.Size(244, 390);
			this.listView_EventUsers.TabIndex = 2;
			this.listView_EventUsers.View = System.Windows.Forms.View.Details;
			this.listView_EventUsers.DoubleClick += new System.EventHandler(this.listView_EventUsers_DoubleClick);
			this.listView_EventUsers.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_EventUsers_ColumnClick);
			this.listView_EventUsers.Enter += new System.EventHandler(this.listView_EventUsers_Entered);
			// 
			// linkLabel_EventUsers
			// 
			this.linkLabel_EventUsers.BackColor = System.Drawing.Color.Black;
			this.linkLabel_EventUsers.Dock = System.Windows.Forms.DockStyle.Top;
			this.linkLabel_EventUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.linkLabel_EventUsers.LinkColor = System.Drawing.Color.White;
			this.linkLabel_EventUsers.Location = new System.Drawing.Point(3, 44);
			this.linkLabel_EventUsers.Name = "linkLabel_EventUsers";
			this.linkLabel_EventUsers.Size = new System.Drawing.Size(244, 24);
			this.linkLabel_EventUsers.TabIndex = 1;
			this.linkLabel_EventUsers.TabStop = true;
			this.linkLabel_EventUsers.Text = "Users";
			this.linkLabel_EventUsers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.linkLabel_EventUsers.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_EventUsers_LinkClicked);
			// 
			// toolBar_EventUserMonitor
			// 
			this.toolBar_EventUserMonitor.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																										this.toolBarButton_EventUser});
			this.toolBar_EventUserMonitor.ButtonSize = new System.Drawing.Size(171, 22);
			this.toolBar_EventUserMonitor.DropDownArrows = true;
			this.toolBar_EventUserMonitor.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolBar_EventUserMonitor.Location = new System.Drawing.Point(3, 16);
			this.toolBar_EventUserMonitor.Name = "toolBar_EventUserMonitor";
			this.toolBar_EventUserMonitor.ShowToolTips = true;
			this.toolBar_EventUserMonitor.Size = new System.Drawing.Size(244, 28);
			this.toolBar_EventUserMonitor.TabIndex = 0;
			this.toolBar_EventUserMonitor.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBar_EventUserMonitor.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_EventUserMonitor_ButtonClick);
			// 
			// toolBarButton_EventUser
			// 
			this.toolBarButton_EventUser.Tag = "adminEventUser";
			this.toolBarButton_EventUser.Text = "Administer Event User";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(84)), ((System.Byte)(128)));
			this.panel1.Controls.Add(this.label_EventUserMonitor);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(250, 40);
			this.panel1.TabIndex = 0;
			// 
			// label_EventUserMonitor
			// 
			this.label_EventUserMonitor.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(84)), ((System.Byte)(128)));
			this.label_EventUserMonitor.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_EventUserMonitor.ForeColor = System.Drawing.Color.White;
			this.label_EventUserMonitor.Location = new System.Drawing.Point(8, 8);
			this.label_EventUserMonitor.Name = "label_EventUserMonitor";
			this.label_EventUserMonitor.Size = new System.Drawing.Size(168, 24);
			this.label_EventUserMonitor.TabIndex = 1;
			this.label_EventUserMonitor.Text = "Event Monitor";
			// 
			// splitter_Monitor
			// 
			this.splitter_Monitor.BackColor = System.Drawing.Color.White;
			this.splitter_Monitor.Location = new System.Drawing.Point(488, 0);
			this.splitter_Monitor.Name = "splitter_Monitor";
			this.splitter_Monitor.Size = new System.Drawing.Size(24, 520);
			this.splitter_Monitor.TabIndex = 1;
			this.splitter_Monitor.TabStop = false;
			// 
			// groupBox_ChatMonitor
			// 
			this.groupBox_ChatMonitor.BackColor = System.Drawing.Color.White;
			this.groupBox_ChatMonitor.Controls.Add(this.groupBox_ChatUserMonitor);
			this.groupBox_ChatMonitor.Controls.Add(this.splitter_ChatMonitor);
			this.groupBox_ChatMonitor.Controls.Add(this.groupBox_ChatRoom);
			this.groupBox_ChatMonitor.Controls.Add(this.panel_ChatRoomMonitorLabel);
			this.groupBox_ChatMonitor.Dock = System.Windows.Forms.DockStyle.Left;
			this.groupBox_ChatMonitor.Location = new System.Drawing.Point(0, 0);
			this.groupBox_ChatMonitor.Name = "groupBox_ChatMonitor";
			this.groupBox_ChatMonitor.Size = new System.Drawing.Size(488, 520);
			this.groupBox_ChatMonitor.TabIndex = 0;
			this.groupBox_ChatMonitor.TabStop = false;
			// 
			// groupBox_ChatUserMonitor
			// 
			this.groupBox_ChatUserMonitor.BackColor = System.Drawing.Color.White;
			this.groupBox_ChatUserMonitor.Controls.Add(this.panel4);
			this.groupBox_ChatUserMonitor.Controls.Add(this.panel3);
			this.groupBox_ChatUserMonitor.Controls.Add(this.panel2);
			this.groupBox_ChatUserMonitor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox_ChatUserMonitor.Location = new System.Drawing.Point(207, 56);
			this.groupBox_ChatUserMonitor.Name = "groupBox_ChatUserMonitor";
			this.groupBox_ChatUserMonitor.Size = new System.Drawing.Size(278, 461);
			this.groupBox_ChatUserMonitor.TabIndex = 3;
			this.groupBox_ChatUserMonitor.TabStop = false;
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.listView_ChatUsers);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4.Location = new System.Drawing.Point(3, 67);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(272, 391);
			this.panel4.TabIndex = 6;
			// 
			// listView_ChatUsers
			// 
			this.listView_ChatUsers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView_ChatUsers.FullRowSelect = true;
			this.listView_ChatUsers.GridLines = true;
			this.listView_ChatUsers.Location = new System.Drawing.Point(0, 0);
			this.listView_ChatUsers.MultiSelect = false;
			this.listView_ChatUsers.Name = "listView_ChatUsers";
			this.listView_ChatUsers.Size = new System.Drawing.Size(272, 391);
			this.listView_ChatUsers.TabIndex = 3;
			this.listView_ChatUsers.View = System.Windows.Forms.View.Details;
			this.listView_ChatUsers.DoubleClick += new System.EventHandler(this.listView_ChatUsers_DoubleClick);
			this.listView_ChatUsers.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ChatUsers_ColumnClick);
			this.listView_ChatUsers.Enter += new System.EventHandler(this.listView_ChatUsers_Entered);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.linkLabel_ChatUsers);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(3, 44);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(272, 23);
			this.panel3.TabIndex = 5;
			// 
			// linkLabel_ChatUsers
			// 
			this.linkLabel_ChatUsers.BackColor = System.Drawing.Color.Black;
			this.linkLabel_ChatUsers.Dock = System.Windows.Forms.DockStyle.Top;
			this.linkLabel_ChatUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.linkLabel_ChatUsers.ForeColor = System.Drawing.Color.White;
			this.linkLabel_ChatUsers.LinkColor = System.Drawing.Color.White;
			this.linkLabel_ChatUsers.Location = new System.Drawing.Point(0, 0);
			this.linkLabel_ChatUsers.Name = "linkLabel_ChatUsers";
			this.linkLabel_ChatUsers.Size = new System.Drawing.Size(272, 24);
			this.linkLabel_ChatUsers.TabIndex = 3;
			this.linkLabel_ChatUsers.TabStop = true;
			this.linkLabel_ChatUsers.Text = "Users";
			this.linkLabel_ChatUsers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.linkLabel_ChatUsers.VisitedLinkColor = System.Drawing.Color.White;
			this.linkLabel_ChatUsers.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_ChatUsers_LinkClicked);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.Control;
			this.panel2.Controls.Add(this.button_Ban);
			this.panel2.Controls.Add(this.button_Kick);
			this.panel2.Controls.Add(this.button_SendMessage);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(3, 16);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(272, 28);
			this.panel2.TabIndex = 4;
			// 
			// button_Ban
			// 
			this.button_Ban.BackColor = System.Drawing.SystemColors.Control;
			this.button_Ban.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Ban.Location = new System.Drawing.Point(224, 4);
			this.button_Ban.Name = "button_Ban";
			this.button_Ban.Size = new System.Drawing.Size(48, 22);
			this.button_Ban.TabIndex = 2;
			this.button_Ban.Text = "Ban";
			this.button_Ban.Click += new System.EventHandler(this.button_Ban_Click);
			// 
			// button_Kick
			// 
			this.button_Kick.BackColor = System.Drawing.SystemColors.Control;
			this.button_Kick.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Kick.Location = new System.Drawing.Point(168, 4);
			this.button_Kick.Name = "button_Kick";
			this.button_Kick.Size = new System.Drawing.Size(48, 22);
			this.button_Kick.TabIndex = 1;
			this.button_Kick.Text = "Kick";
			this.button_Kick.Click += new System.EventHandler(this.button_Kick_Click);
			// 
			// button_SendMessage
			// 
			this.button_SendMessage.BackColor = System.Drawing.Color.PaleGoldenrod;
			this.button_SendMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_SendMessage.Location = new System.Drawing.Point(4, 4);
			this.button_SendMessage.Name = "button_SendMessage";
			this.button_SendMessage.Size = new System.Drawing.Size(128, 22);
			this.button_SendMessage.TabIndex = 0;
			this.button_SendMessage.Text = "Send Message";
			this.button_SendMessage.Click += new System.EventHandler(this.button_SendMessage_Click);
			// 
			// splitter_ChatMonitor
			// 
			this.splitter_ChatMonitor.Location = new System.Drawing.Point(192, 56);
			this.splitter_ChatMonitor.Name = "splitter_ChatMonitor";
			this.splitter_ChatMonitor.Size = new System.Drawing.Size(15, 461);
			this.splitter_ChatMonitor.TabIndex = 2;
			this.splitter_ChatMonitor.TabStop = false;
			// 
			// groupBox_ChatRoom
			// 
			this.groupBox_ChatRoom.BackColor = System.Drawing.Color.White;
			this.groupBox_ChatRoom.Controls.Add(this.listView_ChatRooms);
			this.groupBox_ChatRoom.Controls.Add(this.linkLabel_Room);
			this.groupBox_ChatRoom.Controls.Add(this.toolBar_Room);
			this.groupBox_ChatRoom.Dock = System.Windows.Forms.DockStyle.Left;
			this.groupBox_ChatRoom.Location = new System.Drawing.Point(3, 56);
			this.groupBox_ChatRoom.Name = "groupBox_ChatRoom";
			this.groupBox_ChatRoom.Size = new System.Drawing.Size(189, 461);
			this.groupBox_ChatRoom.TabIndex = 1;
			this.groupBox_ChatRoom.TabStop = false;
			// 
			// listView_ChatRooms
			// 
			this.listView_ChatRooms.ContextMenu = this.ChatRoomContextMenu;
			this.listView_ChatRooms.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView_ChatRooms.FullRowSelect = true;
			this.listView_ChatRooms.GridLines = true;
			this.listView_ChatRooms.Location = new System.Drawing.Point(3, 68);
			this.listView_ChatRooms.MultiSelect = false;
			this.listView_ChatRooms.Name = "listView_ChatRooms";
			this.listView_ChatRooms.Size = new System.Drawing.Size(183, 390);
			this.listView_ChatRooms.TabIndex = 2;
			this.listView_ChatRooms.View = System.Windows.Forms.View.Details;
			this.listView_ChatRooms.DoubleClick += new System.EventHandler(this.listView_ChatRooms_DoubleClick);
			this.listView_ChatRooms.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ChatRooms_ColumnClick);
			this.listView_ChatRooms.SelectedIndexChanged += new System.EventHandler(this.listView_ChatRooms_SelectedIndexChanged);
			// 
			// ChatRoomContextMenu
			// 
			this.ChatRoomContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this.menuItem_MonitorRoomChat});
			// 
			// menuItem_MonitorRoomChat
			// 
			this.menuItem_MonitorRoomChat.Index = 0;
			this.menuItem_MonitorRoomChat.Text = "View Chat Messages";
			this.menuItem_MonitorRoomChat.Click += new System.EventHandler(this.menuItem_MonitorRoomChat_Click);
			// 
			// linkLabel_Room
			// 
			this.linkLabel_Room.BackColor = System.Drawing.Color.Black;
			this.linkLabel_Room.Dock = System.Windows.Forms.DockStyle.Top;
			this.linkLabel_Room.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.linkLabel_Room.LinkColor = System.Drawing.Color.White;
			this.linkLabel_Room.Location = new System.Drawing.Point(3, 44);
			this.linkLabel_Room.Name = "linkLabel_Room";
			this.linkLabel_Room.Size = new System.Drawing.Size(183, 24);
			this.linkLabel_Room.TabIndex = 1;
			this.linkLabel_Room.TabStop = true;
			this.linkLabel_Room.Text = "Chat Rooms";
			this.linkLabel_Room.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.linkLabel_Room.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Room_LinkClicked);
			// 
			// toolBar_Room
			// 
			this.toolBar_Room.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							this.toolBarButton_CreateRoom});
			this.toolBar_Room.ButtonSize = new System.Drawing.Size(110, 22);
			this.toolBar_Room.DropDownArrows = true;
			this.toolBar_Room.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolBar_Room.Location = new System.Drawing.Point(3, 16);
			this.toolBar_Room.Name = "toolBar_Room";
			this.toolBar_Room.ShowToolTips = true;
			this.toolBar_Room.Size = new System.Drawing.Size(183, 28);
			this.toolBar_Room.TabIndex = 0;
			this.toolBar_Room.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBar_Room.Wrappable = false;
			this.toolBar_Room.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_Room_ButtonClick);
			// 
			// toolBarButton_CreateRoom
			// 
			this.toolBarButton_CreateRoom.Tag = "createRoom";
			this.toolBarButton_CreateRoom.Text = "Create Room";
			this.toolBarButton_CreateRoom.ToolTipText = "Create a new Room";
			// 
			// panel_ChatRoomMonitorLabel
			// 
			this.panel_ChatRoomMonitorLabel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(84)), ((System.Byte)(128)));
			this.panel_ChatRoomMonitorLabel.Controls.Add(this.label_ChatRoomMonitor);
			this.panel_ChatRoomMonitorLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel_ChatRoomMonitorLabel.Location = new System.Drawing.Point(3, 16);
			this.panel_ChatRoomMonitorLabel.Name = "panel_ChatRoomMonitorLabel";
			this.panel_ChatRoomMonitorLabel.Size = new System.Drawing.Size(482, 40);
			this.panel_ChatRoomMonitorLabel.TabIndex = 0;
			// 
			// label_ChatRoomMonitor
			// 
			this.label_ChatRoomMonitor.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_ChatRoomMonitor.ForeColor = System.Drawing.Color.White;
			this.label_ChatRoomMonitor.Location = new System.Drawing.Point(8, 8);
			this.label_ChatRoomMonitor.Name = "label_ChatRoomMonitor";
			this.label_ChatRoomMonitor.Size = new System.Drawing.Size(168, 16);
			this.label_ChatRoomMonitor.TabIndex = 0;
			this.label_ChatRoomMonitor.Text = "Chat Room Monitor";
			// 
			// panel_AutoRefresh
			// 
			this.panel_AutoRefresh.BackColor = System.Drawing.Color.LightGray;
			this.panel_AutoRefresh.Controls.Add(this.label_Every);
			this.panel_AutoRefresh.Controls.Add(this.Button_AutoRefreshApply);
			this.panel_AutoRefresh.Controls.Add(this.AutoRefresh_CheckBox);
			this.panel_AutoRefresh.Controls.Add(this.UnitComboBox);
			this.panel_AutoRefresh.Controls.Add(this.frequencyTextBox);
			this.panel_AutoRefresh.Controls.Add(this.label_RefreshEvery);
			this.panel_AutoRefresh.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel_AutoRefresh.Location = new System.Drawing.Point(0, 56);
			this.panel_AutoRefresh.Name = "panel_AutoRefresh";
			this.panel_AutoRefresh.Size = new System.Drawing.Size(808, 48);
			this.panel_AutoRefresh.TabIndex = 1;
			// 
			// label_Every
			// 
			this.label_Every.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_Every.Location = new System.Drawing.Point(192, 12);
			this.label_Every.Name = "label_Every";
			this.label_Every.Size = new System.Drawing.Size(48, 23);
			this.label_Every.TabIndex = 24;
			this.label_Every.Text = "Every:";
			this.label_Every.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Button_AutoRefreshApply
			// 
			this.Button_AutoRefreshApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Button_AutoRefreshApply.Location = new System.Drawing.Point(456, 12);
			this.Button_AutoRefreshApply.Name = "Button_AutoRefreshApply";
			this.Button_AutoRefreshApply.Size = new System.Drawing.Size(112, 24);
			this.Button_AutoRefreshApply.TabIndex = 23;
			this.Button_AutoRefreshApply.Text = "Apply";
			this.Button_AutoRefreshApply.Click += new System.EventHandler(this.Button_AutoRefreshApply_Click);
			// 
			// AutoRefresh_CheckBox
			// 
			this.AutoRefresh_CheckBox.Checked = true;
			this.AutoRefresh_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.AutoRefresh_CheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.AutoRefresh_CheckBox.Location = new System.Drawing.Point(168, 12);
			this.AutoRefresh_CheckBox.Name = "AutoRefresh_CheckBox";
			this.AutoRefresh_CheckBox.Size = new System.Drawing.Size(24, 24);
			this.AutoRefresh_CheckBox.TabIndex = 22;
			// 
			// UnitComboBox
			// 
			this.UnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.UnitComboBox.Location = new System.Drawing.Point(296, 12);
			this.UnitComboBox.MaxDropDownItems = 2;
			this.UnitComboBox.Name = "UnitComboBox";
			this.UnitComboBox.Size = new System.Drawing.Size(88, 21);
			this.UnitComboBox.TabIndex = 21;
			// 
			// frequencyTextBox
			// 
			this.frequencyTextBox.Location = new System.Drawing.Point(248, 12);
			this.frequencyTextBox.Name = "frequencyTextBox";
			this.frequencyTextBox.Size = new System.Drawing.Size(40, 20);
			this.frequencyTextBox.TabIndex = 20;
			this.frequencyTextBox.Text = "10";
			this.frequencyTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label_RefreshEvery
			// 
			this.label_RefreshEvery.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_RefreshEvery.Location = new System.Drawing.Point(24, 12);
			this.label_RefreshEvery.Name = "label_RefreshEvery";
			this.label_RefreshEvery.Size = new System.Drawing.Size(136, 23);
			this.label_RefreshEvery.TabIndex = 19;
			this.label_RefreshEvery.Text = "Enable Auto Refresh";
			this.label_RefreshEvery.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// panel_ConnectionInfo
			// 
			this.panel_ConnectionInfo.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(84)), ((System.Byte)(128)));
			this.panel_ConnectionInfo.Controls.Add(this.label_Port);
			this.panel_ConnectionInfo.Controls.Add(this.label_Server);
			this.panel_ConnectionInfo.Controls.Add(this.textBox_Port);
			this.panel_ConnectionInfo.Controls.Add(this.button_Connect);
			this.panel_ConnectionInfo.Controls.Add(this.comboBox_ServerIP);
			this.panel_ConnectionInfo.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel_ConnectionInfo.Location = new System.Drawing.Point(0, 0);
			this.panel_ConnectionInfo.Name = "panel_ConnectionInfo";
			this.panel_ConnectionInfo.Size = new System.Drawing.Size(808, 56);
			this.panel_ConnectionInfo.TabIndex = 0;
			// 
			// label_Port
			// 
			this.label_Port.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_Port.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.label_Port.Location = new System.Drawing.Point(288, 16);
			this.label_Port.Name = "label_Port";
			this.label_Port.Size = new System.Drawing.Size(32, 16);
			this.label_Port.TabIndex = 14;
			this.label_Port.Text = "Port";
			this.label_Port.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label_Server
			// 
			this.label_Server.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_Server.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.label_Server.Location = new System.Drawing.Point(24, 16);
			this.label_Server.Name = "label_Server";
			this.label_Server.Size = new System.Drawing.Size(48, 16);
			this.label_Server.TabIndex = 13;
			this.label_Server.Text = "Server";
			this.label_Server.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// textBox_Port
			// 
			this.textBox_Port.Location = new System.Drawing.Point(328, 16);
			this.textBox_Port.Name = "textBox_Port";
			this.textBox_Port.Size = new System.Drawing.Size(88, 20);
			this.textBox_Port.TabIndex = 12;
			this.textBox_Port.Text = "8347";
			// 
			// button_Connect
			// 
			this.button_Connect.BackColor = System.Drawing.SystemColors.Control;
			this.button_Connect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Connect.ForeColor = System.Drawing.SystemColors.ControlText;
			this.button_Connect.Location = new System.Drawing.Point(456, 16);
			this.button_Connect.Name = "button_Connect";
			this.button_Connect.Size = new System.Drawing.Size(112, 24);
			this.button_Connect.TabIndex = 11;
			this.button_Connect.Text = "Connect";
			this.button_Connect.Click += new System.EventHandler(this.button_Connect_Click);
			// 
			// comboBox_ServerIP
			// 
			this.comboBox_ServerIP.Location = new System.Drawing.Point(80, 16);
			this.comboBox_ServerIP.MaxDropDownItems = 4;
			this.comboBox_ServerIP.Name = "comboBox_ServerIP";
			this.comboBox_ServerIP.Size = new System.Drawing.Size(192, 21);
			this.comboBox_ServerIP.TabIndex = 10;
			this.comboBox_ServerIP.Text = "Please Select a Server";
			// 
			// MainWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(808, 654);
			this.Controls.Add(this.MainPanel);
			this.Name = "MainWindow";
			this.Text = "ZALRIMEX Flash Admin Tool";
			this.Load += new System.EventHandler(this.MainWindow_Load);
			this.Closed += new System.EventHandler(this.MainWindow_Closed);
			this.Enter += new System.EventHandler(this.MainWindow_Enter);
			this.MainPanel.ResumeLayout(false);
			this.panel_Monitor.ResumeLayout(false);
			this.panel_InnerMonitor.ResumeLayout(false);
			this.groupBox_EventMonitor.ResumeLayout(false);
			this.groupBox_EventUserMonitor.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.groupBox_ChatMonitor.ResumeLayout(false);
			this.groupBox_ChatUserMonitor.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.groupBox_ChatRoom.ResumeLayout(false);
			this.panel_ChatRoomMonitorLabel.ResumeLayout(false);
			this.panel_AutoRefresh.ResumeLayout(false);
			this.panel_ConnectionInfo.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Closing the main window also closes the login page held by the parent.
		/// </summary>
		private void	MainWindow_Closed(object sender, System.EventArgs e)
		{
			myParent.M_LoginPage.Close();
		}

		/// <summary>
		/// Flips the flag and sets Sorting, so the first click gives Ascending and the next gives
		/// Descending. UpdateEventUserList reads Sorting to decide whether to reverse its array,
		/// keeping the array in the same order as the rows.
		/// </summary>
		private void listView_EventUsers_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			m_EventUsersSortDescending = !m_EventUsersSortDescending;

			if ( m_EventUsersSortDescending )
				listView_EventUsers.Sorting = System.Windows.Forms.SortOrder.Descending;
			else
				listView_EventUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
		}

		/// <summary>
		/// Same toggle for chat users; UpdateUserList reads the resulting Sorting value.
		/// </summary>
		private void listView_ChatUsers_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			m_ChatUsersSortDescending = !m_ChatUsersSortDescending;

			if ( m_ChatUsersSortDescending )
				listView_ChatUsers.Sorting  = System.Windows.Forms.SortOrder.Descending;
			else
				listView_ChatUsers.Sorting  = System.Windows.Forms.SortOrder.Ascending;
		}

		private void listView_ChatRooms_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
		}

		/// <summary>
		/// Runs when the form loads, after the constructor. Each list gets one Name column as wide
		/// as the list view at that moment.
		/// </summary>
		private void MainWindow_Load(object sender, System.EventArgs e)
		{
			// Setup our columns
			listView_EventUsers.Columns.Add("Name", listView_EventUsers.Size.Width, HorizontalAlignment.Left);
			listView_ChatUsers.Columns.Add("Name",  listView_ChatUsers.Size.Width,  HorizontalAlignment.Left);
			listView_ChatRooms.Columns.Add("Name",  listView_ChatRooms.Size.Width, HorizontalAlignment.Left);
			
			// Setup its IP addresses
			string serverList = System.Configuration.ConfigurationSettings.AppSettings["Servers"];
			// The Servers app setting is a ';'-separated list. Each entry is shown as it is, and
			// the Connect handler expects the form "ip - description". A missing setting makes
			// serverList null.
			string[] serverArray = serverList.Split(SERVER_DELIMITER_CHAR);

			// load our ip's
			comboBox_ServerIP.Items.AddRange(serverArray);

			// Setup Unit ComboBox
			UnitComboBox.Items.Add("Seconds");
            UnitComboBox.Items.Add("Minutes");
            // Index 0 is "Seconds", which matches the default frequency of 10.
            UnitComboBox.SelectedIndex = 0;
        }

		/// <summary>
		/// Timer callback signature, so it can be attached to a System.Timers.Timer Elapsed event.
		/// </summary>
		public void getRoomList(object source, System.Timers.ElapsedEventArgs e)
		{
			// Only sends the request. The list views change only when an Update method is given
			// new data.
			myParent.m_CurrentUser.M_Client.requestRoomList();
		}

		/// <summary>
		/// Same timer signature as getRoomList, but for the event user list.
		/// </summary>
		public void geteventUserList(object source, System.Timers.ElapsedEventArgs e)
		{
			myParent.m_CurrentUser.M_Client.requestEventUserList();
		}

		/// <summary>
		/// Only the tag "adminEventUser" is handled; untagged buttons and other tags fall through
		/// and do nothing.
		/// </summary>
		private void toolBar_EventUserMonitor_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if ( e.Button.Tag != null )
			{
				switch ( e.Button.Tag.ToString() )
				{
					// Finds the selected event user by ClientKey and falls back to the first one,
					// then opens the send message window with false as the first argument.
					case "adminEventUser":	if ( listView_EventUsers.SelectedIndices.Count > 0 )
											{
												// The row index is compared with the array length
												// only as a guard; the user is then found by
												// ClientKey, not by this index.
												if ( myEventUsers.Length > listView_EventUsers.SelectedIndices[0] )
												{
													int count = 0;
													for ( count=0; count<myEventUsers.Length; count++ )
													{
														// Row text is the ClientKey, as refreshEventUserList
														// adds it, so this match finds the user behind the
														// selected row.
														if ( myEventUsers[count].ClientKey.Equals(listView_EventUsers.SelectedItems[0].Text.ToString()) )
															break;
													}

													if ( count < myEventUsers.Length )
														myParent.createNewSendMessage(false, myEventUsers[count]);
													else
														myParent.createNewSendMessage(false, myEventUsers[0]);

													myParent.M_SendMessage.Show();
												}
											}
											else
												MessageBox.Show("Please Select a user","Warning");
											break;
				}
			}
		}

		private void toolBar_Room_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are told apart by the Tag strings set in InitializeComponent.
			if ( e.Button.Tag != null )
			{
				switch ( e.Button.Tag.ToString() )
				{
					// A room can only be created once a user exists and its socket is connected.
					// Passing null opens the properties window for a new room.
					case "createRoom":	if ( (myParent.m_CurrentUser != null) && (myParent.m_CurrentUser.M_Client.IsSocketConnected()) )
										{
											myParent.createNewChatRoomProperties(null);
											myParent.M_ChatRoomProperties.Show();
										}
										else
											MessageBox.Show("Please Connect to a chat server before trying to create a new chat room","Error");
										break;			
				}
			}
		}

		/// <summary>
		/// No designer event is wired to this handler; the chat user buttons use the separate click
		/// handlers below instead.
		/// </summary>
		private void toolBar_ChatUserMonitor_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if ( e.Button.Tag != null )
			{
				switch ( e.Button.Tag.ToString() )
				{
					// Same selection guard and key lookup as button_SendMessage_Click.
					case "sendMessage":		if ( listView_ChatUsers.SelectedIndices.Count > 0 )
											{
												if ( myChatUsers.Length > listView_ChatUsers.SelectedIndices[0] )
												{
													int count = 0;
													for ( count=0; count<myChatUsers.Length; count++ )
													{
														if ( myChatUsers[count].ClientKey.Equals(listView_ChatUsers.SelectedItems[0].Text.ToString()) )
															break;
													}

													if ( count < myChatUsers.Length )
														myParent.createNewUserMonitor(myChatUsers[count], myParent.ACTION_SENDMESSAGE);
													else
														myParent.createNewUserMonitor(myChatUsers[0], myParent.ACTION_SENDMESSAGE);
												
													myParent.M_UserMonitor.Show();
												}
											}
											else
											{
												MessageBox.Show("Please Select a user from the Event Users List","Warning");
											}
											break;

					// Differs from the sendMessage case only in passing ACTION_KICK.
					case "kick":			if ( listView_ChatUsers.SelectedIndices.Count > 0 )
											{
												if ( myChatUsers.Length > listView_ChatUsers.SelectedIndices[0] )
												{
													int count = 0;
													for ( count=0; count<myChatUsers.Length; count++ )
													{
														if ( myChatUsers[count].ClientKey.Equals(listView_ChatUsers.SelectedItems[0].Text.ToString()) )
															break;
													}

													if ( count < myChatUsers.Length )
														myParent.createNewUserMonitor(myChatUsers[count], myParent.ACTION_KICK);
													else
														myParent.createNewUserMonitor(myChatUsers[0], myParent.ACTION_KICK);
												
													myParent.M_UserMonitor.Show();
												}
											}
											else
											{
												MessageBox.Show("Please Select a user from the Event Users List","Warning");
											}
											break;

					// Differs from the sendMessage case only in passing ACTION_BAN.
					case "ban":				if ( listView_ChatUsers.SelectedIndices.Count > 0 )
											{
												if ( myChatUsers.Length > listView_ChatUsers.SelectedIndices[0] )
												{
													int count = 0;
													for ( count=0; count<myChatUsers.Length; count++ )
													{
														if ( myChatUsers[count].ClientKey.Equals(listView_ChatUsers.SelectedItems[0].Text.ToString()) )
															break;
													}

													if ( count < myChatUsers.Length )
														myParent.createNewUserMonitor(myChatUsers[count], myParent.ACTION_BAN);
													else
														myParent.createNewUserMonitor(myChatUsers[0], myParent.ACTION_BAN);
													
													myParent.M_UserMonitor.Show();
												}
											}
											else
											{
												MessageBox.Show("Please Select a user from the Event Users List","Warning");
											}
											break;
				}
			}
		}

		/// <summary>
		/// Returns the field itself, not a copy, so a caller sees the sorted display order and
		/// shares the array.
		/// </summary>
		public ChatSrv.chatRoom[] MyChatRooms
		{
			get {return myChatRooms;}
		}

		/// <summary>
		/// When the Rooms collection has been updated, you can use this to set the rooms online
		/// </summary>
		/// <param name="myList"></param>
		public void UpdateRoomList( ChatSrv.chatRoom[] myList)
		{
			if (myList != null)
			{
				// Copying before sorting leaves the caller's array in its original order.
				myChatRooms = new ChatSrv.chatRoom[myList.Length];
				myList.CopyTo(myChatRooms, 0);
				// Ascending by "Name (TimeZone)". For rooms shown as "Main (A)" and "Chess (B)",
				// Chess comes first, then Main.
				Array.Sort(myChatRooms, new SortChatRoomLists());

				// A descending list view gets the reversed array, since refreshChatRoomList
				// numbers rows in array order.
				if ( listView_ChatRooms.Sorting == System.Windows.Forms.SortOrder.Descending )
					Array.Reverse(myChatRooms);

				refreshChatRoomList();
			}
			else
			{
				// A null list empties both the view and roomList through the same refresh.
				myChatRooms = null;
				refreshChatRoomList();
			}

		}

		/// <summary>
		/// When the Users collection has been updated, you can use this to set the users online
		/// </summary>
		/// <param name="myList"></param>
		public void UpdateEventUserList(FlashServer.UserConnection[] myList)
		{
			if (myList != null)
			{
				myEventUsers = new FlashServer.UserConnection[myList.Length];
				myList.CopyTo(myEventUsers, 0);
				// Same copy, sort and reverse as UpdateRoomList, keyed on ClientKey, which is also
				// the row text.
				Array.Sort(myEventUsers, new SortEventUserLists());

				if ( listView_EventUsers.Sorting == System.Windows.Forms.SortOrder.Descending )
					Array.Reverse(myEventUsers);

				refreshEventUserList();
			}
			else
			{
				myEventUsers = null;
				refreshEventUserList();
			}
		}

		/// <summary>
		/// When the Users collection has been updated, you can use this to set the users online
		/// </summary>
		/// <param name="myList"></param>
		public void UpdateUserList( ChatSrv.chatUser[] myList)
		{
			if (myList != null)
			{
				myChatUsers = new ChatSrv.chatUser[myList.Length];
				myList.CopyTo(myChatUsers, 0);
				// Sorted by ClientKey, then reversed below if the chat user list sorts descending.
				Array.Sort(myChatUsers, new SortChatUserLists());
				
				if ( listView_ChatUsers.Sorting == System.Windows.Forms.SortOrder.Descending )
					Array.Reverse(myChatUsers);

				refreshChatUserList();
			}
			else
			{
				myChatUsers = null;
				refreshChatUserList();
			}
		}

		/// <summary>
		/// Rebuilds the room list view from myChatRooms and keeps the selected room selected across
		/// refreshes. The selection is tracked by room ClientKey, not by row, because a new list
		/// can reorder or drop rooms.
		/// </summary>
		private void refreshChatRoomList()
		{
			Hashtable newHash = new Hashtable();

			// currIdx is the selected row before the rebuild and newIdx is that room's row
			// afterwards. Both stay -1 when nothing matches.
			int currIdx = -1;
			int newIdx  = -1;

			// SelectedIndices is read only when the list has rows; an empty list leaves currIdx at
			// -1.
			if ( listView_ChatRooms.Items.Count > 0 )
			{
				System.Windows.Forms.ListView.SelectedIndexCollection SIC = listView_ChatRooms.SelectedIndices;
				
				if ( SIC.Count > 0 )
					currIdx = listView_ChatRooms.SelectedIndices[0];
			}

			// All rows are removed before the rebuild, so new rooms are never mixed with old rows.
			listView_ChatRooms.Items.Clear();

			if (myChatRooms != null)
			{
				int count = 0;
				foreach (ChatSrv.chatRoom chatRoom in myChatRooms)
				{
					// roomList still holds the old row-to-key map at this point, so this compares
					// each new room with the key of the previously selected row.
					if ( currIdx != -1 && chatRoom.ClientKey.Equals(roomList[currIdx]) )
						newIdx = count;

					string displayName = ConstructDisplayRoomName(chatRoom);

					listView_ChatRooms.Items.Add(displayName);
					// Row number maps to room ClientKey. For rooms A, B, C shown in that order,
					// this gives {0:A, 1:B, 2:C}. Every handler that turns a selected row back
					// into a room reads this map.
					newHash.Add(count, chatRoom.ClientKey);
					// count is both the array index and the row number of the room just added.
					count++;
				}

				// Clear our old list and Copy the updated one
				roomList.Clear();
				// roomList is replaced only after the loop, because the loop above still reads the
				// old map.
				roomList = (Hashtable)newHash.Clone();
			}
			else
			{
				listView_ChatRooms.Items.Clear();
				linkLabel_ChatUsers.Text = "Users";

				// With no rooms the map is emptied too, so no old key can match a later selection.
				roomList.Clear();
			}

			if( newIdx != -1)
			{
				// Selecting the row raises SelectedIndexChanged, whose handler paints the
				// previously highlighted row white. The colours are therefore set after Selected,
				// so the blue survives.
				listView_ChatRooms.Items[newIdx].Selected = true;
				listView_ChatRooms.EnsureVisible(newIdx);
				// The selected room is painted by hand in the same blue and white used by the
				// Enter handlers. This keeps it looking selected after the list view loses focus.
				listView_ChatRooms.Items[newIdx].BackColor = System.Drawing.Color.FromArgb(49,106,197);
				listView_ChatRooms.Items[newIdx].ForeColor = System.Drawing.Color.White;
			}
			else
			{
				// If the previously selected room is gone, or nothing was selected, the chat user
				// list and its caption are cleared. Otherwise they would still show users of a
				// room that is no longer selected.
				listView_ChatUsers.Items.Clear();
				linkLabel_ChatUsers.Text = "Users";
			}
		}

		/// <summary>
		/// Rebuilds the chat user list from myChatUsers and reselects the previously selected user
		/// by ClientKey. The previous text starts as "", so when nothing was selected, newIdx stays
		/// -1 unless a key equals "".
		/// </summary>
		private void refreshChatUserList()
		{
			string currSelect = "";
			int newIdx = -1;

			// The text of the selected row is the user's ClientKey, which is what the rebuild
			// compares against.
			if ( listView_ChatUsers.Items.Count > 0 )
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection SIC = listView_ChatUsers.SelectedItems;
				
				if ( SIC.Count > 0 )
					currSelect = listView_ChatUsers.SelectedItems[0].Text.ToString();
			}

			// Clear our list
			listView_ChatUsers.Items.Clear();

			if (myChatUsers != null)
			{
				// Append the users to the list
				int count = 0;
				foreach (ChatSrv.chatUser chatUser in myChatUsers)
				{
					// With duplicate keys the last match wins, since newIdx is overwritten on each
					// hit.
					if ( chatUser.ClientKey.Equals(currSelect)  )
						newIdx = count;

					listView_ChatUsers.Items.Add(chatUser.ClientKey);
					count++;
				}

				// Reselecting also scrolls the row into view; if no user matches, the list is left
				// with no selection.
				if ( newIdx != -1)
				{
					listView_ChatUsers.Items[newIdx].Selected = true;
					listView_ChatUsers.EnsureVisible(newIdx);
				}
			}
		}

		/// <summary>
		/// Same rebuild-and-reselect as refreshChatUserList, applied to the event user list.
		/// </summary>
		public void refreshEventUserList()
		{
			string currSelect = "";
			int newIdx = -1;

			if ( listView_EventUsers.Items.Count > 0 )
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection SIC = listView_EventUsers.SelectedItems;
				
				if ( SIC.Count > 0 )
					currSelect = listView_EventUsers.SelectedItems[0].Text.ToString();
			}

			// Clear our list
			listView_EventUsers.Items.Clear();

			if (myEventUsers != null)
			{
				// Append the users to the list
				int count = 0;
				foreach (FlashServer.UserConnection eventUser in myEventUsers)
				{
					if ( eventUser.ClientKey.Equals(currSelect)  )
						newIdx = count;

					listView_EventUsers.Items.Add(eventUser.ClientKey);
					count++;
				}
			}

			// When myEventUsers is null the loop never runs, so newIdx stays -1 and the emptied
			// list keeps no selection.
			if ( newIdx != -1 )
			{
				listView_EventUsers.Items[newIdx].Selected = true;
				listView_EventUsers.EnsureVisible(newIdx);
			}
		}

		/// <summary>
		/// Resolves the selected row to a room through roomList and shows that room in the user
		/// caption. It clears the manual highlight on the previously selected row, then asks the
		/// server for that room's users.
		/// </summary>
		private void listView_ChatRooms_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Also runs when a row is deselected. With no selected row it does nothing, leaving
			// the caption and the user list as they are.
			if ( (listView_ChatRooms.SelectedIndices.Count > 0) && (myChatRooms.Length > listView_ChatRooms.SelectedIndices[0]) )
			{
				int count=0;

				// MultiSelect is off, so there is at most one selected index.
				int		selectedIdx  = listView_ChatRooms.SelectedIndices[0];
				// The row index is translated to a ClientKey through roomList rather than used
				// directly on myChatRooms.
				string	selectedRoom = (string)roomList[selectedIdx];

				// Linear search by key; on a match, count stops at that room's array index.
				for ( count=0; count < myChatRooms.Length; count++ )
				{
					if ( myChatRooms[count].ClientKey.Equals(selectedRoom) )
						break;
				}

				count = count < myChatRooms.Length ? count : myChatRooms.Length;
				// For a room Chess in UTC the caption becomes "Users for Room: Chess (UTC)".
				linkLabel_ChatUsers.Text = "Users for Room: " + ConstructDisplayRoomName(myChatRooms[count]);

				// A refreshed list may be shorter than the row remembered from before.
				if ( selectedChatRoom != -1 && selectedChatRoom < listView_ChatRooms.Items.Count )
				{
					// If row 2 was highlighted and row 0 is now chosen, row 2 goes back to white
					// and black and selectedChatRoom becomes 0.
					listView_ChatRooms.Items[selectedChatRoom].BackColor = System.Drawing.Color.White;
					listView_ChatRooms.Items[selectedChatRoom].ForeColor = System.Drawing.Color.Black;
				}

				// Remembered so the next selection change can clear this row's manual highlight.
				selectedChatRoom = listView_ChatRooms.SelectedIndices[0];

				// Sends only the request; the chat user list is rebuilt only by UpdateUserList.
				myParent.m_CurrentUser.M_Client.requestUsersList(myChatRooms[count]);
			}
		}

		private void listView_ChatRooms_DoubleClick(object sender, System.EventArgs e)
		{
			if ( (listView_ChatRooms.SelectedIndices.Count > 0) && (myChatRooms.Length > listView_ChatRooms.SelectedIndices[0]) )
			{
				int		selectedIdx  = listView_ChatRooms.SelectedIndices[0];
				// Looks up the room by key through roomList, then opens the properties window for
				// it.
				string	selectedRoom = (string)roomList[selectedIdx];

				int count = 0;
				for ( count=0; count < myChatRooms.Length; count++ )
				{
					if ( myChatRooms[count].ClientKey.Equals(selectedRoom) )
						break;
				}

				count = count < myChatRooms.Length ? count : myChatRooms.Length;
				// Passing a room opens the properties of that existing room, unlike the null that
				// toolBar_Room_ButtonClick passes for a new one.
				myParent.createNewChatRoomProperties(myChatRooms[count]);
				myParent.M_ChatRoomProperties.Show();
			}
		}

		private void linkLabel_EventUsers_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Nothing to refresh before Connect.
			if ( myParent.m_CurrentUser == null )
				return;
			myParent.m_CurrentUser.M_Client.requestEventUserList();
		}

		private void linkLabel_ChatUsers_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// No request is sent when no room is selected.
			if ( (listView_ChatRooms.SelectedIndices.Count > 0) && (myChatRooms.Length > listView_ChatRooms.SelectedIndices[0]) )
			{
				int		selectedIdx  = listView_ChatRooms.SelectedIndices[0];
				// Looks up the room by key through roomList, then requests that room's user list
				// again.
				string	selectedRoom = (string)roomList[selectedIdx];

				int count = 0;
				for ( count=0; count < myChatRooms.Length; count++ )
				{
					if ( myChatRooms[count].ClientKey.Equals(selectedRoom) )
						break;
				}
				
				count = count < myChatRooms.Length ? count : myChatRooms.Length;
				// Same request as a selection change, but without touching the caption or the
				// highlight.
				myParent.m_CurrentUser.M_Client.requestUsersList(myChatRooms[count]);
			}
		}

		private void linkLabel_Room_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Nothing to refresh before Connect.
			if ( myParent.m_CurrentUser == null )
				return;
			myParent.m_CurrentUser.M_Client.requestRoomList();
		}

		/// <summary>
		/// Every time the window gains focus, both the room list and the event user list are
		/// requested again.
		/// </summary>
		private void MainWindow_Enter(object sender, System.EventArgs e)
		{
			myParent.m_CurrentUser.M_Client.requestRoomList();
			myParent.m_CurrentUser.M_Client.requestEventUserList();
		}

		private void listView_ChatUsers_DoubleClick(object sender, System.EventArgs e)
		{
			// Double click opens the same user monitor as the Send Message button.
			if ( (listView_ChatUsers.SelectedIndices.Count > 0) && (myChatUsers.Length > listView_ChatUsers.SelectedIndices[0]) )
			{
				int count = 0;
				for ( count=0; count<myChatUsers.Length; count++ )
				{
					if ( myChatUsers[count].ClientKey.Equals(listView_ChatUsers.SelectedItems[0].Text.ToString()) )
						break;
				}

				// If no user has the selected key, this falls back to the first user in the array.
				count = count < myChatUsers.Length ? count : 0;
				myParent.createNewUserMonitor(myChatUsers[count], myParent.ACTION_SENDMESSAGE);
				myParent.M_UserMonitor.Show();
			}
		}

		private void listView_EventUsers_DoubleClick(object sender, System.EventArgs e)
		{
			// Double click does what the Administer Event User toolbar button does.
			if ( (listView_EventUsers.SelectedIndices.Count > 0) && (myEventUsers.Length > listView_EventUsers.SelectedIndices[0]) )
			{
				int count = 0;
				for ( count=0; count<myEventUsers.Length; count++ )
				{
					if ( myEventUsers[count].ClientKey.Equals(listView_EventUsers.SelectedItems[0].Text.ToString()) )
						break;
				}

				// If no event user has the selected key, this falls back to the first event user
				// in the array.
				count = count < myEventUsers.Length ? count : 0;

				myParent.createNewSendMessage(false, myEventUsers[count]);
				myParent.M_SendMessage.Show();
			}
		}

		/// <summary>
		/// The server box text has the form "ip - description". Only the part before the first '-'
		/// is checked and used as the host. Any previous user's client is destroyed before a new
		/// one is created.
		/// </summary>
		private void button_Connect_Click(object sender, System.EventArgs e)
		{
			// Text is whatever was chosen or typed, because the server box also accepts free text.
			string ipAddress = comboBox_ServerIP.Text.ToString().Trim();
			// For an entry "a.b.c.d - Main", Split gives "a.b.c.d " and " Main", and the first
			// token is trimmed before it is checked and used.
			string[] tokenArray = ipAddress.Split(IP_DESCRIPTION_DELIMITER);

			// A host name, or an entry that does not start with an address, fails here and only
			// shows the error box.
			if ( (tokenArray != null) && (IsValidIPAddress(tokenArray[0].ToString().Trim())) )
			{
				// The frequency is checked before the old client is destroyed, so an invalid
				// number leaves the existing connection untouched.
				if ( AutoRefresh_CheckBox.Checked && !IsValidFrequency() )
					return;

				// Clean up our old user if any were leftover
				if ( myParent.m_CurrentUser != null )
					myParent.m_CurrentUser.M_Client.DestroyResources();

				// Create our new user
				myParent.m_CurrentUser = new AdminToolUser(this.myParent, tokenArray[0].ToString().Trim(), textBox_Port.Text.ToString());
				
				// Login and connect the user to the flash sockets
				if ( myParent.m_CurrentUser.M_Client.loginUser("", "") )
				{
					// Check to see if we're using auto refresh
					if ( AutoRefresh_CheckBox.Checked == true )
					{
						// Refresh settings are stored before ConnectToAdminServer is called.
						myParent.m_CurrentUser.M_Client.refreshEnabled = true;
				
						// UnitComboBox is a drop-down list, so Text is "Seconds" or "Minutes".
						// "10" with Seconds gives 10000, and "2" with Minutes gives 120000.
						// Convert.ToUInt32 parses the same text that IsValidFrequency has already
						// accepted.
						if ( UnitComboBox.Text == "Seconds" )
							myParent.m_CurrentUser.M_Client.TimerFrequency = Convert.ToUInt32(frequencyTextBox.Text) * 1000;	// miliseconds
						else
							myParent.m_CurrentUser.M_Client.TimerFrequency = Convert.ToUInt32(frequencyTextBox.Text) * 60000;    // miliseconds
					}
					else
					{
						myParent.m_CurrentUser.M_Client.refreshEnabled = false;
						// The frequency is still set when refresh is off, so there is always a
						// value if refresh is enabled later through Apply.
						myParent.m_CurrentUser.M_Client.TimerFrequency = 10000;	// miliseconds
					}

					// The socket state is checked right after connecting, and a failed connect
					// clears the lists below.
					myParent.m_CurrentUser.M_Client.ConnectToAdminServer();

					// Clear our lists on a bad connection					
					if ( myParent.m_CurrentUser.M_Client.IsSocketConnected() == false )
					{
                        listView_ChatRooms.Items.Clear();
						listView_ChatUsers.Items.Clear();
						listView_EventUsers.Items.Clear();
						// The caption is reset as well, so it no longer names a room from the
						// previous connection.
						linkLabel_ChatUsers.Text = "Users";
					}
				}
			}
			else
				MessageBox.Show("Please select an ip address before connecting.","Error");
		}

		/// <summary>
		/// The refresh frequency must be a whole number; an error box says so otherwise.
		/// </summary>
		private bool IsValidFrequency()
		{
			// Accepts whole numbers from 0 to UInt32.MaxValue, with surrounding white space
			// allowed. Empty text, decimals and negative numbers fail.
			uint frequency;
			if ( UInt32.TryParse(frequencyTextBox.Text, out frequency) )
				return true;
			MessageBox.Show("Please enter a whole number for the refresh frequency.", "Error");
			return false;
		}

		public bool IsValidIPAddress(string ipAddr)
		{
			// Each of the four parts matches 250 to 255, 200 to 249, or one to three digits up to
			// 199, so "007" and "199" pass and "256" fails. The anchors require the whole string
			// to match, so trailing text or a host name fails.
			string pattern = @"^(?:25[0-5]|2[0-4]\d|[01]?\d?\d)"+
				@"\." +
				@"(?:25[0-5]|2[0-4]\d|[01]?\d?\d)"+
				@"\." +
				@"(?:25[0-5]|2[0-4]\d|[01]?\d?\d)"+
				@"\." +
				@"(?:25[0-5]|2[0-4]\d|[01]?\d?\d)$";

			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern, 
				System.Text.RegularExpressions.RegexOptions.Singleline);

			return r.IsMatch(ipAddr);
		}

		/// <summary>
		/// Display format "Name (TimeZone)". For example, a room named Lobby in EST shows as "Lobby
		/// (EST)".
		/// </summary>
		private string ConstructDisplayRoomName(ChatSrv.chatRoom room)
		{
			return room.DisplayName + " (" + room.RoomTimeZone + ")"; 
		}

		/// <summary>
		/// Timers are paused first so they restart with the new frequency. They restart only if
		/// auto refresh is checked. Before Connect there is no client, and the settings are taken
		/// at Connect.
		/// </summary>
		private void Button_AutoRefreshApply_Click(object sender, System.EventArgs e)
		{
			if ( myParent.m_CurrentUser == null || !IsValidFrequency() )
				return;

			myParent.m_CurrentUser.M_Client.PauseTimers();

			// Uses the same seconds and minutes to milliseconds conversion as the Connect handler.
			if ( UnitComboBox.Text == "Seconds" )
				myParent.m_CurrentUser.M_Client.TimerFrequency = Convert.ToUInt32(frequencyTextBox.Text) * 1000;	// miliseconds
			else
				myParent.m_CurrentUser.M_Client.TimerFrequency = Convert.ToUInt32(frequencyTextBox.Text) * 60000;    // miliseconds

			// Check to see if we're using auto refresh
			if ( AutoRefresh_CheckBox.Checked == true )
			{
				myParent.m_CurrentUser.M_Client.refreshEnabled = true;
				myParent.m_CurrentUser.M_Client.StartTimers();
			}
			else
			{
				myParent.m_CurrentUser.M_Client.refreshEnabled = false;
				myParent.m_CurrentUser.M_Client.PauseTimers();
			}
		}

		private void menuItem_MonitorRoomChat_Click(object sender, System.EventArgs e)
		{
			// See if we have a list, and if so, act on it
			if ( (listView_ChatRooms.SelectedIndices.Count > 0) && (myChatRooms.Length > listView_ChatRooms.SelectedIndices[0]) )
			{
				int count = 0;
				int		selectedIdx  = listView_ChatRooms.SelectedIndices[0];
				// Looks up the room by key through roomList, then opens the message monitor for
				// it.
				string	selectedRoom = (string)roomList[selectedIdx];

				for ( count=0; count < myChatRooms.Length; count++ )
				{
					if ( myChatRooms[count].ClientKey.Equals(selectedRoom) )
						break;
				}

				if ( count <= myChatRooms.Length)
					myParent.createNewRoomMonitor(myChatRooms[count]);
				
				myParent.M_RoomMonitor.Show();
			}
		}

		/// <summary>
		/// Send, Kick and Ban differ only in the action constant. Each finds the selected chat user
		/// by ClientKey and falls back to the first user in the array.
		/// </summary>
		private void button_SendMessage_Click(object sender, System.EventArgs e)
		{
			// These three buttons act on the chat user list only; event users are handled by the
			// toolbar button and by double click.
			if ( listView_ChatUsers.SelectedIndices.Count > 0 )
			{
				if ( myChatUsers.Length > listView_ChatUsers.SelectedIndices[0] )
				{
					int count = 0;
					for ( count=0; count<myChatUsers.Length; count++ )
					{
						if ( myChatUsers[count].ClientKey.Equals(listView_ChatUsers.SelectedItems[0].Text.ToString()) )
							break;
					}

					if ( count < myChatUsers.Length )
						myParent.createNewUserMonitor(myChatUsers[count], myParent.ACTION_SENDMESSAGE);
					else
						myParent.createNewUserMonitor(myChatUsers[0], myParent.ACTION_SENDMESSAGE);
												
					myParent.M_UserMonitor.Show();
				}
			}
			else
			{
				MessageBox.Show("Please Select a user from the Chat Users List","Warning");
			}
		}

		private void button_Kick_Click(object sender, System.EventArgs e)
		{
			if ( listView_ChatUsers.SelectedIndices.Count > 0 )
			{
				if ( myChatUsers.Length > listView_ChatUsers.SelectedIndices[0] )
				{
					int count = 0;
					for ( count=0; count<myChatUsers.Length; count++ )
					{
						if ( myChatUsers[count].ClientKey.Equals(listView_ChatUsers.SelectedItems[0].Text.ToString()) )
							break;
					}

					if ( count < myChatUsers.Length )
						myParent.createNewUserMonitor(myChatUsers[count], myParent.ACTION_KICK);
					else
						myParent.createNewUserMonitor(myChatUsers[0], myParent.ACTION_KICK);
												
					myParent.M_UserMonitor.Show();
				}
			}
			else
			{
				MessageBox.Show("Please Select a user from the Chat Users List","Warning");
			}
		}

		private void button_Ban_Click(object sender, System.EventArgs e)
		{
			if ( listView_ChatUsers.SelectedIndices.Count > 0 )
			{
				if ( myChatUsers.Length > listView_ChatUsers.SelectedIndices[0] )
				{
					int count = 0;
					for ( count=0; count<myChatUsers.Length; count++ )
					{
						if ( myChatUsers[count].ClientKey.Equals(listView_ChatUsers.SelectedItems[0].Text.ToString()) )
							break;
					}

					if ( count < myChatUsers.Length )
						myParent.createNewUserMonitor(myChatUsers[count], myParent.ACTION_BAN);
					else
						myParent.createNewUserMonitor(myChatUsers[0], myParent.ACTION_BAN);
													
					myParent.M_UserMonitor.Show();
				}
			}
			else
			{
				MessageBox.Show("Please Select a user from the Chat Users List","Warning");
			}
		}

		/// <summary>
		/// Entering one user list clears the selection in the other, so the Send, Kick and Ban
		/// actions act on only one list. The selected room is repainted so it still looks selected
		/// while focus is elsewhere.
		/// </summary>
		private void listView_EventUsers_Entered(object sender, System.EventArgs e)
		{
			listView_ChatUsers.SelectedItems.Clear();
			
			if ( listView_ChatRooms.SelectedItems.Count > 0 )
			{
				listView_ChatRooms.SelectedItems[0].BackColor = System.Drawing.Color.FromArgb(49,106,197);
				listView_ChatRooms.SelectedItems[0].ForeColor = System.Drawing.Color.White;
			}
		}

		/// <summary>
		/// Mirror of listView_EventUsers_Entered for the chat user list.
		/// </summary>
		private void listView_ChatUsers_Entered(object sender, System.EventArgs e)
		{
			listView_EventUsers.SelectedItems.Clear();
			
			if ( listView_ChatRooms.SelectedItems.Count > 0 )
			{
				listView_ChatRooms.SelectedItems[0].BackColor = System.Drawing.Color.FromArgb(49,106,197);
				listView_ChatRooms.SelectedItems[0].ForeColor = System.Drawing.Color.White;
			}
		}
	}
}
