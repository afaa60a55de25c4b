/*
 * Builds a demo form: a fixed animal tree whose notes give each node's child count, and two
 * buttons that copy the tree's state string into a text box and restore the tree from whatever the
 * box holds.
 */
using System;
using System.Windows.Forms;
using Pritatia.Components.Stubs;

namespace Pritatia.Components.Example
{
	//a TreeViewPlus that notes each node's child count, with its state string got and restored
	public class ExampleForm : Form
	{
		private TreeViewPlus tree = new TreeViewPlus();
		private TextBox stateBox = new TextBox();

		public ExampleForm()
		{
			TreeNode root = this.tree.Nodes.Add("Animals");
			TreeNode mammals = root.Nodes.Add("Mammals");
			mammals.Nodes.Add("Cat");
			mammals.Nodes.Add("Dog");
			root.Nodes.Add("Birds").Nodes.Add("Owl");
			root.Nodes.Add("Fish");
			this.tree.GetNodeInfo += delegate(TreeNode node) { return node.Nodes.Count + " children"; };
			//on Mono nothing sends the tree NM_CUSTOMDRAW, so the stand-in does
			if(Type.GetType("Mono.Runtime")!=null)
				CommonControlsCustomDraw.Attach(this.tree);

			Button getState = new Button();
			getState.Text = "Get state";
			getState.Click += delegate { this.stateBox.Text = this.tree.GetState(); };
			Button restoreState = new Button();
			restoreState.Text = "Restore state";
			restoreState.Click += delegate { this.tree.RestoreState(this.stateBox.Text); };

			this.tree.Dock = DockStyle.Fill;
			this.stateBox.Dock = getState.Dock = restoreState.Dock = DockStyle.Bottom;
			// Docking runs from the last control added, so restoreState sits lowest with getState
			// and stateBox stacked above it, and the tree, added first, fills the rest.
			this.Controls.AddRange(new Control[] { this.tree, this.stateBox, getState, restoreState });
			this.Text = "TreeViewPlus";
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new ExampleForm());
		}
	}
}
