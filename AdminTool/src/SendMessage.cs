/*
 * A fixed dialog lets an admin act on one event user: send a message, kick or ban, each carrying
 * the typed text of at most 140 characters. Either constructor sets myUser. Load shows that user's
 * ClientKey, and each action sends the same key through the parent's current client. Each action
 * first checks the text with the parent's XML-character test; if it fails, focus returns to the
 * message box and nothing is sent. Otherwise the action shows a confirmation and closes. A ban
 * also calls the parent's ban web service and appends a time-stamped line to a log file before
 * sending. Closing the dialog selects the parent's main window.
 */
namespace AdminTool
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Configuration;
	
	/// <summary>
	/// Summary description for SendMessage.
	/// </summary>
	public class SendMessage : System.Windows.Forms.Form
	{
		/// <summary>
		/// Owner that supplies the client connection, the XML-character check, the ban web service
		/// and the main window to reselect.
		/// </summary>
		AdminToolManager myParent;
		bool isWarningMessage = false;
		/// <summary>
		/// The target of every action; only its ClientKey and UserName are read here.
		/// </summary>
		FlashServer.UserConnection myUser;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.Button button_Kick;
		private System.Windows.Forms.Button button_Close;
		private System.Windows.Forms.Button button_Ban;
		private System.Windows.Forms.Button button_SendMessage;
		private System.Windows.Forms.Label label_User;
		private System.Windows.Forms.TextBox textBox_AdminMessge;
		private System.Windows.Forms.Label label_Message;
		private System.Windows.Forms.TextBox textBox_UserName;
		private System.Windows.Forms.Label label_SendMessage;
		/// <summary>
		/// Set only by the constructor that takes selected text, the selected user's key; that
		/// constructor makes the user from it, which Load and every button read.
		/// </summary>
		string preSelectedText = "";
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public SendMessage(AdminToolManager parent, bool warningMessage, string selectedText)
		{
			isWarningMessage = warningMessage;
			myParent = parent;
			preSelectedText = selectedText;
			// Builds a user from the key alone, so any other field keeps whatever UserConnection's
			// constructor gives it.
			myUser = new FlashServer.UserConnection();
			myUser.ClientKey = selectedText;
			InitializeComponent();
		}
		
		public SendMessage(AdminToolManager parent, bool warningMessage, FlashServer.UserConnection user)
		{
			isWarningMessage = warningMessage;
			myParent = parent;
			// Keeps the caller's object itself, so the ban log can use its UserName.
			myUser = user;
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
				{
					components.Dispose();
				}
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
			this.label_User = new System.Windows.Forms.Label();
			this.textBox_AdminMessge = new System.Windows.Forms.TextBox();
			this.label_Message = new System.Windows.Forms.Label();
			this.button_Kick = new System.Windows.Forms.Button();
			this.button_Close = new System.Windows.Forms.Button();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.button_Ban = new System.Windows.Forms.Button();
			this.button_SendMessage = new System.Windows.Forms.Button();
			this.textBox_UserName = new System.Windows.Forms.TextBox();
			this.label_SendMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label_User
			// 
			this.label_User.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_User.Location = new System.Drawing.Point(0, 8);
			this.label_User.Name = "label_User";
			this.label_User.Size = new System.Drawing.Size(64, 21);
			this.label_User.TabIndex = 1;
			this.label_User.Text = "User";
			this.label_User.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox_AdminMessge
			// 
			this.textBox_AdminMessge.Location = new System.Drawing.Point(72, 40);
			this.textBox_AdminMessge.MaxLength = 140;
			this.textBox_AdminMessge.Multiline = true;
			this.textBox_AdminMessge.Name = "textBox_AdminMessge";
			this.textBox_AdminMessge.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox_AdminMessge.Size = new System.Drawing.Size(240, 64);
			this.textBox_AdminMessge.TabIndex = 3;
			this.textBox_AdminMessge.Text = "";
			// 
			// label_Message
			// 
			this.label_Message.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_Message.Location = new System.Drawing.Point(0, 40);
			this.label_Message.Name = "label_Message";
			this.label_Message.Size = new System.Drawing.Size(64, 21);
			this.label_Message.TabIndex = 4;
			this.label_Message.Text = "Message";
			this.label_Message.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// button_Kick
			// 
			this.button_Kick.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Kick.Location = new System.Drawing.Point(160, 144);
			this.button_Kick.Name = "button_Kick";
			this.button_Kick.Size = new System.Drawing.Size(40, 24);
			this.button_Kick.TabIndex = 6;
			this.button_Kick.Text = "Kick";
			this.button_Kick.Click += new System.EventHandler(this.buttonKick_Click);
			// 
			// button_Close
			// 
			this.button_Close.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Close.Location = new System.Drawing.Point(256, 144);
			this.button_Close.Name = "button_Close";
			this.button_Close.Size = new System.Drawing.Size(56, 24);
			this.button_Close.TabIndex = 7;
			this.button_Close.Text = "Close";
			this.button_Close.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// button_Ban
			// 
			this.button_Ban.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Ban.Location = new System.Drawing.Point(208, 144);
			this.button_Ban.Name = "button_Ban";
			this.button_Ban.Size = new System.Drawing.Size(40, 24);
			this.button_Ban.TabIndex = 8;
			this.button_Ban.Text = "Ban";
			this.button_Ban.Click += new System.EventHandler(this.buttonBan_Click);
			// 
			// button_SendMessage
			// 
			this.button_SendMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.button_SendMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_SendMessage.Location = new System.Drawing.Point(8, 144);
			this.button_SendMessage.Name = "button_SendMessage";
			this.button_SendMessage.Size = new System.Drawing.Size(136, 24);
			this.button_SendMessage.TabIndex = 20;
			this.button_SendMessage.Text = "Send Message to user";
			this.button_SendMessage.Click += new System.EventHandler(this.buttonSendMessage_Click);
			// 
			// textBox_UserName
			// 
			this.textBox_UserName.Location = new System.Drawing.Point(72, 8);
			this.textBox_UserName.Name = "textBox_UserName";
			this.textBox_UserName.ReadOnly = true;
			this.textBox_UserName.Size = new System.Drawing.Size(232, 20);
			this.textBox_UserName.TabIndex = 22;
			this.textBox_UserName.Text = "<user name>";
			// 
			// label_SendMessage
			// 
			this.label_SendMessage.Location = new System.Drawing.Point(72, 104);
			this.label_SendMessage.Name = "label_SendMessage";
			this.label_SendMessage.Size = new System.Drawing.Size(176, 16);
			this.label_SendMessage.TabIndex = 23;
			this.label_SendMessage.Text = "Press Enter to Send Message";
			// 
			// SendMessage
			// 
			this.AcceptButton = this.button_SendMessage;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.ClientSize = new System.Drawing.Size(320, 174);
			this.Controls.Add(this.label_SendMessage);
			this.Controls.Add(this.textBox_UserName);
			this.Controls.Add(this.textBox_AdminMessge);
			this.Controls.Add(this.button_SendMessage);
			this.Controls.Add(this.button_Ban);
			this.Controls.Add(this.button_Close);
			this.Controls.Add(this.button_Kick);
			this.Controls.Add(this.label_Message);
			this.Controls.Add(this.label_User);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "SendMessage";
			this.Text = "Event Server Messaging";
			this.Load += new System.EventHandler(this.SendMessage_Load);
			this.Closed += new System.EventHandler(this.SendMessage_Closed);
			this.ResumeLayout(false);
		}
		#endregion

		private void SendMessage_Closed(object sender, System.EventArgs e)
		{
			// Runs however the dialog closes, whether by a button or the title bar, and hands
			// focus back to the main window.
			myParent.M_MainWindow.Select();
		}

		private void SendMessage_Load(object sender, System.EventArgs e)
		{
			// Shows the key rather than the user name in the read-only box.
			textBox_UserName.Text = myUser.ClientKey;
		}

		// Button Click Event Handlers
		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void buttonKick_Click(object sender, System.EventArgs e)
		{
			// if user selects to send an XML segment, set the focus 
			// to the Message and exit out of the script
			if (myParent.ContainsXMLCharacters(textBox_AdminMessge.Text) == true)
			{
				textBox_AdminMessge.Focus();
				return;
			}

			// Send the Message to the server
			myParent.m_CurrentUser.M_Client.createEventUserKick(myUser.ClientKey
							    , textBox_AdminMessge.Text);

			// MessageBox.Show is modal, so the dialog closes only after the admin dismisses this
			// box.
			MessageBox.Show("User has been Kicked from the Event", "Info");

			this.Close();
		}

		private void buttonSendMessage_Click(object sender, System.EventArgs e)
		{
			// if user selects to send an XML segment, set the focus 
			// to the Message and exit out of the script
			if (myParent.ContainsXMLCharacters(textBox_AdminMessge.Text) == true)
			{
				textBox_AdminMessge.Focus();
				return;
			}

			// Send the Message to the server
			myParent.m_CurrentUser.M_Client.createEventUserMessage(myUser.ClientKey
								, textBox_AdminMessge.Text);

			// Let the user know that the message was sent
			MessageBox.Show("Admin Message sent to Event User", "Info");
		
			this.Close();
		}

		private void presetMessagesComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void buttonBan_Click(object sender, System.EventArgs e)
		{
			// if user selects to send an XML segment, set the focus 
			// to the Message and exit out of the script
			if (myParent.ContainsXMLCharacters(textBox_AdminMessge.Text) == true)
			{
				textBox_AdminMessge.Focus();
				return;
			}

			// Ban the User
			myParent.callBanWebService(myUser.ClientKey );

			//and send to log file		

			string filename = ConfigurationSettings.AppSettings["BannedUserListFile"];
			// A missing or empty BannedUserListFile setting falls back to a fixed path.
			if(string.IsNullOrEmpty(filename))
			{
				filename = @"C:\BannedUsers.log";
			}

			// Append creates the file if it is absent and writes at its end, so each ban adds one
			// line.
			FileStream fs = new FileStream(filename, FileMode.Append );
			StreamWriter sw = new StreamWriter( fs );

			DateTime dtNow =  DateTime.UtcNow;
			// Month.day.year-hour.minute.second in 24-hour UTC time, with dots so the stamp has no
			// spaces.
			string strDateTime = dtNow.ToString("MM.dd.yyyy-HH.mm.ss");

			// Logs the client key when the user name is empty, so each line names the user
			// somehow; a null user name throws here, and the file is closed all the same.
			try
			{
				if( myUser.UserName.Equals(string.Empty))
				{
					sw.WriteLine(strDateTime+" "+myUser.ClientKey );
				}
				else
				{
					sw.WriteLine(strDateTime+" "+myUser.UserName );
				}
			}
			finally
			{
				sw.Close();
				fs.Close();
			}
			// The server ban is sent only after the log is written, so an exception while writing
			// the log stops it from going out.
			myParent.m_CurrentUser.M_Client.createEventUserBan(myUser.ClientKey
							    , textBox_AdminMessge.Text);		

			MessageBox.Show("User has been Banned from the Event", "Info");
			this.Close();
		}
	}
}
