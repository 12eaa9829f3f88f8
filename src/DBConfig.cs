/*
 * A database connection setup dialog that prefills the server from saved settings and defaults the
 * login to "sa". On confirm it opens a test connection through DBHelper.OpenConnection, then has
 * EncryptHelper.encrypt write the server, login and password to DBHelper.SettingsPath. A
 * successful save sets the static config flag and closes the form. Cancel closes it without
 * setting the flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BridaVio
{
    public class DBConfig : Form
    {
        #region 定义属性
        private GroupBox groupBox1;
        private IContainer components = null;
        private string defaultPath = string.Empty;
        /// <summary>
        /// Set to true only after a successful save. Being static, it outlives the form instance.
        /// </summary>
        public static bool config = false;
        private Button btnEncrypt;
        private TextBox textBoxPaw;
        private TextBox textBoxServer;
        private TextBox textBoxUserID;
        private ListBox listBoxServer;
        private Label labelServer;
        private Label labelUserName;
        private Label labelPaw;
        private Button btnCancel;
        #endregion

        #region 释放资源
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region 窗体控件及其属性设置
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.btnEncrypt = new Button();
            this.textBoxPaw = new TextBox();
            this.textBoxServer = new TextBox();
            this.textBoxUserID = new TextBox();
            this.listBoxServer = new ListBox();
            this.labelServer = new Label();
            this.labelUserName = new Label();
            this.labelPaw = new Label();
            this.btnCancel = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            this.groupBox1.Controls.Add(this.btnCancel);
            this.groupBox1.Controls.Add(this.btnEncrypt);
            this.groupBox1.Controls.Add(this.textBoxPaw);
            this.groupBox1.Controls.Add(this.textBoxServer);
            this.groupBox1.Controls.Add(this.textBoxUserID);
            this.groupBox1.Controls.Add(this.listBoxServer);
            this.groupBox1.Controls.Add(this.labelServer);
            this.groupBox1.Controls.Add(this.labelUserName);
            this.groupBox1.Controls.Add(this.labelPaw);

            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(370, 216);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "数据库连接配置";

            this.btnEncrypt.Location = new Point(71, 168);
            this.btnEncrypt.Name = "btnEncrypt";
            this.btnEncrypt.Size = new Size(75, 23);
            this.btnEncrypt.TabIndex = 5;
            this.btnEncrypt.Text = "确定";
            this.btnEncrypt.UseVisualStyleBackColor = true;
            this.btnEncrypt.Click += new EventHandler(this.btnEncrypt_Click);

            this.textBoxPaw.Location = new Point(149, 118);
            this.textBoxPaw.Name = "textBoxPaw";
            this.textBoxPaw.Size = new Size(175, 21);
            this.textBoxPaw.TabIndex = 2;
            this.textBoxPaw.UseSystemPasswordChar = true;

            this.textBoxServer.Location = new Point(149, 48);
            this.textBoxServer.MaxLength = 128;
            this.textBoxServer.Name = "textBoxServer";
            this.textBoxServer.Size = new Size(175, 21);
            this.textBoxServer.TabIndex = 0;

            this.textBoxUserID.Location = new Point(149, 83);
            this.textBoxUserID.Name = "textBoxUserID";
            this.textBoxUserID.Size = new Size(175, 21);
            this.textBoxUserID.TabIndex = 1;
            this.textBoxUserID.Text = "sa";

            this.listBoxServer.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
            this.listBoxServer.FormattingEnabled = true;
            this.listBoxServer.IntegralHeight = false;
            this.listBoxServer.ItemHeight = 12;
            this.listBoxServer.Location = new Point(149, 48);
            this.listBoxServer.Name = "listBoxServer";
            this.listBoxServer.Size = new Size(175, 15);
            this.listBoxServer.TabIndex = 4;

            this.labelServer.AutoSize = true;
            this.labelServer.Location = new Point(41, 51);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new Size(77, 12);
            this.labelServer.TabIndex = 0;
            this.labelServer.Text = "数据库服务器";

            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new Point(41, 86);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new Size(53, 12);
            this.labelUserName.TabIndex = 1;
            this.labelUserName.Text = "登录账号";

            this.labelPaw.AutoSize = true;
            this.labelPaw.Location = new Point(41, 121);
            this.labelPaw.Name = "labelPaw";
            this.labelPaw.Size = new Size(53, 12);
            this.labelPaw.TabIndex = 2;
            this.labelPaw.Text = "登录口令";

            this.btnCancel.Location = new Point(249, 168);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(401, 242);
            this.Controls.Add(this.groupBox1);
            this.Name = "DBConfig";
            this.Text = "数据库连接工具";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        #region 构造方法，数据初始化，按钮事件处理
        public DBConfig()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, because Init writes into the text boxes that call
            // creates.
            this.Init();
        }

        /// <summary>
        /// 初始相关属性赋值及数据初始化
        /// </summary>
        private void Init()
        {
            this.textBoxUserID.Text = "sa";
            this.defaultPath = DBHelper.SettingsPath;
            Dictionary<string, string> connectData = DBHelper.SavedSettings();
            this.textBoxServer.Text = connectData.ContainsKey("Data Source") ? connectData["Data Source"] : "127.0.0.1";
        }

        /// <summary>
        /// 连接字符串配置
        /// </summary>
        private void btnEncrypt_Click(object sender, EventArgs e)
        {
            // MaxLength limits only typing, so text assigned in code can still exceed 128
            // characters and is rejected here.
            if (this.textBoxServer.Text.Length > this.textBoxServer.MaxLength)
            {
                MessageBox.Show("数据库服务器字符长度不能超过128位");
                return;
            }
            // The prompt text "请输入数据库服务器" counts as an empty server.
            if (this.textBoxServer.Text == string.Empty || this.textBoxUserID.Text == string.Empty || this.textBoxServer.Text == "请输入数据库服务器")
            {
                MessageBox.Show("请输入服务器地址或者登陆账号", "提示");
            }
            else
            {
                // The settings are written only if a live connection with exactly these
                // credentials opens.
                if (!DBHelper.OpenConnection(this.textBoxServer.Text, this.textBoxUserID.Text, this.textBoxPaw.Text))
                {
                    MessageBox.Show("数据库连接未成功，不能进行配置，请先连接数据库！", "提示");
                }
                else
                {
                    if (EncryptHelper.encrypt(this.defaultPath, this.textBoxServer.Text, this.textBoxUserID.Text, this.textBoxPaw.Text))
                    {
                        // Closing here skips the failure message, so the flag and the close happen
                        // together.
                        DBConfig.config = true;
                        base.Close();
                    }
                    else
                        MessageBox.Show("数据库配置失败！", "提示");
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        } 
        #endregion
    }
}
