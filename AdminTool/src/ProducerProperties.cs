using System;
using System.Windows.Forms;

namespace AdminTool
{
	/// <summary>
	/// Window for a producer's settings. Nothing opens it yet, so it holds only its constructor.
	/// </summary>
	public class ProducerProperties : System.Windows.Forms.Form
	{
		AdminToolManager myParent;

		public ProducerProperties(AdminToolManager parent)
		{
			myParent = parent;
		}
	}
}
