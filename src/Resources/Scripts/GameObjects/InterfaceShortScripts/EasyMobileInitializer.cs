/*
 * Initializes the EasyMobile runtime on Awake, unless it is already initialized.
 */
using EasyMobile;
using UnityEngine;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts
{
    public class EasyMobileInitializer : MonoBehaviour
	{
        private void Awake()
        {
			if(!RuntimeManager.IsInitialized()) RuntimeManager.Init();
        }
    }
}
