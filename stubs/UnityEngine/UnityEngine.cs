// A plain stand-in for the Unity engine, the host that loads this script. It is not the engine:
// it holds only the members that the project's code, its example and its tests call.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class MonoBehaviour : Object
    {
        // Calls this component's method of that name, private ones too, as the engine sends Awake.
        public void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Animator : Object
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
    }

    public class RuntimeAnimatorController : Object { }

    public class Avatar : Object { }

    public class TextAsset : Object
    {
        public byte[] bytes;
    }

    public static class Resources
    {
        // Reads Resources/<path>.bytes under the current folder; null where there is no such file.
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine("Resources", path + ".bytes");
            if (!File.Exists(file))
            {
                return null;
            }
            return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) } as T;
        }
    }

    public class AssetBundle : Object
    {
        public Object mainAsset;

        // The stand-in's bundle form is the text "<type> <name>", e.g. "Avatar heroAvatar".
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            var parts = Encoding.UTF8.GetString(binary).Trim().Split(' ', 2);
            var asset = (Object)Activator.CreateInstance(typeof(Object).Assembly.GetType("UnityEngine." + parts[0], true));
            asset.name = parts[1];
            return new AssetBundle { mainAsset = asset };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            mainAsset = null;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        IPhonePlayer,
        LinuxPlayer,
    }

    public static class Application
    {
        // This machine's platform, unless a host sets another.
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    }
}
