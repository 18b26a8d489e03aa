// Stand-in for Unity's WWW and WWWForm (a real HTTP POST), SceneManager, the Unity Ads service and the EventSystem.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    // Posts the form, form-urlencoded, and is done before the constructor returns.
    public class WWW
    {
        public WWW(string url, WWWForm form)
        {
            text = Networking.Http.Post(url, form.fields);
        }

        public bool isDone => true;
        public string text { get; }
    }
}

namespace UnityEngine.Networking
{
    internal static class Http
    {
        // The body, or "" when the request fails; the host's proxy setting applies.
        internal static string Post(string url, List<KeyValuePair<string, string>> fields)
        {
            try
            {
                using HttpClient client = new HttpClient();
                HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(fields)).GetAwaiter().GetResult();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (HttpRequestException)
            {
                return "";
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        // The host's part: how the start builds each scene.
        public static void Register(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        // At the end of the frame.
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }
    }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady()
        {
            return true;
        }

        public static void Show()
        {
            Console.WriteLine("ad shown");
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
