// Stand-in for Crownwood.DotNetMagic.Docking.ContentHiddenEventArgs (outside library not available): tells whether the hide came from closing the content (its close button or form).
using System;

namespace Crownwood.DotNetMagic.Docking
{
	public class ContentHiddenEventArgs : EventArgs
	{
		private readonly bool closeOnHide;

		public ContentHiddenEventArgs(bool closeOnHide)
		{
			this.closeOnHide = closeOnHide;
		}

		public bool CloseOnHide
		{
			get { return closeOnHide; }
		}
	}
}
