// Stand-in for the Unity engine's WWW and WWWForm, over one HttpClient (its default proxy setting decides the route).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine;

public class WWW : CustomYieldInstruction, IDisposable
{
    private static readonly HttpClient s_Client = new();
    private readonly CancellationTokenSource m_Cancel = new();
    private readonly string m_Url;
    private readonly Task m_Task;
    private byte[] m_Bytes = [];
    private string m_Error;
    private Dictionary<string, string> m_Headers = new();

    public WWW(string url) : this(url, null, null) { }

    // GET, or POST when postData is given; a Content-Type header goes on the posted content.
    public WWW(string url, byte[] postData, Dictionary<string, string> headers)
    {
        m_Url = url;
        m_Task = Task.Run(() => Fetch(postData, headers ?? new()));
    }

    private async Task Fetch(byte[] postData, Dictionary<string, string> headers)
    {
        try
        {
            if (m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                m_Bytes = await File.ReadAllBytesAsync(new Uri(m_Url).LocalPath, m_Cancel.Token);
                return;
            }
            using HttpRequestMessage request = new(postData == null ? HttpMethod.Get : HttpMethod.Post, m_Url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(headers.GetValueOrDefault("Content-Type", "application/x-www-form-urlencoded"));
            }
            foreach (KeyValuePair<string, string> header in headers.Where(h => h.Key != "Content-Type"))
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            using HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token);
            m_Bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
            m_Headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(", ", h.Value));
            if (!response.IsSuccessStatusCode)
            {
                m_Error = (int) response.StatusCode + " " + response.ReasonPhrase;
            }
        }
        catch (Exception e)
        {
            m_Error = e.Message;
        }
    }

    public bool isDone => m_Task.IsCompleted;
    public override bool keepWaiting => !isDone;
    /// <summary>
    /// progress jumps from 0 to 1 here, while Unity's WWW reports the fraction of the download done
    /// so far.
    /// </summary>
    public float progress => isDone ? 1f : 0f;
    public string error => isDone ? m_Error : null;
    public byte[] bytes => isDone ? m_Bytes : [];
    public string text => Encoding.UTF8.GetString(bytes);
    public Dictionary<string, string> responseHeaders => isDone ? m_Headers : new();

    public Texture2D texture
    {
        get
        {
            Texture2D texture = new(2, 2);
            texture.LoadImage(bytes);
            return texture;
        }
    }

    /// <summary>
    /// threeD and stream are ignored here, while Unity's WWW uses them to choose a 2D or 3D clip
    /// and to stream or load it all at once.
    /// </summary>
    public AudioClip GetAudioClip(bool threeD, bool stream) => AudioClip.FromWav(Path.GetFileNameWithoutExtension(new Uri(m_Url).AbsolutePath), bytes);

    public void Dispose()
    {
        if (!isDone)
        {
            m_Cancel.Cancel();
        }
    }
}

public class WWWForm
{
    private readonly List<string> m_Fields = new();

    public void AddField(string fieldName, string value) => m_Fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? string.Empty));
    public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
    public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", m_Fields));
    public Dictionary<string, string> headers => new() { ["Content-Type"] = "application/x-www-form-urlencoded" };
}
