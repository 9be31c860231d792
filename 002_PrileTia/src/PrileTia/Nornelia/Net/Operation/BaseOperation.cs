/*
 * Provides the lifecycle every server operation follows: a subclass fills its inputs, Request
 * starts the call, and a handler later passes a result to Response. Response queues DoResponse on
 * the ServerManager rather than calling back at once. DoResponse stores the payload, invokes
 * Callback with the operation itself, then disposes it. Dispose clears Manager and PayLoad, so an
 * operation is single-use.
 */
using System;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
namespace PrileTia.Nornelia.Net.Operation
{
    public abstract class BaseOperation : IDisposable
    {
        public BaseOperation(ServerManager parent)
        {
            Manager = parent;
            PayLoad = null;
        }

        public ServerCallback Callback
        {
            get;
            set;
        }

        public object PayLoad
        {
            get;
            set;
        }

        protected ServerManager Manager
        {
            get;
            set;
        }

        public abstract void Request();

        public virtual void Dispose()
        {
            Logger.DebugFormat("Disposing {0}", this);
            Manager = null;
            PayLoad = null;
            if (Callback != null)
            {
                Logger.Debug("Not all even handlers are removed");
                // Dispose throws when Callback is still set, so the code receiving the result must
                // null Callback before DoResponse disposes the operation.
                throw new Exception("Not all even handlers are removed");
            }
        }

        protected void Response(ServerResult result, object obj = null)
        {
            Manager.QueueCallback(new ServerCallbackInfo { Callback = DoResponse, Result = result, Params = obj });
        }

        void DoResponse(ServerResult result, object obj)
        {
            if (Callback != null)
            {
                PayLoad = obj;
                Callback.Invoke(result, this);
            }
            Dispose();
        }

        protected bool ErrorCallback(GenericWebErrorResponse resp)
        {
            Response(ServerResult.GenericClientError, null);
            return false;
        }
    }
}
