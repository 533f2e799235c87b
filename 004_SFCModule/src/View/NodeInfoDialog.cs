/*
 * A tiny borderless form shows a node's type letter and lets the user type the node's number. It
 * takes the mouse capture through user32 so that a click outside the form still reaches it and
 * closes it. Pressing Enter or releasing the mouse outside the bounds closes it with DialogResult
 * OK. The timer takes the capture back every five seconds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SFCModule.View
{
	/// <summary>
	/// 节点编号输入对话框
	/// </summary>
	public partial class NodeInfoDialog : System.Windows.Forms.Form
	{
		// 由于没有启用鼠标捕获导致的问题
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool ReleaseCapture();
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SetCapture(IntPtr h);
		
		private int m_num;
		
		private string m_nodeType {
			set {
				if (value == "S" || value == "J")
					m_type.Text = value;
			}
		}
		public int NodeNum	{
			get	{
				int num;
				// Text that does not parse, such as an empty box, falls back to the number given
				// to the constructor.
				if(int.TryParse(m_nodeNum.Text, out num))
					return num;
				else return m_num;
			}
			private set	{
				m_nodeNum.Text = value.ToString();
			}
		}

		
		void inputNodeNum(object sender, KeyPressEventArgs e) {
			SetCapture(Handle);
			// Only digits and backspace (8) reach the box; Enter closes the dialog and every other
			// key is dropped.
			if ((!Char.IsNumber(e.KeyChar)) && (e.KeyChar != 8)) {
				if (e.KeyChar == '\r') {
					closeMyself();
				}

				e.Handled = true;
			}
		}
		
		public NodeInfoDialog(string type, int num)	{
			InitializeComponent();
			m_nodeType = type;
			NodeNum = num;
			m_num = num;
			m_nodeNum.Focus();
		}
		
		void NodeInfoDialog_Load(object sender, EventArgs e)
		{
			SetCapture(Handle);
		}

		void NodeInfoDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			ReleaseCapture();
		}

		void NodeInfoDialog_MouseUp(object sender, MouseEventArgs e) {
			Point m = PointToScreen(e.Location);
			if (Bounds.Contains(m) == false) {
				closeMyself();
			}
		}
		
		/// <summary>
		/// 关闭当前对话框
		/// </summary>
		void closeMyself(){
			timer1.Enabled = false;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
		void timer1_Tick(object sender, EventArgs e) {
			ReleaseCapture();
			SetCapture(Handle);
		}
	}
}
