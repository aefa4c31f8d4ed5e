/*
 * A WinForms Timer, added to a component container, that also carries one NavigationHistoryItem
 * read and set through NavigationItem.
 */
using System.ComponentModel;

using System.Windows.Forms;

namespace Devart.Shell.Controls
{
	class NavigationTimer : Timer
	{
		private NavigationHistoryItem	navigationItem;
		
		public NavigationTimer(IContainer container) 
			: base(container)
		{
		}
		
		public NavigationHistoryItem NavigationItem
		{
			get
			{
				return navigationItem;
			}
			set
			{
				navigationItem = value;
			}
		}
	}
}
