/*
 * Loads textures for the UI in three ways: from a URL straight into memory, from a URL to a disk
 * file only when the server copy is newer, and from a local file, with a StreamingAssets fallback
 * when that file is missing. Local loads share a static cache keyed by path, so repeated loads of
 * one path return the same Texture2D. The destroy methods release cached textures but spare those
 * in the exception list. The freshness check makes a blocking HEAD request on a thread-pool worker
 * while its coroutine waits, and a counter holds new checks back while 30 are running.
 */
using UnityEngine;
using System.Collections;

using Path = System.IO.Path;

using ImageConversion = UnityEngine.ImageConversion;

using System.Net;
using System.Net.Cache;
using System;

using System.IO;
using System.Linq;

using UnityEngine.Events;

using System.Threading;
using System.Collections.Generic;
using System.Text;

public class ImageLoader : external.Singleton<ImageLoader>
{

	/// <summary>
	/// Receives the loaded texture; the local-path loader passes null when both the file and its
	/// StreamingAssets fallback fail.
	/// </summary>
	public delegate void ImageLoaderDelegate(Texture2D texture);
	public static  Texture m_BlackTexture = null;
	public static  Texture2D m_DefaultSquareThumbnail = null;
	public static  Texture2D m_DefaultRectThumbnail = null;
    static Sprite m_NullRoomIcon = null;

	/// <summary>
	/// Textures made by the local-path loader, keyed by file path, or by the pre-replacement
	/// StreamingAssets URL for fallback loads; static, so it is shared by every instance.
	/// </summary>
	static Dictionary<string,Texture2D > m_ListCachedTexture = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Textures that destroyAllAliveTexture leaves alive; membership is by reference.
	/// </summary>
	static List<Texture2D > m_ListExceptTexture = new List<Texture2D>();

	const int MAX_THREAD_COUNT = 30;
	/// <summary>
	/// Count of freshness checks running on pool threads; workers decrement it off the main thread,
	/// hence the Interlocked calls.
	/// </summary>
	int m_ThreadCount = 0;
	/// <summary>
	/// Loads from Resources on first use and keeps the result; if the load yields null, every later
	/// call tries again. The two thumbnail getters below follow the same pattern.
	/// </summary>
	public static Texture getBlackTexture(){
		if(m_BlackTexture == null){
			m_BlackTexture = Resources.Load<Texture>("black");
			return m_BlackTexture;
		}
		return m_BlackTexture;
	}
	public static Texture2D getDefaultSquareThumbnail(){
		if(m_DefaultSquareThumbnail == null){
			m_DefaultSquareThumbnail = Resources.Load<Texture2D>("_Images/img_thumbsquare");
			return m_DefaultSquareThumbnail;
		}
		return m_DefaultSquareThumbnail;
	}
	public static Texture2D getDefaultRectThumbnail(){
		if(m_DefaultRectThumbnail == null){
			m_DefaultRectThumbnail = Resources.Load<Texture2D>("_Images/img_thumb_rect");
			return m_DefaultRectThumbnail;
		}
		return m_DefaultRectThumbnail;
	}

    /// <summary>
    /// Not cached: each call loads again, e.g. id 7 loads _RoomIcon/icon_7, and a missing sprite
    /// gives null.
    /// </summary>
    public static Sprite getRoomIcon(int iconId)
    {
        return Resources.Load<Sprite>("_RoomIcon/icon_"+iconId);
    }
	
	/// <summary>
	/// Matches on the texture's name, which the loader sets to the file stream's name or to the
	/// fallback file name, not to the cache key. ToList snapshots the matches so entries can be
	/// removed inside the loop.
	/// </summary>
	public void destroyTextureViaName(string texName){
		if(string.IsNullOrEmpty(texName)) {
            return;
        }

        //search linq
		foreach(var kvp in m_ListCachedTexture.Where(texItem => texItem.Value.name.Equals(texName)).ToList()){
                DestroyImmediate(kvp.Value);
                m_ListCachedTexture.Remove(kvp.Key);
		}
	}

	/// <summary>
	/// Destroys and uncaches every texture not in the exception list, while excepted ones stay
	/// cached. The ToList snapshot allows removal during iteration.
	/// </summary>
	public void destroyAllAliveTexture(){
		foreach(var kvp in m_ListCachedTexture.ToList()){
			if(m_ListExceptTexture.Contains(kvp.Value)) {
                continue;
            }
            DestroyImmediate(kvp.Value);
            m_ListCachedTexture.Remove(kvp.Key);
		}
	}
    public void addTextureToExceptionList(Texture2D texture)
    {
        if (!m_ListExceptTexture.Contains(texture))
        {
            m_ListExceptTexture.Add(texture);
        }
    }
	public void clearExceptionList(){
		m_ListExceptTexture.Clear();
	}

