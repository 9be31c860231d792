/*
 * Runs a queued web client: requests wait in requestQueue, and a coroutine started by
 * StartMessagePumpThread takes them one at a time in queue order, waiting for each to finish
 * before the next. Each body is JSON built from the payload and is sent to ServiceUrl plus the
 * request path with shared headers. A request is tried up to three times, and on success it is
 * handed with its response bytes to the subclass's HandleResponse. Set-Cookie values are kept in
 * the shared headers for later requests, and GenericWebRequest carries one call's path, payload,
 * callbacks and expected response type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PrileTia.Nornelia.Net.Util;

namespace PrileTia.Nornelia.Net.Web
{
    public class GenericWebRequest
    {
        public bool HttpGet { get; set; }
        public string Url { get; set; }
        public object Payload { get; set; }
        public WebResponseCallback OnResponse { get; set; }
        public WebErrorCallback OnError { get; set; }
        public Type ResponseType { get; set; }
        public byte[] ResponseBytes { get; set; }
    }
    public class GenericWebErrorResponse
    {
        public object Object { get; set; }
    }
    public class GenericWebResponse
    {
        public object Object { get; set; }
    }
    
    public abstract class WebClientBase : MonoBehaviour
    {
        public enum WebProtocol             { HTTP = 0, HTTPS = 1 }
        public WebProtocol ServerProtocol;
        //Server Urls
        public string[] ServerAddress;
        public string[] DevServerAddress;
        public string FallbackAddress;
        private String[] ProtocolString = new string[] { "http", "https" };
        private readonly string UserAgent = "WebClient 1.0";
        private readonly string ContentType = "application/json";
        protected string ServiceUrl { get; set; }
        protected string FallbackServiceUrl { get; set; }
        public WebGlobalErrorCallback ServiceErrorCallback { get; set; }
        public MessageCallback OnMessage { get; set; }

        //Server Time
        public ServerTime ServerTime;

        //Request Queue
        protected Queue<GenericWebRequest> requestQueue = new Queue<GenericWebRequest>();
        /// <summary>
        /// Set to true in Start; when true, a request that fails every attempt also empties the
        /// rest of the queue.
        /// </summary>
        public bool ClearRequestQueueOnError { get; set; }
        /// <summary>
        /// Loop flag for MessageThreadMain; clearing it ends the loop after the current request or
        /// frame wait.
        /// </summary>
        private bool PumpMessages = false;

        //Client Headers
        private Dictionary<String, String> clientHeaders = new Dictionary<string, string>();

        public virtual void Start()
        {
            Log("[WebClient] Initialize");
            ClearRequestQueueOnError = true;
            clientHeaders.Add("CONTENT-TYPE", ContentType);
            clientHeaders.Add("USER-AGENT", UserAgent);
            FallbackServiceUrl = FallbackAddress;
            // The configured server id is clamped into ServerAddress, so with two addresses an id
            // of 5 picks index 1 and a negative id picks index 0.
            SetServiceUrl(ServerProtocol,
                ServerAddress[Mathf.Clamp(ConfigManager.GAME_SERVER_ID,
                    0, ServerAddress.Length - 1)]);
        }

        protected void StopMessagePumpThread()
        {
            if (PumpMessages)
            {
                PumpMessages = false;
            }
        }

        protected void StartMessagePumpThread()
        {
            Log("[WebClient] Starting coroutine");
            // The flag guard keeps a second call from starting another pump coroutine while one is
            // running.
            if (!PumpMessages)
            {
                PumpMessages = true;
                StartCoroutine(MessageThreadMain());
            }
        }

        protected virtual void SetServiceUrl(WebProtocol protocol, String url)
        {
            ServiceUrl = String.Format("{0}://{1}/json/reply/", ProtocolString[(int)protocol], url);
            if (!ServiceUrl.EndsWith("/"))
                ServiceUrl += "/";
        }

        IEnumerator MessageThreadMain()
        {
            do
            {
                var request = GetNextRequest(); //prepare request message
                if (request == null)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    // Yielding the nested coroutine holds the loop until that request, retries
                    // included, is done, so requests never overlap.
                    yield return StartCoroutine(MakeRequest(request));
                }
            } while (PumpMessages);
        }

        protected bool HasNextRequest()
        {
            return (0 != requestQueue.Count);
        }

        protected virtual GenericWebRequest GetNextRequest()
        {
            if (!HasNextRequest())
                return null;
            return requestQueue.Dequeue();
        }

        IEnumerator MakeRequest(GenericWebRequest request)
        {
            var payloadBytes = PrepareRequest(request);
            Log(String.Format("[WebClient] request={0}, payload={1}", request.Url, payloadBytes));
            //We allow for 3 attempts to coomunicate to the server
            int retryCount = 3;
            while (retryCount > 0)
            {
                // A new WWW is made for each attempt and disposed at its end, using the current
                // headers, which include cookies gathered so far.
                using (WWW www = new WWW(ServiceUrl + request.Url, payloadBytes, clientHeaders))
                {
                    while (!www.isDone)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    var isSuccess = String.IsNullOrEmpty(www.error);
                    if (isSuccess)
                    {
                        request.ResponseBytes = www.bytes;
                        SetCookies(request, www.responseHeaders);
                        HandleResponse(request);
                        retryCount = 0; //we're done here if we're successful!
                    }
                    else
                    {
                        Log("[WebClient][Response] Error=" + www.error); //log error
                        retryCount--;
                        if (retryCount > 0)
                        {
                            Log("[WebClient] Trying again in 1s. RetryCount=" + retryCount);
                            yield return new WaitForSeconds(1);
                        }
                        else //No Attempts: Error response should be shown to the user!
                        {
                            // Reached only after the third failure.
                            HandleWebException(request, www.error);
                            //If multiple requests are in the queue we should clear it since each one will result in exceptions
                            if (ClearRequestQueueOnError)
                                requestQueue.Clear();
                        } //ends retry is valid
                    } //ends if isSuccess
                } //end usng WWW
            } //ends retryCount loop
            yield return null;
        }

        private void SetCookies(GenericWebRequest request, Dictionary<string, string> headers)
        {
            // Only a header named exactly SET-COOKIE is read; its value is split on ';' and ','
            // and just the first piece is kept, so "sid=1; Path=/" appends "sid=1" to the COOKIE
            // header after a "; " separator.
            foreach (var pair in headers)
            {
                if (pair.Key != "SET-COOKIE")
                    continue;
                try
                {
                    var cookies = pair.Value;
                    var cookieArray = cookies.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (cookieArray.Length == 0)
                        continue;
                    string cookieString = String.Empty;
                    if (clientHeaders.ContainsKey("COOKIE"))
                        cookieString = clientHeaders["COOKIE"] + "; ";
                    clientHeaders["COOKIE"] = cookieString + cookieArray[0];
                }
                catch (Exception e)
                {
                }
            }
        }

        private byte[] PrepareRequest(GenericWebRequest request)
        {
            // GET requests get no body; a POST without payload sends an empty body, and a payload
            // that fails to serialize also falls back to an empty body.
            if (request.HttpGet)
            {
                return null;
            }

            if (request.Payload == null)
            {
                return new byte[0];
            }

            try
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(request.Payload);
                Log("[WebClient] PrepareRequest: " + json);
                return System.Text.Encoding.UTF8.GetBytes(json);
            }
            catch (Exception e)
            {
                Log("[WebClient] PrepareRequest Exception: " + e.Message);
                return new byte[0];
            }
        }

        private void HandleWebException(GenericWebRequest request, String error)
        {
            Debug.Log("HandleWebException");
        }

        protected void Log(String message)
        {
            // Messages are dropped when no OnMessage handler is attached.
            if (OnMessage != null)
            {
                OnMessage(message);
            }
        }

        /// <summary>
        /// Called only after a successful download, with ResponseBytes already set.
        /// </summary>
        protected abstract void HandleResponse(GenericWebRequest request);
    }
}
