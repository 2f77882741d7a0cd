using System.Linq;
using System.Threading;
using UnityEngine;
// ReSharper disable UnusedMember.Global

public class RBGifPlayer : MonoBehaviour
{
    /// <summary>
    /// Resolved lazily through GifDecoder, which may share one instance across players through the
    /// global cache when AssetUUID is set.
    /// </summary>
    private GalnoVo.RBGifDecoder gifDecoder;

    public bool UseThreadedDecoder = true;

    public bool CacheTextures = true;

    public bool CacheDecoders = true;

    public bool CacheSprites = true;

    /// <summary>
    /// Show first frame after file loaded
    /// </summary>
    public bool ShowFirstFrame = true;

    /// <summary>
    /// Normal gif speed 1 
    /// </summary>
    public float TimeScale = 1f;

    public bool Loop = true;

    public bool ResetFrameAfterPlay = true;

    public string AssetUUID = string.Empty;

    public int PixelPerUnit = 100;

    /// <summary>
    /// Reset before each threaded load and set by the decode thread when it is done, so every
    /// threaded load blocks in WaitOne.
    /// </summary>
    private ManualResetEvent decodeWait = new ManualResetEvent(false);
    private Thread threadDecoding;
    private Component component;
    private float edPrevUpdateTime;
    private float secondsTillNextFrame;
    private bool loaded;

    public bool PlayAfterLoad;

    /// <summary>
    /// If enabled use TimeScale
    /// </summary>
    public bool OverrideTimeScale;

    /// <summary>
    /// Index of the next frame to show. UpdateFrame increments it after drawing, so it is one ahead
    /// of the visible frame while playing.
    /// </summary>
    public int CurrentFrameNumber;

    public RBPlayingGifState State { get; private set; }

    public Texture2D GifTexture;

    public bool Loaded
    {
        get { return loaded; }
    }

    public GalnoVo.RBGifDecoder.RBGifFrame CurrentFrame
    {
        get
        {
            if (GifDecoder.GetAmountFrames() > CurrentFrameNumber)
                return GifDecoder.Frames[CurrentFrameNumber];
            return null;
        }
    }

    public GalnoVo.RBGifDecoder GifDecoder
    {
        // With CacheDecoders and a non-empty AssetUUID, players with the same AssetUUID share one
        // decoder. The first one creates and registers it, and later ones reuse it.
        get
        {
            if (gifDecoder == null)
            {
                if (CacheDecoders)
                {
                    if (string.IsNullOrEmpty(AssetUUID))
                    {
                        if (gifDecoder == null)
                            gifDecoder = new GalnoVo.RBGifDecoder();
                        return gifDecoder;
                    }
                    // The existence check and the lookup both run before the assignment, so a
                    // cached null entry falls through to a fresh decoder.
                    Debug.Log(GalnoVo.RBGifGlobalController.I.ExistCachedDecoder(AssetUUID));
                    if (GalnoVo.RBGifGlobalController.I.ExistCachedDecoder(AssetUUID) &&
                        GalnoVo.RBGifGlobalController.I.GetCachedDecoder(AssetUUID) != null)
                        gifDecoder = GalnoVo.RBGifGlobalController.I.GetCachedDecoder(AssetUUID);
                    else
                    {
                        gifDecoder = new GalnoVo.RBGifDecoder();
                        GalnoVo.RBGifGlobalController.I.CacheDecoder(gifDecoder, AssetUUID, true);
                    }
                    return gifDecoder;
                }
                else
                {
                    if (gifDecoder == null)
                        gifDecoder = new GalnoVo.RBGifDecoder();
                    return gifDecoder;
                }

            }
            return gifDecoder;
        }
    }

    /// <summary>
    /// Only moves from Stopped, so calling it during Loading, PreProcessing or Error has no effect.
    /// </summary>
    public void Play()
    {
        if (State != RBPlayingGifState.Stopped)
            return;
        State = RBPlayingGifState.Playing;
    }

    public void SetComponent(Component comp)
    {
        component = comp;
    }

    public void Pause()
    {
        if (State != RBPlayingGifState.Playing)
            return;
        State = RBPlayingGifState.Stopped;
    }

    /// <summary>
    /// Unlike Pause, rewinds to frame 0 and redraws it. A player that is already stopped keeps its
    /// frame.
    /// </summary>
    public void Stop()
    {
        if (State != RBPlayingGifState.Playing)
            return;
        State = RBPlayingGifState.Stopped;
        CurrentFrameNumber = 0;
        UpdateTexture();
    }

