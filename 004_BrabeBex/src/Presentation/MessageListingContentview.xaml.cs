/*
 * Shows the user's received and sent messages in one list with a detail pane, switching modes by
 * toggling control visibility rather than by navigating. Global.isSentEnable records the active
 * tab and is read by the constructors, SetInitial, FetchMessages and the tap handler, so its value
 * when a view is built picks the starting tab. The two header buttons are shared by every mode,
 * and handlers branch on their current Text or Image ("Edit", "Delete", "Reply", "Cancel",
 * "Back"), so each state change must leave those values consistent. Received messages can be
 * picked for bulk delete after pressing Edit, or removed one at a time by a swipe action. Compose
 * and reply swap this view's Content for a ComposeMailContentView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Helpers;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using Newtonsoft.Json;
using BottomBar.XamarinForms;
using Serilog;
using Framework.Business.Parent;
using Framework.Logging;

namespace BrabeBex.Presentation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessageListingContentview : ContentView
	{

		//Properties 
		ObservableCollection<MessageListingModel> _sentMessagesCollection;
		/// <summary>
		/// Sent messages held for the list; filled outside this view's handlers.
		/// </summary>
		public List<MessageListingModel> _tempData = new List<MessageListingModel>();
		ObservableCollection<RecievedMessagesModel> _receivedMessageCollection;
		/// <summary>
		/// Received messages picked in edit mode, added and removed in Handle_ItemTapped in step
		/// with _selectedIDs.
		/// </summary>
		public List<RecievedMessagesModel> _recieveData = new List<RecievedMessagesModel>();
		/// <summary>
		/// Field initializers run before any constructor body, so an exception while deserializing
		/// the stored school details escapes the first constructor's try block.
		/// </summary>
		SchoolInfoModel _selectedSchoolJSON = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
		int _numberOfSendMessages;
		/// <summary>
		/// Starts true, so until something sets it false the views show the empty label rather than
		/// the list.
		/// </summary>
		bool isEmptyMessage = true;
		private string _noRecievedMessage = "No Received Messages found";
		private string _noSentMessage = "No Sent Messages found";
		/// <summary>
		/// The other party of the message open in detail: the recipient for a sent message, the
		/// sender for a received one. Used for reply visibility and passed to the compose view on
		/// Reply.
		/// </summary>
		string recepeintID;


		//Constructor
		public MessageListingContentview()
		{
			// Any exception while building the view or loading messages is swallowed.
			try
			{
				InitializeComponent();
				Global.isComposeMailContentViewOpened = false;
				SetInitial();
				// Hidden here; FetchMessages re-applies SetComposeButtonVisibility in its finally
				// block once loading ends.
				ComposeButton.IsVisible = false;
				shouldDisplayPage = true;
				FetchMessages();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Opens directly in detail mode, filling the pane through SetDetailData with the list
		/// hidden.
		/// </summary>
		public MessageListingContentview(bool isDetailMessage)
		{
			InitializeComponent();
			Global.isComposeMailContentViewOpened = false;
			SetInitial();
			cancelButton.IsVisible = true;
			replyButton.Text = "Reply";
			replyButton.IsVisible = true;
			DetailContentView.IsVisible = true;
			listViewMessage.IsVisible = false;
			SetDetailData();
		}

		public MessageListingContentview(bool shouldDisplayMessageListingPage, bool isBottomBackButtonPressed)
		{
			// The view is built only when this flag is true; it then returns to list mode and
			// reloads.
			if (isBottomBackButtonPressed)
			{
				InitializeComponent();
				Global.isComposeMailContentViewOpened = false;
				SetInitial();
				WorkingAfterDetailBackButtonIsPressed();
			}
		}

		//Overriden Methods


		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}


		//Event Handlers

		async void ReceiveClicked(object sender, EventArgs e)
		{
			// Cleared first so the tap and binding handlers treat list items as
			// RecievedMessagesModel.
			Global.isSentEnable = false;
			_sentMessagesCollection = new ObservableCollection<MessageListingModel>();
			_receivedMessageCollection = new ObservableCollection<RecievedMessagesModel>();
			// Uses isEmptyMessage as it stands before this reload, so the label reflects the
			// previous load.
			if (isEmptyMessage)
			{
				emptyLabel.IsVisible = true;
				emptyLabel.Text = _noRecievedMessage;
				listViewMessage.IsVisible = false;
				replyButton.IsEnabled = false;
				replyButton.Text = "  ";

			}
			else
			{
				emptyLabel.IsVisible = false;
				listViewMessage.IsVisible = true;
				replyButton.IsEnabled = true;
				replyButton.Text = "Edit";
			}

			cancelButton.IsVisible = false;
			if (Device.RuntimePlatform == Device.iOS)
			{
				sendLabel.TextColor = Color.FromHex("#C7C7C7");
				underline2.BackgroundColor = Color.Transparent;
				recieveLabel.TextColor = Color.FromHex("#555655");
				underline1.BackgroundColor = Color.FromHex("#555655");
			}
			else
			{
				sendLabel.TextColor = Color.FromHex("#C7C7C7");
				underline2.BackgroundColor = Color.Transparent;
				recieveLabel.TextColor = Color.White;
				underline1.BackgroundColor = Color.White;
			}
			DetailContentView.IsVisible = false;
			listViewMessage.IsVisible = true;
			DependencyService.Get<IProgressInterface>().Show("Loading...");
			SetComposeButtonVisibility();
			if (DataAccess.DataAccess.CheckConnection())
			{
				// Not awaited; the handler returns while the load continues.
				ReceiveMessages();
			}
			else
			{
				await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
			}

		}

		void Handle_BindingContextChangedView(object sender, EventArgs e)
		{
			// Sent items lose their context actions, so swipe delete exists only on the Received
			// tab.
			if (Global.isSentEnable)
			{
				var viewCell = sender as ViewCell;
				viewCell.ContextActions.Clear();
			}
		}


		async void DeleteButtonClickedBySwipe(object sender, EventArgs e)
		{
			try
			{
				// Assumes a received item, which holds because sent cells have their actions
				// cleared.
				var data = (sender as MenuItem).CommandParameter as RecievedMessagesModel;
				if (DataAccess.DataAccess.CheckConnection())
				{
					// Reuses _selectedIDs for a single ID, so any selection made in edit mode is
					// discarded.
					_selectedIDs.Clear();
					_selectedIDs.Add(data.MessageID);
					// The item leaves the local collection only after the delete call completes,
					// and the shared global collection is then pointed at the updated list.
					await DeleteMessage();
					_receivedMessageCollection.Remove(data);
					Global.recievedMessagesCollection = _receivedMessageCollection;
				}
				else
				{
					await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
				}
			}
			catch (Exception)
			{
			}
		}


		void Handle_BindingContextChanged(object sender, EventArgs e)
		{

		}


		async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{

			try
			{
				// Unsubscribed during the awaited work so repeated taps can't start overlapping
				// runs; the finally block re-subscribes even after an exception.
				listViewMessage.ItemTapped -= Handle_ItemTapped;
				if (Global.isSentEnable)
				{
					var data = e.Item as MessageListingModel;
					cancelButton.IsVisible = true;
					cancelButton.Text = "Back";
					if (Device.RuntimePlatform == Device.Android)
					{
						cancelButton.Image = "backButton.png";
						cancelButton.Scale = 0.8;
						cancelButton.TextColor = Color.Transparent;
					}
					cancelButton.IsEnabled = true;
					replyButton.Text = "Reply";
					Global.detail = data.Message;
					Global.name = data.SenderName;
					Global.subject = data.Subject;
					Global.dateString = data.DateString;
					listViewMessage.IsVisible = false;
					DetailContentView.IsVisible = true;
					ComposeButton.IsVisible = false;
					fromLabel.Text = "To:";
					fromLabelValue.Text = Global.name;
					subjectLabelValue.Text = Global.subject;
					message.Text = Global.detail;
					// For a sent message the reply target is the recipient.
					recepeintID = data.RecipientID;
					dateLabel.Text = data.DateString;
					SetReplyButtonVisibility(recepeintID);

				}
				else
				{
					var data = e.Item as RecievedMessagesModel;
					// ImageURL doubles as selection state: "Message_Deselected.png" or
					// "Message_selected.png" means edit mode and toggles the pick, while any other
					// value means normal mode and opens the detail.
					if (data.ImageURL == "Message_Deselected.png")
					{
						data.ImageURL = "Message_selected.png";
						_selectedIDs.Add(data.MessageID);
						_recieveData.Add(data);
						if (_selectedIDs.Count != 0)
						{
							replyButton.Text = "Delete";
						}
						else
						{
							replyButton.Text = " ";
						}
					}
					else if (data.ImageURL == "Message_selected.png")
					{
						data.ImageURL = "Message_Deselected.png";
						// Removes the first matching ID, keeping _selectedIDs in step with the
						// toggled image.
						var index = _selectedIDs.IndexOf(data.MessageID);
						_selectedIDs.RemoveAt(index);
						_recieveData.Remove(data);
						if (_selectedIDs.Count != 0)
						{
							replyButton.Text = "Delete";
						}
						else
						{
							replyButton.Text = " ";
						}
					}
					else
					{
						if (data.IsUnRead)
						{
							// The badge is reset to zero and then set one lower, e.g. 3 unread
							// shows 2; Global.numberOfUnreadMessages itself is not changed here.
							if (Global.numberOfUnreadMessages > 0)
							{
								Global.bottomBarPage.Children[0].SetBadgeCount(0);
								Global.bottomBarPage.Children[0].SetBadgeCount(Global.numberOfUnreadMessages - 1);
							}
						}
						MessageDataAccess messageDataAccess = new MessageDataAccess();
						// Marks the message read on the server before the detail is shown.
						await messageDataAccess.SetMessageStatus(data.MessageID);
						cancelButton.IsVisible = true;
						cancelButton.Image = "backButton.png";
						cancelButton.IsEnabled = true;
						// iOS shows a "Back" label and Android shows the backButton.png image;
						// Back_ButtonPressed recognizes either.
						if (Device.RuntimePlatform == Device.iOS)
						{
							cancelButton.Image = null;
							cancelButton.Text = "Back";
						}
						else
						{
							cancelButton.Text = "";
							cancelButton.Image = "backButton.png";
							cancelButton.Scale = 0.8;
						}
						replyButton.Text = "Reply";
						Global.detail = data.Message;
						Global.name = data.SenderName;
						Global.subject = data.Subject;
						Global.date = data.DateString;
						Global.dateString = data.DateString;
						listViewMessage.IsVisible = false;
						DetailContentView.IsVisible = true;
						ComposeButton.IsVisible = false;
						fromLabel.Text = "From:";
						fromLabelValue.Text = Global.name;
						subjectLabelValue.Text = Global.subject;
						message.Text = Global.detail;
						dateLabel.Text = data.DateString;
						// For a received message the reply target is the sender.
						recepeintID = data.SenderID;
						SetReplyButtonVisibility(recepeintID);
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				listViewMessage.ItemTapped += Handle_ItemTapped;
			}
		}

		void ComposeButtonClicked(object sender, EventArgs e)
		{
			try
			{
				// Replaces this view's content, so the list is gone until a new listing view is
				// built.
				Content = new ComposeMailContentView();
			}
			catch (Exception)
			{
			}
		}

		async void Back_ButtonPressed(object sender, EventArgs e)
		{
			Button b = (Button)sender;
			// "Cancel" (iOS) or back_arrow.png (Android) means leaving edit mode: bullets go back
			// to "Arrow.png" and the header returns to Edit.
			if (b.Text == "Cancel" || (string)b.Image == "back_arrow.png")
			{
				ChangeBullets("Arrow.png");
				b.Text = " ";
				b.IsEnabled = false;
				b.Image = null;
				replyButton.IsEnabled = true;
				replyButton.Text = "Edit";
				replyButton.IsVisible = true;
			}
			else if (b.Text == "Back" || (string)b.Image == "backButton.png")
			{
				// "Back" or backButton.png means leaving the detail pane and reloading the list.
				WorkingAfterDetailBackButtonIsPressed();
			}
		}

		async void ReplyButtonPressed(object sender, EventArgs e)
		{
			Button b = (Button)sender;
			// Edit starts selection with an empty ID list and blank reply text; the first tap on
			// an item turns the text into "Delete".
			if (b.Text == "Edit")
			{
				_selectedIDs.Clear();
				if (Device.RuntimePlatform == Device.Android)
				{
					cancelButton.Image = "back_arrow.png";
					cancelButton.Scale = 0.8;
					cancelButton.IsVisible = true;
					cancelButton.IsEnabled = true;
				}
				else
				{
					cancelButton.IsVisible = true;
					cancelButton.IsEnabled = true;
					cancelButton.Text = "Cancel";
					cancelButton.Image = null;
					cancelButton.TextColor = Color.Black;
				}
				replyButton.Text = "";
				ChangeBullets("Message_Deselected.png");
			}
			else if (b.Text == "Delete")
			{
				if (DataAccess.DataAccess.CheckConnection())
				{
					DependencyService.Get<IProgressInterface>().Show("Loading...");
					// The deletion is awaited before isEmptyMessage is read to choose between the
					// empty label and the list.
					await DeleteMessage();
					cancelButton.IsVisible = true;
					cancelButton.Text = "";
					cancelButton.IsEnabled = false;
					cancelButton.Image = null;
					if (isEmptyMessage)
					{
						replyButton.IsEnabled = false;
						replyButton.Text = "  ";
						emptyLabel.IsVisible = true;
						if (Global.isSentEnable)
						{
							emptyLabel.Text = _noSentMessage;
						}
						else
						{
							emptyLabel.Text = _noRecievedMessage;
						}
						listViewMessage.IsVisible = false;
					}
					else
					{
						replyButton.IsEnabled = true;
						replyButton.Text = "Edit";
						emptyLabel.IsVisible = false;
						listViewMessage.IsVisible = true;
					}
				}
				else
				{
					await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
				}
			}
			else if (b.Text == "Reply")
			{
				// Opens compose prefilled with the detail's name and the reply target stored in
				// recepeintID.
				ComposeMailContentView thiscomposeMailContentView = new ComposeMailContentView(true, Global.name, recepeintID, false);
				Content = thiscomposeMailContentView;
			}
		}

		void MessageListItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
		}

		async void SentClicked(object sender, EventArgs e)
		{
			Global.isSentEnable = true;
			_sentMessagesCollection = new ObservableCollection<MessageListingModel>();
			_receivedMessageCollection = new ObservableCollection<RecievedMessagesModel>();
			// The Sent tab has no edit or delete mode, so the right-hand button is hidden.
			replyButton.IsVisible = false;
			cancelButton.IsVisible = false;
			if (Device.RuntimePlatform == Device.iOS)
			{
				sendLabel.TextColor = Color.FromHex("#555655");
				underline2.BackgroundColor = Color.FromHex("#555655");
				recieveLabel.TextColor = Color.FromHex("#C7C7C7");
				underline1.BackgroundColor = Color.Transparent;
			}
			else
			{
				sendLabel.TextColor = Color.White;
				underline2.BackgroundColor = Color.White;
				recieveLabel.TextColor = Color.FromHex("#C7C7C7");
				underline1.BackgroundColor = Color.Transparent;
			}
			DetailContentView.IsVisible = false;
			listViewMessage.IsVisible = true;
			DependencyService.Get<IProgressInterface>().Show("Loading...");
			SetComposeButtonVisibility();
			if (DataAccess.DataAccess.CheckConnection())
			{
				SentMessages();
			}
			else
			{
				await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
			}

		}

		private void SetReplyButtonVisibility(string senderId)
		{
			// An ID of "0" is governed by the contact-school setting, and any other ID by the
			// message-teacher-directly setting. This method only hides the button and never shows
			// it.
			if (senderId == "0")
			{
				if (!Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
				{
					replyButton.IsVisible = false;
				}
			}
			else
			{
				if (!Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly)
				{
					replyButton.IsVisible = false;
				}
			}
		}

		private void SetComposeButtonVisibility()
		{
			// Compose stays visible when at least one of the two messaging settings allows it.
			if (!Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly && !Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
			{
				ComposeButton.IsVisible = false;
			}
			else
			{
				ComposeButton.IsVisible = true;
			}
		}
		//Helper Methods
		private void SetInitial()
		{			
			// Styles the header for each platform and highlights the active tab from
			// Global.isSentEnable; cancelButton always ends hidden.
			SetComposeButtonVisibility();
			if (Device.RuntimePlatform == Device.iOS)
			{
				cancelButton.Text = "Back";
				navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
				relativeLayoutParent.BackgroundColor = Color.FromHex("#F8F8F8");
				messageLabel.VerticalTextAlignment = TextAlignment.Center;
				messageLabel.VerticalOptions = LayoutOptions.Center;
				messageLabel.HorizontalOptions = LayoutOptions.Center;
				messageLabel.HorizontalTextAlignment = TextAlignment.Center;
				messageLabel.TextColor = Color.FromHex("#E75158");
				messageLabel.HorizontalOptions = LayoutOptions.Center;
				messageLabel.HorizontalTextAlignment = TextAlignment.End;
				cancelButton.TextColor = Color.Black;
				replyButton.TextColor = Color.Black;
				recieveLabel.BackgroundColor = Color.FromHex("#F8F8F8");
				sendLabel.BackgroundColor = Color.FromHex("#F8F8F8");
				if (Global.isSentEnable)
				{
					recieveLabel.TextColor = Color.FromHex("#C7C7C7");
					underline1.BackgroundColor = Color.Transparent;
					sendLabel.TextColor = Color.FromHex("#555655");
					underline2.BackgroundColor = Color.FromHex("#555655");
				}
				else
				{
					recieveLabel.TextColor = Color.FromHex("#555655");
					underline1.BackgroundColor = Color.FromHex("#555655");
					sendLabel.TextColor = Color.FromHex("#C7C7C7");
					underline2.BackgroundColor = Color.Transparent;
				}
				cancelButton.Margin = new Thickness(20, 0, 0, 0);
			}
			else
			{
				cancelButton.Text = "";
				relativeLayoutParent.BackgroundColor = Color.FromHex("#E75158");
				cancelButton.Image = "backButton.png";
				messageLabel.VerticalTextAlignment = TextAlignment.Center;
				messageLabel.VerticalOptions = LayoutOptions.Center;
				messageLabel.FontAttributes = FontAttributes.Bold;
				messageLabel.Margin = new Thickness(-40, 0, 0, 0);
				messageLabel.TextColor = Color.White;
				messageLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				messageLabel.HorizontalTextAlignment = TextAlignment.Start;
				navigationGrid.BackgroundColor = Color.FromHex("#E75158");
				recieveLabel.BackgroundColor = Color.FromHex("#E75158");
				sendLabel.BackgroundColor = Color.FromHex("#E75158");
				replyButton.TextColor = Color.White;
				if (Global.isSentEnable)
				{
					recieveLabel.TextColor = Color.FromHex("#C7C7C7");
					underline1.BackgroundColor = Color.Transparent;
					sendLabel.TextColor = Color.White;
					underline2.BackgroundColor = Color.White;
				}
				else
				{
					recieveLabel.TextColor = Color.White;
					underline1.BackgroundColor = Color.White;
					sendLabel.TextColor = Color.FromHex("#C7C7C7");
					underline2.BackgroundColor = Color.Transparent;
				}
				cancelButton.Margin = new Thickness(2, 0, 0, 0);
			}
			cancelButton.IsVisible = false;
		}

		/// <summary>
		/// Returns from the detail pane to the list and reloads it.
		/// </summary>
		private async void WorkingAfterDetailBackButtonIsPressed()
		{
			cancelButton.IsVisible = false;
			SetComposeButtonVisibility();
			DetailContentView.IsVisible = false;
			listViewMessage.IsVisible = true;
			if (DataAccess.DataAccess.CheckConnection())
			{
				// FetchMessages is async void and not awaited, so the isEmptyMessage check below
				// sees the value from before this reload finishes.
				FetchMessages();
			}
			else
			{
				await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
			}
			if (isEmptyMessage)
			{
				emptyLabel.IsVisible = true;
				if (Global.isSentEnable)
				{
					emptyLabel.Text = _noSentMessage;
				}
				else
				{
					emptyLabel.Text = _noRecievedMessage;
				}
				listViewMessage.IsVisible = false;
				replyButton.IsEnabled = false;
				replyButton.Text = " ";
			}
			else
			{
				emptyLabel.IsVisible = false;
				listViewMessage.IsVisible = true;
			}
		}

		/// <summary>
		/// Picks the sent or received loader from Global.isSentEnable and swallows any exception it
		/// throws.
		/// </summary>
		private async void FetchMessages()
		{			
			try
			{
				if (Global.isSentEnable)
				{
					await SentMessages();
				}
				else
				{
					await ReceiveMessages();
				}
			}
			catch (Exception)
			{
			}
			finally
			{				
					SetComposeButtonVisibility();
			}
		}
    }
}
