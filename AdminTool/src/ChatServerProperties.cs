using System;
using System.Windows.Forms;

namespace AdminTool
{
	/// <summary>
	/// Window for the chat server's settings. Nothing opens it yet, so it holds only its constructor.
	/// </summary>
	public class ChatServerProperties : System.Windows.Forms.Form
	{
		AdminToolManager myParent;

		public ChatServerProperties(AdminToolManager parent)
		{
			myParent = parent;
		}
	}
}
