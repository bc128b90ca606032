/*
 * Dialog that edits one MailInfo. setServiceList copies the address, footer, two flags and one
 * checked row per service name into the controls. The OK handler builds a new MailInfo from them
 * and passes it to the ConfigForm with the saved index. setServiceList must run before OK is
 * pressed, since it sets the parent, index and row count that the handler reads. Both buttons
 * dispose the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SimpleLogger{
	public class SendForm : Form
	{
		private IContainer components;
		private TextBox _AddressText;
		private Label label1;
		private ListView _ServiceList;
		private Button _OKButton;
		private Button _CancelButton;
		private ColumnHeader columnHeader1;
		private Label label2;
		private TextBox _TitleText;
		private CheckBox _CheckInclude;
		private CheckBox _CheckIncFunc;

		private int _Index;
		/// <summary>
		/// Number of service rows, and so the number of enable bits written back.
		/// </summary>
		private int _sNum;
		private ConfigForm _Parent;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null){
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._AddressText = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this._ServiceList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this._OKButton = new System.Windows.Forms.Button();
			this._CancelButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this._TitleText = new System.Windows.Forms.TextBox();
			this._CheckInclude = new System.Windows.Forms.CheckBox();
			this._CheckIncFunc = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// _AddressText
			// 
			this._AddressText.Location = new System.Drawing.Point(74, 5);
			this._AddressText.Name = "_AddressText";
			this._AddressText.Size = new System.Drawing.Size(175, 19);
			this._AddressText.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(2, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 12);
			this.label1.TabIndex = 1;
			this.label1.Text = "Mail Address";
			// 
			// _ServiceList
			// 
			this._ServiceList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._ServiceList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._ServiceList.CheckBoxes = true;
			this._ServiceList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this._ServiceList.FullRowSelect = true;
			this._ServiceList.GridLines = true;
			this._ServiceList.Location = new System.Drawing.Point(2, 99);
			this._ServiceList.MultiSelect = false;
			this._ServiceList.Name = "_ServiceList";
			this._ServiceList.Scrollable = false;
			this._ServiceList.Size = new System.Drawing.Size(247, 108);
			this._ServiceList.TabIndex = 2;
			this._ServiceList.UseCompatibleStateImageBehavior = false;
			this._ServiceList.View = System.Windows.Forms.View.List;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "送信対象";
			this.columnHeader1.Width = 246;
			// 
			// _OKButton
			// 
			this._OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._OKButton.Location = new System.Drawing.Point(85, 213);
			this._OKButton.Name = "_OKButton";
			this._OKButton.Size = new System.Drawing.Size(79, 27);
			this._OKButton.TabIndex = 3;
			this._OKButton.Text = "決定";
			this._OKButton.UseVisualStyleBackColor = true;
			this._OKButton.Click += new System.EventHandler(this._OKButton_Click);
			// 
			// _CancelButton
			// 
			this._CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._CancelButton.Location = new System.Drawing.Point(170, 213);
			this._CancelButton.Name = "_CancelButton";
			this._CancelButton.Size = new System.Drawing.Size(79, 27);
			this._CancelButton.TabIndex = 4;
			this._CancelButton.Text = "キャンセル";
			this._CancelButton.UseVisualStyleBackColor = true;
			this._CancelButton.Click += new System.EventHandler(this._CancelButton_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(2, 33);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(65, 12);
			this.label2.TabIndex = 6;
			this.label2.Text = "Title Footer";
			// 
			// _TitleText
			// 
			this._TitleText.Location = new System.Drawing.Point(74, 30);
			this._TitleText.Name = "_TitleText";
			this._TitleText.Size = new System.Drawing.Size(175, 19);
			this._TitleText.TabIndex = 5;
			// 
			// _CheckInclude
			// 
			this._CheckInclude.AutoSize = true;
			this._CheckInclude.Location = new System.Drawing.Point(4, 77);
			this._CheckInclude.Name = "_CheckInclude";
			this._CheckInclude.Size = new System.Drawing.Size(132, 16);
			this._CheckInclude.TabIndex = 7;
			this._CheckInclude.Text = "タイトルに内容を含める";
			this._CheckInclude.UseVisualStyleBackColor = true;
			// 
			// _CheckIncFunc
			// 
			this._CheckIncFunc.AutoSize = true;
			this._CheckIncFunc.Location = new System.Drawing.Point(4, 55);
			this._CheckIncFunc.Name = "_CheckIncFunc";
			this._CheckIncFunc.Size = new System.Drawing.Size(144, 16);
			this._CheckIncFunc.TabIndex = 8;
			this._CheckIncFunc.Text = "タイトルに機能名を含める";
			this._CheckIncFunc.UseVisualStyleBackColor = true;
			// 
			// SendForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(251, 245);
			this.Controls.Add(this._CheckIncFunc);
			this.Controls.Add(this._CheckInclude);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._TitleText);
			this.Controls.Add(this._CancelButton);
			this.Controls.Add(this._OKButton);
			this.Controls.Add(this._ServiceList);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._AddressText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SendForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "送信先設定";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public SendForm(){
			InitializeComponent();
		}
		public void setServiceList(int index,string[] slist,MailInfo minfo,ConfigForm parent){
			_Index = index;
			_Parent = parent;
			_sNum = slist.Length;
			// getAddress shows the plain text; OK converts it back through setAddress.
			_AddressText.Text = minfo.getAddress();
			_TitleText.Text = minfo.TitleFooter;
			_CheckInclude.Checked = minfo.IncludeContent;
			_CheckIncFunc.Checked = minfo.IncludeFunction;
			for(int i=0; i<_sNum; i++){
				ListViewItem item = new ListViewItem();
				item.Text = slist[i];
				item.Checked = minfo.getEnable(i);
				_ServiceList.Items.Add( item );
			}
		}

		private void _OKButton_Click(object sender, EventArgs e){
			// A new MailInfo starts with Enables 0, so bits at or above _sNum from the old
			// settings are not carried over.
			MailInfo info = new MailInfo();
			info.setAddress(_AddressText.Text);
			info.TitleFooter = _TitleText.Text;
			info.IncludeContent = _CheckInclude.Checked;
			info.IncludeFunction = _CheckIncFunc.Checked;
			for(int i=0; i<_sNum; i++){
				// Row i maps to bit i, matching the order used when the rows were added.
				info.setEnable(i,_ServiceList.Items[i].Checked);
			}
			_Parent.setMailInfo(_Index, info);
			this.Dispose();
		}

		private void _CancelButton_Click(object sender, EventArgs e){
			this.Dispose();
		}
	}
}
