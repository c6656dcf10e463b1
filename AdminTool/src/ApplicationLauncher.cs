/*
 * Entry point: builds the manager and runs its login page as the main Windows Forms form.
 */
using System;

namespace AdminTool
{
	public class ApplicationLauncher
	{
		public ApplicationLauncher()
		{
		}

		[STAThread]
		static void Main() 
		{
			AdminToolManager manager = new AdminToolManager();
			System.Windows.Forms.Application.Run(manager.M_LoginPage);
		}

	}
}
