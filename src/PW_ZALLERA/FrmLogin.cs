using System;
using Bentley.MstnPlatformNET.WinForms;

namespace PW_ZALLERA
{
    /// <summary>
    /// ProjectWise login. The dialog closes only when the login succeeds or on Cancel; Login
    /// shows its own messages.
    /// </summary>
    public partial class FrmLogin : Adapter
    {
        public FrmLogin()
        {
            InitializeComponent();
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            if (PWUtils.Login(textBoxDatasource.Text, textBoxUser.Text, textBoxPassword.Text))
                Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
