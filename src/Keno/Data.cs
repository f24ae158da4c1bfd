/*
 * Holds the player's state and the game settings as one lazily created singleton. RefineGameInfo
 * fills rooms, pay table, bonus rounds, deals, products, more games and spin rewards from
 * RalnoNix's game info dictionary. It also stores the starting cash. Reset reads that cash and the
 * first deal's duration, so calling Reset before RefineGameInfo gives zero cash and a zero deal
 * timer. RefineSession overwrites the player fields from the saved session and then runs Timer
 * forward by the seconds spent away.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;
using UnityEngine;

namespace Keno
{
	// The player's session and the game info, read from RalnoNix's files
	public class Data
	{
		#region Nested Types
		/// <summary>
		/// This is the signature of VIPRewardAvailableCallback, which is invoked with no arguments.
		/// </summary>
		public delegate void VIPRewardCallback();

		public class Room
		{
			public double MaxBet;
			/// <summary>
			/// These are dollar amounts converted one by one from the game info list.
			/// GetBetIndexBasedOnCash scans them from the last to the first.
			/// </summary>
			public double[] Bets;
			// Spots ("1".."10") -> "first"/"second" -> [matching, non-matching, random]
			public Dictionary<string, object> Logic;
		}

		public class DealOfTheDay
		{
			public List<string> ImagesNames;
			/// <summary>
			/// Reset copies the first deal's value into m_CurrentDealTimer.
			/// </summary>
			public float Duration;
		}

		public class InAppProduct
		{
			public string ID;
			public int TotalReward;
		}

		public class MoreGame
		{
			public int Status;
			public string ObjectCode;
			public string Url;
			public string GameName;
		}
		#endregion

		#region Declarations
		/// <summary>
		/// The isVIPRewardAvailable setter calls this only when the flag actually changes.
		/// </summary>
		public static VIPRewardCallback VIPRewardAvailableCallback;

		private static Data mInstance;
		public static Data Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new Data();
				}
				return mInstance;
			}
		}

		// Player
		public string nameOfPlayer = string.Empty;
		public string dateOfJoining = string.Empty;
		/// <summary>
		/// Reset derives this from the dollar startingCash, and GetBetIndexBasedOnCash compares
		/// bets against it in cents.
		/// </summary>
		public long m_CashInCents = 0;
		public int m_Level = 1;
		public int m_XP = 0;
		public int m_AvatarId = 3;
		public int m_TemporaryChips = 0;
		public int m_FacebookConnectCount = 0;
		public bool isFacebookFirstLaunch = false;
		public bool isPremiumUser = false;
		public bool canShowRateUsAlert = true;

		// Settings
		public bool isMusicOn = true;
		public bool isSoundsOn = true;
		public bool isNotificationOn = true;

		// Spin wheel and special bonus
		public float m_SpinWheelTimer = 0;
		public int m_SpinCount = 0;
		public int m_LastSpinTimeStamp = 0;
		public int m_DayCountSinceCame = 0;
		public float m_SpecialBonusTimer = 0;

		// VIP
		public int m_VIPLevel = 0;
		public int m_VIPDaysLeft = 0;
		public float m_VIPTimer = 0;
		public int m_LastVIPRewardTS = 0;

		private bool mIsVIPRewardAvailable = false;
		public bool isVIPRewardAvailable
		{
			get { return mIsVIPRewardAvailable; }
			set
			{
				// Assigning the current value does nothing, so the callback fires once per change.
				if (mIsVIPRewardAvailable != value)
				{
					mIsVIPRewardAvailable = value;
					if (VIPRewardAvailableCallback != null)
					{
						VIPRewardAvailableCallback();
					}
				}
			}
		}

		// Calendar
		public int m_CalendarDays = 0;
		public int m_LastCalendarShownTS = 0;
		public bool isCalendarRewardAvailable = false;
		public float m_OneDayTimer = 0;

		// Deal of the day
		public int m_DealOfTheDayIndex = 0;
		public float m_CurrentDealTimer = 0;
		public float m_DealOfTheDayTimer = 0;

		// Game info
		public List<Room> m_Rooms = new List<Room>();
		public List<DealOfTheDay> m_Deals = new List<DealOfTheDay>();
		public List<InAppProduct> inAppProductsList = new List<InAppProduct>();
		public List<MoreGame> m_MoreGames = new List<MoreGame>();
		public List<string> m_BannerImagesNames = new List<string>();
		public List<int> m_SpinWheelRewards = new List<int>();
		/// <summary>
		/// There is one entry per number of cards played, and index 0 is one card.
		/// </summary>
		public int[] m_NoOfBonusRounds = new int[4];
		public int m_AdsReward = 0;
		public float m_DelayForDealOfTheDay = 0;
		public int m_SandBoxMode = 0;

		// Spots -> hits -> pay per credit
		private Dictionary<int, Dictionary<int, int>> payTable = new Dictionary<int, Dictionary<int, int>>();
		/// <summary>
		/// This is in dollars, and only Reset reads it.
		/// </summary>
		private double startingCash = 0;
		#endregion

		#region PlayerPrefs
		/// <summary>
		/// Each PlayerPrefs-backed setter saves at once.
		/// </summary>
		public int GameInfoVersion
		{
			get { return PlayerPrefs.GetInt("GameInfoVersion", 0); }
			set { PlayerPrefs.SetInt("GameInfoVersion", value); PlayerPrefs.Save(); }
		}

		public int GameImagesResetTimestamp
		{
			get { return PlayerPrefs.GetInt("GameImagesResetTimestamp", 0); }
			set { PlayerPrefs.SetInt("GameImagesResetTimestamp", value); PlayerPrefs.Save(); }
		}

		public bool isFirstLaunch
		{
			// This defaults to true when the key was never written, so a fresh install counts as a
			// first launch.
			get { return PlayerPrefs.GetInt("isFirstLaunch", 1) == 1; }
			set { PlayerPrefs.SetInt("isFirstLaunch", value ? 1 : 0); PlayerPrefs.Save(); }
		}

		// Ids of the scheduled local notifications, slots 1..4; -1 when none
		public int GetNotificationID(int index)
		{
			// The key is "NotificationID" followed by the slot, for example NotificationID2.
			return PlayerPrefs.GetInt("NotificationID" + index, -1);
		}

		public void SetNotificationID(int index, int notificationID)
		{
			PlayerPrefs.SetInt("NotificationID" + index, notificationID);
			PlayerPrefs.Save();
		}
		#endregion

		#region Facebook
		public string FacebookID
		{
			// The id comes from the current access token only while logged in; otherwise it is
			// empty.
			get { return FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : string.Empty; }
		}

		public string FacebookName
		{
			// FacebookManager fills userName after its /me request returns, so this can be empty
			// right after login.
			get { return FB.IsLoggedIn ? FacebookManager.Instance.userName : string.Empty; }
		}
		#endregion

		#region Game Info
		// Reads the game info into the fields. Returns true only when the game must stop: this version is no longer
		// supported, so the force-update popup is shown instead.
		public bool RefineGameInfo()
		{
			// Indexing gameInfo by section name throws when a section is missing. Only values read
			// through Get fall back to defaults.
			Dictionary<string, object> gameInfo = RalnoNix.Instance.GetGameInfoDictionary();

			Dictionary<string, object> masterValues = (Dictionary<string, object>)gameInfo["masterValues"];
			// This is a substring test on the text. For example, "1.2,1.3" accepts version "1.3",
			// and a missing key gives empty text.
			if (!Get<string>(masterValues, "supportedVersions", string.Empty).Contains(RalnoNix.APP_VERSION))
			{
				Globals.Instance.Instantiate<ForceUpdate>("Force-Update").Initialize(Get<string>(masterValues, "forceUpdateMessage", string.Empty),
					Get<string>(masterValues, "storeUrl", string.Empty));
				// It returns before any field is touched, so the previous values stay.
				return true;
			}

			startingCash = Get<double>(masterValues, "startingCash", 0);
			m_AdsReward = Get<int>(masterValues, "adsReward", 0);
			m_DelayForDealOfTheDay = Get<float>(masterValues, "delayForDealOfTheDay", 0);
			m_SandBoxMode = Get<int>(masterValues, "sandBoxMode", 0);

			// Rooms, in the order of RoomTypes
			m_Rooms = new List<Room>();
			foreach (object roomObject in (List<object>)gameInfo["rooms"])
			{
				Dictionary<string, object> roomDictionary = (Dictionary<string, object>)roomObject;

				List<object> bets = (List<object>)roomDictionary["bets"];
				Room room = new Room();
				room.MaxBet = Get<double>(roomDictionary, "maxBet", 0);
				room.Bets = new double[bets.Count];
				for (int i = 0; i < bets.Count; i++)
				{
					// The invariant culture matters when a bet arrives as text: "0.25" reads as
					// 0.25 on any device locale.
					room.Bets[i] = Convert.ToDouble(bets[i], CultureInfo.InvariantCulture);
				}
				// This is kept as the raw dictionary, and GetRoomLogicDictionary hands it out for
				// the current room.
				room.Logic = (Dictionary<string, object>)roomDictionary["logic"];
				m_Rooms.Add(room);
			}

			// Pay table
			payTable = new Dictionary<int, Dictionary<int, int>>();
			// Both levels are text keys parsed to int. For example, {"4":{"2":1,"4":20}} becomes 4
			// spots -> 2 hits pay 1, 4 hits pay 20. A repeated parsed key overwrites the earlier
			// one.
			foreach (KeyValuePair<string, object> spots in (Dictionary<string, object>)gameInfo["payTable"])
			{
				Dictionary<string, object> pays = (Dictionary<string, object>)spots.Value;

				Dictionary<int, int> hitsToPay = new Dictionary<int, int>();
				foreach (KeyValuePair<string, object> pay in pays)
				{
					hitsToPay[ParseInt(pay.Key)] = Convert.ToInt32(pay.Value, CultureInfo.InvariantCulture);
				}
				payTable[ParseInt(spots.Key)] = hitsToPay;
			}

			// Bonus rounds, indexed by cards played - 1
			m_NoOfBonusRounds = new int[4];
			List<object> bonusRounds = (List<object>)gameInfo["bonusRounds"];
			// Entries beyond four are ignored and missing ones stay zero. For example, a list of
			// three leaves the four-card slot at 0.
			for (int i = 0; i < bonusRounds.Count && i < m_NoOfBonusRounds.Length; i++)
			{
				m_NoOfBonusRounds[i] = Convert.ToInt32(bonusRounds[i], CultureInfo.InvariantCulture);
			}

			// Deals of the day
			m_Deals = new List<DealOfTheDay>();
			foreach (object dealObject in (List<object>)gameInfo["deals"])
			{
				Dictionary<string, object> dealDictionary = (Dictionary<string, object>)dealObject;

				DealOfTheDay deal = new DealOfTheDay();
				deal.ImagesNames = GetStringList(dealDictionary, "images");
				deal.Duration = Get<float>(dealDictionary, "duration", 0);
				m_Deals.Add(deal);
			}

			// In-app products: the store packs, then one per deal, then the spin sales
			inAppProductsList = new List<InAppProduct>();
			foreach (object productObject in (List<object>)gameInfo["inAppProducts"])
			{
				Dictionary<string, object> productDictionary = (Dictionary<string, object>)productObject;

				InAppProduct product = new InAppProduct();
				product.ID = Get<string>(productDictionary, "id", string.Empty);
				product.TotalReward = Get<int>(productDictionary, "totalReward", 0);
				inAppProductsList.Add(product);
			}

			// More games
			m_MoreGames = new List<MoreGame>();
			foreach (object moreGameObject in (List<object>)gameInfo["moreGames"])
			{
				Dictionary<string, object> gameDictionary = (Dictionary<string, object>)moreGameObject;

				MoreGame moreGame = new MoreGame();
				moreGame.Status = Get<int>(gameDictionary, "status", 0);
				moreGame.ObjectCode = Get<string>(gameDictionary, "objectCode", string.Empty);
				moreGame.Url = Get<string>(gameDictionary, "url", string.Empty);
				moreGame.GameName = Get<string>(gameDictionary, "gameName", string.Empty);
				m_MoreGames.Add(moreGame);
			}

			// GetStringList throws when the key is missing, but an empty list is accepted.
			m_BannerImagesNames = GetStringList(gameInfo, "bannerImages");

			m_SpinWheelRewards = new List<int>();
			foreach (object reward in (List<object>)gameInfo["spinWheelRewards"])
			{
				m_SpinWheelRewards.Add(Convert.ToInt32(reward, CultureInfo.InvariantCulture));
			}

			// False means play can continue.
			return false;
		}

		#endregion

		#region Session
		// Reads the saved session back into the fields (the inverse of RalnoNix.CreateSession), then runs the saved
		// timers down by the time since the session was saved. Returns false when there is no session.
		public bool RefineSession()
		{
			Dictionary<string, object> session = RalnoNix.Instance.GetSessionDictionary();
			if (session == null)
			{
				return false;
			}

			// "sessionnumber", "updatenumber", "name" (Facebook id) and "udid" belong to RalnoNix
			m_Level = Get<int>(session, "level", m_Level);
			m_XP = Get<int>(session, "value", m_XP);
			m_CashInCents = Get<long>(session, "chips", m_CashInCents);
			m_SpinWheelTimer = Get<float>(session, "SpinWheel-Timer", m_SpinWheelTimer);
			isMusicOn = Get<bool>(session, "music", isMusicOn);
			isSoundsOn = Get<bool>(session, "sounds", isSoundsOn);
			isNotificationOn = Get<bool>(session, "notification", isNotificationOn);
			nameOfPlayer = Get<string>(session, "username", nameOfPlayer);
			dateOfJoining = Get<string>(session, "joinedDate", dateOfJoining);

			// index,current deal timer,timer to the next deal
			string[] dealData = GetCommaList(session, "DealOfTheDayData", 3);
			// A list with fewer than three parts is ignored whole, and parts beyond the third are
			// ignored.
			if (dealData != null)
			{
				m_DealOfTheDayIndex = ParseInt(dealData[0]);
				// Timers are parsed as whole numbers and then widened to float.
				m_CurrentDealTimer = ParseInt(dealData[1]);
				m_DealOfTheDayTimer = ParseInt(dealData[2]);
			}

			m_SpecialBonusTimer = Get<float>(session, "SpecialBonusTimer", m_SpecialBonusTimer);
			m_LastSpinTimeStamp = Get<int>(session, "LastSpinTS", m_LastSpinTimeStamp);
			m_DayCountSinceCame = Get<int>(session, "daycountsincecame", m_DayCountSinceCame);
			m_SpinCount = Get<int>(session, "spincount", m_SpinCount);
			m_AvatarId = Get<int>(session, "avatarID", m_AvatarId);
			m_FacebookConnectCount = Get<int>(session, "FacebookConnectCount", m_FacebookConnectCount);
			isFacebookFirstLaunch = Get<bool>(session, "FacebookFirstLaunch", isFacebookFirstLaunch);

			// VIP level,days left,timer,last reward time stamp,reward available
			string[] vipData = GetCommaList(session, "vipdata", 5);
			if (vipData != null)
			{
				m_VIPLevel = ParseInt(vipData[0]);
				m_VIPDaysLeft = ParseInt(vipData[1]);
				m_VIPTimer = ParseInt(vipData[2]);
				m_LastVIPRewardTS = ParseInt(vipData[3]);
				// This goes through the property, so VIPRewardAvailableCallback fires if the saved
				// flag differs from the current one.
				isVIPRewardAvailable = ParseBool(vipData[4]);
			}

			// days,last shown time stamp,reward available
			string[] calendarData = GetCommaList(session, "calendarrewarddata", 3);
			if (calendarData != null)
			{
				m_CalendarDays = ParseInt(calendarData[0]);
				m_LastCalendarShownTS = ParseInt(calendarData[1]);
				isCalendarRewardAvailable = ParseBool(calendarData[2]);
			}

			m_OneDayTimer = Get<float>(session, "onedaytimer", m_OneDayTimer);
			m_TemporaryChips = Get<int>(session, "temporarychips", m_TemporaryChips);
			isPremiumUser = Get<bool>(session, "premiumUser", isPremiumUser);
			canShowRateUsAlert = Get<bool>(session, "RateUsData", canShowRateUsAlert);

			if (session.ContainsKey("friendsInformation"))
			{
				// SetSerializedFriendsDictionary only updates friends already in FacebookManager's
				// list, so this has effect only after the friends have been read.
				FacebookManager.Instance.SetSerializedFriendsDictionary(session["friendsInformation"]);
			}

			// The timers ran on while the game was away
			int lastServerTimeStamp = Get<int>(session, "LastServerTS", Timer.Instance.ServerTimeStamp);
			// For example, a session saved at 1000 with the server now at 4600 runs the timers by
			// 3600 seconds. A result of zero or less runs nothing.
			int secondsAway = Timer.Instance.ServerTimeStamp - lastServerTimeStamp;
			if (secondsAway > 0)
			{
				Timer.Instance.RunTimers(secondsAway);
			}

			return true;
		}

		// A new player's values (name and joining date come from the server before this)
		public void Reset()
		{
			// This converts dollars to cents with rounding, which absorbs binary error: 0.29 * 100
			// is 28.999… as a double and rounds to 29.
			m_CashInCents = (long)Math.Round(startingCash * 100.0);
			m_Level = 1;
			m_XP = 0;
			// The integer Range excludes the upper bound, so the avatar id is 3 to 9.
			m_AvatarId = UnityEngine.Random.Range(3, 10);
			m_TemporaryChips = 0;
			m_FacebookConnectCount = 0;
			isFacebookFirstLaunch = false;
			isPremiumUser = false;
			canShowRateUsAlert = true;

			isMusicOn = true;
			isSoundsOn = true;
			isNotificationOn = true;

			// Spin wheel and special bonus ready
			m_SpinWheelTimer = 0;
			m_SpinCount = 0;
			m_LastSpinTimeStamp = 0;
			m_DayCountSinceCame = 0;
			m_SpecialBonusTimer = 0;

			m_VIPLevel = 0;
			m_VIPDaysLeft = 0;
			m_VIPTimer = 0;
			m_LastVIPRewardTS = 0;
			// This goes through the property, so the callback fires if a reward was available.
			isVIPRewardAvailable = false;

			m_CalendarDays = 0;
			m_LastCalendarShownTS = 0;
			isCalendarRewardAvailable = false;
			// 86400 is the number of seconds in one day.
			m_OneDayTimer = 86400;

			// First deal running
			m_DealOfTheDayIndex = 0;
			// This falls back to 0 when no deals have been loaded.
			m_CurrentDealTimer = m_Deals.Count > 0 ? m_Deals[0].Duration : 0;
			m_DealOfTheDayTimer = 0;
		}
		#endregion

		#region Rooms
		// The current room's 16 bets in dollars
		public double[] GetBets()
		{
			// The current room is cast to an index into m_Rooms, so an index past the loaded rooms
			// throws.
			return m_Rooms[(int)Globals.Instance.CurrentRoom].Bets;
		}

		// Highest bet the cash covers 40 times (four cards at 10 credits), else the first
		public int GetBetIndexBasedOnCash()
		{
			double[] bets = GetBets();
			// The first affordable bet from the top wins. For example, with 300 cents and bets of
			// 0.05, 0.07 and 0.10, the costs are 200, 280 and 400, so index 1 is returned.
			for (int i = bets.Length - 1; i >= 0; i--)
			{
				// In whole cents: 0.07 * 40 is a little above 2.80 in doubles
				if (Math.Round(bets[i] * 4000) <= m_CashInCents)
				{
					return i;
				}
			}
			// This is also reached when nothing is affordable or the list is empty, so short cash
			// still gets index 0.
			return 0;
		}

		// Hits -> pay per credit for the number of marked spots
		public Dictionary<int, int> GetPayTable(int numbersSelected)
		{
			Dictionary<int, int> hitsToPay;
			if (payTable.TryGetValue(numbersSelected, out hitsToPay))
			{
				// A copy is returned, so a caller that edits the result cannot change the stored
				// table. An unknown spot count gives an empty dictionary.
				return new Dictionary<int, int>(hitsToPay);
			}
			return new Dictionary<int, int>();
		}

		public Dictionary<string, object> GetRoomLogicDictionary()
		{
			// This returns the stored dictionary itself, not a copy.
			return m_Rooms[(int)Globals.Instance.CurrentRoom].Logic;
		}
		#endregion

		#region Parsing
		private static List<string> GetStringList(Dictionary<string, object> dictionary, string key)
		{
			List<string> strings = new List<string>();
			foreach (object item in (List<object>)dictionary[key])
			{
				// Each item is converted to text, so numeric items are accepted too.
				strings.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
			}
			return strings;
		}

		// The value under key converted to T, or defaultValue when the key is missing
		private static T Get<T>(Dictionary<string, object> dictionary, string key, T defaultValue)
		{
			object value;
			// A key that is present with a null value also yields the default.
			if (dictionary.TryGetValue(key, out value) && value != null)
			{
				// ChangeType converts across types, for example a long 5 to int 5 or "true" to
				// bool. A value that cannot convert throws.
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			return defaultValue;
		}

		// The parts of a comma list, or null when the key is missing or has too few parts
		private static string[] GetCommaList(Dictionary<string, object> dictionary, string key, int count)
		{
			// This is also null when the stored value is null.
			string text = Get<string>(dictionary, key, null);
			if (text == null)
			{
				return null;
			}
			// For example, "3,120,0" gives three parts, while "3,120" with a count of 3 gives
			// null.
			string[] parts = text.Split(',');
			return parts.Length >= count ? parts : null;
		}

		private static int ParseInt(string text)
		{
			// Surrounding spaces are allowed, and anything that is not a whole number throws
			// FormatException.
			return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		private static bool ParseBool(string text)
		{
			// This accepts "True" or "false" in any letter case, and other text throws
			// FormatException.
			return bool.Parse(text.Trim());
		}
		#endregion
	}
}
