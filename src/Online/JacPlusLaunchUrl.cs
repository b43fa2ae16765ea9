/*
 * Holds a launch URL and its header text; both are set only through the constructor.
 */
namespace Fennovan.JalsaVel.Online
{
	public class JacPlusLaunchUrl
	{
		public JacPlusLaunchUrl(string fullUrl, string header)
		{
			FullUrl = fullUrl;
			Header = header;
		}

		public string FullUrl { get; private set; }
		public string Header { get; private set; }
	}
}
