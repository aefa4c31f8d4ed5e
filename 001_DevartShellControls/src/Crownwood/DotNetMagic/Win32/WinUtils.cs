/*
 * Sets the floating-point control word through the C runtime's _controlfp, and swallows any
 * exception the call raises so callers never see it.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Win32
{
  internal class WinUtils
	{
    [DllImport("msvcrt.dll")]
    private static extern int _controlfp(int IN_New, int IN_Mask);
		
		public static void FixFPU() 
		{
			try
			{
				InternalFixFPU(); 
		}
			catch
			{
			}
		}

		private static void InternalFixFPU() 
		{
			_controlfp(0x0008001f, 0x00000010); 
		}
	}
}
