namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Used to pass data between FulfillFile() and the later continued fulfillment process.
	/// </summary>
	public class FulfillmentThreadData
	{
		/// <summary>
		/// Initializes a new instance of the FulfillmentThreadData class.
		/// </summary>
		/// <param name="fulfillmentSucceeded">If true, the fulfillment was successful.</param>
		/// <param name="acquisitionMethodType">The book's method of acquisition.</param>
		public FulfillmentThreadData
		(
			bool fulfillmentSucceeded,
			Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType acquisitionMethodType
		)
		{
			// Both values are captured on the UI thread before the background thread starts, so
			// the worker reads only this immutable snapshot.
			m_fulfillmentSucceeded = fulfillmentSucceeded;
			m_acquisitionMethodType = acquisitionMethodType;
		}

		/// <summary>
		/// Gets a value indicating whether the fulfillment was successful.
		/// </summary>
		public bool FulfillmentSucceeded
		{
			get { return m_fulfillmentSucceeded; }
		}

		/// <summary>
		/// Gets the book's method of acquisition.
		/// </summary>
		public Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType AcquisitionMethodType
		{
			get { return m_acquisitionMethodType; }
		}

		/// <summary>
		/// Readonly so the object can be handed across threads without locking.
		/// </summary>
		private readonly bool m_fulfillmentSucceeded;
		private readonly Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType m_acquisitionMethodType;
	}
}
