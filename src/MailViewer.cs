/*
 * Shows the manager's waiting mails as recipient and title rows, with a checkbox bound to its
 * Enable flag. The form registers itself as the manager's Viewer when it is built, and FormClosed
 * clears that link.
 */
using System;
using System.Windows.Forms;

namespace SimpleLogger{
	/// <summary>
	/// The mail outbox: lists the waiting mails while open and switches sending on and off.
	/// </summary>
	public class MailViewer : Form
	{
		private ListView _MailList;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private CheckBox _EnableCheck;

		private MailManager _Manager;

		private void InitializeComponent()
		{
			this._MailList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this._EnableCheck = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// _MailList
			// 
			this._MailList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._MailList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this._MailList.FullRowSelect = true;
			this._MailList.Location = new System.Drawing.Point(2, 2);
			this._MailList.Name = "_MailList";
			this._MailList.Size = new System.Drawing.Size(380, 200);
			this._MailList.TabIndex = 0;
			this._MailList.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "宛先";
			this.columnHeader1.Width = 150;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "タイトル";
			this.columnHeader2.Width = 220;
			// 
			// _EnableCheck
			// 
			this._EnableCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._EnableCheck.AutoSize = true;
			this._EnableCheck.Location = new System.Drawing.Point(4, 208);
			this._EnableCheck.Name = "_EnableCheck";
			this._EnableCheck.TabIndex = 1;
			this._EnableCheck.Text = "メール送信を有効にする";
			this._EnableCheck.UseVisualStyleBackColor = true;
			this._EnableCheck.CheckedChanged += new System.EventHandler(this._EnableCheck_CheckedChanged);
			// 
			// MailViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 232);
			this.Controls.Add(this._EnableCheck);
			this.Controls.Add(this._MailList);
			this.Name = "MailViewer";
			this.Text = "メール送信箱";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MailViewer_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public MailViewer(MailManager manager){
			InitializeComponent();
			_Manager = manager;
			_Manager.Viewer = this;
			updateList();
		}

		public void updateList(){
			// Setting Checked raises CheckedChanged, which writes the same value back into Enable.
			_EnableCheck.Checked = _Manager.Enable;
			_MailList.Items.Clear();
			foreach(Mail mail in _Manager.MailStack){
				_MailList.Items.Add(new ListViewItem(new string[]{ mail.SendTo, mail.Title }));
			}
		}

		private void _EnableCheck_CheckedChanged(object sender, EventArgs e){
			_Manager.Enable = _EnableCheck.Checked;
		}

		private void MailViewer_FormClosed(object sender, FormClosedEventArgs e){
			_Manager.Viewer = null;
		}
	}
}
