/*
 * Creates UI prefabs from Resources under a parent, reset to the parent's origin and unit scale
 * and optionally stretched to fill it, and destroys all children of an object.
 */
using System;
using Assets.Resources.Scripts.SaveLoad;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.Utils
{
    public class ObjectCreateUtil
    {
        public static GameObject simplePrefabInstantiate(string pathToPrefab, GameObject parent, bool stretchToParent=false)
        {
            // The message names the enter-nick panel, but this check applies to every prefab path
            // passed in.
            if (parent == null)
            {
                throw new Exception("Parent for enter nick panel is null");
            }

            // The loaded asset is cast to GameObject, and the prefab must carry a RectTransform
            // for the lines below.
            var obj = (GameObject) UnityEngine.Object.Instantiate(UnityEngine.Resources.Load(pathToPrefab), Vector3.zero, Quaternion.identity);
            obj.transform.SetParent(parent.transform);

            var rectTransform = obj.GetComponent<RectTransform>();
            // SetParent keeps the world position by default, so the local position and scale are
            // reset afterwards to place the object at the parent's anchor with its own scale.
            rectTransform.anchoredPosition3D = Vector3.zero;
            rectTransform.localScale = Vector3.one;
            // Stretching anchors to the parent's corners with zero offsets fills the parent;
            // otherwise the prefab keeps its own size.
            if (stretchToParent)
            {
                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.offsetMin = Vector2.zero;
                rectTransform.offsetMax = Vector2.zero;
            }
            
            return obj;
        }

        public static void deleteChildren(GameObject parent)
        {
            foreach (Transform child in parent.transform)
            {
                // Destroy is deferred until the end of the frame, so the children still exist, and
                // are still counted, until then.
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }
}
