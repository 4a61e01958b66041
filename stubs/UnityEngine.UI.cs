// Stand-in for the Unity engine's UI, event, XR, assertion and networking parts (namespaces
// UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.XR,
// UnityEngine.Assertions, UnityEngine.Networking), which are not on these machines. Members the
// plugin and the other stand-ins call only.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class CanvasScaler : MonoBehaviour
    {
        public float scaleFactor, dynamicPixelsPerUnit;
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public class Text : MonoBehaviour
    {
        public string text;
        public int fontSize;
        public TextAnchor alignment;
        public bool resizeTextForBestFit;
        public Color color;
    }

    public class Button : MonoBehaviour
    {
        /// <summary>The host's click invokes it.</summary>
        public UnityEvent onClick = new UnityEvent();
        public bool interactable;
    }

    public class Toggle : MonoBehaviour { }

    public class InputField : MonoBehaviour
    {
        public Text textComponent;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        /// <summary>
        /// Always false here, whatever the device; in Unity it reports whether XR is running.
        /// </summary>
        public static bool enabled => false;
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Empty here; Unity's Assert holds the assertion methods.
    /// </summary>
    public static class Assert { }
}

namespace UnityEngine.Networking
{
    /// <summary>A GET through the framework's HTTP client.</summary>
    public class UnityWebRequest
    {
        readonly string url;
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Task.Run(async () =>
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(url))
                {
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    isHttpError = (int)response.StatusCode >= 400;
                    if (isHttpError) error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.GetBaseException().Message;
            }
        }));
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    /// <summary>A coroutine that yields it waits for the request; each check gives the request up to a frame's length of real time.</summary>
    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        readonly Task request;
        internal UnityWebRequestAsyncOperation(Task request) { this.request = request; }
        /// <summary>
        /// In Unity the request runs without blocking the caller; here each check blocks the
        /// calling thread for up to 0.02 s while it waits on the task.
        /// </summary>
        public override bool keepWaiting => !request.Wait(TimeSpan.FromSeconds(Frames.Length));
    }
}
