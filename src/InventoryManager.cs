/*
 * Subscribes a login handler to UserInfo's logged-in event in Start and removes it in OnDestroy;
 * the _subscribedToEvents flag keeps either direction from applying twice.
 */
using UnityEngine;
using com.absolute.data;

public class InventoryManager : MonoBehaviour
{
    [SerializeField]
    private AvatarDictionary _avatars;

    [SerializeField]
    private bool _gainAll;

    [SerializeField]
    private bool _clearAll;

    private bool _subscribedToEvents;

    private void subscribeToEvents(bool subscribe)
    {
        // Returns early when already in the requested state, so a repeated call doesn't add or
        // remove the handler again.
        if (_subscribedToEvents == subscribe)
        {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            UserInfo.instance.UserLoggedInEvent += onLoggedIn;
        }
        else
        {
            UserInfo.instance.UserLoggedInEvent -= onLoggedIn;
        }
    }

    void Start()
    {
        subscribeToEvents(true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    private void onLoggedIn()
    {
    }
}
