/*
 * Shows an on-screen alert for an incoming push payload and defines immutable models for device
 * registration and push data. HandleIncomingPush reads the "page" key, maps only "MESSAGES" and
 * "ANNOUNCEMENT" to alert text, and ignores every other value.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrabeBex
{
	public class RegisterUserDeviceModel
	{
		public string Email { get; }
		public int UserId { get; }
		public string UniqueDeviceId { get; }

		public RegisterUserDeviceModel(string email, int userId, string uniqueDeviceID)
		{
			Email = email;
			UserId = userId;
			UniqueDeviceId = uniqueDeviceID;
		}
	}

	public static class PushNotificationsManager
	{
		public static PushNotificationModel pushNotificationModel;

		public static async void HandleIncomingPush(IDictionary<string, string> data)
		{
			// When the key is absent, TryGetValue leaves pageName null, so the check below returns
			// without showing anything.
			data.TryGetValue("page", out string pageName);

			if (string.IsNullOrEmpty(pageName))
			{
				return;
			}

			string message = "";
			if (pageName == "MESSAGES")
			{
				message = "You have a new message";
			}
			else if (pageName == "ANNOUNCEMENT")
			{
				message = "There is a new announcement";
			}

			if (!string.IsNullOrEmpty(message))
			{
				// The alert is marshalled onto the main thread because DisplayAlert touches the
				// UI; the title is empty.
				await MainThread.InvokeOnMainThreadAsync(async () => await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", message, Constant.OK_Message));
			}
		}
	}

	public class PushNotificationModel
	{
		public string SchoolId { get; }
		public string Page { get; }
		public string RecordId { get; }
		public string UserId { get; }

		public PushNotificationModel(string schoolId, string userId,string page, string recordId)
		{
			SchoolId = schoolId;
			Page = page;
			RecordId = recordId;
			UserId = userId;
		}
	}
}