	/// <summary>
	/// Makes a new, uncached texture on each call. The callback runs only on success; on failure
	/// only a warning is logged.
	/// </summary>
	public void loadImageFromURL(string url, ImageLoaderDelegate callback)
    {
		StartCoroutine(coroutineLoadImageFromURL(url, callback));
	}

	IEnumerator coroutineLoadImageFromURL (string url, ImageLoaderDelegate callback)
    {
		WWW www = new WWW(url);

		// Polls once per frame until the download finishes.
		while (!www.isDone) {
			yield return new WaitForEndOfFrame();
		}

		if (string.IsNullOrEmpty(www.error)){
            if (callback != null)
            {
                callback(www.texture);
			}
        } else {
            Debug.LogWarning("[loadImageFromURL] " + url + " failed " + www.error);
		}

		www.Dispose();
	}

    /// <summary>
    /// Returns true when the local file is missing or the server's Last-Modified is later than the
    /// local time; checkModifiedTime picks last-write time (true) or creation time (false). Any
    /// exception from the HEAD request returns false, so an existing file is kept. The call blocks
    /// on the network, which is why the coroutine runs it on a pool thread.
    /// </summary>
    bool checkOfflineFileOutdated(string url, string localPath, bool checkModifiedTime = true)
    {
        if (!File.Exists(localPath))
        {
            return true;
        }

        url = url.Replace("https://", "http://");

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "HEAD";
        try
        {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                DateTime localFileModifiedTime = checkModifiedTime ?
                    File.GetLastWriteTime(localPath) : File.GetCreationTime(localPath);
                DateTime onlineFileModifiedTime = response.LastModified;

                return (onlineFileModifiedTime > localFileModifiedTime);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("<color=red>ERROR: " + url + "</color>");
            Debug.LogWarning("ERROR: " + ex);
            return false;
        }
    }

    /// <summary>
    /// The callback gets true when the file is current or was downloaded, and false when the
    /// download failed. overwriteModify=true makes the check compare against creation time instead
    /// of last-write time.
    /// </summary>
    public void loadImageFromURLToLocal(string url, string path, UnityAction<bool> callback = null, bool overwriteModify = false)
    {
        StartCoroutine(coroutineLoadImageToLocal(url, path, callback, overwriteModify));
    }

	IEnumerator coroutineLoadImageToLocal(string url, string path, UnityAction<bool> callback, bool overwriteModify = false)
    {
        bool isOutdated = true;

        // The test here and the increment below run on the main thread with no yield between them,
        // so no other coroutine can take a slot in between.
        if (m_ThreadCount >= MAX_THREAD_COUNT)
        {
            yield return new WaitUntil(() => m_ThreadCount < MAX_THREAD_COUNT);
        }

        Interlocked.Increment(ref m_ThreadCount);
        bool isDone = false;
        // isOutdated and isDone are captured locals: the worker writes them and WaitUntil polls
        // isDone on the main thread.
        ThreadPool.QueueUserWorkItem((object obj) => {
            isOutdated = checkOfflineFileOutdated(url, path, !overwriteModify);
            isDone = true;
            Interlocked.Decrement(ref m_ThreadCount);
        });
        yield return new WaitUntil(() => isDone);

        if (isOutdated)
        {
			using(WWW www = new WWW(url))
			{
				yield return www;

				if (www.error == null)
				{
					// If the response has no Last-Modified header, both times stay at the moment
					// of writing, which is usually later than the server's time, so the file
					// counts as current until the server copy changes again.
					File.WriteAllBytes(path, www.bytes);
					// 兩個 LastModified 都要設定，因為在 checkOutdated 時會抓其中一個時間比較
					string lastModified;
					if (www.responseHeaders.TryGetValue("LAST-MODIFIED", out lastModified))
					{
						File.SetCreationTime(path, DateTime.Parse(lastModified));
						File.SetLastWriteTime(path, DateTime.Parse(lastModified));
					}
				}
				else
				{
					Debug.LogError("[loadImageFromURL] " + url + " failed " + www.error);
				}

				if (callback != null)
				{
					// Runs inside the using block, before the WWW is disposed.
					callback(www.error == null);
				}
			}
        }
        else
        {
			// The file is current, or the check threw and returned false; either way nothing is
			// downloaded and success is reported.
			if(callback != null)
			{
				callback(true);
			}
        }
    }

