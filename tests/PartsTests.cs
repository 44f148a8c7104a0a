/*
 * Tests ImageLoader's URL, file and cached loads, and each small UI component on bare GameObjects.
 * Private serialized fields are set through reflection with serialize. Asynchronous work is
 * awaited with until, which steps frames, while synchronous components are asserted right after
 * the call.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// ImageLoader and the UI parts.
/// </summary>
public class PartsTests : AppTest
{
    private static void serialize(Component target, string field, object value)
    {
        // Looks the field up by name among public and non-public instance fields. A misspelt name
        // makes GetField return null, so SetValue throws a NullReferenceException.
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }

    [Fact]
    public void imageLoaderLoadsFromAUrlToAFileByLastModifiedAndFromTheFileWithItsCache()
    {
        string url = "http://img.chatapp.example/uploads/char_icon/sakura.png";
        Texture2D fromUrl = null;
        ImageLoader.getInstance().loadImageFromURL(url, tex => fromUrl = tex);
        until(() => fromUrl != null);
        Assert.True(fromUrl.width > 0);
        // A failing URL must log its failure and never invoke the callback, so fromUrl keeps the
        // earlier texture.
        ImageLoader.getInstance().loadImageFromURL(url + "x", tex => fromUrl = null);
        until(() => output().Contains("[loadImageFromURL] " + url + "x failed"));
        Assert.NotNull(fromUrl);

        string path = Path.Combine(Path.GetTempPath(), "image" + Guid.NewGuid().ToString("N") + ".png");
        bool? saved = null;
        // saved stays null until the callback reports success or failure, which is what until
        // waits for.
        ImageLoader.getInstance().loadImageFromURLToLocal(url, path, ok => saved = ok);
        until(() => saved != null);
        Assert.True(saved);
        byte[] png = File.ReadAllBytes(path);
        // The file is replaced by one byte dated a day ahead. Being newer, it must be left
        // untouched by the second call.
        File.WriteAllBytes(path, new byte[] { 1 });
        File.SetLastWriteTime(path, DateTime.Now.AddDays(1));
        saved = null;
        ImageLoader.getInstance().loadImageFromURLToLocal(url, path, ok => saved = ok);
        until(() => saved != null);
        Assert.Single(File.ReadAllBytes(path));
        // Dating the file 30 years back makes it older, so the third call must restore the
        // downloaded bytes.
        File.SetLastWriteTime(path, DateTime.Now.AddYears(-30));
        saved = null;
        ImageLoader.getInstance().loadImageFromURLToLocal(url, path, ok => saved = ok);
        until(() => saved != null);
        Assert.Equal(png, File.ReadAllBytes(path));

        Texture2D first = null, second = null;
        ImageLoader.getInstance().loadImageFromLocalPathAsync(path, tex => first = tex);
        // The second load, given 0.1, must receive the very same Texture2D instance as the first,
        // from the cache.
        ImageLoader.getInstance().loadImageFromLocalPathAsync(path, tex => second = tex, 0.1f);
        until(() => first != null && second != null);
        Assert.Same(first, second);
        Assert.Equal(fromUrl.width, first.width);

        saved = null;
        // A file URI of the saved image must also work as a source and copy it byte for byte.
        ImageLoader.getInstance().loadImageFromURLToLocal(new Uri(path).AbsoluteUri, path + ".copy", ok => saved = ok);
        until(() => saved != null);
        Assert.Equal(png, File.ReadAllBytes(path + ".copy"));
        File.Delete(path + ".copy");
        File.Delete(path);
    }

    [Fact]
    public void loadingOverlayFadesInAndIsRemovedAfterHide()
    {
        Loading.showLoadingFull("読み込み中");
        // The overlay is the newest root. After 0.6 s of frames its CanvasGroup alpha must exceed
        // 0.9.
        GameObject overlay = Host.Roots().Last();
        Assert.Contains("読み込み中", screen());
        frames(0.6);
        Assert.True(overlay.GetComponent<CanvasGroup>().alpha > 0.9f);

        Loading.hideLoading();
        // Unity's overloaded == makes a destroyed object compare equal to null, which is how
        // removal is detected.
        until(() => overlay == null);
        GameObject parent = new GameObject("Panel");
        Loading.showLoadingPartial((RectTransform) parent.transform);
        // The partial loader must attach exactly one child to the given panel.
        Assert.Equal(1, parent.transform.childCount);
    }

    [Fact]
    public void aPressedButtonPlaysItsSoundAndADisabledOneItsOwn()
    {
        GameObject go = new GameObject("Button");
        OTButton button = go.AddComponent<OTButton>();
        int pressed = 0;
        button.onClick.AddListener(() => pressed++);
        // OnPointerClick is called directly with a null event. The listener must run and one
        // AudioSource must play the press clip.
        button.OnPointerClick(null);
        AudioSource source = all<AudioSource>().Single();
        Assert.Equal("sfx_press", source.clip.name);
        Assert.True(source.isPlaying);

        source.Stop();
        button.interactable = false;
        // While not interactable the click must not reach onClick, leaving pressed at 1, and the
        // stopped source must stay silent.
        button.OnPointerClick(null);
        Assert.Equal(1, pressed);
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void canvasScaleLeansToHeightOnAPortraitScreenAndToWidthOnANarrowerOne()
    {
        GameObject portrait = new GameObject("Portrait");
        BalanceCanvasScale balance = portrait.AddComponent<BalanceCanvasScale>();
        // The test relies on a CanvasScaler sitting beside the BalanceCanvasScale, since it sets a
        // resolution on it right away.
        CanvasScaler scaler = portrait.GetComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(1080, 1920);
        serialize(balance, "m_CanvasScaler", scaler);
        int changed = 0;
        UnityEngine.Events.UnityEvent onChanged = new UnityEngine.Events.UnityEvent();
        onChanged.AddListener(() => changed++);
        serialize(balance, "m_OnScreenSizeChanged", onChanged);
        frames(0.1);
        // With a 1080×1920 reference on this screen the match must be 0.75, leaning toward height,
        // and the size-changed event must fire once.
        Assert.Equal(0.75f, scaler.matchWidthOrHeight);
        Assert.False(balance.IsLandscape);
        Assert.Equal(1, changed);

        GameObject landscape = new GameObject("Landscape");
        BalanceCanvasScale wide = landscape.AddComponent<BalanceCanvasScale>();
        CanvasScaler wideScaler = landscape.GetComponent<CanvasScaler>();
        wideScaler.referenceResolution = new Vector2(1920, 1080);
        serialize(wide, "m_CanvasScaler", wideScaler);
        serialize(wide, "m_OnScreenSizeChanged", new UnityEngine.Events.UnityEvent());
        frames(0.1);
        // A 1920×1080 reference gives 0.25, leaning toward width, while the screen itself is still
        // reported as not landscape.
        Assert.Equal(0.25f, wideScaler.matchWidthOrHeight);
        Assert.False(wide.IsLandscape);
    }

    [Fact]
    public void progressBarsClampTheirValue()
    {
        GameObject bar = new GameObject("Bar");
        GameObject fill = new GameObject("Fill");
        ImageProgress image = bar.AddComponent<ImageProgress>();
        serialize(image, "mContentProgress", fill.AddComponent<Image>());
        // A value of 1.5 is clamped to 1.
        image.setValue(1.5f);
        Assert.Equal(1f, image.getValue());

        SpriteProgress sprite = bar.AddComponent<SpriteProgress>();
        sprite.mContentProgress = fill;
        sprite.SetValue(0.5f);
        // SetValue scales only the fill's x. 0.5 gives (0.5, 1, 1), and -1 clamps to 0.
        Assert.Equal(new Vector3(0.5f, 1, 1), fill.transform.localScale);
        sprite.SetValue(-1f);
        Assert.Equal(0f, fill.transform.localScale.x);
    }

    [Fact]
    public void elementSizesScaleByTheDeviceDensityOnceAndUnsetOnesStay()
    {
        // A prefab rather than a scene object, so Instantiate runs the copy's own scaling while
        // the prefab keeps 40.
        GameObject prefab = Host.CreatePrefab("Element");
        UIElementView view = prefab.AddComponent<UIElementView>();
        LayoutElement layout = prefab.GetComponent<LayoutElement>();
        layout.preferredHeight = 40f;
        serialize(view, "mLayoutElement", layout);

        LayoutElement copy = UnityEngine.Object.Instantiate(prefab).GetComponent<LayoutElement>();
        // The copy is scaled by dpi/160, so 40 at 320 dpi becomes 80. preferredWidth, unset at -1,
        // must stay -1.
        Assert.Equal(40f * Screen.dpi / 160f, copy.preferredHeight);
        Assert.Equal(-1f, copy.preferredWidth);
        Assert.Equal(40f, layout.preferredHeight);
    }

    [Fact]
    public void waitingBubbleBobsAndLinkedObjectsFollow()
    {
        GameObject bubble = new GameObject("Waiting");
        Image dot = new GameObject("Dot").AddComponent<Image>();
        dot.transform.SetParent(bubble.transform, false);
        WaitingAnimation waiting = bubble.AddComponent<WaitingAnimation>();
        serialize(waiting, "m_Img", dot);
        GameObject target = new GameObject("Target");
        ObjectLinker linker = new GameObject("Linker").AddComponent<ObjectLinker>();
        serialize(linker, "m_LinkerObj", target.transform);
        target.transform.position = new Vector3(5, 6, 0);

        // Waits up to 2 s for the dot to move; its offset must stay within 6 units.
        until(() => dot.rectTransform.localPosition.y != 0f, 2);
        Assert.True(Math.Abs(dot.rectTransform.localPosition.y) <= 6f);
        // The linker copies its target's world position, here (5, 6, 0).
        Assert.Equal(target.transform.position, linker.transform.position);
    }

    [Fact]
    public void screenUtilsCountCornersOnTheScreenAndUIUtilsFindTheRootCanvas()
    {
        RectTransform inside = (RectTransform) new GameObject("Inside").transform;
        inside.sizeDelta = new Vector2(100, 100);
        inside.position = new Vector3(200, 200, 0);
        RectTransform half = (RectTransform) new GameObject("Half").transform;
        half.sizeDelta = new Vector2(100, 100);
        half.position = new Vector3(0, 200, 0);
        RectTransform below = (RectTransform) new GameObject("Below").transform;
        below.sizeDelta = new Vector2(100, 100);
        below.position = new Vector3(200, -500, 0);

        // The rects are 100×100 with their centres at (200,200), (0,200) and (200,-500). The
        // middle one spans x -50 to 50, so it is visible but not fully, yet all its corners stay
        // above the bottom. The last one lies wholly below the screen.
        Assert.True(inside.IsFullyVisibleFrom(Camera.main));
        Assert.True(half.IsVisibleFrom(Camera.main));
        Assert.False(half.IsFullyVisibleFrom(Camera.main));
        Assert.True(half.IsAllCornerAboveBottomOf(Camera.main));
        Assert.False(below.IsVisibleFrom(Camera.main));
        Assert.False(below.IsAllCornerAboveBottomOf(Camera.main));

        GameObject root = new GameObject("Root");
        Canvas rootCanvas = root.AddComponent<Canvas>();
        GameObject nested = new GameObject("Nested");
        nested.transform.SetParent(root.transform, false);
        nested.AddComponent<Canvas>();
        // Passing true keeps the world position while moving the rect under the nested canvas.
        inside.SetParent(nested.transform, true);
        // getRootCanvas must pass over the nested canvas and return the outermost one.
        Assert.Same(rootCanvas, external.UIUtils.getRootCanvas(inside));
        Rect pixels = external.UIUtils.getRectPixel(inside, rootCanvas);
        Assert.Equal(100f, pixels.width);
        // The rect spans y 150 to 250, so measured from the top of the screen its y is
        // Screen.height - 250.
        Assert.Equal(Screen.height - 250f, pixels.y);
    }
}
