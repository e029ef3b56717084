using System.ComponentModel;
namespace PGPI4053_Control
{
	partial class Form1
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.panel_controls = new System.Windows.Forms.Panel();
			this.groupBox_Connection = new System.Windows.Forms.GroupBox();
			this.label_Error = new System.Windows.Forms.Label();
			this.button_Disconnect = new System.Windows.Forms.Button();
			this.button_Connect = new System.Windows.Forms.Button();
			this.comboBox_PORTs = new System.Windows.Forms.ComboBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.panel_controls.SuspendLayout();
			this.groupBox_Connection.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel_controls
			// 
			this.panel_controls.AutoSize = true;
			this.panel_controls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel_controls.Controls.Add(this.groupBox_Connection);
			this.panel_controls.Location = new System.Drawing.Point(2, 2);
			this.panel_controls.Name = "panel_controls";
			this.panel_controls.Size = new System.Drawing.Size(298, 70);
			this.panel_controls.TabIndex = 0;
			// 
			// groupBox_Connection
			// 
			this.groupBox_Connection.Controls.Add(this.label_Error);
			this.groupBox_Connection.Controls.Add(this.button_Disconnect);
			this.groupBox_Connection.Controls.Add(this.button_Connect);
			this.groupBox_Connection.Controls.Add(this.comboBox_PORTs);
			this.groupBox_Connection.Location = new System.Drawing.Point(3, 3);
			this.groupBox_Connection.Name = "groupBox_Connection";
			this.groupBox_Connection.Size = new System.Drawing.Size(292, 64);
			this.groupBox_Connection.TabIndex = 5;
			this.groupBox_Connection.TabStop = false;
			this.groupBox_Connection.Text = "Connection";
			// 
			// label_Error
			// 
			this.label_Error.AutoSize = true;
			this.label_Error.Location = new System.Drawing.Point(7, 16);
			this.label_Error.Name = "label_Error";
			this.label_Error.Size = new System.Drawing.Size(35, 13);
			this.label_Error.TabIndex = 6;
			this.label_Error.Text = "label1";
			// 
			// button_Disconnect
			// 
			this.button_Disconnect.Location = new System.Drawing.Point(169, 36);
			this.button_Disconnect.Name = "button_Disconnect";
			this.button_Disconnect.Size = new System.Drawing.Size(75, 21);
			this.button_Disconnect.TabIndex = 4;
			this.button_Disconnect.Text = "Disconnect";
			this.button_Disconnect.UseVisualStyleBackColor = true;
			this.button_Disconnect.Click += new System.EventHandler(this.button_Disconnect_Click);
			// 
			// button_Connect
			// 
			this.button_Connect.Location = new System.Drawing.Point(88, 36);
			this.button_Connect.Name = "button_Connect";
			this.button_Connect.Size = new System.Drawing.Size(75, 21);
			this.button_Connect.TabIndex = 0;
			this.button_Connect.Text = "Connect";
			this.button_Connect.UseVisualStyleBackColor = true;
			this.button_Connect.Click += new System.EventHandler(this.button_Connect_Click);
			// 
			// comboBox_PORTs
			// 
			this.comboBox_PORTs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_PORTs.FormattingEnabled = true;
			this.comboBox_PORTs.Location = new System.Drawing.Point(7, 37);
			this.comboBox_PORTs.Name = "comboBox_PORTs";
			this.comboBox_PORTs.Size = new System.Drawing.Size(75, 21);
			this.comboBox_PORTs.TabIndex = 2;
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 5;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(617, 385);
			this.Controls.Add(this.panel_controls);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "Form1";
			this.Text = "PGPI-4054 Control";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.panel_controls.ResumeLayout(false);
			this.groupBox_Connection.ResumeLayout(false);
			this.groupBox_Connection.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.Panel panel_controls;
		private System.Windows.Forms.Button button_Disconnect;
		private System.Windows.Forms.Button button_Connect;
		private System.Windows.Forms.ComboBox comboBox_PORTs;
		private System.Windows.Forms.GroupBox groupBox_Connection;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label label_Error;
	}
}
