/*
 * Schedules local notifications through the EasyMobile Notifications API. One fires when the ink
 * supply will be full again, and two gift notifications, 3 and 5 days out, carry an award amount.
 * createLocalPushNotifications cancels all pending notifications first, so calling it again
 * replaces the schedule instead of adding to it. The gift notifications stop being scheduled once
 * PUSH_DATA_SET is saved, which the opened-notification handler does.
 */
using Assets.Resources.Scripts.Controls;
using System;
using EasyMobile;
using Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Resources.Scripts.Utils;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using System.Collections.Generic;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Sources;
using Timer = Assets.Resources.Scripts.GameObjects.InterfaceShortScripts.Timer;

namespace Resources.Scripts.Controls.PushNotifications
{
    public static class LocalPushNotifControl
    {
        /// <summary>
        /// Key under which the award amount is stored in userInfo; LocalPushNotifOpenedControl
        /// reads it back by the same key.
        /// </summary>
        public const string CONTENT_AWARD_NAME = "award";

        /// <summary>
        /// Запись логики на создание 
        /// </summary>
        public static void createLocalPushNotifications()
        {
            cancelAll();
            createNotificationAboutInksRefil();
            if (!PrefsControl.getLocalPlayerPrefBool(PrefsEnum.PUSH_DATA_SET))
            {
                createLocalPushWithAward(3, 50);
                createLocalPushWithAward(5, 100);
            }
        }

        /// <summary>
        /// Создает пуш-уведомление о том, что чернила обновились
        /// </summary>
        private static void createNotificationAboutInksRefil()
        {
            try
            {
                // Skipped when the gold ink upgrade is owned or ink is already at inkBottleNum or
                // above.
                if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK) &&
                    GameControl.getValue(ValueTypeEnum.INK) < Settings.inkBottleNum)
                {
                    // Time until full: the running timer finishes the next bottle, each remaining
                    // bottle takes a full reload, and one second is added. With inkBottleNum 5,
                    // ink 3, a 600 s reload and 120 s left: (5 - 3 - 1) * 600 + 120 + 1 = 721 s.
                    long seconds =
                        Mathf.FloorToInt((Settings.inkBottleNum - GameControl.getValue(ValueTypeEnum.INK) - 1) *
                                         Settings.inkReloadTimeSeconds + Timer.getSecondsLeftInt() + 1);
                    ScheduleLocalNotification("Чернила восстановились", string.Empty,
                        "Квестоманьяк - приключения ждут!", seconds);
                }
            }
            catch (Exception)
            {
            }
        }

        private static NotificationContent PrepareNotificationContent(string title, string subtitle, string body)
        {
            var notificationContent = new NotificationContent();
            notificationContent.title = title;
            notificationContent.subtitle = subtitle;
            notificationContent.body = body;
            notificationContent.largeIcon = "ic_stat_em_default";

            return notificationContent;
        }

        private static void createLocalPushWithAward(int afterDays, int award)
        {
            try
            {
                var content = new NotificationContent();
                content.title = $"{award} эссенци{HelpingUtil.getCorrectPostfix(award, "я", "и", "й")} в подарок!";
                content.body = $"Зайди сейчас и получи награду";
                content.userInfo = new Dictionary<string,object>();
                // The award travels in userInfo so the handler can grant it when the notification
                // is opened.
                content.userInfo.Add(CONTENT_AWARD_NAME, award);
                // The delay is counted from the moment of scheduling.
                Notifications.ScheduleLocalNotification(
                    TimeSpan.FromDays(afterDays),
                    content
                );
            }
            catch (Exception)
            {
            }
        }

        private static void ScheduleLocalNotification(string title, string subtitle, string body, long seconds)
        {
            NotificationContent content = PrepareNotificationContent(title, subtitle, body);
            Notifications.ScheduleLocalNotification(TimeSpan.FromSeconds(seconds), content);
        }

        public static void cancelAll()
        {
            Notifications.CancelAllPendingLocalNotifications();
        }
    }
}
