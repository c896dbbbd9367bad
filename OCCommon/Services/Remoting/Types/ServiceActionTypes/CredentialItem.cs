/*
 * An immutable username and password pair, marked serializable so it crosses process boundaries by
 * value.
 */
using System;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    [Serializable]
    public class CredentialItem
    {
        public string Username { get; }
        public string Password { get; }
        
        public CredentialItem(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }
}
