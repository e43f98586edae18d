// Stand-in for the Unity engine's WWW and WWWForm (the engine is not available here): a real HTTP POST.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    // Form fields sent as application/x-www-form-urlencoded.
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }
    }

    // Posts the form in the background as soon as it is made. A coroutine that yields it waits
    // until the request is done.
    public class WWW : CustomYieldInstruction
    {
        // No proxy: the game's server is reached directly (the machines only talk on loopback).
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false });

        volatile bool m_IsDone;
        string m_Text = string.Empty;
        string m_Error;

        public WWW(string url, WWWForm form)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>(form.m_Fields);
            Task.Run(() => Post(url, fields));
        }

        async Task Post(string url, List<KeyValuePair<string, string>> fields)
        {
            try
            {
                using (FormUrlEncodedContent content = new FormUrlEncodedContent(fields))
                using (HttpResponseMessage response = await s_Client.PostAsync(url, content))
                {
                    m_Text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
            m_IsDone = true;
        }

        // The reply's body; empty until done.
        public string text { get { return m_IsDone ? m_Text : string.Empty; } }

        // Null on success; set on connection failure or a non-success status.
        public string error { get { return m_IsDone ? m_Error : null; } }

        public override bool keepWaiting { get { return !m_IsDone; } }
    }
}
