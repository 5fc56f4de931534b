/*
 * Menu button that toggles the options popup and shows a badge counting pending friend requests
 * plus unread inbox messages. While the popup is open, the button is redrawn on the popup's
 * sorting layer. A touch sets updateSortingOrder, OnUpdate waits for the popup to appear and moves
 * the button up, then hooks the popup's close event to move it back. OnAwake registers the button
 * for update callbacks, and OnStart builds the badge from the scene's template.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using PriroVio;

public class MenuMetroButton : Button
{
    /// <summary>
    /// True while the options popup opened by this button is showing; it decides which way
    /// SortDrawOrder shifts.
    /// </summary>
    private bool isOpened;
    private string initialSortingLayer;
    private bool updateSortingOrder;


    public NotificationIcon NotifyIcon { get; private set; }

    public int MinSortingOrder { get; private set; }

    protected override void OnAwake()
    {
        base.OnAwake();

        initialSortingLayer = ComponentExt.GetSortingLayer(this);

        NotifyIcon = GetChildWidget<NotificationIcon>("NotifyIcon");
        // Removing before adding keeps a single subscription even if this runs again on the same
        // scene.
        Node.CurrentScene.OnGatherUnreadCount -= UpdateNotificationCount;
        Node.CurrentScene.OnGatherUnreadCount += UpdateNotificationCount;

        GameController.RegisterUpdateCallback(this);
    }


        protected override void OnUpdate()
    {
        base.OnUpdate();
            if (updateSortingOrder)
            {

                // The popup may not exist yet on the frame after the touch, so the search repeats
                // each update until it is found.
                PopupMenuOptions popup = FindObjectOfType<PopupMenuOptions>();
                if (popup != null)
                {
                    SortDrawOrder();

                    // Reverses the shift on close. With a popup order of 100, a child at order 3
                    // goes to 103 when opened and returns to 3 here.
                    popup.OnClosed += p =>
                    {
                    //this check is needed because the game scene could have been destroyed before the menu options
                    if (Node.CurrentScene != null)
                        {
                            isOpened = false;
                            SortDrawOrder();
                        }
                    };

                    // Cleared only after the popup is found, so the shift and the close hook
                    // happen once per opening.
                    updateSortingOrder = false;
                }
            }
        
    }

        protected override void OnStart()
    {
        base.OnStart();

        #region Setup notification icon

        if (Node.CurrentScene.NotifyIconTemplate != null)
        {
            GameObject notifyIconPosition = Instantiate(Node.CurrentScene.NotifyIconTemplate);
            notifyIconPosition.name = name + "_IconPosition";
            notifyIconPosition.transform.parent = transform;

            if (CurrentSprite != null)
            {
                Bounds bounds = CurrentSprite.GetBounds();
                // Places the badge 15 units in from the sprite's top-right corner.
                notifyIconPosition.transform.localPosition = new Vector3(bounds.max.x - 15, bounds.max.y - 15, 0);
            }

            notifyIconPosition.SetSortingLayerRecursively(this.GetSortingLayer());
            // Raises the badge's orders by the button's order plus 5 so it draws above the button.
            notifyIconPosition.IncSortingOrderRecursively(this.GetSortingOrder() + 5);

            NotifyIcon = notifyIconPosition.GetComponent<NotificationIcon>();
        }

        #endregion

        Node.CurrentScene.UpdateNotifications();

        OnTouched = _ =>
        {
            // A touch closes the popup if one is open; otherwise it opens the popup and flags the
            // draw-order shift for OnUpdate.
            bool open = IsPopupOpen<PopupMenuOptions>();
            if (open)
            {
                PopupMenuOptions thispopup = FindObjectOfType<PopupMenuOptions>();
                thispopup.Close();
            }
            else
            {
                OpenPopupUnique<PopupMenuOptions>();
                isOpened = true;
                updateSortingOrder = true;
            }
        };

    }

        /// <summary>
        /// Called through the scene's unread-count gather event. It hides the badge at 0 and
        /// otherwise shows the count, so 2 requests plus 3 unread shows 5.
        /// </summary>
        public int UpdateNotificationCount()
        {
        int count = GetNotificationNumber();

            if (NotifyIcon != null)
            {
                NotifyIcon.SetActive(count > 0);
                NotifyIcon.SetCount(count);
            }

            return count;
        }

        private int GetNotificationNumber()
        {
            // Friend requests count only when the friends feature is on; unread inbox messages are
            // always added.
            int numNotifications = GameClient.GetInstance().FeaturesFriends() ? FriendListManager.GetInstance().ReceivedRequestList.Count() : 0;
            int numCW = PSPluginController.GetInstance().InboxController.UnreadCount;

            return numNotifications + numCW;
        }

        private void SortDrawOrder()
        {
            var popup = FindObjectOfType<PopupMenuOptions>();
            gameObject.SetSortingLayerRecursively(isOpened ? popup.GetSortingLayer() : initialSortingLayer);
            // Adding the popup's order and later its negative returns every child to its starting
            // order, provided the popup's order is unchanged between the two calls.
            gameObject.IncSortingOrderRecursively(isOpened ? popup.GetSortingOrder() : -popup.GetSortingOrder());
        }

        public void UpdateMinSortingOrder()
        {
            // Four below the lowest sorting order found among the button's children.
            MinSortingOrder = gameObject.GetLowestSortingOrderInChildren() - 4;
        }

        protected override void SetParticle()
        {
            if (particlePrefab != null)
            {
                // The particle object is parented to the button at local zero, drawn one order
                // below the button on the same layer, and left inactive.
                particleToEmit = Instantiate(particlePrefab, transform.localPosition, Quaternion.identity) as GameObject;
                particleToEmit.transform.SetParent(transform);
                particleToEmit.transform.position = Vector3.zero;
                particleToEmit.transform.localPosition = Vector3.zero;

                Renderer renderer = particleToEmit.GetComponent<ParticleSystem>().GetComponent<Renderer>();
                renderer.sortingLayerName = this.GetSortingLayer();
                renderer.sortingOrder = this.GetSortingOrder() - 1;

                particleToEmit.SetActive(false);
            }
        }
}
