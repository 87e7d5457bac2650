/*
 * Holds the settings for one server connection: endpoint, wire options, client credentials and
 * version, and an optional dynamic terminal. The constructor passes every argument to Initialize,
 * which copies them into properties backed by plain fields. Initialize creates a DhcpTerminal only
 * when a positive terminal number is given and the port is 9005. ToString builds a one-line debug
 * summary, using FormatYN for the flags.
 */
using System.Net.Sockets;
using System.Security.Cryptography;

namespace DalteVik.Catapult
{
	public class EagleServerConnectionSettings
	{
		/// <summary>
		/// Fields start at zero, empty strings or false, so a property reads as these defaults
		/// until it is assigned; _dynamicTerminal stays null unless a terminal is created or set.
		/// </summary>
		private int		_id = 0;
		private string	_description = "";
		private string	_host = "";
		private int		_port = 0;
		private bool	_compress = false;
		private bool	_encrypt = false;
		private bool	_binary = false;
		private bool	_protect = false;
		private string	_clientId = "";
		private string	_clientPassword = "";
		private string	_clientVersion = "";
		private bool	_transient = false;
		private IDynamicTerminal _dynamicTerminal = null;

		/// <summary>
		/// DHCPTerminal and DHCPGuid have no matching properties; they are only used to decide on
		/// and build the terminal in Initialize.
		/// </summary>
		public EagleServerConnectionSettings(int Id, 
												 string Description,
												 string Host, 
												 int Port, 
												 int DHCPTerminal, 
												 string DHCPGuid, 
												 bool Compress, 
												 bool Encrypt, 
												 bool Binary, 
												 bool Protect, 
												 string ClientId, 
												 string ClientPassword, 
												 string ClientVersion)
		{
			Initialize(Id, Description, Host, Port, DHCPTerminal, DHCPGuid, Compress, Encrypt, Binary, Protect, ClientId, ClientPassword, ClientVersion);
		}

		private void Initialize(int Id, 
								string Description,
								string Host, 
								int Port, 
								int DHCPTerminal, 
								string DHCPGuid, 
								bool Compress, 
								bool Encrypt, 
								bool Binary, 
								bool Protect, 
								string ClientId, 
								string ClientPassword, 
								string ClientVersion)
		{
			this.Id = Id;
			this.Description = Description;
			this.Host = Host;
			this.Port = Port;
			this.Compress = Compress;
			this.Encrypt = Encrypt;
			this.Binary = Binary;
			this.Protect = Protect;
			this.ClientId = ClientId;
			this.ClientPassword = ClientPassword;
			this.ClientVersion = ClientVersion;

			// Both conditions must hold: DHCPTerminal 3 with Port 9005 creates a DhcpTerminal,
			// while 3 with 9006, or 0 with 9005, leaves DynamicTerminal unchanged.
			if (DHCPTerminal > 0 && Port == 9005)
			{
				DynamicTerminal = new DhcpTerminal(DHCPTerminal, DHCPGuid);
			}
		}

		#region Public properties
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		public string Host
		{
			get { return _host; }
			set { _host = value; }
		}
		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}
		public bool Compress
		{
			get { return _compress; }
			set { _compress = value; }
		}
		public bool Encrypt
		{
			get { return _encrypt; }
			set { _encrypt = value; }
		}
		public bool Binary
		{
			get { return _binary; }
			set { _binary = value; }
		}
		public bool Protect
		{
			get { return _protect; }
			set { _protect = value; }
		}
		public string ClientId
		{
			get { return _clientId; }
			set { _clientId = value; }
		}
		public string ClientPassword
		{
			get { return _clientPassword; }
			set { _clientPassword = value; }
		}
		public string ClientVersion
		{
			get { return _clientVersion; }
			set { _clientVersion = value; }
		}
		/// <summary>
		/// Transient is not among the constructor arguments, so it stays false until a caller sets
		/// it.
		/// </summary>
		public bool Transient
		{
			get { return _transient; }
			set { _transient = value; }
		}
		public IDynamicTerminal DynamicTerminal
		{
			get { return _dynamicTerminal; }
			set { _dynamicTerminal = value; }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Displays a friendly entry for debugging purposes.
		/// </summary>
		/// <returns>A brief synopsis, such as "[Description], [Host], [Port], C=Y, E=N, B=N, Client=[ClientId], V=[ClientVersion]".</returns>
		public override string ToString()
		{
			// ClientPassword, Protect, Transient and DynamicTerminal are left out of the summary;
			// Port and the flags are rendered as text by string.Concat and FormatYN.
			return string.Concat(Description, ", ", Host, ", ", Port, ", C=", FormatYN(Compress), ", E=", FormatYN(Encrypt), ", B=", FormatYN(Binary), ", Client=", ClientId, ", V=", ClientVersion);
		}
		#endregion

		#region Private methods
		private string FormatYN(bool value)
		{
			return value ? "Y" : "N";
		}

		/// <summary>
		/// Parses the text as an integer and returns true for any nonzero value; when TryParse
		/// fails, as with "abc", x is 0 and the result is false, while "1" or "-5" give true.
		/// </summary>
		private bool FormatTF(string value)
		{
			int x;

			int.TryParse(value, out x);

			return x != 0;
		}
		#endregion
	}
}