    /// <summary>
    /// Replay from a paused (Stopped) state does not rewind, because Stop returns early unless the
    /// player is Playing.
    /// </summary>
    public void Replay()
    {
        Stop();
        Play();
    }

    /// <summary>
    /// Any failure leaves State at Error and loaded unchanged. A success goes PreProcessing, then
    /// Loading, then Stopped or Playing.
    /// </summary>
    public void LoadFromBytes(byte[] bytes)
    {
        State = RBPlayingGifState.Disabled;
        Debug.Log("LoadFromBytes");
        //Init variables on initial state
        Init();

        var status = GifDecoder.ReadGif(new System.IO.MemoryStream(bytes));
        if (status == GalnoVo.RBGifDecoder.Status.Ok)
        {
            State = RBPlayingGifState.PreProcessing;
            CreateTexture();

            State = RBPlayingGifState.Loading;
            StartDecodingThread();
        }
        else
        {
            Debug.LogWarning("Error loading gif");
            State = RBPlayingGifState.Error;
        }
    }

    /// <summary>
    /// Mirrors the tail of the non-threaded branch of StartDecodingThread, for callers that finish
    /// decoding themselves.
    /// </summary>
    public void CheckDecoder()
    {
        if (ShowFirstFrame && !PlayAfterLoad)
            UpdateTexture();
        State = RBPlayingGifState.Stopped;

        if (PlayAfterLoad)
        {
            Play();
        }
        loaded = true;
    }

    /// <summary>
    /// Get amount of frames
    /// </summary>
    /// <returns></returns>
    public int GetNumberOfFrames()
    {
        return GifDecoder == null ? 0 : GifDecoder.GetAmountFrames();
    }

    /// <summary>
    /// Set frame by frame percentage
    /// </summary>
    /// <param name="percent"></param>
    public void SetFrame(float percent)
    {
        // Example: 50 percent of 10 frames gives frame 5. 100 percent gives frame 10, which is
        // past the end, so it is held at the last frame, 9.
        percent = Mathf.Clamp(percent, 0f, 100f);


        CurrentFrameNumber = Mathf.Min(Mathf.RoundToInt(percent / 100 * gifDecoder.GetAmountFrames()), Mathf.Max(gifDecoder.GetAmountFrames() - 1, 0));

        if (State == RBPlayingGifState.Stopped)
        {
            UpdateTexture();
            // reset number for next frame to show correct
            SetNextFrameTime();
        }


    }

    /// <summary>
    /// Initial values
    /// </summary>
    private void Init()
    {
        State = RBPlayingGifState.PreProcessing;
        CurrentFrameNumber = 0;
    }

    /// <summary>
    /// Decode data threaded
    /// </summary>
    private void StartDecodingThread()
    {
        // Cleared first so that Update does not advance frames while decoding.
        loaded = false;
        if (State != RBPlayingGifState.Loading)
            return;
        if (!UseThreadedDecoder)
        {
            GifDecoder.ReadFrames();
            loaded = true;
            if (ShowFirstFrame && !PlayAfterLoad)
                UpdateTexture();
            State = RBPlayingGifState.Stopped;
            if (PlayAfterLoad)
            {
                Play();
            }
            return;
        }
        // ThreadDecodeData moves State to Stopped or Playing off the main thread. The main thread
        // then blocks until the decoder finishes reading frames, not only the first one.
        decodeWait.Reset();
        threadDecoding = new Thread(() => ThreadDecodeData());
        threadDecoding.Name = "gif_decoding" + threadDecoding.ManagedThreadId;
        threadDecoding.IsBackground = true;
        threadDecoding.Start();

        //wait for 1 frame decoded otherwise black material is rendered
        decodeWait.WaitOne();
        // Runs after WaitOne, so State already reflects what the thread set.
        if (ShowFirstFrame && State == RBPlayingGifState.Stopped)
        {
            UpdateTexture();
        }

    }

    /// <summary>
    /// create gif texture
    /// </summary>
    private void CreateTexture()
    {
        //if Current texture exist and has same size with gif decoder then return
        if (GifTexture != null && GifDecoder != null && GifTexture.width == GifDecoder.GetFrameWidth() && GifTexture.height == GifDecoder.GetFrameHeight())
            return;

        // A zero-sized gif gets the shared black texture instead of a zero-sized allocation.
        if (GifDecoder == null || GifDecoder.GetFrameWidth() == 0 || GifDecoder.GetFrameHeight() == 0)
        {
            GifTexture = Texture2D.blackTexture;
            return;
        }

        GifTexture = CreateTexture(GifDecoder.GetFrameWidth(), GifDecoder.GetFrameHeight());
        // Keeps the runtime texture out of the scene and out of saving. It has to be destroyed
        // explicitly.
        GifTexture.hideFlags = HideFlags.HideAndDontSave;
    }

