/*
 * Builds an LTI 1.0 launch signed with OAuth 1.0 HMAC-SHA1: GetLaunchUrl fills one parameter
 * dictionary, signs the base string built from it, then adds oauth_signature and reuses the same
 * dictionary for both the query string and the Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Online
{
	/// <summary>
	/// Enables integration of BookLinks into LTI Jac Plus
	/// (launch url + standard header used to verify request source)
	/// </summary>
	public class JacPlusLibrary
	{
	    private string Encode(string val)
	    {
		    return UriRFC3986Encoding.EscapeUriDataStringRfc3986(val);
	    }
		/// <summary>
		/// Keys are sorted ordinally and both keys and values percent-encoded; for {b: "2", a: "x
		/// y"} the result is "a=x%20y&amp;b=2".
		/// </summary>
		private string GetQueryString(Dictionary<string, string> parameters)
		{
			var keys = parameters.Keys.ToList();
			keys.Sort(StringComparer.Ordinal);

			var sb = new StringBuilder();
			foreach (string key in keys)
			{
				if (sb.Length != 0)
					sb.Append("&");
				
				sb.AppendFormat("{0}={1}",
					Encode(key),
					Encode(parameters[key]));
			}
			return sb.ToString();
		}
		private string GetOAuthBaseString(string url, string method, Dictionary<string, string> parameters)
		{
			// The query is encoded again, so '&' and '=' become %26 and %3D and "x%20y" becomes
			// "x%2520y".
			return String.Format("{0}&{1}&{2}",
				method,
				Encode(url),
				Encode(GetQueryString(parameters))
				);
		}
		private string GetOAuthSignature(string baseString, string consumerSecret, string oauthTokenSecret)
		{
			// The HMAC key joins the consumer secret and the token secret with '&'; the digest is
			// returned as Base64.
			string key = consumerSecret + "&" + oauthTokenSecret;
			var keyBytes = Encoding.UTF8.GetBytes(key);
			var baseStringBytes = Encoding.UTF8.GetBytes(baseString);

			using (var hasher = new HMACSHA1(keyBytes))
			{
				return Convert.ToBase64String(hasher.ComputeHash(baseStringBytes));
			}
		}
		private string GetAuthHeader(Dictionary<string, string> parameters)
		{
			var keys = parameters.Keys.ToList();
			keys.Sort();

			var sb = new StringBuilder();
			foreach (string key in keys)
			{
				// Only OAUTH parameters go to the header
				if (!key.StartsWith("oauth_"))
					continue;

				if (sb.Length != 0)
					sb.Append(", ");

				// Each pair is written as key="value", for example oauth_version="1.0", and pairs
				// are separated by ", ".
				sb.AppendFormat("{0}=\"{1}\"",
					Encode(key),
					Encode(parameters[key]));
			}

			return "OAuth " + sb.ToString();
		}

		public JacPlusLaunchUrl GetLaunchUrl(BookLinkData bookLinkData)
		{
			var parameters = new Dictionary<string, string>();

			var url = bookLinkData.base_url;
			// Format "N" gives 32 hex digits without hyphens.
			var nonce = Guid.NewGuid().ToString("N");
			// OAuth 1.0 wants the timestamp in seconds since the Unix epoch.
			var timeStamp = (AppSettings.ConvertDateTimeToUnixTimestamp(DateTime.UtcNow) / 1000).ToString();

			parameters["context_id"] = bookLinkData.context_id;
			// Only custom_destination is defaulted; the other fields are encoded with
			// Uri.EscapeDataString, which throws on null, so they must be set.
			parameters["custom_destination"] = bookLinkData.custom_destination ?? String.Empty;
			parameters["lis_person_contact_email_primary"] = bookLinkData.lis_person_contact_email_primary;
			parameters["lis_person_name_family"] = bookLinkData.lis_person_name_family;
			parameters["lis_person_name_given"] = bookLinkData.lis_person_name_given;
			parameters["lti_message_type"] = "basic-lti-launch-request";
			parameters["lti_version"] = "LTI-1p0";
			parameters["roles"] = bookLinkData.roles;
			parameters["tool_consumer_instance_guid"] = bookLinkData.tool_consumer_instance_guid;
			parameters["user_id"] = bookLinkData.user_id;
			parameters["oauth_consumer_key"] = "YOUR_CONSUMER_KEY";
			parameters["oauth_nonce"] = nonce;
			parameters["oauth_signature_method"] = "HMAC-SHA1";
			parameters["oauth_timestamp"] = timeStamp;
			parameters["oauth_version"] = "1.0";

			// Signed before oauth_signature is added, so the signature is not part of its own base
			// string.
			string baseString = GetOAuthBaseString(url, "POST", parameters);
			parameters["oauth_signature"] = GetOAuthSignature(baseString, "YOUR_CONSUMER_SECRET", "");

			string fullUrl = url + "?" + GetQueryString(parameters);
			string authHeader = GetAuthHeader(parameters);
			// Ends with CRLF so the text can be passed on as a raw header line.
			string header = String.Format("Authorization: {0}\r\n", authHeader);

			return new JacPlusLaunchUrl(fullUrl, header);
		}
	}
}
