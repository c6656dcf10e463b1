/*
 * Collects a user name and a masked password and, on Login or Enter (the form's AcceptButton),
 * passes them to the authentication web service. A non-empty producer id is handed to the shared
 * AdminToolManager, which then makes a session id and the main window before this form hides. A
 * failed call or an empty answer shows a message box and leaves the form open for another try.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace AdminTool
{
	/// <summary>
	/// First window: signs the admin in through the authentication web service, then opens the
	/// main window.
	/// </summary>
	public class LoginPage : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared manager that stores the producer id and owns the main window this form opens.
		/// </summary>
		private AdminToolManager myParent;

		private System.Windows.Forms.Label label_UserName;
		private System.Windows.Forms.TextBox textBox_UserName;
		private System.Windows.Forms.Label label_Password;
		private System.Windows.Forms.TextBox textBox_Password;
		private System.Windows.Forms.Button button_Login;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LoginPage(AdminToolManager parent)
		{
			myParent = parent;
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.label_UserName = new System.Windows.Forms.Label();
			this.textBox_UserName = new System.Windows.Forms.TextBox();
			this.label_Password = new System.Windows.Forms.Label();
			this.textBox_Password = new System.Windows.Forms.TextBox();
			this.button_Login = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_UserName
			// 
			this.label_UserName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_UserName.Location = new System.Drawing.Point(16, 16);
			this.label_UserName.Name = "label_UserName";
			this.label_UserName.Size = new System.Drawing.Size(80, 20);
			this.label_UserName.TabIndex = 0;
			this.label_UserName.Text = "User Name:";
			this.label_UserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox_UserName
			// 
			this.textBox_UserName.Location = new System.Drawing.Point(104, 16);
			this.textBox_UserName.Name = "textBox_UserName";
			this.textBox_UserName.Size = new System.Drawing.Size(160, 20);
			this.textBox_UserName.TabIndex = 1;
			this.textBox_UserName.Text = "";
			// 
			// label_Password
			// 
			this.label_Password.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label_Password.Location = new System.Drawing.Point(16, 48);
			this.label_Password.Name = "label_Password";
			this.label_Password.Size = new System.Drawing.Size(80, 20);
			this.label_Password.TabIndex = 2;
			this.label_Password.Text = "Password:";
			this.label_Password.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox_Password
			// 
			this.textBox_Password.Location = new System.Drawing.Point(104, 48);
			this.textBox_Password.Name = "textBox_Password";
			this.textBox_Password.PasswordChar = '*';
			this.textBox_Password.Size = new System.Drawing.Size(160, 20);
			this.textBox_Password.TabIndex = 3;
			this.textBox_Password.Text = "";
			// 
			// button_Login
			// 
			this.button_Login.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button_Login.Location = new System.Drawing.Point(152, 84);
			this.button_Login.Name = "button_Login";
			this.button_Login.Size = new System.Drawing.Size(112, 24);
			this.button_Login.TabIndex = 4;
			this.button_Login.Text = "Login";
			this.button_Login.Click += new System.EventHandler(this.button_Login_Click);
			// 
			// LoginPage
			// 
			this.AcceptButton = this.button_Login;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.ClientSize = new System.Drawing.Size(280, 124);
			this.Controls.Add(this.button_Login);
			this.Controls.Add(this.textBox_Password);
			this.Controls.Add(this.label_Password);
			this.Controls.Add(this.textBox_UserName);
			this.Controls.Add(this.label_UserName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "LoginPage";
			this.Text = "ZALRIMEX Flash Admin Tool - Login";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The web service answers the producer id of a known user and password, and an empty
		/// string otherwise.
		/// </summary>
		private void button_Login_Click(object sender, System.EventArgs e)
		{
			string producerID;
			try
			{
				// A new service proxy is made on each click, so nothing carries over between
				// attempts.
				AuthenticationWebService.FlashAdminToolAuthentication authentication = new AuthenticationWebService.FlashAdminToolAuthentication();
				producerID = authentication.AuthenticateUser(textBox_UserName.Text, textBox_Password.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unable to log in: " + ex.Message, "Error");
				return;
			}

			// A null answer counts as a failed login, just like an empty one.
			if ( (producerID == null) || producerID.Equals(string.Empty) )
			{
				MessageBox.Show("Invalid user name or password.", "Error");
				return;
			}

			// The producer id is stored before the session id and main window are made, and the
			// window is shown before this form hides.
			myParent.SetProducerId(producerID);
			myParent.CreateNewSessionId();
			myParent.createNewMainWindow();
			myParent.M_MainWindow.Show();
			// Hide rather than Close, so the form object stays alive.
			this.Hide();
		}
	}
}
