/*
 * Holds one chat message read from JSON with snake_case keys and derives display values for data
 * binding. Most derived properties compare UserId with GlobalUser.Id on each read, so one message
 * renders as outgoing or incoming depending on who is signed in. Only ShowIsRead raises
 * PropertyChanged; the computed properties send no notification when GlobalUser.Id, the theme or
 * Message changes. Width sizing reads the tag-stripped text that StripHtml produces.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenleLia.Models
{
    public class ChatMessage: INotifyPropertyChanged
    {
		public event PropertyChangedEventHandler PropertyChanged;

		private string _timestamp;
		private bool showIsRead;

		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("user_id")]
		public int UserId { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }

		[JsonProperty("chat_message_type")]
		public int ChatMessageType { get; set; }

		[JsonProperty("chat_room_id")]
		public int ChatRoomId { get; set; }

		[JsonProperty("date_created")]
		public string DateCreated { get; set; }

		[JsonProperty("formatted_date")]
		public string FormattedDate { get; set; }

		[JsonProperty("is_read")]
		public int IsRead { get; set; }

		[JsonProperty("deleted_at")]
		public string DeletedAt { get; set; }

		[JsonProperty("user")]
		public User User { get; set; }

		[JsonProperty("formattedTime")]
		public string FormattedTime { get; set; }

		/// <summary>
		/// The current user's messages go to the end side and expand; everyone else's sit at the
		/// start.
		/// </summary>
		public LayoutOptions ChatHorizontalOptions
		{
			get
			{

				if (this.UserId != GlobalUser.Id)
				{
					return LayoutOptions.Start;
				}
				else
				{
					return LayoutOptions.EndAndExpand;
				}
				
			}
		}

		public Color ChatBubbleTextColor
		{
			get
			{
				if (this.UserId != GlobalUser.Id)
				{
					return Color.Black;
				}
				else
				{
					return Color.Black;
				}
			}
		}

		public Color ChatBubbleBackgroundColor
		{
			get
			{

				// The colour depends on both the sender and AppInfo.RequestedTheme, read at each
				// get, so a theme switch shows only once the binding is read again.
				if (this.UserId != GlobalUser.Id)
				{
					if (AppInfo.RequestedTheme == AppTheme.Dark)
					{
						return Color.FromHex("#303236");
					}
					else
					{
						return Color.FromHex("#ffffff");
					}
				}
				else
				{
					if (AppInfo.RequestedTheme == AppTheme.Dark)
					{
						return Color.FromHex("#ff7a1d");
					}
					else
					{
						return Color.FromHex("#fdc49c");
					}
				}
			}
		}

		public Color ChatBubbleBorderColor
		{
			get
			{
				if (this.UserId != GlobalUser.Id)
				{
					return Color.Transparent;
				}
				else
				{
					return Color.Transparent;
				}
			}
		}

		public Color ChatBubbleTimeTextColor
		{
			get
			{
				if (this.UserId != GlobalUser.Id)
				{
					return Color.FromHex("#8a8a8d");
				}
				else
				{
					return Color.FromHex("#80897e");
				}
			}
		}

		public bool ChatDisplayProfilePictureThumbnail
		{
			get
			{
				if (this.UserId != GlobalUser.Id)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// This gives the same answer as IsOutgoingMessage, and IsIncomingMessage is its inverse.
		/// </summary>
		public bool IsUsersMessage
		{
			get
			{
				if (this.UserId != GlobalUser.Id)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public bool IsOutgoingMessage
		{
			get
			{
				if (this.UserId == GlobalUser.Id)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public bool IsIncomingMessage
		{
			get
			{
				if (this.UserId == GlobalUser.Id)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Type 1 counts as text and type 3 as GIF; any other value makes both flags false.
		/// </summary>
		public bool IsTextMessage
		{
			get
			{
				if (ChatMessageType == 1)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public bool IsGifMessage
		{
			get
			{
				if (ChatMessageType == 3)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Counts characters after tags become single spaces: "&lt;b&gt;hi&lt;/b&gt;" gives " hi "
		/// of length 4, so -1 is returned; more than 23 characters returns 200.
		/// </summary>
		public int SetWidth
		{
			get
			{

				if (MessageStringWithoutHTML.Length > 23)
				{
					return 200;
				}
				else
				{
					return -1;
				}
			}
		}

		public bool ShowIsRead
		{
			get { return showIsRead; }
			// PropertyChanged fires on every set, even when the value is unchanged.
			set
			{ 
				showIsRead = value;
				OnPropertyChanged(nameof(ShowIsRead));
			}
		}

		public string MessageWithHTML
		{
			get { return Message; }
		}

		public string MessageStringWithoutHTML
		{
			get { return StripHtml(Message); }
		}

		void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		public string StripHtml(string input)
		{
			// The lazy match ends each tag at the nearest '>', and '.' skips newlines, so a tag
			// split across lines stays; a null input makes Replace throw.
			var regex = new Regex("</?.+?>");
			return regex.Replace(input, " ");
		}
	}

}
