using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows.Threading;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.NetMessaging
{
	/// <summary>
	/// Enables communication with NetMessaging server to check for software updates.
	/// </summary>
	public class MessageCenter
	{
		/// <summary>
		/// Prevent frequent checks (less than this value in minutes, from the previous check)
		/// </summary>
		private const int c_minimalCheckWindow = 60;

		private static readonly DataContractJsonSerializer s_messageDeserializer;

		private readonly string m_messageServer;
		private readonly Dispatcher m_uiDispatcher;
		private readonly LibraryPage m_libraryPage;

		static MessageCenter ()
		{
			// Built once and shared by every check.
			s_messageDeserializer = new DataContractJsonSerializer(typeof(IEnumerable<ServerMessage>));
		}

		public MessageCenter(Dispatcher dispatcher, LibraryPage libraryPage)
		{
			m_uiDispatcher = dispatcher;
			m_libraryPage = libraryPage;
			m_messageServer = App.GetString("MessageServerUrl");
		}

		public void CheckMessages(bool isManualCheck)
		{
			if (string.IsNullOrEmpty(m_messageServer))
			{
				if (isManualCheck)
					App.DisplaySimpleMessage("UpdateServerUnavailableTitle", "UpdateServerUnavailableMessage");
				return;
			}

			//	The actual communication must be run using a Task (otherwise we end up blocking the UI thread !)
			var checkMessagesTask = new Task(InnerCheckMessages, isManualCheck);
			checkMessagesTask.Start();
		}

		/// <summary>
		/// Task for CheckMessages - it's public just because of the Task instance, where it takes a single parameter which must be a member function !
		/// </summary>
		/// <param name="isManualCheckObj"></param>
		public void InnerCheckMessages(object isManualCheckObj)
		{
			var isManualCheck = Convert.ToBoolean(isManualCheckObj);
			ServerMessage highestMessage = null;

			//	Do not run twice at the same time because we're checking/modifiying a shared resource (Fennovan.JalsaVel.Settings.PersistentSettings !)
			lock (this)
			{
				if (!isManualCheck)
				{
                    //  Prevent too many checks !

					if (PersistentSettings.Instance.LastServerMessageCheck.HasValue)
					{
						// Automatic checks within 60 minutes of the last attempt do nothing;
						// manual checks always run.
						if (DateTime.UtcNow.Subtract(new TimeSpan(0, c_minimalCheckWindow, 0)) < PersistentSettings.Instance.LastServerMessageCheck.Value)
							return;
					}
				}

				//	Record the time of this last attempt to check for updates. Note that it happens regardless if the check is successfull or not.
				//	Among other things, this will stop the application from spamming our server when there's some error/network issue.
				PersistentSettings.Instance.LastServerMessageCheck = DateTime.UtcNow;

				bool networkError;
				IEnumerable<ServerMessage> messages = GetServerMessages(out networkError);
				if (messages == null)
				{
					if (isManualCheck)
					{
						if (networkError)
							m_uiDispatcher.BeginInvoke(new Action(DisplayNetworkErrorMessage));
						else
							m_uiDispatcher.BeginInvoke(new Action(DisplayNoUpdatesAvailableMessage));
					}

					return;
				}

				// The message with the largest Timestamp wins; ties keep the first seen. With an
				// empty list or no positive timestamp none is chosen.
				long highestTimestamp = 0;
				foreach (ServerMessage msg in messages)
				{
					if (msg.Timestamp > highestTimestamp)
					{
						highestTimestamp = msg.Timestamp;
						highestMessage = msg;
					}
				}

				//	Do not continue if this message was already processed
				if (!isManualCheck)
				{
					if (PersistentSettings.Instance.LastServerMessageTimestamp.HasValue)
					{
						// Automatic checks skip messages no newer than the last one recorded;
						// manual checks show it again.
						if (PersistentSettings.Instance.LastServerMessageTimestamp.Value >= highestTimestamp)
							return;
					}
				}

				if (highestMessage == null)
				{
					//	No update is available on the server and the object of the last one is already cached.
					//	Do nothing !
					if (isManualCheck)
						m_uiDispatcher.BeginInvoke(new Action(DisplayNoUpdatesAvailableMessage));
					return;
				}

				//	Record its timestamp so that we can check in the future if a new message is posted
				PersistentSettings.Instance.LastServerMessageTimestamp = highestMessage.Timestamp;

				Version assemblyVersion;

				try
				{
					assemblyVersion = new Version(highestMessage.AssemblyVersion);
				}
				catch (Exception)
				{
					//	invalid assembly version format !  Can't parse ...
					if (isManualCheck)
						m_uiDispatcher.BeginInvoke(new Action(DisplayNoUpdatesAvailableMessage));
					return;
				}

				Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
				// Only a strictly higher assembly version opens the update dialog.
				if (assemblyVersion <= currentVersion)
				{
					//	Our server has an update but it's the same as the one we already have (it's just an description message in any case)
					if (isManualCheck)
						m_uiDispatcher.BeginInvoke(new Action(DisplayAppIsUpToDateMessage));
					return;
				}
			}

			// Runs outside the lock; only the dialog is shown on the UI thread.
			ClientCommand clientCommand = ClientCommand.CreateCommand(highestMessage, m_libraryPage);
			clientCommand.Execute(m_uiDispatcher);
		}

		private IEnumerable<ServerMessage> GetServerMessages(out bool networkError)
		{
			networkError = false;
			// A URL that is not http yields null here and throws on the next call, outside the
			// try.
			var req = WebRequest.Create(m_messageServer) as HttpWebRequest;
			HttpWebResponse res;

			try
			{
				res = req.GetResponse() as HttpWebResponse;
			}
			catch (Exception)	//	Error fetching to the server (but request URL is valid)
			{
				networkError = true;
				return null;
			}

			try
			{
				return s_messageDeserializer.ReadObject(res.GetResponseStream()) as IEnumerable<ServerMessage>;
			}
			catch (Exception)	//	Invalid message string received from the server
			{
				return null;
			}
			finally
			{
				res.Close();
			}
		}

		private void DisplayNoUpdatesAvailableMessage()
		{
			App.DisplaySimpleMessage("UpdateQueryEmptyTitle", "UpdateQueryEmptyMessage");
		}

		private void DisplayAppIsUpToDateMessage()
		{
			App.DisplaySimpleMessage("UpdateAppIsUpToDateTitle", "UpdateAppIsUpToDateMessage");
		}

		private void DisplayNetworkErrorMessage()
		{
			App.DisplaySimpleMessage("UpdateServerErrorTitle", "UpdateServerErrorMessage");
		}
	}
}
