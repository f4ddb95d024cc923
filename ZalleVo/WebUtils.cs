using System;
using System.Web;

namespace ZalleVo
{
	/// <summary>
	/// Summary description for WebUtils.
	/// </summary>
	public class WebUtils
	{
		public static bool IsaWeb()
		{
			// HttpContext.Current is null outside a request, such as in a console program or on a
			// background thread.
			if (HttpContext.Current == null)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		/// <summary>
		/// Tjekker om browseren er internet explorer
		/// </summary>
		/// <param name="pRequest"></param>
		/// <returns></returns>
		public static bool IsIE(HttpRequest pRequest)
		{
			return pRequest.Browser.Browser.ToUpper().StartsWith("IE");
		}

		/// <summary>
		/// Returnere major versions i Internet Explorer
		/// </summary>
		/// <param name="pRequest"></param>
		/// <returns></returns>
		public static int IEMajorVersion(HttpRequest pRequest)
		{
			return pRequest.Browser.MajorVersion;
		}
		/// <summary>
		/// Returnerer Boolean
		/// </summary>
		/// <param name="wrequest">Requesten med browser information</param>
		/// <returns>false = IE 6 eller ældre, ellers true</returns>
		public static bool BrowserCompatible(HttpRequest wrequest)
		{
			if (IsIE(wrequest)) {
				// Only IE 6 and older are rejected. Every other browser counts as compatible
				// whatever its version.
				return wrequest.Browser.MajorVersion > 6; }
			return true;
		}
		/// <summary>
		/// Sets a fully qualified absolute URL based on server info and provided relative path.
		/// </summary>
		/// <param name="pRequest">Instance of HttpRequest to get server info from</param>
		/// <param name="pRelativeUrl">Relative URL to qualify</param>
		/// <returns>String containing full absolute url</returns>
		public static string MakeUrl(HttpRequest pRequest, string pRelativeUrl) {
			// Without a request the relative URL comes back unchanged, so the result is not always
			// absolute.
			if (pRequest == null)
				return pRelativeUrl;

			// The port appears only when it is not the scheme's default: http on 8080 gives
			// host:8080, and on 80 just host.
			string port = 
				pRequest.Url.IsDefaultPort ? 
				"" : ":" + pRequest.Url.Port ;
		
			string serverPort =
				pRequest.ServerVariables["SERVER_NAME"] + port ;

			string applicationPath =
				pRequest.ApplicationPath ;

			// ApplicationPath is "/" at the site root and has no trailing slash elsewhere, so
			// "/app" becomes "/app/". pRelativeUrl should therefore have no leading slash.
			if (String.Compare( applicationPath , "/" , StringComparison.Ordinal ) != 0)
				applicationPath += "/" ;

			string http =
				pRequest.Url.Scheme + "://" ;

			return http + serverPort + applicationPath + pRelativeUrl ;
		}

		public static string MakeWebUrl(HttpRequest pRequest, string pRelativeUrl, string Querystring)
		{
			if (pRequest == null)
				return pRelativeUrl;

			var baseUri = new Uri(pRequest.Url.ToString(), UriKind.Absolute);
			var uriBuilder = new UriBuilder();
			uriBuilder.Scheme = pRequest.Url.Scheme;
			uriBuilder.Host = pRequest.Url.Host;
			uriBuilder.Port = pRequest.Url.Port;
			// The path replaces the request path and is not combined with ApplicationPath.
			uriBuilder.Path = pRelativeUrl;
			uriBuilder.Query = Querystring;
			return uriBuilder.ToString();
		}
	}
}
