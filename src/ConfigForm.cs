/*
 * Edits the SMTP sender settings and the destination list, and writes them back to MainForm only
 * on OK, which then calls saveSetting; Cancel just closes. The constructor fills the controls from
 * MainForm. Add and Edit open a SendForm with a row index and this form, and that form stores its
 * result through setMailInfo, which redraws the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SimpleLogger{
	/// <summary>
	/// The settings file, setting.xml beside leftmails.xml. Password holds Encrypt.EncryptString text.
	/// </summary>
	public class Setting{
		private string _Address = "";
		private string _Smtp = "";
		/// <summary>
		/// When setting.xml is missing, a fresh Setting supplies port 25, empty strings and an
		/// empty destination list rather than null.
		/// </summary>
		private int _Port = 25;
		private bool _SSL;
		private string _Password = "";
		private List<MailInfo> _MailInfos = new List<MailInfo>();

		public string Address{
			get{ return _Address; }
			set{ _Address = value; }
		}
		public string Smtp{
			get{ return _Smtp; }
			set{ _Smtp = value; }
		}
		public int Port{
			get{ return _Port; }
			set{ _Port = value; }
		}
		public bool SSL{
			get{ return _SSL; }
			set{ _SSL = value; }
		}
		public string Password{
			get{ return _Password; }
			set{ _Password = value; }
		}
		public List<MailInfo> MailInfos{
			get{ return _MailInfos; }
			set{ _MailInfos = value; }
		}
	}

	public class ConfigForm : Form
	{
		private Label label1;
		private TextBox _AddressText;
		private Label label2;
		private TextBox _SmtpText;
		private Label label3;
		private NumericUpDown _PortNum;
		private CheckBox _SSLCheck;
		private Label label4;
		private TextBox _PasswordText;
		private ListBox _MailList;
		private Button _AddButton;
		private Button _EditButton;
		private Button _OKButton;
		private Button _CancelButton;

		private MainForm _Main;
		//決定までは複製を編集する
		private List<MailInfo> _MailInfos;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this._AddressText = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this._SmtpText = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this._PortNum = new System.Windows.Forms.NumericUpDown();
			this._SSLCheck = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this._PasswordText = new System.Windows.Forms.TextBox();
			this._MailList = new System.Windows.Forms.ListBox();
			this._AddButton = new System.Windows.Forms.Button();
			this._EditButton = new System.Windows.Forms.Button();
			this._OKButton = new System.Windows.Forms.Button();
			this._CancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._PortNum)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(2, 8);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "送信元アドレス";
			// 
			// _AddressText
			// 
			this._AddressText.Location = new System.Drawing.Point(90, 5);
			this._AddressText.Name = "_AddressText";
			this._AddressText.Size = new System.Drawing.Size(175, 19);
			this._AddressText.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(2, 33);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "SMTPサーバー";
			// 
			// _SmtpText
			// 
			this._SmtpText.Location = new System.Drawing.Point(90, 30);
			this._SmtpText.Name = "_SmtpText";
			this._SmtpText.Size = new System.Drawing.Size(175, 19);
			this._SmtpText.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(2, 58);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "ポート";
			// 
			// _PortNum
			// 
			this._PortNum.Location = new System.Drawing.Point(90, 55);
			this._PortNum.Maximum = new decimal(new int[] {65535, 0, 0, 0});
			this._PortNum.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this._PortNum.Name = "_PortNum";
			this._PortNum.Size = new System.Drawing.Size(70, 19);
			this._PortNum.TabIndex = 5;
			this._PortNum.Value = new decimal(new int[] {25, 0, 0, 0});
			// 
			// _SSLCheck
			// 
			this._SSLCheck.AutoSize = true;
			this._SSLCheck.Location = new System.Drawing.Point(170, 56);
			this._SSLCheck.Name = "_SSLCheck";
			this._SSLCheck.TabIndex = 6;
			this._SSLCheck.Text = "SSL";
			this._SSLCheck.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(2, 83);
			this.label4.Name = "label4";
			this.label4.TabIndex = 7;
			this.label4.Text = "パスワード";
			// 
			// _PasswordText
			// 
			this._PasswordText.Location = new System.Drawing.Point(90, 80);
			this._PasswordText.Name = "_PasswordText";
			this._PasswordText.Size = new System.Drawing.Size(175, 19);
			this._PasswordText.TabIndex = 8;
			this._PasswordText.UseSystemPasswordChar = true;
			// 
			// _MailList
			// 
			this._MailList.Location = new System.Drawing.Point(2, 107);
			this._MailList.Name = "_MailList";
			this._MailList.Size = new System.Drawing.Size(263, 100);
			this._MailList.TabIndex = 9;
			this._MailList.DoubleClick += new System.EventHandler(this._EditButton_Click);
			// 
			// _AddButton
			// 
			this._AddButton.Location = new System.Drawing.Point(2, 213);
			this._AddButton.Name = "_AddButton";
			this._AddButton.Size = new System.Drawing.Size(79, 27);
			this._AddButton.TabIndex = 10;
			this._AddButton.Text = "追加";
			this._AddButton.UseVisualStyleBackColor = true;
			this._AddButton.Click += new System.EventHandler(this._AddButton_Click);
			// 
			// _EditButton
			// 
			this._EditButton.Location = new System.Drawing.Point(87, 213);
			this._EditButton.Name = "_EditButton";
			this._EditButton.Size = new System.Drawing.Size(79, 27);
			this._EditButton.TabIndex = 11;
			this._EditButton.Text = "編集";
			this._EditButton.UseVisualStyleBackColor = true;
			this._EditButton.Click += new System.EventHandler(this._EditButton_Click);
			// 
			// _OKButton
			// 
			this._OKButton.Location = new System.Drawing.Point(101, 250);
			this._OKButton.Name = "_OKButton";
			this._OKButton.Size = new System.Drawing.Size(79, 27);
			this._OKButton.TabIndex = 12;
			this._OKButton.Text = "決定";
			this._OKButton.UseVisualStyleBackColor = true;
			this._OKButton.Click += new System.EventHandler(this._OKButton_Click);
			// 
			// _CancelButton
			// 
			this._CancelButton.Location = new System.Drawing.Point(186, 250);
			this._CancelButton.Name = "_CancelButton";
			this._CancelButton.Size = new System.Drawing.Size(79, 27);
			this._CancelButton.TabIndex = 13;
			this._CancelButton.Text = "キャンセル";
			this._CancelButton.UseVisualStyleBackColor = true;
			this._CancelButton.Click += new System.EventHandler(this._CancelButton_Click);
			// 
			// ConfigForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(267, 282);
			this.Controls.Add(this._CancelButton);
			this.Controls.Add(this._OKButton);
			this.Controls.Add(this._EditButton);
			this.Controls.Add(this._AddButton);
			this.Controls.Add(this._MailList);
			this.Controls.Add(this._PasswordText);
			this.Controls.Add(this.label4);
			this.Controls.Add(this._SSLCheck);
			this.Controls.Add(this._PortNum);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._SmtpText);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._AddressText);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ConfigForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "設定";
			((System.ComponentModel.ISupportInitialize)(this._PortNum)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public ConfigForm(MainForm main){
			InitializeComponent();
			_Main = main;
			_AddressText.Text = main.MailManager.Address;
			_SmtpText.Text = main.MailManager.Smtp;
			// NumericUpDown throws if the stored port lies outside its range of 1 to 65535.
			_PortNum.Value = main.MailManager.Port;
			_SSLCheck.Checked = main.MailManager.SSL;
			_PasswordText.Text = main.MailManager.Password;
			_MailInfos = new List<MailInfo>(main.MailInfos);
			updateList();
		}

		/// <summary>
		/// Called by SendForm on OK. An index equal to the count appends.
		/// </summary>
		public void setMailInfo(int index,MailInfo info){
			// For example, with two entries Add passes index 2, so the entry is appended; editing
			// row 1 passes 1, so that entry is replaced.
			if(index < _MailInfos.Count){
				_MailInfos[index] = info;
			}else{
				_MailInfos.Add(info);
			}
			updateList();
		}

		/// <summary>
		/// Rows follow the order of _MailInfos, so the selected row index is also the list index
		/// that Edit uses.
		/// </summary>
		private void updateList(){
			_MailList.Items.Clear();
			foreach(MailInfo info in _MailInfos){
				_MailList.Items.Add(info.getAddress());
			}
		}

		private void openSendForm(int index,MailInfo info){
			SendForm form = new SendForm();
			form.setServiceList(index, MainForm.Services, info, this);
			form.Show(this);
		}

		private void _AddButton_Click(object sender, EventArgs e){
			openSendForm(_MailInfos.Count, new MailInfo());
		}

		private void _EditButton_Click(object sender, EventArgs e){
			// SelectedIndex is -1 when nothing is selected, so a click or double-click with no
			// selection does nothing.
			int index = _MailList.SelectedIndex;
			if(index >= 0)openSendForm(index, _MailInfos[index]);
		}

		private void _OKButton_Click(object sender, EventArgs e){
			_Main.MailManager.Address = _AddressText.Text;
			_Main.MailManager.Smtp = _SmtpText.Text;
			_Main.MailManager.Port = (int)_PortNum.Value;
			_Main.MailManager.SSL = _SSLCheck.Checked;
			_Main.MailManager.Password = _PasswordText.Text;
			// Hands over the working list itself. saveSetting must come after every field is
			// assigned so that the file gets the new values.
			_Main.MailInfos = _MailInfos;
			_Main.saveSetting();
			this.Close();
		}

		private void _CancelButton_Click(object sender, EventArgs e){
			this.Close();
		}
	}
}