    private static Texture2D CreateTexture(int width, int height)
    {
        return new Texture2D(width, height, TextureFormat.RGBA32, false);
    }

    private void SetTexture()
    {
        if (component == null)
        {
            component = GetTargetComponent();
        }

        //Si no se consiguió el componente
        if (component == null)
        {
            //no se encontro el componente
            return;
        }

        //Si es un SpriteRenderer
        if (component is SpriteRenderer)
        {
            // With AssetUUID set, sprites are cached per frame index, so later frames reuse the
            // sprite made for that index. Otherwise a sprite already showing GifTexture is kept.
            if (CacheSprites)
            {
                if (string.IsNullOrEmpty(AssetUUID))
                {
                    if ((component as SpriteRenderer).sprite == null || (component as SpriteRenderer).sprite.texture != GifTexture)
                        (component as SpriteRenderer).sprite = Sprite.Create(GifTexture, new Rect(0f, 0f, GifTexture.width, GifTexture.height), new Vector2(.5f, .5f),
                          PixelPerUnit, 0, SpriteMeshType.FullRect);
                }
                else
                {
                    // A missing or null entry for this frame creates a sprite from the current
                    // GifTexture and stores it under CurrentFrameNumber.
                    if(GalnoVo.RBGifGlobalController.I.ExistCachedGifSprites(AssetUUID))
                    {
                        if (GalnoVo.RBGifGlobalController.I.GetCachedGifSprites(AssetUUID).ContainsKey(CurrentFrameNumber)
                       && GalnoVo.RBGifGlobalController.I.GetCachedGifSprites(AssetUUID)[CurrentFrameNumber] != null)
                        {
                            (component as SpriteRenderer).sprite = GalnoVo.RBGifGlobalController.I.GetCachedGifSprites(AssetUUID)[CurrentFrameNumber];
                        }
                        else
                        {
                            //generar nuevo sprite y guardarlo en menmoria cache
                            (component as SpriteRenderer).sprite = Sprite.Create(GifTexture, new Rect(0f, 0f, GifTexture.width, GifTexture.height), new Vector2(.5f, .5f),
                              PixelPerUnit, 0, SpriteMeshType.FullRect);
                            GalnoVo.RBGifGlobalController.I.CacheGifSprites((component as SpriteRenderer).sprite, AssetUUID, CurrentFrameNumber, false);
                        }
                    }
                    else
                    {
                        //generar nuevo sprite y guardarlo en menmoria cache
                        (component as SpriteRenderer).sprite = Sprite.Create(GifTexture, new Rect(0f, 0f, GifTexture.width, GifTexture.height), new Vector2(.5f, .5f),
                              PixelPerUnit, 0, SpriteMeshType.FullRect);
                        GalnoVo.RBGifGlobalController.I.CacheGifSprites((component as SpriteRenderer).sprite, AssetUUID, CurrentFrameNumber, false);
                    }
                }
            }
            else
            {
                if ((component as SpriteRenderer).sprite == null || (component as SpriteRenderer).sprite.texture != GifTexture)
                    (component as SpriteRenderer).sprite = Sprite.Create(GifTexture, new Rect(0f, 0f, GifTexture.width, GifTexture.height), new Vector2(.5f, .5f),
                                  PixelPerUnit, 0, SpriteMeshType.FullRect);
            }

            return;
        }

        //Si es un RawImage de UGUI
        if (component is UnityEngine.UI.RawImage)
        {
            (component as UnityEngine.UI.RawImage).texture = GifTexture;
            return;
        }
    }

    /// <summary>
    /// Used only when SetComponent was not called. Takes the first SpriteRenderer or RawImage on
    /// this GameObject.
    /// </summary>
    Component GetTargetComponent()
    {
        //Se obtiene un array con todos los componentes de este GO
        var allComponentsInGO = GetComponents<Component>();

        //Se obtiene el primer componente del array que cumpla con los requisitos 
        return allComponentsInGO.FirstOrDefault(component =>
        {
            return component is SpriteRenderer || component is UnityEngine.UI.RawImage;
        });
    }

