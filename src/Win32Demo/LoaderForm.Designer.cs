namespace Miko2.Win32Demo
{
    partial class LoaderForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonStartFullScreen = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonStartWide = new System.Windows.Forms.Button();
            this.buttonStartSquare = new System.Windows.Forms.Button();
            this.groupBoxScreen = new System.Windows.Forms.GroupBox();
            this.checkBoxCheckUpdates = new System.Windows.Forms.CheckBox();
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.groupBoxLanguage = new System.Windows.Forms.GroupBox();
            this.radioButtonEnglish = new System.Windows.Forms.RadioButton();
            this.radioButtonJapanese = new System.Windows.Forms.RadioButton();
            this.groupBoxScreen.SuspendLayout();
            this.groupBoxLanguage.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonStartFullScreen
            // 
            this.buttonStartFullScreen.Location = new System.Drawing.Point(6, 19);
            this.buttonStartFullScreen.Name = "buttonStartFullScreen";
            this.buttonStartFullScreen.Size = new System.Drawing.Size(252, 59);
            this.buttonStartFullScreen.TabIndex = 0;
            this.buttonStartFullScreen.Text = "フルスクリーン\r\n";
            this.buttonStartFullScreen.UseVisualStyleBackColor = true;
            this.buttonStartFullScreen.Click += new System.EventHandler(this.buttonStartFullScreen_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(18, 322);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(258, 25);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "終了";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonStartWide
            // 
            this.buttonStartWide.Location = new System.Drawing.Point(6, 84);
            this.buttonStartWide.Name = "buttonStartWide";
            this.buttonStartWide.Size = new System.Drawing.Size(252, 59);
            this.buttonStartWide.TabIndex = 1;
            this.buttonStartWide.Text = "ウィンドウ（ワイド）";
            this.buttonStartWide.UseVisualStyleBackColor = true;
            this.buttonStartWide.Click += new System.EventHandler(this.buttonStartWide_Click);
            // 
            // buttonStartSquare
            // 
            this.buttonStartSquare.Location = new System.Drawing.Point(6, 149);
            this.buttonStartSquare.Name = "buttonStartSquare";
            this.buttonStartSquare.Size = new System.Drawing.Size(252, 59);
            this.buttonStartSquare.TabIndex = 2;
            this.buttonStartSquare.Text = "ウィンドウ（四角）";
            this.buttonStartSquare.UseVisualStyleBackColor = true;
            this.buttonStartSquare.Click += new System.EventHandler(this.buttonStartSquare_Click);
            // 
            // groupBoxScreen
            // 
            this.groupBoxScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxScreen.Controls.Add(this.buttonStartFullScreen);
            this.groupBoxScreen.Controls.Add(this.buttonStartSquare);
            this.groupBoxScreen.Controls.Add(this.buttonStartWide);
            this.groupBoxScreen.Location = new System.Drawing.Point(12, 61);
            this.groupBoxScreen.Name = "groupBoxScreen";
            this.groupBoxScreen.Size = new System.Drawing.Size(264, 218);
            this.groupBoxScreen.TabIndex = 1;
            this.groupBoxScreen.TabStop = false;
            this.groupBoxScreen.Text = "ゲームモード選択";
            // 
            // checkBoxCheckUpdates
            // 
            this.checkBoxCheckUpdates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxCheckUpdates.AutoSize = true;
            this.checkBoxCheckUpdates.Location = new System.Drawing.Point(18, 285);
            this.checkBoxCheckUpdates.Name = "checkBoxCheckUpdates";
            this.checkBoxCheckUpdates.Size = new System.Drawing.Size(164, 17);
            this.checkBoxCheckUpdates.TabIndex = 2;
            this.checkBoxCheckUpdates.Text = "アップデートを自動的にチェック";
            this.checkBoxCheckUpdates.UseVisualStyleBackColor = true;
            this.checkBoxCheckUpdates.CheckedChanged += new System.EventHandler(this.checkBoxCheckUpdates_CheckedChanged);
            // 
            // timerUpdate
            // 
            this.timerUpdate.Enabled = true;
            this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            // 
            // groupBoxLanguage
            // 
            this.groupBoxLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxLanguage.Controls.Add(this.radioButtonEnglish);
            this.groupBoxLanguage.Controls.Add(this.radioButtonJapanese);
            this.groupBoxLanguage.Location = new System.Drawing.Point(12, 9);
            this.groupBoxLanguage.Name = "groupBoxLanguage";
            this.groupBoxLanguage.Size = new System.Drawing.Size(264, 46);
            this.groupBoxLanguage.TabIndex = 0;
            this.groupBoxLanguage.TabStop = false;
            this.groupBoxLanguage.Text = "言語";
            // 
            // radioButtonEnglish
            // 
            this.radioButtonEnglish.AutoSize = true;
            this.radioButtonEnglish.Location = new System.Drawing.Point(168, 19);
            this.radioButtonEnglish.Name = "radioButtonEnglish";
            this.radioButtonEnglish.Size = new System.Drawing.Size(59, 17);
            this.radioButtonEnglish.TabIndex = 1;
            this.radioButtonEnglish.TabStop = true;
            this.radioButtonEnglish.Text = "English";
            this.radioButtonEnglish.UseVisualStyleBackColor = true;
            this.radioButtonEnglish.CheckedChanged += new System.EventHandler(this.radioButtonEnglish_CheckedChanged);
            // 
            // radioButtonJapanese
            // 
            this.radioButtonJapanese.AutoSize = true;
            this.radioButtonJapanese.Location = new System.Drawing.Point(50, 19);
            this.radioButtonJapanese.Name = "radioButtonJapanese";
            this.radioButtonJapanese.Size = new System.Drawing.Size(61, 17);
            this.radioButtonJapanese.TabIndex = 0;
            this.radioButtonJapanese.TabStop = true;
            this.radioButtonJapanese.Text = "日本語";
            this.radioButtonJapanese.UseVisualStyleBackColor = true;
            this.radioButtonJapanese.CheckedChanged += new System.EventHandler(this.radioButtonJapanese_CheckedChanged);
            // 
            // LoaderForm
            // 
            this.AcceptButton = this.buttonStartFullScreen;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(288, 360);
            this.Controls.Add(this.groupBoxLanguage);
            this.Controls.Add(this.checkBoxCheckUpdates);
            this.Controls.Add(this.groupBoxScreen);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoaderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "巫女学校～2年生";
            this.Load += new System.EventHandler(this.Loader_Load);
            this.groupBoxScreen.ResumeLayout(false);
            this.groupBoxLanguage.ResumeLayout(false);
            this.groupBoxLanguage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonStartFullScreen;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonStartWide;
        private System.Windows.Forms.Button buttonStartSquare;
        private System.Windows.Forms.GroupBox groupBoxScreen;
        private System.Windows.Forms.CheckBox checkBoxCheckUpdates;
        private System.Windows.Forms.Timer timerUpdate;
        private System.Windows.Forms.GroupBox groupBoxLanguage;
        private System.Windows.Forms.RadioButton radioButtonEnglish;
        private System.Windows.Forms.RadioButton radioButtonJapanese;
    }
}
