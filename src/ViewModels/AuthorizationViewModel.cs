/*
 * Fetches the list of sign-in methods from a remote authentication service and exposes their names
 * for the authorization dialog to bind to. PopulateSignInDescriptors clears the list and starts a
 * background task running RetrieveVendorList, which downloads and parses the XML reply and fills
 * the list with descriptors that are not hidden. The task uses the dispatcher it was handed to run
 * UpdateVendorList on the UI thread, which raises change notifications. On a failed request or an
 * unreadable reply it runs DisplayNotConnectedDialogBox instead, so AuthorizationDialogBox must be
 * set before population starts.
 */
namespace Fennovan.JalsaVel.ViewModels {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using System.Net;
	using System.Threading.Tasks;
	using System.Xml;
	using System.Xml.Linq;

	using System.Windows.Threading;

	using Fennovan.JalsaVel.Controls;
	using Fennovan.JalsaVel.Reader;

	public class AuthorizationViewModel : ViewModelBase {

		#region Constants and Statics


		/// <summary>
		/// Service queried with a plain request; its XML reply carries a signInMethods element
		/// under the root.
		/// </summary>
		private const string c_vendorListUrl = "http://adeactivate.adobe.com/adept/AuthenticationServiceInfo";
		/// <summary>
		/// Element lookups below only find elements in this namespace.
		/// </summary>
		private static XNamespace s_adeptNamespace = "http://ns.adobe.com/adept";


		#endregion Constants and Statics

		#region Members and Properties

		/// <summary>
		/// Holds only descriptors that are not hidden, in the order the service lists them, so
		/// index i here matches Vendors[i] and GetSignInMethodDescriptor(i).
		/// </summary>
		private List<SignInMethodDescriptor> m_signInDescriptors = new List<SignInMethodDescriptor>();

		public IAuthorizationDialogBox AuthorizationDialogBox { private get; set; }

		/// <summary>
		/// False both before loading finishes and when the service listed no visible methods.
		/// </summary>
		public bool AreSignInDescriptorsLoaded { get { return m_signInDescriptors.Count > 0; } }
		public string[] Vendors {
			get {
				if (m_signInDescriptors == null) {
					return null;
				}
				else {
					return m_signInDescriptors.Select(s => s.Name).ToArray();   
				}
			}
		}

		#endregion Members and Properties

		#region Constructors and Destructor

		public AuthorizationViewModel(ViewModelLocator locator)
			: base(locator) {
			}

		#endregion Constructors and Destructor

		#region Methods

		/// <summary>
		/// Clearing here makes AreSignInDescriptorsLoaded false at once; the dispatcher is passed
		/// as task state so the worker can return to the UI thread.
		/// </summary>
		public void PopulateSignInDescriptors(Dispatcher dispatcher) {
			this.m_signInDescriptors.Clear();
			Task t = new Task(this.RetrieveVendorList, dispatcher);
			t.Start();
		}

		public SignInMethodDescriptor GetSignInMethodDescriptor(int index) {
			if (index < 0 || index >= this.m_signInDescriptors.Count) {
				return null;
			}
			else {
				return this.m_signInDescriptors[index];
			}
		}

		/// <summary>
		/// Runs on a background thread, so every UI action goes through dispatcher.Invoke, which
		/// blocks until the UI thread has run it.
		/// </summary>
		private void RetrieveVendorList(object dispatcherObj) {
			Dispatcher dispatcher = dispatcherObj as Dispatcher;
			if (dispatcher == null) {
				throw new ArgumentException("The parameter 'dispatcherObj' must point to a valid Dispatcher object.");
			}
			try {
				this.m_signInDescriptors.Clear();
				HttpWebRequest request = WebRequest.Create(AuthorizationViewModel.c_vendorListUrl) as HttpWebRequest;
				request.Proxy = WebRequest.GetSystemWebProxy();
				HttpWebResponse response = null;
				try {
					response = request.GetResponse() as HttpWebResponse;
					// A reply with any status other than OK is handled exactly like a network
					// failure.
					if (response.StatusCode != HttpStatusCode.OK) {
						response.Close();
						dispatcher.Invoke(this.DisplayNotConnectedDialogBox);
						return;
					}
				}
				catch (Exception) {
					dispatcher.Invoke(this.DisplayNotConnectedDialogBox);
					return;
				}
				XDocument xmlDocument;
				using (response)
				using (XmlReader reader = XmlReader.Create(response.GetResponseStream())) {
					xmlDocument = XDocument.Load(reader);
				}
				XElement signInMethods = xmlDocument.Root.Element(AuthorizationViewModel.s_adeptNamespace + "signInMethods");
				// Without a signInMethods element the method returns quietly, with no notification
				// and no dialog, leaving the list empty.
				if (signInMethods == null) {
					return;
				}
				IEnumerable<XElement> signInMethodElements = signInMethods.Elements(AuthorizationViewModel.s_adeptNamespace + "signInMethod");
				foreach (XElement element in signInMethodElements) {
					if (element == null) {
						continue;
					}
					SignInMethodDescriptor item = new SignInMethodDescriptor(element);
					// Hidden methods never enter the list, so their positions are not counted by
					// any index.
					if (item.Hide) {
						continue;
					}
					this.m_signInDescriptors.Add(item);
				}
				// Notifications are raised only after the whole list is built.
				dispatcher.Invoke(this.UpdateVendorList);
			}
			catch (Exception) {
				// A reply that cannot be read is handled as one that never came.
				dispatcher.Invoke(this.DisplayNotConnectedDialogBox);
				return;
			}
		}
		private void UpdateVendorList() {
			this.OnPropertyChanged("Vendors");
			this.OnPropertyChanged("AreSignInDescriptorsLoaded");
		}
		private void DisplayNotConnectedDialogBox() {
			this.AuthorizationDialogBox.DisplayNoInternetConnection();
			this.AuthorizationDialogBox.CloseDialog();
		}
		#endregion Methods
	}
}
