/*
 * Builds and parses the XML messages exchanged over EagleTcp. HexmlRequest gathers a service name,
 * keyed fields and two word lists, and renders them as a Q document in ToString. HexmlResponse
 * parses a reply document in its constructor. Requests gain session fields from the connection
 * settings only for transient connections or SessionConnect calls. Both classes escape and
 * unescape the same five XML entities by plain string replacement, and a failed response parse is
 * caught and reported through ResponseIsValid and Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace DalteVik.Catapult {
	#region class HexmlRequest
	public class HexmlRequest
	{
		#region AccessMethods

		public EagleTcp EagleTcp
		{
			get { return this._eagleTcp; }
			set { this._eagleTcp = value; }
		}

		public string ServiceName
		{
			get { return this.serviceName; }
			set { this.serviceName = value; }
		}

		public Dictionary<string,string> Fields
		{
			get { return this.fields; }
			set { this.fields = value; }
		}

		public List<string> FieldList
		{
			get { return this._fieldList; }
			set { this._fieldList = value; }
		}

		public List<string> ServiceList
		{
			get { return this._serviceList; }
			set { this._serviceList = value; }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Every constructor passes through Initialize, which stores the given collections by
		/// reference, so later changes the caller makes to them appear in the rendered request.
		/// </summary>
		public HexmlRequest(EagleTcp EagleTcp, string ServiceName) {
			this.Initialize(EagleTcp, ServiceName, new Dictionary<string,string>(), new List<string>(), new List<string>());
		}

		public HexmlRequest(EagleTcp EagleTcp, string ServiceName, Dictionary<string,string> Fields) {
			this.Initialize(EagleTcp, ServiceName, Fields, new List<string>(), new List<string>());
		}

		public HexmlRequest(EagleTcp EagleTcp, string ServiceName, Dictionary<string,string> Fields, List<string> FieldList, List<string> ServiceList) {
			this.Initialize(EagleTcp, ServiceName, Fields, FieldList, ServiceList);
		}

		private void Initialize(EagleTcp EagleTcp, string ServiceName, Dictionary<string,string> Fields, List<string> FieldList, List<string> ServiceList) {
			this.EagleTcp = EagleTcp;
			this.ServiceName = ServiceName;
			// Null collections are replaced with empty ones so that ToString can enumerate Fields,
			// FieldList and ServiceList.
			if (Fields == null)
			   Fields = new Dictionary<string,string>();
			this.Fields = Fields;
			if (FieldList == null)
			   FieldList = new List<string>();
			this.FieldList = FieldList;
			if (ServiceList == null)
			   ServiceList = new List<string>();
			this.ServiceList = ServiceList;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Dictionary.Add throws ArgumentException when ID is already present; to overwrite a
		/// value, assign through Fields[ID] instead.
		/// </summary>
		public void AddField(string ID, string Value) {
			if (Fields == null) {
				this.Fields = new Dictionary<string,string>();
			}
			Fields.Add(ID, Value);
		}
	
		public void AddFieldListItem(string Value) {
			if (FieldList == null) {
				this.FieldList = new List<string>();
			}
			FieldList.Add(Value);
		}
	
		public void AddServiceListItem(string Value) {
			if (ServiceList == null) {
				this.ServiceList = new List<string>();
			}
			ServiceList.Add(Value);
		}
	
		/// <summary>
		/// The output order is fixed: the XML declaration and the Q element carrying the service
		/// name, then any session fields, then Fields in dictionary order, then the L and S lists,
		/// each list written only when it is nonempty.
		/// </summary>
		public override string ToString() {
			// Build Request
			StringBuilder request = new StringBuilder();
			request.Append("<?xml version=\"1.0\"?>");
			request.Append("<Q I=\"" + XmlEncodeValue(this.ServiceName) + "\">");
			
			// EagleTcp check added here to fail gracefully if HexmlRequest class is being called directly -- supports testing
			if (this.EagleTcp != null && this.EagleTcp.EagleServerConnectionSettings != null && (this.EagleTcp.EagleServerConnectionSettings.Transient || this.ServiceName == "SessionConnect")) {
				if (!Fields.ContainsKey("SESS0005")) {
					if (this.EagleTcp == null || this.EagleTcp.EagleServerConnectionSettings == null)
						request.Append("<F I=\"SESS0005\">E4N</F>");
					else if (this.EagleTcp.EagleServerConnectionSettings.ClientId.Length > 0) {
						request.Append("<F I=\"SESS0005\">");
						request.Append(XmlEncodeValue(this.EagleTcp.EagleServerConnectionSettings.ClientId));
						request.Append("</F>");
					}
				}
				else if (Fields["SESS0005"].Length == 0) {
					if (this.EagleTcp == null || this.EagleTcp.EagleServerConnectionSettings == null)
						Fields["SESS0005"] = "E4N";
					else if (this.EagleTcp.EagleServerConnectionSettings.ClientId.Length > 0)
						Fields["SESS0005"] = this.EagleTcp.EagleServerConnectionSettings.ClientId;
				}

				if (!Fields.ContainsKey("SESS0006")) {
					if (this.EagleTcp == null || this.EagleTcp.EagleServerConnectionSettings == null) {
						request.Append("<F I=\"SESS0006\">ABCDGHJKLMNPRSTVW</F>");
				    }
					else if (this.EagleTcp.EagleServerConnectionSettings.ClientPassword.Length > 0) {
						request.Append("<F I=\"SESS0006\">");
						request.Append(XmlEncodeValue(this.EagleTcp.EagleServerConnectionSettings.ClientPassword));
						request.Append("</F>");
					}
				}
				else if (Fields["SESS0006"].Length == 0) {
					if (this.EagleTcp == null || this.EagleTcp.EagleServerConnectionSettings == null)
						Fields["SESS0006"] = "ABCDGHJKLMNPRSTVW";
					else if (this.EagleTcp.EagleServerConnectionSettings.ClientPassword.Length > 0)
						Fields["SESS0006"] = this.EagleTcp.EagleServerConnectionSettings.ClientPassword;
				}
			
				if (!Fields.ContainsKey("SESS0016")) {
					if (this.EagleTcp == null || this.EagleTcp.EagleServerConnectionSettings == null) {
						request.Append("<F I=\"SESS0016\">1.0</F>");
					}
					else if (this.EagleTcp.EagleServerConnectionSettings.ClientVersion.Length > 0) {
						request.Append("<F I=\"SESS0016\">");
						request.Append(XmlEncodeValue(this.EagleTcp.EagleServerConnectionSettings.ClientVersion));
						request.Append("</F>");
					}
				}
				else if (Fields["SESS0016"].Length == 0) {
					if (this.EagleTcp == null || this.EagleTcp.EagleServerConnectionSettings == null)
						Fields["SESS0016"] = "1.0";
					else if (this.EagleTcp.EagleServerConnectionSettings.ClientVersion.Length > 0)
						Fields["SESS0016"] = this.EagleTcp.EagleServerConnectionSettings.ClientVersion;
				}
			}

			foreach (string key in Fields.Keys) {
			   request.Append("<F I=\"" + XmlEncodeValue(key) + "\">");
			   request.Append(XmlEncodeValue(Fields[key]));
			   request.Append("</F>");
			}
			
			// Items are joined by single spaces: for FieldList ["A", "B"] the loop builds "A B ",
			// and Trim turns that into <L>A B</L>.
			if (FieldList.Count > 0) {
				request.Append("<L>");
				string tempList = "";
				foreach (string key in FieldList) {
					tempList += XmlEncodeValue(key) + " ";
				}
				request.Append(tempList.Trim());
				request.Append("</L>");
			}
			
			if (ServiceList.Count > 0) {
				request.Append("<S>");
				string tempList = "";
				foreach (string key in ServiceList) {
					tempList += XmlEncodeValue(key) + " ";
				}
				request.Append(tempList.Trim());
				request.Append("</S>");
			}
			
			request.Append("</Q>");
			return request.ToString();
		}

		/// <summary>
		/// The ampersand is replaced first so the entities added afterwards are not escaped a
		/// second time, and "a&lt;b" becomes "a&amp;lt;b". Null yields an empty string.
		/// </summary>
		private string XmlEncodeValue(string value) {
			if (value == null)
				return string.Empty;
			else {
				return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("\'", "&apos;");
			}
		}
		#endregion

		#region privates
		private EagleTcp _eagleTcp;
		private string serviceName;
		private Dictionary<string, string> fields;
		private List<string> _fieldList = new List<string>();

		private List<string> _serviceList = new List<string>();
	   
		#endregion
	}
	#endregion
	
	#region class HexmlResponse

	public class HexmlResponse
	{

		#region AccessMethods

		public bool ServerResponse
		{
			get { return this.serverResponse; }
			private set { this.serverResponse = value; }
		}

		public string Message
		{
			get { return this.message; }
			private set { this.message = value; }
		}

		public Dictionary<string,bool> Conditions
		{
			get { return this._conditions; }
			private set { this._conditions = value; }
		}

		public Dictionary<string, string> Fields
		{
			get { return this.fields; }
			private set { this.fields = value; }
		}

		public List<string> FieldList
		{
			get { return this._fieldList; }
			set { this._fieldList = value; }
		}

		public List<string> ServiceList
		{
			get { return this._serviceList; }
			set { this._serviceList = value; }
		}

		#endregion

		#region Constructor
		/// <summary>
		/// The raw text is stored before parsing, so ToString returns it whether or not the parse
		/// succeeds.
		/// </summary>
		public HexmlResponse(string Response) {
		    responseIsValid = false;
			response = Response;
			ServerResponse = false;
			Message = "";
			Conditions = new Dictionary<string, bool>();
			Fields = new Dictionary<string, string>();
			try {
				XmlDocument xml = new XmlDocument();
				// Without a resolver, LoadXml does not fetch external DTDs or entities.
				xml.XmlResolver = null;
				xml.LoadXml(Response);

				if (xml.DocumentElement.HasAttribute("I")) {
					if (XmlDecodeValue(xml.DocumentElement.GetAttribute("I")).Trim().ToUpper() == "Y") {
						ServerResponse = true;
					}
				}

				// Because of the cast to XmlElement, a non-element child such as text or a comment
				// throws here, and the response is reported as unparsed. Elements with other names
				// are skipped.
				foreach (XmlElement element in xml.DocumentElement.ChildNodes) {
					switch (element.LocalName) {
						case "C"	:
							// When C or F ids repeat, the first occurrence wins and later ones are
							// ignored. Each condition that appears maps to true.
							if (!Conditions.ContainsKey(XmlDecodeValue(element.GetAttribute("I")))) {
								Conditions.Add(XmlDecodeValue(element.GetAttribute("I")), true);
							}
							break;
						case "M"	:
							Message = XmlDecodeValue(element.InnerText);
							break;
						case "F"	:
							if (!Fields.ContainsKey(XmlDecodeValue(element.GetAttribute("I")))) {
								Fields.Add(XmlDecodeValue(element.GetAttribute("I")), XmlDecodeValue(element.InnerText));
							}
							break;
						case "L"	:
							// Double spaces are collapsed in one pass before splitting, so "A  B"
							// gives [A, B] but three spaces in a row still leave an empty entry.
							// Items are appended to whatever the list already holds.
							FieldList.AddRange(XmlDecodeValue(element.InnerText).Trim().Replace("  ", " ").Split(' '));
							break;
						case "S"	:
							ServiceList.AddRange(XmlDecodeValue(element.InnerText).Trim().Replace("  ", " ").Split(' '));
							break;
					}
				}
				responseIsValid = true;
			}
			catch (Exception ex) {
                // responseIsValid stays false because its assignment after the loop was never
                // reached. Values parsed before the failure remain in the properties.
                if(Response.Length > 0)
				    Message = "Response: " + Response + "\r\nParse Exception: " + ex.Message;
                else
				    Message = "Parse Exception: " + ex.Message;
			}
		}

		#endregion

		#region Methods
		public bool ResponseIsValid() {
		  return responseIsValid;
		}
		
		public override string ToString() {
			return response;
		}

		/// <summary>
		/// The replacements run in the reverse order of XmlEncodeValue, with &amp;amp; last, so
		/// "&amp;amp;lt;" becomes "&amp;lt;" and not "&lt;".
		/// </summary>
		private string XmlDecodeValue(string value) {
			return value.Replace("&apos;", "\'").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
		}
		#endregion

		#region privates
		private bool responseIsValid = false;
		private bool serverResponse;
		private string message;
		private Dictionary<string, bool> _conditions;
		private Dictionary<string, string> fields;
		private List<string> _fieldList = new List<string>();
		
		private List<string> _serviceList = new List<string>();
		private string response = "";
		#endregion
	}
	#endregion
}
