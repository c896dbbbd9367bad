/*
 * Bindable login settings whose setters raise PropertyChanged through Prism's SetProperty when a
 * value changes. Port defaults to 443. The copy constructor runs the default constructor first,
 * then Update copies all four fields, including the password.
 */
using Prism.Mvvm;
using Prism.Regions;
using System.Security;

namespace OCApplication.Models
{
	internal class LoginModel : BindableBase
	{
		private string _host;
		private ushort _port;
		private string _username;
		private string _password;

		public LoginModel()
		{
			Port = 443;
		}

		public LoginModel(LoginModel other) : this()
		{
			Update(other);
		}

		public string Host
		{
			get { return _host; }
			set { SetProperty(ref _host, value); }
		}
		public ushort Port
		{
			get { return _port; }
			set { SetProperty(ref _port, value); }
		}
		public string Username
		{
			get { return _username; }
			set { SetProperty(ref _username, value); }
		}
		public string Password
		{
			get { return _password; }
			set { SetProperty(ref _password, value); }
		}

		public void Update(LoginModel other)
		{
			Host = other.Host;
			Port = other.Port;
			Username = other.Username;
			Password = other.Password;
		}
	}
}
