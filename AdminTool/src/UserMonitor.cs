/*
 * Shows one chat user's key with an editable admin message, and lets the admin send that message,
 * kick the user or ban them. The action string passed to the constructor decides, when the form
 * loads, the button caption and the default text taken from the parent manager. On click it
 * decides which request goes through the current user's client, and the form then closes. Text
 * that the parent's XML-character check rejects is never sent. adminPacket pairs a socket with a
 * byte buffer of a size fixed when it is created.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FlashServer;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Threading;
using System.Security.Cryptography;

namespace AdminTool
{	
	/// <summary>
	/// Window for sending a message to, kicking or banning a single chat user.
	/// </summary>
	public class UserMonitor : System.Windows.Forms.Form
	{
		//From AdminToolManager
		private AdminToolManager myParent;
		/// <summary>
		/// The target user, whose ClientKey is both shown in the form and used as the identifier in
		/// every request.
		/// </summary>
		private ChatSrv.chatUser myUser;
		private ChatSrv.chatUser adminAccess;

		//To known handle when external calls are made into this class
		//from UserMonitorClient subclass so we need access to UserMonitorClient methods
		private UserMonitorClient myUserClient;

		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.Panel panel1;

		public System.Windows.Forms.TextBox producerMessageTextBox;
		public System.Windows.Forms.ListBox userMessageListBox;
		private System.Windows.Forms.GroupBox groupBox_UserMonitor;
		private System.Windows.Forms.GroupBox groupBox_UserMessages;
		private System.Windows.Forms.GroupBox groupBox_AdminMessages;

		private System.Windows.Forms.Label label_userName;

		//Stores what type of action should be triggered when the button is pressed
		private string m_monitorAction; 
		private System.Windows.Forms.Button button_action;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Only stores its arguments, so parent, user and action must be non-null before Load and
		/// the click handler read them.
		/// </summary>
		public UserMonitor(AdminToolManager parent, ChatSrv.chatUser user, string action)
		{
			myParent = parent;
			myUser = user;
			m_monitorAction = action;
			adminAccess = new ChatSrv.chatUser();

			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.groupBox_UserMonitor = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.label_userName = new System.Windows.Forms.Label();
			this.groupBox_AdminMessages = new System.Windows.Forms.GroupBox();
			this.button_action = new System.Windows.Forms.Button();
			this.producerMessageTextBox = new System.Windows.Forms.TextBox();
			this.groupBox_UserMessages = new System.Windows.Forms.GroupBox();
			this.userMessageListBox = new System.Windows.Forms.ListBox();
			this.groupBox_UserMonitor.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox_AdminMessages.SuspendLayout();
			this.groupBox_UserMessages.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox_UserMonitor
			// 
			this.groupBox_UserMonitor.Controls.Add(this.panel1);
			this.groupBox_UserMonitor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox_UserMonitor.Location = new System.Drawing.Point(0, 0);
			this.groupBox_UserMonitor.Name = "groupBox_UserMonitor";
			this.groupBox_UserMonitor.Size = new System.Drawing.Size(304, 176);
			this.groupBox_UserMonitor.TabIndex = 3;
			this.groupBox_UserMonitor.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.userNameTextBox);
			this.panel1.Controls.Add(this.label_userName);
			this.panel1.Controls.Add(this.groupBox_AdminMessages);
			this.panel1.Location = new System.Drawing.Point(0, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(296, 160);
			this.panel1.TabIndex = 5;
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userNameTextBox.Location = new System.Drawing.Point(80, 8);
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.ReadOnly = true;
			this.userNameTextBox.Size = new System.Drawing.Size(206, 20);
			this.userNameTextBox.TabIndex = 1;
			this.userNameTextBox.Text = "< user name >";
			// 
			// label_userName
			// 
			this.label_userName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_userName.Location = new System.Drawing.Point(8, 8);
			this.label_userName.Name = "label_userName";
			this.label_userName.Size = new System.Drawing.Size(112, 20);
			this.label_userName.TabIndex = 0;
			this.label_userName.Text = "User Name:";
			this.label_userName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox_AdminMessages
			// 
			this.groupBox_AdminMessages.Controls.Add(this.button_action);
			this.groupBox_AdminMessages.Controls.Add(this.producerMessageTextBox);
			this.groupBox_AdminMessages.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupBox_AdminMessages.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox_AdminMessages.Location = new System.Drawing.Point(0, 40);
			this.groupBox_AdminMessages.Name = "groupBox_AdminMessages";
			this.groupBox_AdminMessages.Size = new System.Drawing.Size(296, 120);
			this.groupBox_AdminMessages.TabIndex = 15;
			this.groupBox_AdminMessages.TabStop = false;
			this.groupBox_AdminMessages.Text = "Admin Messaging System";
			// 
			// button_action
			// 
			this.button_action.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.button_action.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_action.Location = new System.Drawing.Point(168, 88);
			this.button_action.Name = "button_action";
			this.button_action.Size = new System.Drawing.Size(120, 24);
			this.button_action.TabIndex = 20;
			this.button_action.Text = "Ban";
			this.button_action.Click += new System.EventHandler(this.buttonAction_Click);
			// 
			// producerMessageTextBox
			// 
			this.producerMessageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.producerMessageTextBox.Location = new System.Drawing.Point(8, 16);
			this.producerMessageTextBox.MaxLength = 140;
			this.producerMessageTextBox.Multiline = true;
			this.producerMessageTextBox.Name = "producerMessageTextBox";
			this.producerMessageTextBox.Size = new System.Drawing.Size(280, 56);
			this.producerMessageTextBox.TabIndex = 17;
			this.producerMessageTextBox.Text = "";
			// 
			// groupBox_UserMessages
			// 
			this.groupBox_UserMessages.Controls.Add(this.userMessageListBox);
			this.groupBox_UserMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox_UserMessages.Location = new System.Drawing.Point(0, 0);
			this.groupBox_UserMessages.Name = "groupBox_UserMessages";
			this.groupBox_UserMessages.Size = new System.Drawing.Size(288, 106);
			this.groupBox_UserMessages.TabIndex = 16;
			this.groupBox_UserMessages.TabStop = false;
			this.groupBox_UserMessages.Text = "Messages sent by user";
			// 
			// userMessageListBox
			// 
			this.userMessageListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.userMessageListBox.Location = new System.Drawing.Point(3, 16);
			this.userMessageListBox.Name = "userMessageListBox";
			this.userMessageListBox.Size = new System.Drawing.Size(282, 82);
			this.userMessageListBox.TabIndex = 15;
			// 
			// UserMonitor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.ClientSize = new System.Drawing.Size(304, 176);
			this.Controls.Add(this.groupBox_UserMonitor);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "UserMonitor";
			this.Text = "UserMonitor";
			this.Load += new System.EventHandler(this.UserMonitor_Load);
			this.Closed += new System.EventHandler(this.UserMonitor_Close);
			this.groupBox_UserMonitor.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.groupBox_AdminMessages.ResumeLayout(false);
			this.groupBox_UserMessages.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Load/Exit
		private void UserMonitor_Load(object sender, System.EventArgs e) {
			// The read-only name box shows the client key, not a separate display name.
			userNameTextBox.Text = myUser.ClientKey;

			if(m_monitorAction.Equals(myParent.ACTION_SENDMESSAGE)) {
				button_action.Text = "Send Message";
				producerMessageTextBox.Text = myParent.defaultChatWarningMessage;
			}
			else if (m_monitorAction.Equals(myParent.ACTION_KICK)) {
				button_action.Text = "Kick";
				producerMessageTextBox.Text = myParent.defaultChatKickMessage;
			}
			else if (m_monitorAction.Equals(myParent.ACTION_BAN)) {
				button_action.Text = "Ban";
				producerMessageTextBox.Text = myParent.defaultChatBanMessage;
			}
		}
		
		/// <summary>
		/// On close, selection goes back to the main window's chat user list.
		/// </summary>
		private void UserMonitor_Close(object sender, System.EventArgs e) {
			myParent.M_MainWindow.listView_ChatUsers.Select();
		}
		#endregion

		#region Buttons
		private void presetMessagesComboBox_SelectedIndexChanged(object sender, System.EventArgs e) {

		}

		private void CanChatCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			//PROGRAM FLOW: When they change the state of the CanChatCheckBox we want to tell the backend that we need to toggle
			// the state of the single Instance of ChatUser for this user.
			myParent.m_CurrentUser.M_Client.requestUserChatToggle(myUser.ClientKey);
		}

		private void buttonKick_Click(object sender, System.EventArgs e) {
			// Rejected text leaves the form open with focus in the message box so it can be
			// edited; nothing is sent.
			if(myParent.ContainsXMLCharacters(producerMessageTextBox.Text))
				producerMessageTextBox.Focus();
			else {
				//PRORGRAM FLOW: call into ConnectionController (Mediator) to kick the user from chat
				myParent.m_CurrentUser.M_Client.createChatUserKick(myUser.ClientKey, producerMessageTextBox.Text);
				MessageBox.Show("User has been Kicked from Chat", "Info");
			}		
		}

		private void buttonAction_Click(object sender, System.EventArgs e) {
			// The check runs before any action, so none of the three requests ever carries
			// rejected text.
			if(myParent.ContainsXMLCharacters(producerMessageTextBox.Text)) {
				producerMessageTextBox.Focus();
				return;
			}
			// Actions performed from the "User Monitor"
			if(m_monitorAction.Equals(myParent.ACTION_SENDMESSAGE)) {
				myParent.m_CurrentUser.M_Client.createUserMessage(myUser.ClientKey, producerMessageTextBox.Text);
				MessageBox.Show("Admin Message Sent to User", "Info");
			} else if (m_monitorAction.Equals(myParent.ACTION_KICK)) {
				myParent.m_CurrentUser.M_Client.createChatUserKick(myUser.ClientKey, producerMessageTextBox.Text);
				MessageBox.Show("User has been Kicked from Chat", "Info");
			} else if (m_monitorAction.Equals(myParent.ACTION_BAN)) {
				// A ban first calls the parent's ban web service, then sends the chat ban with the
				// message; both use the same client key.
				myParent.callBanWebService(myUser.ClientKey);
				myParent.m_CurrentUser.M_Client.createChatUserBan(myUser.ClientKey, producerMessageTextBox.Text);
				MessageBox.Show("User has been Banned from Chat", "Info");
			}
			// Reached after every accepted click, including an action that matched no branch.
			this.Close();
		}
		#endregion

		private void label_Info_Click(object sender, System.EventArgs e) {
		}
	}

	/// <summary>
	/// Holds a socket together with a receive or send buffer.
	/// </summary>
	public class adminPacket
	{
		public System.Net.Sockets.Socket thisSocket;
		public byte[] dataBuffer;

		// Constructor which takes a required size
		public adminPacket(uint bytes)
		{
			// The buffer length is set once here; a size of 0 gives an empty array.
			dataBuffer = new byte [bytes];
		}
	}
}
