/*
 * A Windows Forms dialog that either shows an existing chat room or collects the fields for a new
 * one and sends it to the server. With a non-null room, the constructor copies its fields into the
 * controls, turns its one-letter time-zone code into a combo entry, and locks the form by hiding
 * the commit button. With null, the form is marked new. On commit, the name and time zone are
 * checked, the time zone is turned back into a code, and the room is created (after a
 * duplicate-key check against the main window's room list) or modified through the parent's
 * client. Closing the form selects the main window again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace AdminTool
{
	/// <summary>
	/// Summary description for ChatRoomProperties.
	/// </summary>
	public class ChatRoomProperties : System.Windows.Forms.Form
	{
		/// <summary>
		/// Supplies the main window's room list for the key check, the client that sends rooms to
		/// the server, and the window that is reselected on close.
		/// </summary>
		AdminToolManager myParent;
		/// <summary>
		/// Set only when the constructor receives a null room; it picks create or modify in
		/// CommitButton_Click.
		/// </summary>
		bool  isNew 							= false;
		/// <summary>
		/// Assigned only for an existing room; the modify branch writes into this same object
		/// before sending it.
		/// </summary>
		private ChatSrv.chatRoom originalRoom;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ComboBox roomTypeComboBox;
		private System.Windows.Forms.NumericUpDown maxUsersNumeric;
		private System.Windows.Forms.TextBox roomNameTextBox;
		private System.Windows.Forms.ListBox sFilterListBox;
		private System.Windows.Forms.TextBox sFilterAddTextBox;
		private System.Windows.Forms.GroupBox groupBox_ChatRoomProperties;
		private System.Windows.Forms.Label label_TimeZone;
		private System.Windows.Forms.ComboBox comboBox_TimeZone;
		private System.Windows.Forms.GroupBox groupBox_ChatFilter;
		private System.Windows.Forms.Label label_RoomType;
		private System.Windows.Forms.Label label_MaxUsers;
		private System.Windows.Forms.Label label_RoomName;

		private System.Windows.Forms.Button CommitButton;
		private System.Windows.Forms.Button CloseButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ChatRoomProperties(AdminToolManager parent, ChatSrv.chatRoom val)
		{
			myParent = parent;

			// Must run before the items are added and the fields are filled, because it creates
			// every control the constructor touches.
			InitializeComponent();

			// Init the room types
			roomTypeComboBox.Items.Add("Public");
			roomTypeComboBox.Items.Add("Private");


			// Get the rooms properties
			if(val != null)
			{
				originalRoom = val;
				roomNameTextBox.Text = val.DisplayName;
				roomTypeComboBox.SelectedIndex = val.RoomType.Equals("public") ? 0 : 1;
				
				// Maps the server's codes to the sorted entries (All, Central, East, Mountain,
				// Pacific, Undefined). FindString matches a case-insensitive prefix, so "pacific"
				// finds "Pacific". An unknown code leaves the selection at -1.
				switch (val.RoomTimeZone)
				{
					case "X":
						comboBox_TimeZone.SelectedIndex = comboBox_TimeZone.FindString("all");
						break;
					
					case "P":
						comboBox_TimeZone.SelectedIndex = comboBox_TimeZone.FindString("pacific");
						break;
					
					case "C":
						comboBox_TimeZone.SelectedIndex = comboBox_TimeZone.FindString("central");
						break;

					case "M":
						comboBox_TimeZone.SelectedIndex = comboBox_TimeZone.FindString("mountain");
						break;

					case "E":
						comboBox_TimeZone.SelectedIndex = comboBox_TimeZone.FindString("east");
						break;

					case "undefined":
						comboBox_TimeZone.SelectedIndex = comboBox_TimeZone.FindString("undefined");
						break;
				}

				// NumericUpDown throws ArgumentOutOfRangeException when the value lies outside its
				// Minimum and Maximum, which are not set in InitializeComponent; a larger room
				// raises the Maximum.
				maxUsersNumeric.Maximum = Math.Max(maxUsersNumeric.Maximum, val.MaxUsers);
				maxUsersNumeric.Value = val.MaxUsers;
				string sFilterList = val.SFilter.ToString();
				string[] sFilterWords = sFilterList.Split(',');

				// Set fields to Read Only
				roomNameTextBox.ReadOnly = true;
				// An existing room is view-only, so with Commit hidden only Close is offered.
				maxUsersNumeric.Enabled = false;
				comboBox_TimeZone.Enabled = false;
				CommitButton.Visible = false;
			}
			else
				isNew = true;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a managed dispose releases the designer container; the base class handles the
			// rest.
			if( disposing )
			{
				if (components != null) 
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
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox_ChatRoomProperties = new System.Windows.Forms.GroupBox();
			this.label_TimeZone = new System.Windows.Forms.Label();
			this.comboBox_TimeZone = new System.Windows.Forms.ComboBox();
			this.roomTypeComboBox = new System.Windows.Forms.ComboBox();
			this.label_RoomType = new System.Windows.Forms.Label();
			this.maxUsersNumeric = new System.Windows.Forms.NumericUpDown();
			this.label_MaxUsers = new System.Windows.Forms.Label();
			this.roomNameTextBox = new System.Windows.Forms.TextBox();
			this.label_RoomName = new System.Windows.Forms.Label();
			this.CommitButton = new System.Windows.Forms.Button();
			this.CloseButton = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.groupBox_ChatRoomProperties.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxUsersNumeric)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.CommitButton,
																				 this.CloseButton});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 128);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(330, 24);
			this.panel1.TabIndex = 1;
			// 
			// groupBox_ChatRoomProperties
			// 
			this.groupBox_ChatRoomProperties.Controls.AddRange(new System.Windows.Forms.Control[] {
																									  this.label_TimeZone,
																									  this.comboBox_TimeZone,
																									  this.roomTypeComboBox,
																									  this.label_RoomType,
																									  this.maxUsersNumeric,
																									  this.label_MaxUsers,
																									  this.roomNameTextBox,
																									  this.label_RoomName});
			this.groupBox_ChatRoomProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox_ChatRoomProperties.Location = new System.Drawing.Point(0, 0);
			this.groupBox_ChatRoomProperties.Name = "groupBox_ChatRoomProperties";
			this.groupBox_ChatRoomProperties.Size = new System.Drawing.Size(330, 128);
			this.groupBox_ChatRoomProperties.TabIndex = 2;
			this.groupBox_ChatRoomProperties.TabStop = false;
			// 
			// label_TimeZone
			// 
			this.label_TimeZone.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_TimeZone.Location = new System.Drawing.Point(8, 40);
			this.label_TimeZone.Name = "label_TimeZone";
			this.label_TimeZone.Size = new System.Drawing.Size(112, 21);
			this.label_TimeZone.TabIndex = 11;
			this.label_TimeZone.Text = "Room Time zone:";
			this.label_TimeZone.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBox_TimeZone
			// 
			this.comboBox_TimeZone.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox_TimeZone.Items.AddRange(new object[] {
																   "All",
																   "Central",
																   "East",
																   "Mountain",
																   "Pacific",
																   "Undefined"});
			this.comboBox_TimeZone.Location = new System.Drawing.Point(128, 40);
			this.comboBox_TimeZone.Name = "comboBox_TimeZone";
			this.comboBox_TimeZone.Size = new System.Drawing.Size(194, 21);
			this.comboBox_TimeZone.Sorted = true;
			this.comboBox_TimeZone.TabIndex = 2;
			// 
			// roomTypeComboBox
			// 
			this.roomTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.roomTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.roomTypeComboBox.Location = new System.Drawing.Point(128, 88);
			this.roomTypeComboBox.Name = "roomTypeComboBox";
			this.roomTypeComboBox.Size = new System.Drawing.Size(194, 21);
			this.roomTypeComboBox.Sorted = true;
			this.roomTypeComboBox.TabIndex = 6;
			this.roomTypeComboBox.Visible = false;
			// 
			// label_RoomType
			// 
			this.label_RoomType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_RoomType.Location = new System.Drawing.Point(8, 88);
			this.label_RoomType.Name = "label_RoomType";
			this.label_RoomType.Size = new System.Drawing.Size(112, 21);
			this.label_RoomType.TabIndex = 5;
			this.label_RoomType.Text = "Room Type:";
			this.label_RoomType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label_RoomType.Visible = false;
			// 
			// maxUsersNumeric
			// 
			this.maxUsersNumeric.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.maxUsersNumeric.Location = new System.Drawing.Point(128, 64);
			this.maxUsersNumeric.Name = "maxUsersNumeric";
			this.maxUsersNumeric.Size = new System.Drawing.Size(194, 20);
			this.maxUsersNumeric.TabIndex = 3;
			this.maxUsersNumeric.Value = new System.Decimal(new int[] {
																		  25,
																		  0,
																		  0,
																		  0});
			// 
			// label_MaxUsers
			// 
			this.label_MaxUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_MaxUsers.Location = new System.Drawing.Point(8, 64);
			this.label_MaxUsers.Name = "label_MaxUsers";
			this.label_MaxUsers.Size = new System.Drawing.Size(112, 20);
			this.label_MaxUsers.TabIndex = 2;
			this.label_MaxUsers.Text = "Maximum Users";
			this.label_MaxUsers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// roomNameTextBox
			// 
			this.roomNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.roomNameTextBox.Location = new System.Drawing.Point(128, 16);
			this.roomNameTextBox.Name = "roomNameTextBox";
			this.roomNameTextBox.Size = new System.Drawing.Size(194, 20);
			this.roomNameTextBox.TabIndex = 1;
			this.roomNameTextBox.Text = "< room name >";
			// 
			// label_RoomName
			// 
			this.label_RoomName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_RoomName.Location = new System.Drawing.Point(8, 16);
			this.label_RoomName.Name = "label_RoomName";
			this.label_RoomName.Size = new System.Drawing.Size(112, 20);
			this.label_RoomName.TabIndex = 0;
			this.label_RoomName.Text = "Room Name:";
			this.label_RoomName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// CommitButton
			// 
			this.CommitButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.CommitButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.CommitButton.Location = new System.Drawing.Point(103, 0);
			this.CommitButton.Name = "CommitButton";
			this.CommitButton.Size = new System.Drawing.Size(152, 24);
			this.CommitButton.TabIndex = 4;
			this.CommitButton.Text = "Save Changes and Close";
			this.CommitButton.Click += new System.EventHandler(this.CommitButton_Click);
			// 
			// CloseButton
			// 
			this.CloseButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.CloseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.CloseButton.Location = new System.Drawing.Point(255, 0);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(75, 24);
			this.CloseButton.TabIndex = 0;
			this.CloseButton.Text = "Close";
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// ChatRoomProperties
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.ClientSize = new System.Drawing.Size(330, 152);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox_ChatRoomProperties,
																		  this.panel1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ChatRoomProperties";
			this.Text = "Chat Room";
			this.Closed += new System.EventHandler(this.ChatRoomProperties_Closed);
			this.panel1.ResumeLayout(false);
			this.groupBox_ChatRoomProperties.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.maxUsersNumeric)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		private void button1_Click(object sender, System.EventArgs e)
		{
			addSFilterWord();
		}

		
		private void addSFilterWord()
		{
			if(!sFilterAddTextBox.Text.Equals(""))
			{
				if(!sFilterListBox.Items.Contains(sFilterAddTextBox.Text))
					sFilterListBox.Items.Add(sFilterAddTextBox.Text);
				else
					MessageBox.Show("This Filter already contains the word: "+sFilterAddTextBox.Text);
			}
			else
				MessageBox.Show("A valid entry must first be entered in the text field");
		}

		private void sFilterAddTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == 13)
				addSFilterWord();
		}
		private void CloseButton_Click(object sender, System.EventArgs e)
		{
			// Closing raises Closed, which selects the main window again.
			this.Close();
		}
        /// <summary>
        /// Does a linear, case-sensitive scan of the main window's rooms, comparing each ClientKey
        /// with the text. A null list counts as unused. For example, with the key "PLobby" present,
        /// "Lobby" returns true and "PLobby" returns false.
        /// </summary>
        private bool isUnusedRoomKey(string text)
        {
            if (myParent.M_MainWindow.MyChatRooms != null) {
                for (int i = 0; i < myParent.M_MainWindow.MyChatRooms.Length; i++) {
                    if(myParent.M_MainWindow.MyChatRooms[i].ClientKey.Equals(text))
                        return false;
                }
            }
            return true;
        }
		
		private void CommitButton_Click(object sender, System.EventArgs e)
		{

			// Make sure all required user fields are filled out
            bool doProceed = true;
            // Trim rejects a name made only of whitespace, and the designer placeholder also
            // counts as empty. Only the check is trimmed; later steps use the untrimmed text.
            if(roomNameTextBox.Text.Trim().Equals(String.Empty) || roomNameTextBox.Text.Trim().Equals("< room name >"))
                doProceed = false;
			if(comboBox_TimeZone.SelectedIndex == -1)
				doProceed = false;

			if (!doProceed)
			{
				MessageBox.Show("Please make sure you have entered a room name and selected a Time Zone", "Error");
				return;
			}

			// The filter sent is always a single empty word in both branches.
			string[] sFilterWords = new string[1];
			sFilterWords[0] = "";

			if(isNew)
			{
                // The first check uses the bare name and the second uses code plus name. For
                // example, "Lobby" under Pacific is checked as "Lobby" and then as "PLobby".
                if (isUnusedRoomKey(roomNameTextBox.Text))
                {
                    ChatSrv.chatRoom newRoom;
                    string roomCode;
                    // Reverses the constructor's code mapping; any other text falls to the default
                    // code "A".
                    switch (comboBox_TimeZone.SelectedItem.ToString())
                    {
                        case "All":
                            roomCode = "X";
                            break;
                        case "Pacific":
                            roomCode = "P";
                            break;
                        case "Central":
                            roomCode = "C";
                            break;
                        case "Mountain":
                            roomCode = "M";
                            break;
                        case "East":
                            roomCode = "E";
                            break;
                        case "Undefined":
                            roomCode = "undefined";
                            break;
                        default:
                            roomCode = "A";
                            break;
                    }

                    // The room name is the code followed by the display name, so Central with
                    // "Lobby" gives "CLobby", and ClientKey copies that.
                    newRoom = new ChatSrv.chatRoom(roomCode + roomNameTextBox.Text, roomTypeComboBox.Text, Convert.ToInt32(maxUsersNumeric.Value), true, sFilterWords);

                    // custom room stuff
                    newRoom.ClientKey = newRoom.RoomName;
                    newRoom.RoomTimeZone = roomCode;
                    newRoom.DisplayName = roomNameTextBox.Text;
                    // The type is always "Public" here, whatever the hidden type combo holds.
                    newRoom.RoomType = "Public";
                    newRoom.MaxUsers = Convert.ToInt32(maxUsersNumeric.Value);
                    newRoom.RoomMaySpawn = true;
                    newRoom.SFilter = new ChatSrv.stringFilter(sFilterWords);
                    newRoom.UserCreated = false;



                    // Send the new room info to the server, unless a room has its key (the
                    // time-zone code and the name) already
                    if (isUnusedRoomKey(newRoom.ClientKey))
                        myParent.m_CurrentUser.M_Client.createNewRoom(newRoom);
                    else
                        MessageBox.Show("You may not create a new chat room with the same name as another existing chatroom");
                } else
                    MessageBox.Show("You may not create a new chat room with the same name as another existing chatroom");
			}
			else
			{
				// check to see what the current time zone is
				
				string roomCode;
				
				switch (comboBox_TimeZone.SelectedItem.ToString())
				{
					case "All":
						roomCode = "X";
						break;
					case "Pacific":
						roomCode = "P";
						break;
					case "Central":
						roomCode = "C";
						break;
					case "Mountain":
						roomCode = "M";
						break;
					case "East":
						roomCode = "E";
						break;
					case "Undefined":
						roomCode = "undefined";
						break;
					default:
						roomCode = "A";
						break;
				}

				// Only these fields change; RoomName and ClientKey keep their old values, so the
				// key keeps the old code even when the time zone changes.
				originalRoom.RoomTimeZone = roomCode;
				originalRoom.DisplayName = roomNameTextBox.Text;
				originalRoom.RoomType = roomTypeComboBox.Text;
				originalRoom.MaxUsers = Convert.ToInt32(maxUsersNumeric.Value);
				originalRoom.RoomMaySpawn = true;
				originalRoom.SFilter = new ChatSrv.stringFilter(sFilterWords);
				originalRoom.UserCreated = false;

				// Send the changed room info to the server
				myParent.m_CurrentUser.M_Client.modifyRoom(originalRoom);
			}

			// Runs after both branches, so the form closes even when a duplicate name was refused
			// with a message.
			this.Close();
		}

		private void ChatRoomProperties_Closed(object sender, System.EventArgs e)
		{
			// Returns focus to the main window whichever way the dialog was closed.
			myParent.M_MainWindow.Select();
		}
	}
}
