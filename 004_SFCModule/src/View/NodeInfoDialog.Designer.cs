using System;
using System.Drawing;
using System.Windows.Forms;
namespace SFCModule.View
{
	partial class NodeInfoDialog
	{
		/// <summary>
		/// 设计器变量.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Label m_type;
		private TextBox m_nodeNum;
		
		/// <summary>
		/// 清理所有正在使用的资源.
		/// </summary>
		/// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要修改
		/// 使用代码编辑器修改此方法的内容.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_type = new System.Windows.Forms.Label();
			this.m_nodeNum = new System.Windows.Forms.TextBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// m_type
			// 
			this.m_type.BackColor = System.Drawing.Color.White;
			this.m_type.Location = new System.Drawing.Point(0, 0);
			this.m_type.Margin = new System.Windows.Forms.Padding(0);
			this.m_type.Name = "m_type";
			this.m_type.Size = new System.Drawing.Size(14, 14);
			this.m_type.TabIndex = 0;
			this.m_type.Text = "S";
			// 
			// m_nodeNum
			// 
			this.m_nodeNum.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_nodeNum.Location = new System.Drawing.Point(9, 0);
			this.m_nodeNum.Margin = new System.Windows.Forms.Padding(0);
			this.m_nodeNum.MaxLength = 5;
			this.m_nodeNum.Name = "m_nodeNum";
			this.m_nodeNum.Size = new System.Drawing.Size(35, 14);
			this.m_nodeNum.TabIndex = 1;
			this.m_nodeNum.Text = "0";
			this.m_nodeNum.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.inputNodeNum);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 5000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// NodeInfoDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(45, 15);
			this.Controls.Add(this.m_nodeNum);
			this.Controls.Add(this.m_type);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(45, 15);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(45, 15);
			this.Name = "NodeInfoDialog";
			this.ShowInTaskbar = false;
			this.Text = "节点信息设置";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NodeInfoDialog_FormClosing);
			this.Load += new System.EventHandler(this.NodeInfoDialog_Load);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.NodeInfoDialog_MouseUp);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.Windows.Forms.Timer timer1;
	}
}
