/*
 * Links the game to an account through EasyMobile's GameServices and decides how the save is
 * loaded. authorizeIfNeededAndLoad either starts local loading or initializes GameServices. The
 * login success and failure events, subscribed in Start, then lead to SaveLoader.initGameLoading.
 * The account panel's name and icon follow GameServices.IsInitialized. Unlinking offers two paths:
 * keep the account's save, which drops local progress and reloads, or delete it, which keeps the
 * current progress as a local save. Both are refused while a remote save is running.
 */
using System;
using EasyMobile;

using UnityEngine;
using UnityEngine.UI;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.SaveLoad;
using UnityEngine.Events;

namespace Resources.Scripts.Controls.GoogleServices
{
    public class AuthenticationControl : MonoBehaviour
    {
        /// <summary>
        /// Static so the static login handlers can refresh the panel; it holds whatever the latest
        /// Start found.
        /// </summary>
        private static GameObject panelAccount;

        private void Start()
        {
            panelAccount = GameObject.Find("PanelAccount");
            if (panelAccount == null)
            {
                Assets.Resources.Scripts.Utils.SimpleLogger.Error("PanelAccount object not found!");
            }
            else
            {
                setAccountName(panelAccount);
                setImage(panelAccount);
            }
            
            // These static handlers are subscribed on each Start, so any left by an earlier Start
            // are removed first.
            GameServices.UserLoginSucceeded -= authenticationSucceeded;
            GameServices.UserLoginFailed -= authenticationFailed;
            GameServices.UserLoginSucceeded += authenticationSucceeded;
            GameServices.UserLoginFailed += authenticationFailed;
        }

        // вызывается когда пользователь переходит на основную сцену - можно сохранять
        public static void authorizeIfNeededAndLoad()
        {
            // USER_AUTHORIZED is a local pref recording a successful login. Without it, no login
            // is attempted and local loading starts right away.
            if (!PrefsControl.getLocalPlayerPrefBool(PrefsEnum.USER_AUTHORIZED))
            {
                SaveLoader.initGameLoading();
                return;
            }
            
            initAuthentication();
        }

        private static void setAccountName(GameObject panel)
        {
            try
            {
                // Any failure, such as a missing Text child, is logged and leaves the label
                // unchanged.
                var name = GameServices.IsInitialized() ? EasyMobile.GameServices.LocalUser.userName : "Аккаунт не привязан";
                panel.transform.Find("Text").gameObject.GetComponent<Text>().text = name;
            }
            catch (Exception e)
            {
                Assets.Resources.Scripts.Utils.SimpleLogger.Error("Error during setting account name", e);
            }
        }

        private static void setImage(GameObject panel)
        {
            // The icon switches between two sprites loaded from Resources, depending on whether
            // GameServices is initialized.
            var imagePath = GameServices.IsInitialized() ? "Images/Interface/universal/close_but" : "Images/Interface/MainScreen/ScenarioInfo/button_info";
            panel.transform.Find("Image").gameObject.GetComponent<Image>().sprite = UnityEngine.Resources.Load<Sprite>(imagePath);
        }

        public void accountButtonClick()
        {
            // When signed in, a confirmation dialog leads to the keep-or-delete choice; otherwise,
            // the sign-in prompt is shown.
            if (GameServices.IsInitialized())
            {
                MessageControl.showDialog("Логаут", "Вы хотите отвязать аккаунт - " + EasyMobile.GameServices.LocalUser.userName + "?", "Отвязать", "Нет", showAccountLogOutMessage);
                return;
            }

            showSignInMessage();
        }

        private void showAccountLogOutMessage()
        {
            MessageControl.showDialog("Отвязка", "Вы хотите оставить прогресс на отвязываемом аккаунте? (Сохранение останется на аккаунте. Если выберете \"Нет\", то сохранение удалится с аккаунта и станет локальным на текущем устройствe)", "Да", "Нет", 
                () =>
                {
                    InterfaceControl.hideSettings();
                    logOut();
                }, logOutWithDeleteSave);
        }

