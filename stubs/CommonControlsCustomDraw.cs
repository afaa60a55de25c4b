// Stand-in for the Win32 common controls' custom draw, which Mono's managed TreeView does not send:
// after each paint of a tree it sends the tree the reflected NM_CUSTOMDRAW (OCM_NOTIFY), first for
// the pre-paint stage, then for the item pre-paint of each visible node, laid out as Win32 lays it out.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Pritatia.Components.Stubs
{
	public class CommonControlsCustomDraw : Control
	{
		private const int
			OCM_NOTIFY = 0x2000 + 0x004E,
			NM_CUSTOMDRAW = -12,
			CDDS_PREPAINT = 0x1,
			CDDS_ITEMPREPAINT = 0x10000 + 0x1;

		//NMHDR and NMCUSTOMDRAW as commctrl.h declares them
		[StructLayout(LayoutKind.Sequential)]
		private struct NMHDR
		{
			public IntPtr hwndFrom;
			public UIntPtr idFrom;
			public uint code;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct NMCUSTOMDRAW
		{
			public NMHDR hdr;
			public uint dwDrawStage;
			public IntPtr hdc;
			public int left, top, right, bottom;
			public UIntPtr dwItemSpec;
			public uint uItemState;
			public IntPtr lItemlParam;
		}

		//after each paint, once it is on screen, send the tree its custom draw notifications
		public static void Attach(TreeView tree)
		{
			tree.Paint += delegate
			{
				tree.BeginInvoke((MethodInvoker) delegate
				{
					Notify(tree, CDDS_PREPAINT, 0, tree.ClientSize.Height);
					for(TreeNode node = tree.TopNode; node!=null && node.Bounds.Top<tree.ClientSize.Height; node = node.NextVisibleNode)
						Notify(tree, CDDS_ITEMPREPAINT, node.Bounds.Top, node.Bounds.Bottom);
				});
			};
		}

		private static void Notify(TreeView tree, int stage, int top, int bottom)
		{
			NMCUSTOMDRAW nmcd = new NMCUSTOMDRAW();
			nmcd.hdr.hwndFrom = tree.Handle;
			nmcd.hdr.code = unchecked((uint) NM_CUSTOMDRAW);
			nmcd.dwDrawStage = (uint) stage;
			nmcd.top = top;
			nmcd.right = tree.ClientSize.Width;
			nmcd.bottom = bottom;

			IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NMCUSTOMDRAW)));
			try
			{
				Marshal.StructureToPtr(nmcd, lParam, false);
				Message m = Message.Create(tree.Handle, OCM_NOTIFY, IntPtr.Zero, lParam);
				ReflectMessage(tree.Handle, ref m);
			}
			finally
			{
				Marshal.FreeHGlobal(lParam);
			}
		}
	}
}
