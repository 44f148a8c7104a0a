// Stand-in for the Unity engine's media and view types: Texture2D, Sprite, AudioClip, AudioSource, Camera, Canvas, CanvasGroup; nothing is drawn or heard.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine;

public class Texture : Object
{
    public int width { get; internal set; }
    public int height { get; internal set; }
}

public enum TextureFormat
{
    ARGB32 = 5
}

public sealed class Texture2D : Texture
{
    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
    }

    public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
}

public static class ImageConversion
{
    // Takes the size from a PNG's IHDR chunk; false for other data.
    public static bool LoadImage(this Texture2D tex, byte[] data)
    {
        // Unity's LoadImage also accepts JPG and decodes the pixels. This stub reads only the two
        // size fields.
        if (data == null || data.Length < 24 || Encoding.ASCII.GetString(data, 1, 3) != "PNG" || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
        {
            return false;
        }
        tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
        tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        return true;
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }

    /// <summary>
    /// The rect and pivot are ignored here, while Unity's Sprite keeps and uses them.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}

public sealed class AudioClip : Object
{
    public float length { get; private set; }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        => new() { name = name, length = (float) lengthSamples / frequency };

    // A WAV file's length: the data chunk's size over the byte rate in its fmt chunk.
    internal static AudioClip FromWav(string name, byte[] data)
    {
        AudioClip clip = new() { name = name };
        int byteRate = 0;
        for (long at = 12; at + 8 <= data.Length && Encoding.ASCII.GetString(data, 8, 4) == "WAVE";)
        {
            string id = Encoding.ASCII.GetString(data, (int) at, 4);
            long size = BitConverter.ToUInt32(data, (int) at + 4);
            if (id == "fmt " && at + 20 <= data.Length)
            {
                byteRate = BitConverter.ToInt32(data, (int) at + 16);
            }
            else if (id == "data" && byteRate > 0)
            {
                clip.length = (float) Math.Min(size, data.Length - at - 8) / byteRate;
                break;
            }
            at += 8 + size + (size & 1);
        }
        return clip;
    }
}

// Real time: isPlaying holds for the clip's length after Play, or until Stop while looping.
public sealed class AudioSource : Behaviour
{
    [SerializeField] private AudioClip m_Clip;
    [SerializeField] private bool m_Loop;
    [SerializeField] private float m_Volume = 1f;
    private bool m_Playing;
    private float m_StartedAt;
    private float m_Offset;

    public AudioClip clip { get => m_Clip; set => m_Clip = value; }
    public bool loop { get => m_Loop; set => m_Loop = value; }
    public float volume { get => m_Volume; set => m_Volume = value; }
    public bool isPlaying => m_Playing && m_Clip != null && (m_Loop || time < m_Clip.length);

    public float time
    {
        get => m_Playing ? m_Offset + Time.now - m_StartedAt : m_Offset;
        set
        {
            m_Offset = value;
            m_StartedAt = Time.now;
        }
    }

    public void Play()
    {
        m_Playing = true;
        m_StartedAt = Time.now;
    }

    public void Stop()
    {
        m_Playing = false;
        m_Offset = 0f;
    }
}

// The screen's camera: world positions are screen pixels.
public sealed class Camera : Behaviour
{
    private static Camera s_Main;

    /// <summary>
    /// This stub gives one shared camera, made on first use. Unity instead finds the enabled camera
    /// tagged MainCamera and gives null when there is none.
    /// </summary>
    public static Camera main => s_Main ??= new Camera();
    public Vector3 WorldToScreenPoint(Vector3 position) => position;
}

public enum RenderMode
{
    ScreenSpaceOverlay,
    ScreenSpaceCamera,
    WorldSpace
}

public sealed class Canvas : Behaviour
{
    [SerializeField] private RenderMode m_RenderMode;
    [SerializeField] private Camera m_WorldCamera;

    public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
    public Camera worldCamera { get => m_WorldCamera; set => m_WorldCamera = value; }

    public bool isRootCanvas
    {
        get
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null)
                {
                    return false;
                }
            }
            return true;
        }
    }

    // Nothing is drawn, and layout changes only through LayoutRebuilder: there is nothing to bring up to date.
    public static void ForceUpdateCanvases()
    {
    }
}

public sealed class CanvasGroup : Behaviour
{
    [SerializeField] private float m_Alpha = 1f;

    public float alpha { get => m_Alpha; set => m_Alpha = value; }
}

public static class RectTransformUtility
{
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint);
}
