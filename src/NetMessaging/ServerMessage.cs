using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.NetMessaging
{
	/// <summary>
	/// Represents a single message from the NetMessaging server.
	/// The message itself is serialized from/to JSON and must be comaptible with the corresponding server-side JS class.
	/// </summary>
	[DataContract]
	public class ServerMessage
	{
		[DataMember(Name = "id")] 
		public long Id { get; set; }
		 
		[DataMember(Name = "versionNumber")] 
		public string Version { get; set; }

		[DataMember(Name = "description")] 
		public string Description { get; set; }

		/// <summary>
		/// Used only for ordering and as the already-seen marker; its unit is whatever the server
		/// sends.
		/// </summary>
		[DataMember(Name = "date")] 
		public long Timestamp { get; set; }

		[DataMember(Name = "installerUrl")] 
		public string InstallerUrl { get; set; }

		[DataMember(Name = "assemblyVersion")] 
		public string AssemblyVersion { get; set; }
	}
}
