// Stand-in for Flurry's FLU.Service (the base of a web-service request). Written for this project from how the game uses it,
// not Flurry's code. The request goes through UnityEngine.WWW, so it reaches the local content server when GAME_CONTENT_URL is
// set and fails as offline otherwise; WWW finishes before it returns, so OnData or OnFailed is called before Execute returns.
using System;
using UnityEngine;

namespace FLU
{
    public abstract class Service
    {
        bool running;

        public bool IsRunning()
        {
            return running;
        }

        /// <summary>Requests the URL; the answer goes to OnData, an error to OnFailed. Ignored while a request is running.</summary>
        public void Execute(string request)
        {
            if (running)
            {
                Debug.LogWarning("FLU.Service: a request is already running, " + request + " dropped");
                return;
            }
            running = true;
            try
            {
                WWW www = null;
                string error;
                try { www = new WWW(request); error = www.error; }
                catch (Exception e) { error = e.Message; }
                if (error != null) OnFailed(error);
                else OnData(www.bytes);
            }
            finally
            {
                running = false;
            }
        }

        /// <summary>The request ended with data.</summary>
        protected virtual void OnData(byte[] data)
        {
            running = false;
        }

        /// <summary>The request ended with an error.</summary>
        protected virtual void OnFailed(string error)
        {
            running = false;
        }
    }
}
