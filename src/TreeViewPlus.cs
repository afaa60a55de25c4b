using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Pritatia.Components
{
	#region Support types

	public delegate string GetNodeInfoDelegate(TreeNode node);

	[StructLayout(LayoutKind.Sequential)]
	internal struct NMHDR
	{
		public IntPtr hwndFrom;
		public IntPtr idfrom;
		public int code;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct NMCUSTOMDRAW
	{
		public NMHDR hdr;
		public int dwDrawStage;
		public IntPtr hdc;
		public Rectangle rc;
		public int dwItemSpec;
		public int uItemState;
		public IntPtr lItemlParam;
	}

	#endregion
	
	public class TreeViewPlus : TreeView
	{
		#region Private data

		//regular custom draw does not work, so the reflected notification is handled
		private const int
			OCM_NOTIFY = 0x2000 + 0x004E, //OCM_BASE + WM_NOTIFY
			NM_FIRST = 0,
			NM_CUSTOMDRAW = NM_FIRST-12,
			CDDS_ITEMPREPAINT = 0x10000 + 1,
			CDRF_NOTIFYITEMDRAW = 0x0020;
	
		//used to set the common control version of the tree view
		private const int
			CCM_FIRST = 8192,
			CCM_SETVERSION = CCM_FIRST + 0x7;

		//Delegate object for client-supplied callback
		private GetNodeInfoDelegate _getNodeInfo;

		//nonzero between BeginUpdate() and EndUpdate()
		private int _updateCount = 0;
		#endregion

		//OnCreateControl() override, GetNodeInfo event, BeginUpdate() and EndUpdate() overrides,
		//WndProc() override
		#region Overrides

		public event GetNodeInfoDelegate GetNodeInfo
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this._getNodeInfo += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this._getNodeInfo -= value;
			}
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl ();

			//set the common control version to 5
			Message m = Message.Create(base.Handle, CCM_SETVERSION, new IntPtr(5), IntPtr.Zero);
			this.DefWndProc(ref m);
		}

		public new void BeginUpdate()
		{
			base.BeginUpdate ();
			_updateCount++;
		}

		public new void EndUpdate()
		{
			// Unbalanced EndUpdate calls never drive the count below zero, so notes resume after
			// the last matching call.
			if(_updateCount>0)
				--_updateCount;

			base.EndUpdate ();
		}

		protected override void WndProc(ref Message m)
		{
			// Notes are skipped while an update is open, so the callback is not called for nodes
			// that are changing.
			if(m.Msg==OCM_NOTIFY && this._getNodeInfo!=null && _updateCount==0)
			{
				NMHDR nmhdr = (NMHDR) m.GetLParam(typeof(NMHDR));
				if(nmhdr.code==NM_CUSTOMDRAW && nmhdr.hwndFrom==base.Handle)
				{
					NMCUSTOMDRAW nmc = (NMCUSTOMDRAW) m.GetLParam(typeof(NMCUSTOMDRAW));
					if(nmc.dwDrawStage==CDDS_ITEMPREPAINT)
					{
						//item pre-paint => paint OUR node info into it
						this.TreeViewPaintNodeInfo(nmc.rc);
						m.Result=IntPtr.Zero;
					}
					else
						//other stages => ask for notifications for every item
						m.Result=(IntPtr) CDRF_NOTIFYITEMDRAW;
				}
			}

			base.WndProc (ref m);
		}
		#endregion

		//TreeViewPaintNodeInfo() - ask client for node info and paint it to its right
		#region Info on the right

		//call client-supplied delegate for the node at the given item rectangle
		//and paint the returned info string to the right of the node.
		public void TreeViewPaintNodeInfo(Rectangle rc)
		{
			if(rc!=Rectangle.Empty)
			{
				// Probing one pixel inside the item rectangle finds the node that rectangle
				// belongs to.
				TreeNode node = base.GetNodeAt(rc.Location.X + 1, rc.Location.Y + 1);
				if(node!=null && !node.IsEditing)
				{
					string s = this._getNodeInfo(node);
					if(s!=null)
					{
						//find the client region
						long nodeRight = node.Bounds.X + node.Bounds.Width;
						// The note starts at the item rectangle's left edge plus the node's right
						// edge, e.g. 0 + 120 = 120.
						long rclXRight = rc.X + nodeRight;
						long rclY = rc.Y;

						Brush brBack = new SolidBrush(this.BackColor);
						Graphics g = Graphics.FromHwnd(base.Handle);
						try
						{
							// Clearing to the control's right edge wipes a longer note left by an
							// earlier paint.
							g.FillRectangle(brBack, rclXRight, rclY, base.Width - nodeRight, node.Bounds.Height);
							g.DrawString(" (" + s + ")", this.Font,
								Brushes.Blue, rclXRight, rclY, StringFormat.GenericTypographic);
						}
						finally
						{
							if(g!=null)
								g.Dispose();
							brBack.Dispose();
						}
					}
				}
			}
		}
		#endregion

		//GetState() and RestoreState()
		#region State string

		public string GetState()
		{
			StringBuilder sb = new StringBuilder();
			// Only the first root node and its subtree are recorded; later roots get no tokens.
			if(base.Nodes.Count>0)
				BuildState(base.Nodes[0], sb);
			return sb.ToString();
		}

		private void BuildState(TreeNode node, StringBuilder sb)
		{
			if(node.IsSelected)
				sb.Append('S');

			if(!node.IsExpanded)
				sb.Append('-');
			else
			{
				sb.Append('+');
				
				// Children of collapsed nodes are not written, so their expanded state is lost and
				// restore leaves them as they are.
				foreach(TreeNode child in node.Nodes)
					this.BuildState(child, sb);
			}
		}

		public void RestoreState(string state)
		{
			if(state!=null && base.Nodes.Count>0)
			{
				int stateIndex = 0;
				this.RestoreState(state, ref stateIndex, base.Nodes[0]);
				
				//Scroll the treeview to ensure that the selected node is visible
				if(base.SelectedNode!=null)
					base.SelectedNode.EnsureVisible();
			}
		}
		
		private void RestoreState(string state, ref int stateIndex, TreeNode node)
		{
			if(stateIndex<state.Length)
			{
				// Each node takes an optional 'S' then one '+' or '-'; a '+' is followed by the
				// tokens of every child in order, so "+S--" expands the root, selects its first
				// child and collapses both children.
				char c = state[stateIndex++];
				if(c=='S')
				{
					//Node is supposed to be selected => select it and get next token
					base.SelectedNode = node;
					// Reading past 'S' assumes a following token; a string ending in 'S' indexes
					// beyond its length.
					c = state[stateIndex++];
				}
				
				if(c=='-')
				{
					//Node is supposed to get collapsed,
					node.Collapse();
				}
				else if(c=='+')
				{
					//Node is supposed to get expanded and its children
					//are waited for within the next token
					node.Expand();
					// Children are walked in their current order, so a saved string only lines up
					// with a tree of the same shape; extra or missing nodes shift every later
					// token.
					foreach(TreeNode child in node.Nodes)
						this.RestoreState(state, ref stateIndex, child);
				}
			}
		}
		#endregion
	}
}
