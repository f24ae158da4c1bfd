/*
 * Builds a gifting screen from FacebookManager's friend data. On Start a coroutine fills the
 * friends list with one row per friend, reusing the manager's pooled rows before instantiating new
 * ones. It then fills the inbox with one gift row for each asking or sending flag. The send and
 * request buttons open one shared friends panel, choose which rows are enabled and interactable,
 * and rebind its single action button; the pool/all toggles and the search field then re-filter
 * those rows. Selection lives on each row, and isAllFriendsSelected drives the select-all
 * indicator's alpha; closing hands the friend rows back to the pool and destroys this object.
 */
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Keno
{
    public class FacebookGifting : MonoBehaviour
    {
        /// <summary>
        /// Holds one row per friendsDictionary entry, in the dictionary's enumeration order. The
        /// rows are borrowed from FacebookManager's pool and are returned to it in
        /// OnCloseButtonClicked instead of being destroyed.
        /// </summary>
        List<FacebookFriend> allFriendsList = new List<FacebookFriend>();
        /// <summary>
        /// Gift rows shown in the inbox. OnInboxValueChanged removes entries that compare equal to
        /// null, which destroyed Unity objects do, before it uses the count to pick a panel.
        /// </summary>
        List<FacebookGift> allGiftsList = new List<FacebookGift>();

        public GameObject giftsPanel;
        public GameObject inboxPanel;
        public GameObject inboxNoGiftsPanel;
        public GameObject friendsPanel;
        public GameObject poolFriendsPanel;
        public GameObject allFriendsPanel;
        public ScrollRect friendsScrollRect;
        public ScrollRect inboxScrollRect;
        public Transform friendsContent;
        public Transform inboxContent;
        public Text friendsTitleText;
        public Text searchText;
        public InputField friendsSearchInputField;
        public Button friendsSendRequestButton;
        public Toggle poolFriendsToggle;
        public Toggle allFriendsToggle;
        public CanvasGroup selectAllFriendsCanvasGroup;
        public Keyboard keyboard;

        /// <summary>
        /// Backing field for IsAllFriendsSelected. The row click handler and both tab toggles write
        /// it directly, which updates the flag without touching any row's selection.
        /// </summary>
        bool isAllFriendsSelected = false;
        /// <summary>
        /// True when the friends panel was last opened for sending and false when it was opened for
        /// requesting. OnPoolFriendsValueChanged reads it to decide which action to rebind the
        /// button to.
        /// </summary>
        bool isSendingChips = false;

        /// <summary>
        /// Setting it fades the indicator to 1 or 0 over 0.125 s. It also copies the new value onto
        /// each row that is both enabled and interactable; rows that are hidden or not interactable
        /// keep their current selection.
        /// </summary>
        bool IsAllFriendsSelected
        {
            get {
                return isAllFriendsSelected;
            }
            set {
                isAllFriendsSelected = value;
                DOTween.To(() => selectAllFriendsCanvasGroup.alpha, x => selectAllFriendsCanvasGroup.alpha = x, isAllFriendsSelected ? 1.0f : 0.0f, 0.125f).SetEase(Ease.Linear);
                for(int i = 0 ; i < allFriendsList.Count ; i++)
                {
                    FacebookFriend f = allFriendsList[i];
                    if (f.Enabled && f.Interactable)
                    {
                        f.IsFriendSelected = isAllFriendsSelected;
                    }
                }
            }
        }

        /// <summary>
        /// The load runs as a coroutine so that instantiating rows can be spread across frames
        /// while the loading alert stays animated.
        /// </summary>
        void Start()
        {
            StartCoroutine(LoadFriendsAndGifts());
        }

        /// <summary>
        /// Creates the friend rows, then the gift rows, updating one alert's message at each stage
        /// and closing it at the end.
        /// </summary>
        IEnumerator LoadFriendsAndGifts()
        {
            MessageOnlyAlert alert = Globals.Instance.ShowMessageOnlyAlert().SetMessage("Loading friends").StartAnimation();

            // Pooled objects are used first. Example: with 5 friends and 3 pooled objects, three
            // reused rows and the first new row are set up in the first frame, and the fifth row
            // comes one frame later.
            for(int i = 0 ; i < FacebookManager.Instance.friendsDictionary.Count ; i++)
            {
                Transform friendObj = null;
                if (FacebookManager.Instance.friendsObjectPool.Count > 0)
                {
                    friendObj = FacebookManager.Instance.friendsObjectPool[0].transform;
                }
                else
                {
                    friendObj = Globals.Instance.Instantiate<Transform>("Facebook-Friend", false);
                }

                friendObj.SetParent(friendsContent, false);
                FacebookFriend f = friendObj.GetComponent<FacebookFriend>();
                KeyValuePair<string, FacebookManager.Friend> kvp = FacebookManager.Instance.friendsDictionary.ElementAt(i);
                f.Friend = kvp.Value;
                // Rows start hidden; they only appear once a send or request button, a toggle or
                // the search sets Enabled.
                f.Enabled = false;
                allFriendsList.Add(f);
                AddListenerToFriend(f);
                // The row is removed from the pool only after it has been set up, so index 0 is
                // the object just used. The same test decides whether to yield, so only
                // instantiated rows cost a frame.
                if (FacebookManager.Instance.friendsObjectPool.Count > 0)
                {
                    FacebookManager.Instance.friendsObjectPool.RemoveAt(0);
                }
                else
                {
                    yield return null;
                }
            }

            alert.SetMessage("Loading gifts");
            if (FacebookManager.Instance.friendsDictionary.Count > 0)
            {
                List<FacebookManager.Friend> allFriends = new List<FacebookManager.Friend>(FacebookManager.Instance.friendsDictionary.Values);
                // A friend with both flags set produces two gift rows: one initialised with true
                // for the asking flag and one with false for the sending flag.
                List<FacebookManager.Friend> goodFriends = allFriends.FindAll(friend => friend.IsAsking || friend.IsSending == true);

                if (goodFriends.Count > 0)
                {
                    foreach(FacebookManager.Friend friend in goodFriends)
                    {
                        if (friend.IsAsking)
                        {
                            Transform giftObj = Globals.Instance.Instantiate<Transform>("Facebook-Gift", false);
                            giftObj.SetParent(inboxContent, false);
                            FacebookGift fg = giftObj.GetComponent<FacebookGift>();
                            fg.InitializeGift(friend.ID, true);
                            allGiftsList.Add(fg);
                            // Lets the gift row call back into OnInboxValueChanged so the inbox
                            // can swap to the no-gifts panel when rows go away.
                            fg.UpdateInboxPanel += OnInboxValueChanged;
                        }

                        if (friend.IsSending)
                        {
                            Transform giftObj = Globals.Instance.Instantiate<Transform>("Facebook-Gift", false);
                            giftObj.SetParent(inboxContent, false);
                            FacebookGift fg = giftObj.GetComponent<FacebookGift>();
                            fg.InitializeGift(friend.ID, false);
                            allGiftsList.Add(fg);
                            fg.UpdateInboxPanel += OnInboxValueChanged;
                        }

                        // Yields once per matching friend, whether it created one gift row or two.
                        yield return null;
                    }
                }
            }

            // The alert stops animating and is given a destroy time of 0.25.
            alert.SetMessage("Done.").StopAnimation().SetDestroyTime(0.25f);
        }

        /// <summary>
        /// The click handler toggles this row's selection and then recomputes the select-all flag.
        /// It compares only counts: selectedFriends counts every selected row, enabled or not,
        /// against the enabled and interactable rows. Example: with 4 enabled interactable rows,
        /// selecting the fourth gives 4 == 4, so the flag turns true and the indicator fades in. It
        /// writes the backing field rather than the property so that no other row's selection
        /// changes.
        /// </summary>
        void AddListenerToFriend(FacebookFriend friend)
        {
            friend.friendButton.onClick.AddListener(() =>
            {
                Globals.Instance.ShowTapEffect(true);
                friend.IsFriendSelected = !friend.IsFriendSelected;
                List<FacebookFriend> enabledFriends = allFriendsList.FindAll(item => item.Enabled && item.Interactable == true);
                List<FacebookFriend> selectedFriends = allFriendsList.FindAll(item => item.IsFriendSelected == true);
                if (selectedFriends.Count == enabledFriends.Count)
                {
                    isAllFriendsSelected = true;
                    DOTween.To(() => selectAllFriendsCanvasGroup.alpha, x => selectAllFriendsCanvasGroup.alpha = x, 1.0f, 0.125f).SetEase(Ease.Linear);
                }
                else
                {
                    isAllFriendsSelected = false;
                    DOTween.To(() => selectAllFriendsCanvasGroup.alpha, x => selectAllFriendsCanvasGroup.alpha = x, 0.0f, 0.125f).SetEase(Ease.Linear);
                }
            });
        }
        /// <summary>
        /// Shows or hides the gifts panel to match its toggle.
        /// </summary>
        public void OnGiftsValueChanged(bool flag)
        {
            Globals.Instance.ShowTapEffect(true);
            giftsPanel.SetActive(flag);
        }

        /// <summary>
        /// When flag is true, it shows the inbox if any live gift rows remain and the no-gifts
        /// panel otherwise. When flag is false, it hides both panels.
        /// </summary>
        public void OnInboxValueChanged(bool flag)
        {
            Globals.Instance.ShowTapEffect(true);
            if (flag)
            {
                allGiftsList.RemoveAll(item => item == null);
                if(allGiftsList.Count > 0)
                {
                    inboxPanel.SetActive(true);
                    inboxNoGiftsPanel.SetActive(false);
                }
                else
                {
                    inboxPanel.SetActive(false);
                    inboxNoGiftsPanel.SetActive(true);
                }
            }
            else
            {
                inboxPanel.SetActive(false);
                inboxNoGiftsPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Listeners are removed before pooling because each captures this component, and the next
        /// screen adds its own through AddListenerToFriend. Each row is hidden and reparented under
        /// FacebookManager so it survives this object's Destroy.
        /// </summary>
        public void OnCloseButtonClicked()
        {
            Globals.Instance.ShowTapEffect(true);
            foreach(FacebookFriend fb in allFriendsList)
            {
                fb.friendButton.onClick.RemoveAllListeners();
                fb.Enabled = false;
                fb.transform.SetParent(FacebookManager.Instance.transform, false);
                FacebookManager.Instance.friendsObjectPool.Add(fb.gameObject);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Opens the friends panel in send mode. With isInviting set, invitable rows are shown with
        /// invite labels; otherwise non-invitable rows are shown. Interactable comes from CanSend,
        /// and every selection is cleared. The action button's listeners are replaced so that
        /// exactly one handler is bound, and even when inviting it routes to
        /// OnFriendsSendButtonClicked.
        /// </summary>
        public void OnSendGiftsButtonClicked(bool isInviting)
        {
            Globals.Instance.ShowTapEffect(true);
            friendsPanel.SetActive(true);
            if (isInviting)
            {
                poolFriendsToggle.isOn = false;
                allFriendsToggle.isOn = true;
                friendsTitleText.text = "Invite Friends";
                friendsSendRequestButton.GetComponentInChildren<Text>().text = "Invite";
            }
            else
            {
                poolFriendsToggle.isOn = true;
                allFriendsToggle.isOn = false;
                friendsTitleText.text = "Send Gifts";
                friendsSendRequestButton.GetComponentInChildren<Text>().text = "Send";
            }
            friendsSendRequestButton.onClick.RemoveAllListeners();
            friendsSendRequestButton.onClick.AddListener(() => 
            {
                OnFriendsSendButtonClicked(isInviting);
            });
            for(int i = 0 ; i < allFriendsList.Count ; i++)
            {
                FacebookFriend fb = allFriendsList[i];
                if (isInviting)
                {
                    fb.Enabled = fb.Friend.IsInvitable;
                }
                else
                {
                    fb.Enabled = !fb.Friend.IsInvitable;
                }
                fb.Interactable = fb.Friend.CanSend;
                fb.IsFriendSelected = false;
            }
            isSendingChips = true;
        }

        /// <summary>
        /// Mirrors OnSendGiftsButtonClicked for requests. Interactable comes from CanAsk, the
        /// button routes to OnFriendsRequestButtonClicked, and isSendingChips is cleared.
        /// </summary>
        public void OnRequestGiftsButtonClicked(bool isInviting)
        {
            Globals.Instance.ShowTapEffect(true);
            friendsPanel.SetActive(true);
            if (isInviting)
            {
                poolFriendsToggle.isOn = false;
                allFriendsToggle.isOn = true;
                friendsTitleText.text = "Invite Friends";
                friendsSendRequestButton.GetComponentInChildren<Text>().text = "Invite";
            }
            else
            {
                poolFriendsToggle.isOn = true;
                allFriendsToggle.isOn = false;
                friendsTitleText.text = "Request Gifts";
                friendsSendRequestButton.GetComponentInChildren<Text>().text = "Request";
            }
            friendsSendRequestButton.onClick.RemoveAllListeners();
            friendsSendRequestButton.onClick.AddListener(() => 
            {
                OnFriendsRequestButtonClicked(isInviting);
            });
            for(int i = 0 ; i < allFriendsList.Count ; i++)
            {
                FacebookFriend fb = allFriendsList[i];
                if (isInviting)
                {
                    fb.Enabled = fb.Friend.IsInvitable;
                }
                else
                {
                    fb.Enabled = !fb.Friend.IsInvitable;
                }
                fb.Interactable = fb.Friend.CanAsk;
                fb.IsFriendSelected = false;
            }
            isSendingChips = false;
        }

        /// <summary>
        /// Resets the panel to the pool tab. It clears select-all through the property, which also
        /// deselects enabled interactable rows and fades the indicator, then empties the search
        /// field and shows its placeholder again.
        /// </summary>
        public void OnFriendsCloseButtonClicked()
        {
            Globals.Instance.ShowTapEffect(true);
            poolFriendsToggle.isOn = true;
            allFriendsToggle.isOn = false;
            IsAllFriendsSelected = false;
            friendsSearchInputField.text = string.Empty;
            friendsSearchInputField.placeholder.GetComponent<Text>().enabled = true;
            friendsPanel.SetActive(false);
        }

        /// <summary>
        /// A row is shown only when its IsInvitable value matches the all-friends toggle, so the
        /// search never crosses tabs. Matching is a case-insensitive substring test; for example,
        /// "AN" matches "Dana" on the current tab.
        /// </summary>
        public void OnSearchFieldEdited(string searchStr)
        {
            SoundManager.PlaySFX("Tap");
            if(string.IsNullOrEmpty(searchStr))
            {
                friendsSearchInputField.placeholder.GetComponent<Text>().enabled = true;
                for(int i = 0 ; i < allFriendsList.Count ; i++)
                {
                    FacebookFriend fb = allFriendsList[i];
                    fb.Enabled = fb.Friend.IsInvitable == allFriendsToggle.isOn;
                }
                searchText.text = string.Empty;
            }
            else
            {
                int count = 0;
                for(int i = 0 ; i < allFriendsList.Count ; i++)
                {
                    FacebookFriend fb = allFriendsList[i];
                    fb.Enabled = fb.Friend.Name.ToLower().Contains(searchStr.ToLower()) && fb.Friend.IsInvitable == allFriendsToggle.isOn;
                    if (fb.Friend.Name.ToLower().Contains(searchStr.ToLower()) && fb.Friend.IsInvitable == allFriendsToggle.isOn)
                    {
                        count++;
                    }
                }

                if(count == 0)
                {
                    Globals.Instance.ShowCustomAlert().SetSize(new Vector2( 1024, 512 )).SetTitle( "Sorry!" ).SetMessage( "No Friend found with this name." ).AddButton( Constants.Alignment.Center, "Close" );
                    // When nothing matches, the recursive call with an empty string re-enables the
                    // whole current tab and clears searchText, so the list is never left empty.
                    OnSearchFieldEdited(string.Empty);
                    friendsSearchInputField.placeholder.GetComponent<Text>().enabled = true;
                }
                else
                {
                    // searchText keeps the last successful query; OnSearchFieldButtonClicked
                    // passes it back to the keyboard.
                    searchText.text = searchStr;
                    friendsSearchInputField.placeholder.GetComponent<Text>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Switches to the pool tab. A vertical normalized position of 1 is the top of the
        /// ScrollRect.
        /// </summary>
        public void OnPoolFriendsValueChanged(bool flag)
        {
            friendsScrollRect.verticalNormalizedPosition = 1.0f;
            searchText.text = string.Empty;
            Globals.Instance.ShowTapEffect(true);
            poolFriendsPanel.SetActive(flag);
            if (flag)
            {
                List<FacebookFriend> allPoolFriends = allFriendsList.FindAll(friend => !friend.Friend.IsInvitable);

                if (allPoolFriends.Count >= 0)
                {
                    for(int i = 0 ; i < allFriendsList.Count ; i++)
                    {
                        FacebookFriend friend = allFriendsList[i];
                        // Shows the non-invitable rows and deselects every row, whether or not it
                        // is shown.
                        friend.Enabled = !friend.Friend.IsInvitable;
                        friend.IsFriendSelected = false;
                    }
                    friendsSearchInputField.text = string.Empty;
                    friendsSearchInputField.placeholder.GetComponent<Text>().enabled = true;
                    friendsSendRequestButton.enabled = true;
                    friendsSendRequestButton.onClick.RemoveAllListeners();
                    // isSendingChips picks between send and request; isInviting is passed as false
                    // in both cases because this tab holds pool friends.
                    if (isSendingChips)
                    {
                        friendsTitleText.text = "Send Gifts";
                        friendsSendRequestButton.GetComponentInChildren<Text>().text = "Send";
                        friendsSendRequestButton.onClick.AddListener(() => 
                        {
                            OnFriendsSendButtonClicked(false);
                        });
                    }
                    else
                    {
                        friendsTitleText.text = "Request Gifts";
                        friendsSendRequestButton.GetComponentInChildren<Text>().text = "Request";
                        friendsSendRequestButton.onClick.AddListener(() => 
                        {
                            OnFriendsRequestButtonClicked(false);
                        });
                    }
                    if (allPoolFriends.Count == 0)
                    {
                        // With no pool friends, the Button component itself is disabled, so clicks
                        // do nothing until a later call re-enables it.
                        friendsSendRequestButton.enabled = false;
                    }
                }
                // The flag and the alpha are reset immediately, without the tween, because every
                // row was just deselected.
                isAllFriendsSelected = false;
                selectAllFriendsCanvasGroup.alpha = 0.0f;
            }
        }

        /// <summary>
        /// Switches to the all-friends tab. It shows invitable rows only and always binds the
        /// button to OnFriendsRequestButtonClicked(true), so inviting sends an ASKFOR request;
        /// isSendingChips is left unchanged.
        /// </summary>
        public void OnAllFriendsValueChanged(bool flag)
        {
            friendsScrollRect.verticalNormalizedPosition = 1.0f;
            searchText.text = string.Empty;
            Globals.Instance.ShowTapEffect(true);
            allFriendsPanel.SetActive(flag);
            if (flag)
            {
                List<FacebookFriend> allGenuineFriends = allFriendsList.FindAll(friend => friend.Friend.IsInvitable == true);
                if (allGenuineFriends.Count >= 0)
                {
                    for(int i = 0 ; i < allFriendsList.Count ; i++)
                    {
                        FacebookFriend friend = allFriendsList[i];
                        friend.Enabled = friend.Friend.IsInvitable;
                        friend.IsFriendSelected = false;
                    }
                    friendsSearchInputField.text = string.Empty;
                    friendsSearchInputField.placeholder.GetComponent<Text>().enabled = true;
                    friendsSendRequestButton.enabled = true;
                    friendsTitleText.text = "Invite Friends";
                    friendsSendRequestButton.GetComponentInChildren<Text>().text = "Invite";
                    friendsSendRequestButton.onClick.RemoveAllListeners();
                    friendsSendRequestButton.onClick.AddListener(() => 
                    {
                        OnFriendsRequestButtonClicked(true);
                    });
                    if (allGenuineFriends.Count == 0)
                    {
                        friendsSendRequestButton.enabled = false;
                    }
                }
                isAllFriendsSelected = false;
                selectAllFriendsCanvasGroup.alpha = 0.0f;
            }
        }

        /// <summary>
        /// Flipping through the property applies the new value to every enabled, interactable row.
        /// </summary>
        public void OnSelectAllButtonClicked()
        {
            Globals.Instance.ShowTapEffect(true);
            IsAllFriendsSelected = !IsAllFriendsSelected;
        }

        /// <summary>
        /// Does nothing when there are no friend rows. If nothing is selected, it shows an alert
        /// whose wording depends on isInviting. When offline, it alerts and keeps the selection so
        /// the user can retry. Otherwise it collects the IDs, clears their selection, sends a SEND
        /// app request and closes the panel.
        /// </summary>
        void OnFriendsSendButtonClicked(bool isInviting)
        {
            Globals.Instance.ShowTapEffect(true);
            if (allFriendsList.Count > 0)
            {
                List<FacebookFriend> selectedFriends = allFriendsList.FindAll(friend => friend.IsFriendSelected == true);
                if (selectedFriends.Count > 0)
                {
                    if (Globals.Instance.IsInternetAvailable)
                    {
                        List<string> friendIDs = new List<string>();
                        foreach(FacebookFriend friend in selectedFriends)
                        {
                            friendIDs.Add(friend.Friend.ID);
                            friend.IsFriendSelected = false;
                        }
                        FacebookManager.Instance.SendAppRequests(friendIDs, Facebook.Unity.OGActionType.SEND);
                        OnFriendsCloseButtonClicked();
                    }
                    else
                    {
                        Globals.Instance.ShowCustomAlert().SetSize(new Vector2( 1024, 512 )).SetTitle( "No Internet" ).SetMessage( "Please check your internet connection." ).AddButton( Constants.Alignment.Center, "Close" );
                    }
                }
                else
                {
                    Globals.Instance.ShowCustomAlert().SetSize(new Vector2( 1024, 512 )).SetTitle( "Sorry!" ).SetMessage( "Please select friends to " + (isInviting ? "invite." : "send gifts.") ).AddButton( Constants.Alignment.Center, "Ok" );
                }
            }
        }

        /// <summary>
        /// Same flow as OnFriendsSendButtonClicked, but the request goes out as ASKFOR and the
        /// empty-selection alert mentions requesting gifts.
        /// </summary>
        void OnFriendsRequestButtonClicked(bool isInviting)
        {
            Globals.Instance.ShowTapEffect(true);
            if (allFriendsList.Count > 0)
            {
                List<FacebookFriend> selectedFriends = allFriendsList.FindAll(friend => friend.IsFriendSelected == true);
                if (selectedFriends.Count > 0)
                {
                    if (Globals.Instance.IsInternetAvailable)
                    {
                        List<string> friendIDs = new List<string>();
                        foreach(FacebookFriend friend in selectedFriends)
                        {
                            friendIDs.Add(friend.Friend.ID);
                            friend.IsFriendSelected = false;
                        }
                        FacebookManager.Instance.SendAppRequests(friendIDs, Facebook.Unity.OGActionType.ASKFOR);
                        OnFriendsCloseButtonClicked();
                    }
                    else
                    {
                        Globals.Instance.ShowCustomAlert().SetSize(new Vector2( 1024, 512 )).SetTitle( "No Internet" ).SetMessage( "Please check your internet connection." ).AddButton( Constants.Alignment.Center, "Close" );
                    }
                }
                else
                {
                    Globals.Instance.ShowCustomAlert().SetSize(new Vector2( 1024, 512 )).SetTitle( "Sorry!" ).SetMessage( "Please select friends to " + (isInviting ? "invite." : "request gifts.") ).AddButton( Constants.Alignment.Center, "Ok" );
                }
            }
        }

        public void OnSearchFieldButtonClicked()
        {
            // The on-screen keyboard starts with the last successful query and delivers the edited
            // text to OnSearchFieldEdited.
            keyboard.Open(OnSearchFieldEdited, searchText.text);
        }

        /// <summary>
        /// Runs on both pause and resume. It clamps each scroll position into 0..1, so an
        /// overscrolled value such as 1.08 snaps to 1.
        /// </summary>
        void OnApplicationPause(bool isPaused)
        {
            friendsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(friendsScrollRect.verticalNormalizedPosition);
            inboxScrollRect.verticalNormalizedPosition = Mathf.Clamp01(inboxScrollRect.verticalNormalizedPosition);
        }
    }
}
