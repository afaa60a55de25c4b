using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pritatia.Components.Stubs;
using Xunit;

namespace Pritatia.Components.Tests
{
	//one class, so that xunit runs the forms one at a time
	public class TreeViewPlusTests : IDisposable
	{
		private Form form = new Form();
		private TreeViewPlus tree = new TreeViewPlus();
		private TreeNode root, a, a1, b;
		private List<string> asked = new List<string>();

		public TreeViewPlusTests()
		{
			this.root = this.tree.Nodes.Add("root");
			this.a = this.root.Nodes.Add("a");
			this.a1 = this.a.Nodes.Add("a1");
			this.a1.Nodes.Add("x");
			this.b = this.root.Nodes.Add("b");
			this.b.Nodes.Add("b1");
			this.tree.Dock = DockStyle.Fill;
			this.form.Controls.Add(this.tree);
			CommonControlsCustomDraw.Attach(this.tree);
			this.form.Show();
		}

		public void Dispose()
		{
			this.form.Dispose();
		}

		private void Paint()
		{
			Application.DoEvents();
			this.asked.Clear();
			this.tree.Refresh();
			Application.DoEvents();
		}

		[Fact]
		public void StateStringRestoresAndReadsBack()
		{
			this.tree.RestoreState("++S+--");
			Assert.Equal("++S+--", this.tree.GetState());
			Assert.Same(this.a1, this.tree.SelectedNode);
			Assert.True(this.a1.IsExpanded);
			Assert.False(this.b.IsExpanded);

			//collapsing a moves the selection to it, and a1's tokens go
			this.a.Collapse();
			Assert.Equal("+S--", this.tree.GetState());
			this.tree.RestoreState(null);
			Assert.Equal("+S--", this.tree.GetState());
			Assert.Equal("", new TreeViewPlus().GetState());
		}

		[Fact]
		public void NotesAreAskedForEachVisibleNodeAndPaintedInBlue()
		{
			this.tree.GetNodeInfo += delegate(TreeNode node) { this.asked.Add(node.Text); return node==this.b ? null : "note"; };
			this.tree.RestoreState("S++--");
			this.Paint();
			// x is hidden under the collapsed a1, so it is never asked; b is asked, but its null
			// note leaves no blue in its row.
			Assert.Equal(new[] { "root", "a", "a1", "b" }, this.asked);
			Assert.True(this.BluePixels(this.a) > 0);
			Assert.Equal(0, this.BluePixels(this.b));

			this.tree.BeginUpdate();
			this.Paint();
			Assert.Empty(this.asked);
			this.tree.EndUpdate();
			// The second EndUpdate, with no BeginUpdate left to match, still lets notes be asked.
			this.tree.EndUpdate();
			this.Paint();
			Assert.NotEmpty(this.asked);
		}

		//blue pixels on screen in the node's row, right of the node
		private int BluePixels(TreeNode node)
		{
			// CopyFromScreen reads real screen pixels, so the 60-pixel strip right of the node's
			// bounds is turned into screen coordinates.
			Rectangle row = this.tree.RectangleToScreen(new Rectangle(node.Bounds.Right, node.Bounds.Top, 60, node.Bounds.Height));
			int count = 0;
			using(Bitmap shot = new Bitmap(row.Width, row.Height))
			{
				using(Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(row.Location, Point.Empty, row.Size);
				for(int x = 0; x<row.Width; x++)
					for(int y = 0; y<row.Height; y++)
					{
						Color c = shot.GetPixel(x, y);
						// High blue with low red leaves out a white background and black text.
						if(c.B>200 && c.R<150)
							count++;
					}
			}
			return count;
		}
	}
}