    /// <summary>
    /// The callback gets the cached or newly made texture, or null if nothing loads. forceRewrite
    /// reloads the bytes into an already cached texture, so everyone holding it sees the new image.
    /// </summary>
    public void loadImageFromLocalPathAsync(string path, ImageLoaderDelegate callback, float delay = 0f, bool forceRewrite = false)
    {
        StartCoroutine(coroutineLoadImageFromLocalPathAsync(path, callback, delay, forceRewrite));
    }
	IEnumerator coroutineLoadImageFromLocalPathAsync(string path, ImageLoaderDelegate callback, float delay = 0f, bool forceRewrite = false){

		if(delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        // Drops entries whose texture was destroyed elsewhere; Unity's == null is true for
        // destroyed objects, so without this a dead texture could be returned.
        foreach (var kvp in m_ListCachedTexture.Where(texItem => texItem.Value == null).ToList()){
            m_ListCachedTexture.Remove(kvp.Key);
		}

		Texture2D texture = null;
		if(File.Exists(path)){

			using(FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read)){
				
				BinaryReader bin = new BinaryReader(fileStream);
				// The whole file is read even when the path is cached, because forceRewrite needs
				// the bytes.
				byte[] bytes = bin.ReadBytes((int)bin.BaseStream.Length);
                bin.Close();
                foreach (KeyValuePair<string, Texture2D> kvp in m_ListCachedTexture)
                {
                    if (kvp.Key == path)
                    {
                        texture = kvp.Value;
                        break;
                    }
                }
                if (texture == null)
                {
                    // A 2x2 placeholder with mipmaps; LoadImage resizes it to the decoded image.
                    texture = new Texture2D(2, 2, TextureFormat.ARGB32, true);
                    ImageConversion.LoadImage(texture, bytes);
                    texture.name = fileStream.Name;
                    m_ListCachedTexture.Add(path, texture);
                }
                else if (forceRewrite)
                {
                    ImageConversion.LoadImage(texture, bytes);
                }

				// Waits one frame before handing over the texture.
				yield return new WaitForEndOfFrame();
				if(callback != null){
					callback(texture);
				}
			}
		}else{
            //StreamingAssetsPath 在 android 下面需要額外處理
            String filename = Path.GetFileNameWithoutExtension(path);
            // Builds the fallback name, e.g. .../thumb360/abc.png becomes thumb_abc.jpg, while
            // .../photos/abc.png becomes image_abc.jpg.
            if (path.Contains("thumb360"))
            {
                filename = "thumb_" + filename + ".jpg";
            }
            else
            {
                filename = "image_" + filename + ".jpg";
            }
			
			string filePath = Application.streamingAssetsPath + "/" + filename;
			
            if (!filePath.Contains("://"))
            {
                filePath = "file://"+ filePath;
            }
			
			var builder = new StringBuilder(filePath);
			// Replaces every "default" in the whole path, directories included, e.g.
			// image_default.jpg becomes image_sample.jpg.
			builder.Replace("default", "sample");
			WWW www = new WWW(builder.ToString());
			yield return www;
			
			if(www.error == null){
                foreach (KeyValuePair<string, Texture2D> kvp in m_ListCachedTexture)
                {
                    // The cache is keyed by filePath before the replacement, while the request
                    // used the replaced string.
                    if (kvp.Key == filePath)
                    {
                        texture = kvp.Value;
                        break;
                    }
                }
                if (texture == null)
                {
                    texture = new Texture2D(2, 2, TextureFormat.ARGB32, true);
                    ImageConversion.LoadImage(texture,www.bytes);
                    texture.name = filename;
                    m_ListCachedTexture.Add(filePath, texture);
                }
                else if (forceRewrite)
                {
                    ImageConversion.LoadImage(texture,www.bytes);
                }

				// Waits a full second before the callback.
				yield return new WaitForSeconds(1f);

				if(callback != null){
					callback(texture);
				}
			}else{
				Debug.LogWarning("[coroutineLoadImageFromLocalPathAsync] load failed:\npath=" + path);
				if(callback != null){
					callback(null);
				}
			}
			www.Dispose();
		}
	}
}
