/*
 * Shows the live messages of one chat room. The constructor stores the parent manager and the
 * room. When the form loads, it puts the room's display name and time zone in the title and the
 * room box, then builds a RoomMonitorClient and connects it. That client is given the parent's
 * admin server address and port, the room's client key and this form. When the form closes, by its
 * button or any other way, the monitor request is removed and focus goes back to the parent's main
 * window.
 */
namespace AdminTool
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for RoomMonitor.
	/// </summary>
	public class RoomMonitor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Parent window that holds the signed-in user's admin server address and port; focus goes
		/// back to its main window when this form closes.
		/// </summary>
		AdminToolManager myParent;
		/// <summary>
		/// Set once by the constructor; Load reads its display name, time zone and client key.
		/// </summary>
		ChatSrv.chatRoom   myRoom;
		RoomMonitorClient  myRoomClient;

		private System.Windows.Forms.Panel panel_RoomName;
		private System.Windows.Forms.Label label_RoomName;
		private System.Windows.Forms.TextBox textBox_RoomName;
		private System.Windows.Forms.Panel panel_LabelMessages;
		private System.Windows.Forms.Label label_Messages;
		private System.Windows.Forms.Panel panel_Messages;
		private System.Windows.Forms.Panel panel_Button;
		private System.Windows.Forms.Button button_Close;
		/// <summary>
		/// Public, as is checkBox_Pause, so code outside this class can reach it; the user cannot
		/// edit it because it is read-only.
		/// </summary>
		public System.Windows.Forms.RichTextBox messagesRichTextBox;
		private System.Windows.Forms.CheckBox checkBox_KeepOnTop;
		private System.Windows.Forms.Panel panel1;
		public System.Windows.Forms.CheckBox checkBox_Pause;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The room must be set before Load runs, because Load reads its display name, time zone
		/// and client key.
		/// </summary>
		public RoomMonitor(AdminToolManager parent, ChatSrv.chatRoom room)
		{
			myParent = parent;
			myRoom   = room;
			// Both fields are assigned before this call. Load only runs later, when the form is
			// shown, so it finds them set.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only when disposing is true, not when called from
			// the finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// If the first base dispose throws, it waits two seconds and tries once more; an
			// exception from the second try is not caught.
			try
			{
				base.Dispose( disposing );
			}
			catch (System.Exception)
			{
				System.Threading.Thread.Sleep(2000);
				base.Dispose (disposing);
			}
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel_RoomName = new System.Windows.Forms.Panel();
			this.textBox_RoomName = new System.Windows.Forms.TextBox();
			this.label_RoomName = new System.Windows.Forms.Label();
			this.panel_LabelMessages = new System.Windows.Forms.Panel();
			this.label_Messages = new System.Windows.Forms.Label();
			this.panel_Messages = new System.Windows.Forms.Panel();
			this.messagesRichTextBox = new System.Windows.Forms.RichTextBox();
			this.panel_Button = new System.Windows.Forms.Panel();
			this.checkBox_Pause = new System.Windows.Forms.CheckBox();
			this.button_Close = new System.Windows.Forms.Button();
			this.checkBox_KeepOnTop = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel_RoomName.SuspendLayout();
			this.panel_LabelMessages.SuspendLayout();
			this.panel_Messages.SuspendLayout();
			this.panel_Button.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel_RoomName
			// 
			this.panel_RoomName.Controls.Add(this.textBox_RoomName);
			this.panel_RoomName.Controls.Add(this.label_RoomName);
			this.panel_RoomName.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel_RoomName.Location = new System.Drawing.Point(0, 0);
			this.panel_RoomName.Name = "panel_RoomName";
			this.panel_RoomName.Size = new System.Drawing.Size(568, 40);
			this.panel_RoomName.TabIndex = 0;
			// 
			// textBox_RoomName
			// 
			this.textBox_RoomName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBox_RoomName.Location = new System.Drawing.Point(64, 8);
			this.textBox_RoomName.Name = "textBox_RoomName";
			this.textBox_RoomName.ReadOnly = true;
			this.textBox_RoomName.Size = new System.Drawing.Size(368, 20);
			this.textBox_RoomName.TabIndex = 1;
			this.textBox_RoomName.Text = "";
			// 
			// label_RoomName
			// 
			this.label_RoomName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_RoomName.Location = new System.Drawing.Point(8, 8);
			this.label_RoomName.Name = "label_RoomName";
			this.label_RoomName.Size = new System.Drawing.Size(120, 16);
			this.label_RoomName.TabIndex = 0;
			this.label_RoomName.Text = "Room";
			// 
			// panel_LabelMessages
			// 
			this.panel_LabelMessages.Controls.Add(this.label_Messages);
			this.panel_LabelMessages.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel_LabelMessages.Location = new System.Drawing.Point(0, 40);
			this.panel_LabelMessages.Name = "panel_LabelMessages";
			this.panel_LabelMessages.Size = new System.Drawing.Size(568, 32);
			this.panel_LabelMessages.TabIndex = 1;
			// 
			// label_Messages
			// 
			this.label_Messages.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_Messages.Location = new System.Drawing.Point(8, 8);
			this.label_Messages.Name = "label_Messages";
			this.label_Messages.Size = new System.Drawing.Size(144, 16);
			this.label_Messages.TabIndex = 0;
			this.label_Messages.Text = "Messages";
			// 
			// panel_Messages
			// 
			this.panel_Messages.Controls.Add(this.messagesRichTextBox);
			this.panel_Messages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel_Messages.DockPadding.Bottom = 70;
			this.panel_Messages.DockPadding.Left = 6;
			this.panel_Messages.DockPadding.Right = 6;
			this.panel_Messages.DockPadding.Top = 6;
			this.panel_Messages.Location = new System.Drawing.Point(0, 72);
			this.panel_Messages.Name = "panel_Messages";
			this.panel_Messages.Size = new System.Drawing.Size(568, 342);
			this.panel_Messages.TabIndex = 2;
			// 
			// messagesRichTextBox
			// 
			this.messagesRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messagesRichTextBox.HideSelection = false;
			this.messagesRichTextBox.Location = new System.Drawing.Point(6, 6);
			this.messagesRichTextBox.Name = "messagesRichTextBox";
			this.messagesRichTextBox.ReadOnly = true;
			this.messagesRichTextBox.Size = new System.Drawing.Size(556, 266);
			this.messagesRichTextBox.TabIndex = 0;
			this.messagesRichTextBox.Text = "";
			// 
			// panel_Button
			// 
			this.panel_Button.Controls.Add(this.checkBox_Pause);
			this.panel_Button.Controls.Add(this.button_Close);
			this.panel_Button.Controls.Add(this.checkBox_KeepOnTop);
			this.panel_Button.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel_Button.DockPadding.All = 6;
			this.panel_Button.Location = new System.Drawing.Point(0, 382);
			this.panel_Button.Name = "panel_Button";
			this.panel_Button.Size = new System.Drawing.Size(568, 32);
			this.panel_Button.TabIndex = 3;
			// 
			// checkBox_Pause
			// 
			this.checkBox_Pause.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.checkBox_Pause.Location = new System.Drawing.Point(216, 8);
			this.checkBox_Pause.Name = "checkBox_Pause";
			this.checkBox_Pause.Size = new System.Drawing.Size(160, 16);
			this.checkBox_Pause.TabIndex = 3;
			this.checkBox_Pause.Text = "Pause Messages?";
			// 
			// button_Close
			// 
			this.button_Close.Dock = System.Windows.Forms.DockStyle.Right;
			this.button_Close.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Close.Location = new System.Drawing.Point(426, 6);
			this.button_Close.Name = "button_Close";
			this.button_Close.Size = new System.Drawing.Size(136, 20);
			this.button_Close.TabIndex = 0;
			this.button_Close.Text = "Close";
			this.button_Close.Click += new System.EventHandler(this.RoomMonitor_ButtonClose);
			// 
			// checkBox_KeepOnTop
			// 
			this.checkBox_KeepOnTop.Dock = System.Windows.Forms.DockStyle.Left;
			this.checkBox_KeepOnTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.checkBox_KeepOnTop.Location = new System.Drawing.Point(6, 6);
			this.checkBox_KeepOnTop.Name = "checkBox_KeepOnTop";
			this.checkBox_KeepOnTop.Size = new System.Drawing.Size(186, 20);
			this.checkBox_KeepOnTop.TabIndex = 2;
			this.checkBox_KeepOnTop.Text = "Always Keep Window on Top?";
			this.checkBox_KeepOnTop.CheckedChanged += new System.EventHandler(this.checkBox_KeepOnTop_CheckedChanged);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 358);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(568, 24);
			this.panel1.TabIndex = 4;
			// 
			// RoomMonitor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.ClientSize = new System.Drawing.Size(568, 414);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel_Button);
			this.Controls.Add(this.panel_Messages);
			this.Controls.Add(this.panel_LabelMessages);
			this.Controls.Add(this.panel_RoomName);
			this.Name = "RoomMonitor";
			this.Text = "Chat Room Messages";
			this.Load += new System.EventHandler(this.RoomMonitor_Load);
			this.Closed += new System.EventHandler(this.RoomMonitor_Close);
			this.panel_RoomName.ResumeLayout(false);
			this.panel_LabelMessages.ResumeLayout(false);
			this.panel_Messages.ResumeLayout(false);
			this.panel_Button.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The monitor client is created here, not in the constructor, so the form already exists
		/// when the client gets it for showing messages.
		/// </summary>
		private void RoomMonitor_Load(object sender, System.EventArgs e)
		{
			// Set the Monitor Title Bar 
			this.Text = "Chat Room Messages - " + myRoom.DisplayName + " (" + myRoom.RoomTimeZone + ")";

			// Set the Room name Description
			textBox_RoomName.Text = myRoom.DisplayName + " (" + myRoom.RoomTimeZone + ")";

			// Create a connection to the Chat Server and Request Updates
			myRoomClient = new RoomMonitorClient(myParent.m_CurrentUser.M_Client.adminServerIP,
				myParent.m_CurrentUser.M_Client.adminServerPort, myParent, myRoom.ClientKey,
				this);
			myRoomClient.ConnectToAdminServer();
		}

		
		/// <summary>
		/// Closing the form removes this room's monitor request from the server; this relies on
		/// Load having created the client.
		/// </summary>
		private void RoomMonitor_Close(object sender, System.EventArgs e)
		{
			myRoomClient.RemoveMonitorRoomRequest();
			myParent.M_MainWindow.Select();
		}

		private void RoomMonitor_ButtonClose(object sender, System.EventArgs e)
		{
			// Close raises Closed, so RoomMonitor_Close still removes the monitor request and
			// refocuses the main window.
			this.Close();
		}

		private void checkBox_KeepOnTop_CheckedChanged(object sender, System.EventArgs e)
		{
			// Flips TopMost rather than copying the checkbox, so the two stay in step only while
			// nothing else sets TopMost.
			if (TopMost == false)
				TopMost = true;
			else
				TopMost = false;
		}
	}
}
