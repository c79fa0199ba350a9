/*
 * Login event payload carrying a user name and a password, both set through the constructor.
 */
using System;

namespace Spedice
{
    public class OnPrihlaseniEventArgs : EventArgs
    {
        private string mUsername;
        private string mPassword;

        public string UserName
        {
            get { return mUsername; }
            set { mUsername = value; }
        }

        public string Password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }

        /// <summary>
        /// Both values are stored through the properties exactly as given, including null.
        /// </summary>
        public OnPrihlaseniEventArgs(string jmeno, string heslo)
        {
            UserName = jmeno;
            Password = heslo;
        }
    }
}