        /// <summary>
        /// The remote save must be deleted before sign-out, and a failed delete leaves the account
        /// linked. Afterwards, localSaveLoaded is set and the game is saved, so the current
        /// progress continues as a local save.
        /// </summary>
        private void logOutWithDeleteSave()
        {
            if (Saver.isSavingNowToRemote)
            {
                MessageControl.showToastMessage("В данный момент происходит сохранение данных игры на привязанный аккаунт. Пожалуйста, повторите попытку через 10-20 секунд.");
                return;
            }

            if (!Saver.deleteSaveFromAccount())
            {
                MessageControl.showToastMessage("Ошибка при отвязке аккаунта. Пожалуйста, проверьте свое интернет соединение и повторите попытку позже");
                return;
            }

            GameServices.SignOut();
            MessageControl.showToastMessage("Гугл аккаунт отвязан");
            PrefsControl.saveLocalPlayerPref(PrefsEnum.USER_AUTHORIZED, false);
            setAccountName(panelAccount);
            setImage(panelAccount);
            SaveLoader.localSaveLoaded = true;
            Saver.isSavingNowToRemote = false;
            GameControl.saveGameDataWithCondition();
        }

        public static void showSignInMessage()
        {
            if (GameServices.IsInitialized())
            {
                return;
            }

            MessageControl.showDialog("Авторизация", "Вы хотите подключить свой гугл аккаунт для сохранения прогресса игры и покупок на сервере? (Рекомендуется)\nПри игре без подключенного аккаунта существует риск потери прогресса и покупок в игре.\nВы можете сменить/выйти/войти в свой аккаунт в настройках игры в любой момент.\n", 
                "Да", "Нет", initAuthentication);
        }

        private static void initAuthentication()
        {
            LoadingScreen.showWithBlur("Загрузка", "(скорость загрузки может зависеть от скорости интернета)");
            GameServices.Init();
        }
        
        /// <summary>
        /// Keeps the account's save and resets this device by dropping all progress and reloading.
        /// </summary>
        private static void logOut()
        {
            if (Saver.isSavingNowToRemote)
            {
                MessageControl.showToastMessage("В данный момент происходит сохранение данных игры на привязанный аккаунт. Пожалуйста, повторите попытку через 10-20 секунд.");
                return;
            }
            
            GameServices.SignOut();
            MessageControl.showToastMessage("Гугл аккаунт отвязан");
            PrefsControl.saveLocalPlayerPref(PrefsEnum.USER_AUTHORIZED, false);
            setAccountName(panelAccount);
            setImage(panelAccount);
            SaveLoader.dropAllProgressAndLoad();
            Saver.isSavingNowToRemote = false;
        }

        /// <summary>
        /// Sets the flag so the next session logs in automatically, then starts loading the game.
        /// </summary>
        private static void authenticationSucceeded()
        {
            PrefsControl.saveLocalPlayerPref(PrefsEnum.USER_AUTHORIZED, true);
            setAccountName(panelAccount);
            setImage(panelAccount);
            MessageControl.showToastMessage("Добро пожаловать "+EasyMobile.GameServices.LocalUser.userName);
            SaveLoader.initGameLoading();
        }

        /// <summary>
        /// Clears the flag so later sessions skip login. Loading starts only if no local save has
        /// been loaded yet, so a failure after local data is already in place does not load it
        /// again.
        /// </summary>
        private static void authenticationFailed()
        {
            PrefsControl.saveLocalPlayerPref(PrefsEnum.USER_AUTHORIZED, false);
            LoadingScreen.hide();
            MessageControl.showMessageBox("Ошибка", "Авторизация была отменена или произошла ошибка, аккаунт не подключен. Пожалуйста, проверьте Ваше интернет соединение и повторите попытку позже из настроек игры.");
            
            if (!SaveLoader.localSaveLoaded)
            {
                SaveLoader.initGameLoading();
            }
        }
    }
}
