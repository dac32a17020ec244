using System;
using System.Net;

namespace com.elvanex.util
{
	/// <summary>
	/// Creates the program's FTP requests; RetrieveFileProcess registers it for "ftp://". Method "get"
	/// downloads the file, "dir" lists the folder, and the credentials and proxy set on the request are
	/// handed on to the framework's FTP request it wraps.
	/// </summary>
	public class FtpRequestCreator : IWebRequestCreate
	{
		public WebRequest Create(Uri uri)
		{
			return new FtpRequest((FtpWebRequest)WebRequest.CreateDefault(uri));
		}
	}

	/// <summary>
	/// An FTP request that understands the methods "get" and "dir".
	/// </summary>
	public class FtpRequest : WebRequest
	{
		private FtpWebRequest request;
		private string method = "get";

		public FtpRequest(FtpWebRequest request)
		{
			this.request = request;
			request.Method = WebRequestMethods.Ftp.DownloadFile;
		}

		public override string Method
		{
			get { return method; }
			set
			{
				method = value;
				request.Method = value == "dir" ? WebRequestMethods.Ftp.ListDirectoryDetails : WebRequestMethods.Ftp.DownloadFile;
			}
		}

		public override ICredentials Credentials
		{
			get { return request.Credentials; }
			set { request.Credentials = value; }
		}

		public override IWebProxy Proxy
		{
			get { return request.Proxy; }
			set { request.Proxy = value; }
		}

		public override Uri RequestUri
		{
			get { return request.RequestUri; }
		}

		public override WebResponse GetResponse()
		{
			return request.GetResponse();
		}

		public override void Abort()
		{
			request.Abort();
		}
	}
}