    /// <summary>
    /// Set and load gif texture
    /// </summary>
    private void UpdateTexture()
    {
        // Guards against an index past the last frame, for example after a play without Loop
        // that keeps its frame.
        if (CurrentFrame == null)
            return;

        // With AssetUUID set, each frame gets its own cached texture. Without it, one texture is
        // overwritten every frame.
        if (CacheTextures)
        {
            if (string.IsNullOrEmpty(AssetUUID))
            {
                if (GifTexture == null)
                    GifTexture = CreateTexture(gifDecoder.GetFrameWidth(), gifDecoder.GetFrameHeight());

                // LoadRawTextureData needs Image to match RGBA32 at width × height, for example 4
                // × 32 × 32 = 4096 bytes.
                GifTexture.LoadRawTextureData(CurrentFrame.Image);
                GifTexture.Apply();
            }
            else
            {
                if(GalnoVo.RBGifGlobalController.I.ExistCachedGifTextures(AssetUUID))
                {
                    if (GalnoVo.RBGifGlobalController.I.GetCachedGifTextures(AssetUUID).ContainsKey(CurrentFrameNumber)
                    && GalnoVo.RBGifGlobalController.I.GetCachedGifTextures(AssetUUID)[CurrentFrameNumber] != null)
                    {
                        GifTexture = GalnoVo.RBGifGlobalController.I.GetCachedGifTextures(AssetUUID)[CurrentFrameNumber];
                    }
                    else
                    {
                        //generar nueva textura y guardar en memoria cache
                        GifTexture = CreateTexture(gifDecoder.GetFrameWidth(), gifDecoder.GetFrameHeight());
                        GifTexture.LoadRawTextureData(CurrentFrame.Image);
                        GifTexture.Apply();
                        GalnoVo.RBGifGlobalController.I.CacheGifTexture(GifTexture, AssetUUID, CurrentFrameNumber, false);
                    }
                }
                else
                {
                    //generar nueva textura y guardar en memoria cache
                    GifTexture = CreateTexture(gifDecoder.GetFrameWidth(), gifDecoder.GetFrameHeight());
                    GifTexture.LoadRawTextureData(CurrentFrame.Image);
                    GifTexture.Apply();
                    GalnoVo.RBGifGlobalController.I.CacheGifTexture(GifTexture, AssetUUID, CurrentFrameNumber, false);
                }

            }
        }
        else
        {
            if (GifTexture == null)
                GifTexture = CreateTexture(gifDecoder.GetFrameWidth(), gifDecoder.GetFrameHeight());

            GifTexture.LoadRawTextureData(CurrentFrame.Image);
            GifTexture.Apply();
        }
        SetTexture();
    }

    private void SetNextFrameTime()
    {
        secondsTillNextFrame = CurrentFrame.Delay;
    }
    private void UpdateFrame()
    {
        //if the last rendered frame has been shown
        if (CurrentFrameNumber > GifDecoder.GetAmountFrames() - 1)
        {
            //Only playone cycle
            if (!Loop)
            {
                // When ResetFrameAfterPlay is false, the index stays past the end, so a later Play
                // needs Stop or SetFrame first.
                if (ResetFrameAfterPlay)
                    CurrentFrameNumber = 0;

                State = RBPlayingGifState.Stopped;
                return;
            }
            CurrentFrameNumber = 0;
        }
        //Update frame texture
        UpdateTexture();
        //Set next frame duration
        SetNextFrameTime();

        //Update next frame
        CurrentFrameNumber++;
    }


    private void UpdateFrameTime()
    {
        if (State != RBPlayingGifState.Playing)
            return;

        // Outside play mode or with OverrideTimeScale, elapsed real time is measured against the
        // stored timestamp.
        if (!Application.isPlaying || OverrideTimeScale)
        {
            if (OverrideTimeScale)
                secondsTillNextFrame -= ((Time.realtimeSinceStartup - edPrevUpdateTime) * TimeScale);
            else
                secondsTillNextFrame -= Time.realtimeSinceStartup - edPrevUpdateTime;

            edPrevUpdateTime = Time.realtimeSinceStartup;

        }
        else
        {
            // Subtracts the frame's game time once per Update.
            secondsTillNextFrame -= Time.deltaTime;
        }
    }
    private void CheckFrameChange()
    {
        if (State != RBPlayingGifState.Playing)
            return;
        UpdateFrameTime();

        if (secondsTillNextFrame > 0.0f)
            return;

        UpdateFrame();
    }
    void Update()
    {
        if (loaded)
            CheckFrameChange();
    }

    /// <summary>
    /// Runs on the background thread and writes State and loaded without locking.
    /// </summary>
    private void ThreadDecodeData()
    {
        State = RBPlayingGifState.Stopped;
        GifDecoder.ReadFrames();
        loaded = true;

        if (PlayAfterLoad)
        {
            Play();
        }

        //Signal main wait to continue , otherwise its wait forever
        decodeWait.Set();
    }}
