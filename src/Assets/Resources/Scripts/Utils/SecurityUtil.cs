/*
 * Responds to detected resource tampering reported by a server. It releases the player's money and
 * ink through GameControl, shows an explanatory message box and sends a hack_detected analytics
 * event that carries the server's message as its reason.
 */
using Assets.Resources.Scripts.Controls;

namespace Assets.Resources.Scripts.Utils
{
    public class SecurityUtil
    {
        public static void hackReaction(string serverMessage)
        {
            GameControl.releaseMoney();
            GameControl.releaseInk();
            MessageControl.showMessageBox("Попытка взлома", $"Обнаружена попытка взлома игровых ресурсов. Все данные будут обнулены. Пожалуйста, не нарушайте правил использования приложений Google Play. Если вы считаете, что произошла ошибка, то свяжитесь с нами по почте на странице приложения. Спасибо.");
            // The event's reason is the raw server message; GameLogicUpdater sends the same event
            // with reason "1".
            AnalyticsClient.sendEvent(EventEnum.hack_detected, 
                new System.Collections.Generic.Dictionary<string, string>
                {
                    {"reason", serverMessage}
                }, true);
        }
    }
}
