/*
 * Starts the base client and its message pump, then lets callers queue JSON POST requests whose
 * responses are decoded from UTF-8 and deserialized into the type recorded at queue time.
 */
using System;
using System.Text;
using UnityEngine;

namespace PrileTia.Nornelia.Net.Web
{
    public class WebClientJson : WebClientBase
    {
        public void Start()
        {
            base.Start();
            try
            {
                StartMessagePumpThread();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        public void QueueRequest<Request, Response>(String url, Request payload, WebResponseCallback callback, WebErrorCallback errorCallback)
        {
            Log("QueueRequest");
            // The Response type argument is only recorded here; HandleResponse uses it later as
            // the deserialization target.
            requestQueue.Enqueue(new GenericWebRequest()
            {
                Url = url,
                Payload = payload,
                OnResponse = callback,
                OnError = errorCallback,
                ResponseType = typeof(Response),
                HttpGet = false
            });
        }

        private void OnGetServiceUrl(GenericWebResponse response)
        {
            Log("[OnGetServiceUrl]");
            string url = (string)response.Object;
            // A null or empty url leaves the current ServiceUrl unchanged.
            if (String.IsNullOrEmpty(url))
            {
                Log("[OnGetServiceUrl] Failed. Empty Url.");
                return;
            }
            SetServiceUrl(ServerProtocol, url);
            Log("[OnGetServiceUrl] ServiceUrl=" + ServiceUrl);
        }

        //Overrides
        protected override GenericWebRequest GetNextRequest()
        {
            if (!HasNextRequest())
                return null;
            return requestQueue.Dequeue();
        }

        protected override void HandleResponse(GenericWebRequest request)
        {
            // The try also covers the OnResponse call, so an exception thrown by the caller's
            // handler is reported through OnError just like a decode or deserialization failure.
            try
            {
                var output = Encoding.UTF8.GetString(request.ResponseBytes);
                Log("WebClientJson HandleResponse:" + output);
                // A body of JSON null deserializes to null and is still passed to OnResponse.
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject(output, request.ResponseType);
                if (request.OnResponse != null)
                {
                    request.OnResponse(new GenericWebResponse() { Object = response });
                }
            }
            catch (Exception e)
            {
                Log("[WebClientJson] HandleResponse Exception: " + e.ToString());
                if (request.OnError != null)
                {
                    request.OnError(new GenericWebErrorResponse() { Object = e });
                }
            }
        }
    }
}
