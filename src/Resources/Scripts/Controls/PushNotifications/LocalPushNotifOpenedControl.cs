/*
 * Grants the award carried by an opened local notification, then cancels every pending
 * notification. The handler is attached to Notifications.LocalNotificationOpened in Start, so only
 * notifications opened after that point are handled.
 */
using System;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using EasyMobile;
using Resources.Scripts.Controls.PushNotifications;
using UnityEngine;

namespace Resources.Scripts.Controls.PushNotifications
{
    // обработчик нажатия локального пуша
    public class LocalPushNotifOpenedControl : MonoBehaviour
    {
        void Start()
        {
            Notifications.LocalNotificationOpened += OnLocalNotificationOpened;
        }

        private void OnLocalNotificationOpened(LocalNotification delivered)
        {
            try
            {
                if (!string.IsNullOrEmpty(delivered.actionId))
                {
                    SimpleLogger.Log(Assets.Resources.Scripts.Utils.LogType.DEBUG, "Action ID: " + delivered.actionId);
                }

                SimpleLogger.Log(Assets.Resources.Scripts.Utils.LogType.DEBUG, "Is app in foreground: " + delivered.isAppInForeground);
                var content = delivered.content;
                if (content != null && content.userInfo != null)
                {
                    int award = Convert.ToInt32(content.userInfo[LocalPushNotifControl.CONTENT_AWARD_NAME]);
                    // While the interface is still loading, the award is queued instead of shown
                    // at once.
                    if (InterfaceControl.loading)
                    {
                        AwardControl.stackPlayerAward(award);
                    }
                    else
                    {
                        AwardControl.awardPlayer("С возвращением!", award);
                    }

                    // Marks the gifts as used, so later createLocalPushNotifications calls
                    // schedule only the ink notification.
                    PrefsControl.saveLocalPlayerPref(PrefsEnum.PUSH_DATA_SET, true);
                }

                // Clears the remaining scheduled notifications, including the other gift.
                LocalPushNotifControl.cancelAll();
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during processing opened notification", e);
            }
        }
    }
}
