/*
 * Loads an Animator's controller and avatar at Awake from Resources text assets that hold asset
 * bundles, with the resource name suffixed per platform. When sharing is on, static maps keyed by
 * that suffixed path cache each loaded object along with a count of its users. Later loads of the
 * same path reuse the cached object and raise the count. OnDestroy lowers the count for what this
 * component loaded and drops the entry at zero, while CleanAll empties every map at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMono
{
    // animatorコントローラの参照先を外部ファイル化して、プールありの参照方式を提供する

    [Serializable]
    public class AnimatorExternal : MonoBehaviour
    {
        public Animator animator;
        public string controllerFolder;
        public string controllerName;
        public string controllerRes;

        public string avatarFolder;
        public string avatarName;
        public string avatarRes;

        /// <summary>
        /// When false, loading skips the maps entirely, so each component gets its own copy and
        /// OnDestroy leaves every count alone.
        /// </summary>
        public bool shareController = true;
        public bool shareAvatar = true;

        private static Dictionary<string, UnityEngine.RuntimeAnimatorController> ControllerShareMap = new Dictionary<string, UnityEngine.RuntimeAnimatorController>();

        private static Dictionary<string, Avatar> AvatarShareMap = new Dictionary<string, Avatar>();

        /// <summary>
        /// One count per path, serving both share maps; entries are added and removed together with
        /// the matching share-map entry.
        /// </summary>
        private static Dictionary<string, int> CountMap = new Dictionary<string, int>();

        // What Awake took from the maps, so OnDestroy releases only its own users.
        private UnityEngine.RuntimeAnimatorController loadedController;
        private Avatar loadedAvatar;

        // Use this for initialization
        void Awake()
        {
            // Without an animator nothing is loaded, and an empty resource name skips only that
            // half.
            if (animator != null)
            {
                if (!String.IsNullOrEmpty(controllerRes))
                {
                    var controllerPath = GetControllerPath();
                    // The chained assignment keeps the reference that OnDestroy compares against
                    // the map before releasing.
                    animator.runtimeAnimatorController = loadedController = LoadController(controllerPath, shareController);
                }

                if (!String.IsNullOrEmpty(avatarRes))
                {
                    var avatarPath = GetAvatarPath();
                    animator.avatar = loadedAvatar = LoadAvatar(avatarPath, shareAvatar);
                }
            }
        }

        private string GetControllerPath()
        {
            return GetResourcePathWithPlatform(controllerRes);
        }

        private string GetAvatarPath()
        {
            return GetResourcePathWithPlatform(avatarRes);
        }

        //动画控制管理对象销毁时
        void OnDestroy()
        {
            if (!String.IsNullOrEmpty(controllerRes))
            {
                var path = GetControllerPath();
                // The check skips the decrement when Awake loaded nothing or CleanAll has replaced or
                // emptied the entry, so objects outliving a clean-up do not touch other counts.
                if (shareController && ControllerShareMap.ContainsKey(path) && ControllerShareMap[path] == loadedController)
                {
                    // Example: two components sharing "Hero_Android" leave the count at 2; the
                    // first destroy drops it to 1, and the second drops it to 0 and removes the
                    // entries, so the next load reads from Resources again.
                    CountMap[path] = CountMap[path] - 1;
                    if (CountMap[path] == 0)
                    {
                        CountMap.Remove(path);
                        ControllerShareMap.Remove(path);
                    }
                }
            }

            if (!String.IsNullOrEmpty(avatarRes))
            {
                var path = GetAvatarPath();
                if (shareAvatar && AvatarShareMap.ContainsKey(path) && AvatarShareMap[path] == loadedAvatar)
                {
                    CountMap[path] = CountMap[path] - 1;
                    if (CountMap[path] == 0)
                    {
                        CountMap.Remove(path);
                        AvatarShareMap.Remove(path);
                    }
                }
            }
        }

        /// <summary>
        /// Example: "Hero" becomes "Hero_iPhone" on iPhone and in the macOS editor or player, and
        /// "Hero_Android" on every other platform, Windows included.
        /// </summary>
        private static string GetResourcePathWithPlatform(string path)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                return path + "_iPhone";
            }
            return path + "_Android";
        }

        public static UnityEngine.RuntimeAnimatorController LoadController(string resoucePath, bool share)
        {
            // A cached entry is returned as is, with one more user counted, and Resources is not
            // touched.
            if (share)
            {
                //以防手动删除（ cleanAll)
                if (ControllerShareMap.ContainsKey(resoucePath))
                {
                    CountMap[resoucePath] = CountMap[resoucePath] + 1;
                    return ControllerShareMap[resoucePath];
                }
            }

            var obj = LoadControllerDirect(resoucePath);


            // Reached only when the path was absent, so these Add calls do not hit an existing
            // key.
            if (share)
            {
                ControllerShareMap.Add(resoucePath, obj);
                CountMap.Add(resoucePath, 1);
            }

            return obj;
        }

        public static UnityEngine.RuntimeAnimatorController LoadControllerDirect(string resoucePath)
        {

            // The text asset's bytes are opened as an asset bundle and its main asset is cast; the
            // "as" cast gives null if that asset is not a controller. Unload(false) frees the
            // bundle but keeps the loaded controller alive.
            UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(resoucePath);
            AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(textAsset.bytes);
            var obj = bundle.mainAsset as UnityEngine.RuntimeAnimatorController;
            bundle.Unload(false);

            return obj;
        }

        public static UnityEngine.Avatar LoadAvatar(string resoucePath, bool share)
        {
            if (share)
            {
                //以防手动删除（ cleanAll)
                if (AvatarShareMap.ContainsKey(resoucePath))
                {
                    CountMap[resoucePath] = CountMap[resoucePath] + 1;
                    return AvatarShareMap[resoucePath];
                }
            }

            var obj = LoadAvatarDirect(resoucePath);


            if (share)
            {
                AvatarShareMap.Add(resoucePath, obj);
                CountMap.Add(resoucePath, 1);
            }

            return obj;
        }

        public static UnityEngine.Avatar LoadAvatarDirect(string resoucePath)
        {
            UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(resoucePath);
            AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(textAsset.bytes);
            // As with controllers, a main asset that is not an Avatar yields null.
            var obj = bundle.mainAsset as UnityEngine.Avatar;
            bundle.Unload(false);

            return obj;
        }

        /// <summary>
        /// After this, live components find no matching entry and skip their decrement, and the
        /// next load of any path reloads it with a count of 1.
        /// </summary>
        public static void CleanAll()
        {
            ControllerShareMap.Clear();
            CountMap.Clear();
            AvatarShareMap.Clear();
        }
    }
}
